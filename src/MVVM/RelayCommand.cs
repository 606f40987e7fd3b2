/*
 * Wraps a view-model delegate as an ICommand so a WPF control can invoke it. Execute forwards the
 * control's parameter to the action, CanExecute asks the optional predicate, and WPF's
 * CommandManager tells the control when to ask again.
 */
using System;
using System.Windows.Input;

namespace sydeTro.RevitPlugin.MVVM
{
    /// <summary>
    /// RelayCommand used to convert a button / control event in the UI to perform a method in
    /// the ViewModel.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action<object> _theAction;
        private readonly Predicate<object> _thePredicate;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _theAction = execute;
            _thePredicate = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled; otherwise the control's
            // CommandParameter is passed to the predicate unchanged.
            return _thePredicate == null || _thePredicate(parameter);
        }

        /// <summary>
        /// Handlers are attached to the global RequerySuggested event, so WPF re-queries CanExecute
        /// after input and focus changes without the view model raising anything.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            _theAction(parameter);
        }
    }
}
