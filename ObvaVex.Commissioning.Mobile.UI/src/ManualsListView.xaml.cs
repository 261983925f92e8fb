/*
 * Code-behind for the manuals browser. A tapped row opens a folder through this page's view model,
 * or a document through a static method. A page shown without a binding context hands over to the
 * home view model.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Shows the page for the manuals list
    /// </summary>
    [XamlFilePath("Views/ManualsListView.xaml")]
    public partial class ManualsListView : InitContentPage
    {
        /// <summary>
        /// Represents the ViewModel from the BindingContext.
        /// </summary>
        private ManualsListViewModel ViewModel => BindingContext as ManualsListViewModel;

        /// <summary>
        /// Constructor
        /// </summary>
        public ManualsListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the view is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            // Without a binding context there is no list to show, so the home view model appears
            // instead and the base appearing logic is skipped.
            if (BindingContext == null)
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
            else
                base.OnAppearing();
        }

        /// <summary>
        /// Handles a user click over the item.
        /// </summary>
        private void ListView_ItemSelected(object sender, EventArgs e)
        {
            var viewElement = sender as VisualElement;
            var viewModel = viewElement?.BindingContext;
            // Only rows bound to a ManualAdapter respond. Opening a folder needs this page's view
            // model, while opening a document is static and needs none.
            if (viewModel is ManualsListViewModel.ManualAdapter adapter)
            {
                if (adapter.IsFolder)
                    ViewModel.ExecuteOpenFolder(adapter);
                else
                    ManualsListViewModel.ExecuteOpenDocument(adapter);
            }
        }
    }
}
