/*
 * Adapts a delegate into a WPF ICommand. Execute runs the stored action, and CanExecute asks the
 * optional predicate, answering true when there is none. Change notifications ride on
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own triggers.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace TransferUI.ViewModel
{
    public class RelayCommand : ICommand
    {
        #region Fields
        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A command without an action is refused at construction, which lets Execute call
            // _execute without a null check.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion // Constructors

        #region Properties

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        #endregion
        #region ICommand Members

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Runs the action without consulting CanExecute. WPF command sources check CanExecute
        /// first, but code calling this directly must do so itself.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion
    }
}
