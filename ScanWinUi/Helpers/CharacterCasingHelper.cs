/*
 * Applies upper or lower casing to a TextBlock's displayed text through an attached property.
 * Setting CharacterCasing on a TextBlock, or on an ancestor through value inheritance, runs the
 * change callback, which binds a private proxy property one-way to the TextBlock's own Text. Each
 * time Text changes, the proxy callback receives the new string and writes back the cased version
 * with SetCurrentValue, so a binding that feeds Text is kept rather than replaced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ScanWinUi.Helpers
{
    public static class CharacterCasingHelper
    {
        /// <summary>
        /// AffectsMeasure re-lays out the element when the casing changes, and Inherits lets a
        /// value set on a container reach descendant TextBlocks.
        /// </summary>
        public static readonly DependencyProperty CharacterCasingProperty = DependencyProperty
            .RegisterAttached("CharacterCasing", typeof(CharacterCasing), typeof(CharacterCasingHelper),
                new FrameworkPropertyMetadata(CharacterCasing.Normal, 
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.Inherits, CharacterCasingChangedCallback),
                CharacterCasingValidateValue);

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static void SetCharacterCasing(DependencyObject element, CharacterCasing value) => element.SetValue(CharacterCasingProperty, value);

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static CharacterCasing GetCharacterCasing(DependencyObject element) => (CharacterCasing)element.GetValue(CharacterCasingProperty);

        /// <summary>
        /// Accepts only the range Normal through Upper, the three defined CharacterCasing values; a
        /// value such as (CharacterCasing)3 fails validation, so setting it throws.
        /// </summary>
        private static bool CharacterCasingValidateValue(object value) => CharacterCasing.Normal <= (CharacterCasing) value 
                                                                          && (CharacterCasing) value <= CharacterCasing.Upper;

        private static void CharacterCasingChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj == null)
            {
                throw new InvalidOperationException();
            }
            if (obj is TextBlock asTextBlock)
            {
                ProcessTextBlockCasing(asTextBlock);
            }
        }

        private static void ProcessTextBlockCasing(DependencyObject instance)
        {
            // The proxy binding is installed only once per TextBlock, so repeated casing changes
            // do not stack bindings on the same element.
            if (BindingOperations.GetBinding(instance, TextBlockProxyProperty) == null)
            {
                BindingOperations.SetBinding(instance, TextBlockProxyProperty, new Binding()
                {
                    Path = new PropertyPath("Text"),
                    RelativeSource = RelativeSource.Self,
                    Mode = BindingMode.OneWay
                });
            }
        }

        private static readonly DependencyProperty TextBlockProxyProperty = DependencyProperty
            .RegisterAttached("TextBlockProxy", typeof(string), typeof(TextBlock), new PropertyMetadata(null, OnTextBlockProxyChanged));

        private static void OnTextBlockProxyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetCurrentValue(TextBlock.TextProperty, FormatTextCasing((string)e.NewValue, GetCharacterCasing(d)));
        }

        /// <summary>
        /// Null or empty text is returned as is; otherwise, with Upper, "Scan results" becomes
        /// "SCAN RESULTS", and with Lower it becomes "scan results", following the current
        /// culture's casing rules.
        /// </summary>
        private static string FormatTextCasing(string text, CharacterCasing casing)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            switch (casing)
            {
                case CharacterCasing.Normal:
                    return text;
                case CharacterCasing.Lower:
                    return text.ToLower();
                case CharacterCasing.Upper:
                    return text.ToUpper();
                default:
                    throw new ArgumentOutOfRangeException(nameof(casing), casing, null);
            }
        }
    }

}
