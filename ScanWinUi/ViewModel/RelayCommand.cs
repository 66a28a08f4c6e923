/*
 * ICommand that forwards Execute and CanExecute to delegates given at construction; without a
 * predicate, the command is always enabled.
 */
using System;
using System.Windows.Input;

namespace ScanWinUi.ViewModel
{
   public class RelayCommand : ICommand
   {
      private event EventHandler CanExecuteChangedInternal;

      public RelayCommand(Action<object> execute) 
         : this(execute, DefaultCanExecute)
      {
      }

      /// <summary>
      /// Both delegates are required, and passing null for either throws ArgumentNullException.
      /// </summary>
      public RelayCommand(Action<object> execute, Predicate<object> canExecute)
      {
         this.execute = execute ?? throw new ArgumentNullException("execute");
         this.canExecute = canExecute ?? throw new ArgumentNullException("canExecute");
      }

      /// <summary>
      /// Each handler goes to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
      /// own input events, and also to a private event that OnCanExecuteChanged raises for an
      /// immediate re-query.
      /// </summary>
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

      public bool CanExecute(object parameter) => canExecute != null && canExecute(parameter);

      public void Execute(object parameter) => execute(parameter);

      public void OnCanExecuteChanged() => CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);

      private static bool DefaultCanExecute(object parameter) => true;

      private readonly Action<object> execute;
      private readonly Predicate<object> canExecute;
   }
}
