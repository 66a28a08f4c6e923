using System;
using System.ComponentModel;

namespace ScanWinUi.ViewModel
{
   /// <summary>
   /// RelayCommand whose execute and can-execute take the command parameter as a T.
   /// </summary>
   public class RelayCommand<T> : RelayCommand
   {
      public RelayCommand(Action<T> execute)
         : this(execute, DefaultCanExecute)
      {
      }

      public RelayCommand(Action<T> execute, Predicate<T> canExecute)
         : base(parameter => execute(Cast(parameter)), parameter => canExecute(Cast(parameter)))
      {
         if (execute == null)
         {
            throw new ArgumentNullException("execute");
         }

         if (canExecute == null)
         {
            throw new ArgumentNullException("canExecute");
         }
      }

      /// <summary>
      /// A T is passed as it is and null as default(T); anything else, such as the text of an
      /// enum value written in XAML, goes through T's type converter.
      /// </summary>
      private static T Cast(object parameter)
      {
         if (parameter is T value)
         {
            return value;
         }

         if (parameter == null)
         {
            return default(T);
         }

         return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(parameter);
      }

      private static bool DefaultCanExecute(T parameter) => true;
   }
}
