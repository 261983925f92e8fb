/*
 * Shows a popup whose list is sized to fit its items, and closes only after the view model reports
 * IsChecked as true. Each item added to collectionView is measured, and once the count matches
 * ViewModel.Elements the list height becomes the total item height, capped at half the page
 * height. Closing removes the popup and then signals the view model's ManualResetEvent, releasing
 * any thread waiting on it.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class AcceptMessageView : PopupPage
    {
        #region Private Properties

        /// <summary>
        /// Number of items added so far, compared with ViewModel.Elements.Count to detect the last
        /// one.
        /// </summary>
        private int c;
        /// <summary>
        /// Running sum of the measured item heights, margins included.
        /// </summary>
        private double height;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public AcceptMessageViewModel ViewModel => BindingContext as AcceptMessageViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AcceptMessageView"/> class.
        /// </summary>
        public AcceptMessageView()
        {
            InitializeComponent();

            collectionView.ChildAdded += CollectionView_ChildAdded;
            Dialog.WidthRequest = Math.Min(Xamarin.Forms.Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);

            // Starting height before any item is measured, so the list never exceeds half the page
            // while it fills.
            collectionView.HeightRequest = Xamarin.Forms.Application.Current.MainPage.Height * 0.5;
        }

        #endregion

        #region Private Methods

        private void CollectionView_ChildAdded(object sender, Xamarin.Forms.ElementEventArgs e)
        {
            if (collectionView is null)
                return;

            c++;
            // Measures at the dialog width with a height limit of 1000; a child that is not a
            // VisualElement adds 0.
            height += (e.Element as VisualElement)?.Measure(Dialog.WidthRequest, 1000, MeasureFlags.IncludeMargins).Request.Height ?? 0;

            // With 3 items of 80 on a 900-high page, height 240 is under the 450 cap, so the list
            // shrinks to 240.
            if (ViewModel?.Elements?.Count == c)
                collectionView.HeightRequest = Math.Min(height, Xamarin.Forms.Application.Current.MainPage.Height * 0.5);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Lets a tap on the label toggle the CheckBox, which must be the first child of the
            // label's parent Grid.
            if ((((sender as Label)?.Parent as Grid)?.Children[0] as CheckBox) is CheckBox checkBox)
                checkBox.IsChecked = !checkBox.IsChecked;
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            if (!ViewModel.IsChecked)
                return;

            // Removes the page only if it is still on the popup stack, so the page is never
            // removed twice.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);

            ViewModel?.ManualResetEvent?.Set();
        }

        #endregion
    }
}
