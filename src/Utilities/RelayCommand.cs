using System;
using System.Windows.Input;

namespace RalveRel.Utilities
{
    /// <summary>
    /// Command that forwards Execute, with its parameter, to an action. It can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
