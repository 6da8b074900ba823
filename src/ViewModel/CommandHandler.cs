/*
 * Implements ICommand by wrapping a parameterless action with an enabled flag that is fixed when
 * the command is constructed.
 */
using System;
using System.Windows.Input;

namespace DrateVan.PhonTunes.ViewModel
{
    public class CommandHandler : ICommand
    {
        private Action _action;
        private bool _canExecute;
        
        public CommandHandler(Action action, bool canExecute)
        {

            _action = action;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Ignores the parameter and always returns the flag passed to the constructor.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this._canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Invokes the action directly, without consulting CanExecute.
        /// </summary>
        public void Execute(object parameter)
        {
            _action();
        }

    }
}
