/*
 * Wraps an execute delegate and an optional predicate as a WPF command, and hands
 * CanExecuteChanged subscriptions to CommandManager.RequerySuggested instead of raising the event
 * itself.
 */
using System;
using System.Windows.Input;

namespace CallAdmin.Core {
    /// <summary>
    /// An ICommand built from delegates. Without canExecute the command can always run.
    /// </summary>
    internal class RelayCommand : ICommand {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Nothing here raises this event: WPF raises RequerySuggested when input or focus changes,
        /// and bound controls then call CanExecute again.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null) {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter) {
            _execute(parameter);
        }
    }
}
