using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// A radio button carrying the command its owner runs when it gets checked.
    /// </summary>
    public class CustomRadioButton : RadioButton
    {
        /// <summary>The command property.</summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CustomRadioButton));

        /// <summary>The command run with the button's content when it gets checked.</summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
