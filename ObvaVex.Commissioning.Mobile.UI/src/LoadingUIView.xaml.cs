/*
 * Keeps the loading page up until the workspace reports its first completed monitoring pass, then
 * makes the home view model appear. While the page is visible it listens to workspace property
 * changes and reacts only to FirstMonitoringCompleted turning true. On appearing it also checks
 * that flag directly, because the pass may have finished before the subscription and then no
 * change event would follow. A page without a binding context goes to the home view at once.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System.ComponentModel;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    // -------------------------------------------------------------
    public partial class LoadingUIView : InitContentPage
    {
        // -------------------------------------------------------------
        public LoadingUIView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The subscription happens before the direct flag check, so a completion landing between
        /// the two steps is still caught by the handler.
        /// </summary>
        protected override void OnAppearing()
        {
            // pre
            if (BindingContext == null)
            {
                // With no binding context, nothing is subscribed and base.OnAppearing is skipped.
                MasterPageViewModel.HomeViewModelFactory?.Invoke()?.Appear();
                return;
            }


            // on
            base.OnAppearing();

            // subscribe workspace changed property event
            MobileWorkspace.Current.PropertyChanged += MobileWorkspace_PropertyChanged;

            // if monitoring already completed
            if (MobileWorkspace.Current.FirstMonitoringCompleted && MasterPageViewModel.HomeViewModelFactory != null)
            {
                // create homeview
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
            }
            // post
        }


        protected override void OnDisappearing()
        {
            // on
            base.OnDisappearing();

            // unsubscribe about monitoring completed event
            if (MobileWorkspace.Current != null)
            {
                // Removing the handler on disappearing stops a later completion from opening the
                // home view from a page that is no longer shown.
                MobileWorkspace.Current.PropertyChanged -= MobileWorkspace_PropertyChanged;
            }
        }

        //One-Time the monitoring was completed
        private void MobileWorkspace_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // verify it is firest monitoring completed
            if (e.PropertyName == nameof(MobileWorkspace.Current.FirstMonitoringCompleted)
                && MobileWorkspace.Current.FirstMonitoringCompleted && MasterPageViewModel.HomeViewModelFactory != null)
            {
                // creates home view
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
            }
        }



        // -------------------------------------------------------------
    }
    // -------------------------------------------------------------
}
//---------------------------------------------------------------
