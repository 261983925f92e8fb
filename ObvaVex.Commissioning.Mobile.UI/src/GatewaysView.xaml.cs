/*
 * Code-behind for a page listing gateways and their categories, whose data comes from a
 * GatewaysViewModel held in BindingContext. On appearing, a page with no binding context hands
 * control to the home view model, and a bound page lets its view model refresh. Each tap handler
 * reads the tapped element's binding context and guards its click with its own flag.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Gateways list view
    /// </summary>
    public partial class GatewaysView : OptionMenuContentPage
    {
        /// <summary>
        /// Gateways list view model
        /// </summary>
        public GatewaysViewModel ViewModel => BindingContext as GatewaysViewModel;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public GatewaysView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the page appear
        /// </summary>
        protected override void OnAppearing()
        {
            // With no binding context, base.OnAppearing is skipped and the home view model, if the
            // factory returns one, is asked to appear.
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            base.OnAppearing();
            // ViewModel is null when BindingContext holds another type, and the refresh is then
            // skipped.
            ViewModel?.OnAppear();
        }
        
        /// <summary>
        /// Called when a gateway item is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        void TapGestureRecognizer_News(object sender, EventArgs e)
        {
            // Taps from elements not bound to a GatewayAdapter are ignored and leave the flag
            // untouched.
            if ((sender as VisualElement)?.BindingContext is GatewaysViewModel.GatewayAdapter gateway)
            {
                // [Gateway action already been performed]
                if (this.isPerformingGatewayAction) return;

                this.isPerformingGatewayAction = true;

                // [Invokes the click event]
                gateway?.OnClick();

                // The flag is cleared as soon as OnClick returns, so it only rejects taps that
                // arrive while that call is still running.
                this.isPerformingGatewayAction = false;
            }
        }

        /// <summary>
        /// Kept apart from the category flag, so a gateway click never blocks a category tap.
        /// </summary>
        bool isPerformingGatewayAction;


        /// <summary>
        /// Called when a gateway category item is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        void TapGestureRecognizer_Category(object sender, EventArgs e)
        {
            if ((sender as VisualElement)?.BindingContext is GatewaysViewModel.GatewayCategoryAdapter category)
            {
                // [Category action already been performed]
                if (this.isPerformingCategoryAction) return;

                this.isPerformingCategoryAction = true;

                // [Invokes the click event]
                category?.OnClick();

                // Cleared right after OnClick returns, as in the gateway handler.
                this.isPerformingCategoryAction = false;
            }
        }

        bool isPerformingCategoryAction;
    }
}
