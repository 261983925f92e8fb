using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// A check box carrying the command its owner runs with the new state when it changes.
    /// </summary>
    public class CustomCheckboxButton : CheckBox
    {
        /// <summary>The command property.</summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CustomCheckboxButton));

        /// <summary>The command run with the new state when the box changes.</summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
