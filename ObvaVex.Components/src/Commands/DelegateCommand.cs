using System;
using GalaSoft.MvvmLight.Command;

namespace ObvaVex.Components.Commands
{
    /// <summary>
    /// A command that runs a delegate, enabled while an optional predicate holds. It is an MVVM Light
    /// <see cref="RelayCommand"/> that keeps its delegates alive, so lambdas and closures stay valid.
    /// Call <see cref="RelayCommand.RaiseCanExecuteChanged"/> when the predicate's answer may have changed.
    /// </summary>
    public class DelegateCommand : RelayCommand
    {
        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="execute">What the command does.</param>
        /// <param name="canExecute">Whether the command is enabled; when null it always is.</param>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(execute, canExecute, true)
        {
        }
    }
}
