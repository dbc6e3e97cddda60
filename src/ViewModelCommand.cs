/*
 * ICommand for WPF bindings that forwards Execute to a supplied delegate and gates it with an
 * optional predicate.
 */
using System;
using System.Windows.Input;

namespace RotatePart
{
    // viewmodel utility class
    public class ViewModelCommand : ICommand
    {
        readonly Action<object> _executeAction;
        readonly Predicate<object> _canExecuteAction;

        public ViewModelCommand(Action<object> executeAction)
        {
            _executeAction = executeAction;
            _canExecuteAction = null;
        }

        public ViewModelCommand(Action<object> executeAction, Predicate<object> canExecuteAction)
        {
            _executeAction = executeAction;
            _canExecuteAction = canExecuteAction;
        }

        #region ICommand Members
        public event EventHandler CanExecuteChanged
        {
            // Handlers join CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
            // own input and focus changes, with no explicit raise needed.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate, the command is always enabled.
            return _canExecuteAction == null || _canExecuteAction(parameter);
        }

        public void Execute(object parameter)
        {
            _executeAction(parameter);
        }
        #endregion
    }
}
