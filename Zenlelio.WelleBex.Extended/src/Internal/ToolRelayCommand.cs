using System;
using System.Windows.Input;

namespace Zenlelio.WelleBex.Extended.Internal
{
    /// <summary>
    /// A command that hands its parameter to the given delegates; without a canExecute delegate it
    /// can always run.
    /// </summary>
    internal class ToolRelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object>? canExecute;

        public ToolRelayCommand(Action<object> execute, Predicate<object>? canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Re-queried by WPF whenever its command manager sees input that may change CanExecute.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(object? parameter) => execute(parameter);
    }
}
