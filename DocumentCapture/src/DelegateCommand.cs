using System;
using System.Windows.Input;

namespace DocumentCapture
{
    /// <summary>
    /// A command that runs a delegate with its parameter. The command manager re-queries
    /// CanExecute, so buttons follow the state the second delegate reports.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action<object> execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
