using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ScanWinUi.ViewModel
{
   /// <summary>
   /// RelayCommand whose execute and can-execute take the command parameter as a T.
   /// </summary>
   public class RelayCommand<T> : ICommand
   {
      private event EventHandler CanExecuteChangedInternal;

      public RelayCommand(Action<T> execute)
         : this(execute, DefaultCanExecute)
      {
      }

      public RelayCommand(Action<T> execute, Predicate<T> canExecute)
      {
         this.execute = execute ?? throw new ArgumentNullException("execute");
         this.canExecute = canExecute ?? throw new ArgumentNullException("canExecute");
      }

      public event EventHandler CanExecuteChanged
      {
         add
         {
            CommandManager.RequerySuggested += value;
            CanExecuteChangedInternal += value;
         }

         remove
         {
            CommandManager.RequerySuggested -= value;
            CanExecuteChangedInternal -= value;
         }
      }

      public bool CanExecute(object parameter) => canExecute != null && canExecute(Cast(parameter));

      public void Execute(object parameter) => execute(Cast(parameter));

      public void OnCanExecuteChanged() => CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);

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

      private readonly Action<T> execute;
      private readonly Predicate<T> canExecute;
   }
}
