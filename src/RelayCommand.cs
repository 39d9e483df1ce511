/*
 * Implements WPF's ICommand by delegating to a stored action and an optional predicate, so a view
 * model can expose a command without writing a class for each one.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace PublishingManager5
{
    public class RelayCommand : ICommand
    {

        #region Fields

        private Action<object> _execute;
        private Predicate<object> _canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves both delegates null: CanExecute then returns true, and Execute depends on a
        /// subclass override.
        /// </summary>
        public RelayCommand()
        {

        }

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        public virtual bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Hooks into CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own
            // schedule rather than on an explicit raise.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion
    }
}
