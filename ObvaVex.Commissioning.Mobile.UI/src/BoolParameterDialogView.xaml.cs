using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// This dialog provides two buttons (negative and positive) and can be used for asking questions.
    /// </summary>
    [XamlFilePath("Views/Dialogs/ParameterDialogs/BoolParameterDialogView.xaml")]
    public partial class BoolParameterDialogView : PopupPage
    {
        /// <summary>
        /// Gets the view model
        /// </summary>
        public BoolParameterDialogViewModel ViewModel => BindingContext as BoolParameterDialogViewModel;

        /// <summary>
        /// Stores the line spacing for a simple label
        /// </summary>
        private readonly double defaultLineSpacing = 1.5;

        /// <summary>
        /// Creates a new popup dialog (using Xamarin binding).
        /// </summary>
        public BoolParameterDialogView()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;


            // The dialog width should not surpass the maximum width (the available width is chosen if it is lower than the maximum)
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);

            // Taken from here: https://stackoverflow.com/questions/63883404/how-to-resize-scrollview-according-to-size-of-its-content
            DescriptionScroll.SizeChanged += (sender, e) =>
            {
                double newHeight = ((Description.FontSize + defaultLineSpacing * 2) * 5);
                double minimumHeight = Math.Min(Description.Height, newHeight);
                DescriptionScroll.MinimumHeightRequest = minimumHeight;
                DescriptionScroll.HeightRequest = minimumHeight;
            };
        }

        /// <summary>
        /// Executes when the binding context changes
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (ViewModel != null)
            {
                if (ViewModel.IsNotReadOnly)
                    buttonsGrid.ColumnDefinitions[0].Width = 0;
                else
                    buttonsGrid.ColumnDefinitions[1].Width = 0;

                ForceLayout();
            }
        }

        /// <summary>
        /// Executed when the Ok button is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        private async void Ok_Clicked(object sender, EventArgs args)
        {
            if (ViewModel == null)
                return;

            // If in read only mode, then ignore the dialog request
            if (ViewModel.IsReadOnly)
            {
                if (PopupNavigation.Instance.PopupStack?.Contains(this) == true)
                    await PopupNavigation.Instance.RemovePageAsync(this, true);

                ViewModel.ManualResetEvent?.Set();

                return;
            }

            // First, try to set the variable
            ViewModel.SetVariableFromView();

            // Close the dialog and set the manually reset event to return the value to the requesting thread
            if (PopupNavigation.Instance.PopupStack?.Contains(this) == true)
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            ViewModel.ManualResetEvent?.Set();

            // If the variable was correctly set and an OnOk was provided, then invoke the code
            if (ViewModel.OnOk != null)
                await ViewModel.OnOk();
        }

        /// <summary>
        /// Executed when the cancel button is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        private async void Cancel_Clicked(object sender, EventArgs args)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Executed when the star (on left bottom) is tapped, it toggles the state.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void Star_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsStarred = !ViewModel.IsStarred;
        }
    }
}
