/*
 * Picks the Dark or Light template for an ApplicationThemes value. A null item or container falls
 * back to the base selector, and any other enum value gets Light.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScanWinUi.ThemeManager
{
    public class ThemeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Light { get; set; }
        public DataTemplate Dark { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any non-null item that is not an ApplicationThemes value makes the cast below throw.
            if (item == null || container == null)
            {
                return base.SelectTemplate(item, container);
            }

            ApplicationThemes selectedTheme = (ApplicationThemes)item;

            switch (selectedTheme)
            {
                case ApplicationThemes.Dark:
                    return Dark;
                case ApplicationThemes.Light:
                    return Light;
                default:
                    return Light;
            }
        }
    }
}
