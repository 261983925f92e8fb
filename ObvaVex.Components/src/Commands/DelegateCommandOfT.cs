using System;
using System.Globalization;
using System.Windows.Input;

namespace ObvaVex.Components.Commands
{
    /// <summary>
    /// A command that runs a delegate with the command parameter, enabled while an optional predicate holds.
    /// A parameter of another type is converted to <typeparamref name="T"/> when it can be, as a string given in XAML
    /// ("3" for an int, "true" for a bool, a member name for an enum); a null parameter gives <c>default(T)</c>.
    /// A parameter that cannot be converted disables the command.
    /// </summary>
    /// <typeparam name="T">The type of the command parameter.</typeparam>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        /// <summary>
        /// Occurs when the command may have become enabled or disabled.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="execute">What the command does with its parameter.</param>
        /// <param name="canExecute">Whether the command is enabled for a parameter; when null it always is.</param>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Whether the command is enabled for <paramref name="parameter"/>.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return TryConvert(parameter, out T value) && (canExecute == null || canExecute(value));
        }

        /// <summary>
        /// Runs the command with <paramref name="parameter"/>, if it is enabled for it.
        /// </summary>
        public void Execute(object parameter)
        {
            if (TryConvert(parameter, out T value) && (canExecute == null || canExecute(value)))
                execute(value);
        }

        /// <summary>
        /// Raises <see cref="CanExecuteChanged"/>.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private static bool TryConvert(object parameter, out T value)
        {
            value = default;
            if (parameter is null)
                return true;

            if (parameter is T typed)
            {
                value = typed;
                return true;
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum && parameter is string name)
                    value = (T)Enum.Parse(target, name, true);
                else if (parameter is IConvertible)
                    value = (T)Convert.ChangeType(parameter, target, CultureInfo.InvariantCulture);
                else
                    return false;

                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}
