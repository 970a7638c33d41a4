// Stand-in for the maker's Utilities library: a named WPF command over an action and its condition.
using System;
using System.Windows.Input;

namespace Utilities.Windows {
    public class SimpleCommand : ICommand {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        /// <summary>
        /// Raised with the command as sender when its action throws; without a handler the exception goes on
        /// </summary>
        public static event UnhandledExceptionEventHandler CommandUnhandledException;

        public string Name { get; }

        public SimpleCommand(Action execute, Func<bool> canExecute, string name) {
            this.execute = execute;
            this.canExecute = canExecute;
            Name = name;
        }

        public event EventHandler CanExecuteChanged {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) {
            return canExecute();
        }

        public void Execute(object parameter) {
            try {
                execute();
            }
            catch (Exception e) when (CommandUnhandledException != null) {
                CommandUnhandledException(this, new UnhandledExceptionEventArgs(e, false));
            }
        }
    }
}
