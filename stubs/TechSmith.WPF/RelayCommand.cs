/*
 * Stand-in for the host program's WPF library (see UploadSettingsVm.cs): a command that runs an
 * action, for binding buttons to view models.
 */
using System;
using System.Windows.Input;

namespace TechSmith.WPF
{
    public class RelayCommand : ICommand
    {
        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);

        private readonly Action<object> _execute;
    }
}
