/*
 * Renders one choice option and turns radio button and checkbox changes into commands carried by
 * those controls, so the choice is passed on through their bound commands.
 */
using System;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// The view for a Choice Option 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChoiceOptionView : ContentView
    {
        /// <summary>
        /// The viewmodel for this view
        /// </summary>
        private ChoiceOptionViewModel ViewModel { get; set; }

        /// <summary>
        /// Empty ctor
        /// </summary>
        public ChoiceOptionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public ChoiceOptionView(object viewModel)
        {
            BindingContext = viewModel;
            // The view model is kept typed as ChoiceOptionViewModel; an object of another type
            // leaves ViewModel null while still serving as the binding context.
            ViewModel = BindingContext as ChoiceOptionViewModel;

            InitializeComponent();
        }

        /// <summary>
        /// Event Handler for RadioButton CheckedChanged
        /// </summary>
        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var radioButton = sender as CustomRadioButton;

            // Only the newly checked button runs its command, with its content as text, so
            // unchecking the previous choice sends nothing.
            if (e.Value && radioButton != null)
            {
                radioButton.Command?.Execute(radioButton.Content?.ToString());
            }
        }

        /// <summary>
        /// Event Handler for Checkbox CheckedChanged
        /// </summary>
        private void Checkbox_CheckedChanged(object sender, EventArgs e)
        {
            var checkboxButton = sender as CustomCheckboxButton;

            if (checkboxButton != null)
            {
                // Unlike radio buttons, checkboxes run their command on both checking and
                // unchecking and pass the new state.
                checkboxButton.Command?.Execute(checkboxButton.IsChecked);
            }
        }

        /// <summary>
        /// Event Handler for Tapped
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A tap on a label toggles the checkbox only when the label sits in a Grid whose first
            // child is a CustomCheckboxButton; otherwise nothing happens.
            var checkboxButton = (sender as Label)?.Parent as Grid;

            if (checkboxButton != null && checkboxButton.Children[0] is CustomCheckboxButton)
            {
                var checkbox = checkboxButton.Children[0] as CustomCheckboxButton;
                checkbox.IsChecked = !checkbox.IsChecked;
            }
        }
    }
}
