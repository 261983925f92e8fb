/*
 * Runs the start-up landing page's animations and connection step whenever the page has a binding
 * context. While the page is visible, the view model's LoadCompleted handler is attached to the
 * workspace. On the first appearance only, two background tasks start. The first runs the view
 * model's appearing work and passes it a callback that swaps the top animations. The second waits
 * out the timeout and then shows the cancel option.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Components.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using AnimationView = Lottie.Forms.AnimationView;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class LandingView : InitContentPage
    {
        /// <summary>
        /// Milliseconds, as Task.Delay expects, so the cancel option appears 30 seconds after the
        /// first appearance.
        /// </summary>
        private const int AUTOCONNECT_TIMEOUT = 30000;

        //When First time, we delay Abort to allow autoconnection to first time happens
        bool firstTime = true;

        public LandingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null whenever BindingContext is missing or is not a LandingViewModel.
        /// </summary>
        private ViewModels.LandingViewModel ViewModel
        {
            get { return BindingContext as ViewModels.LandingViewModel; }
        }


        protected override void OnAppearing()
        {
            // pre
            if (BindingContext == null)
            {
                // With no binding context, the page skips its own setup and base.OnAppearing, and
                // makes the home view model appear if the factory returns one.
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            // on
            base.OnAppearing();

            if (ViewModel != null)
            {
                // This pairs with the removal in OnDisappearing, so repeated show and hide cycles
                // don't stack duplicate handlers.
                MobileWorkspace.Current.LoadCompleted += ViewModel.MobileWorkspace_LoadCompleted;
            }


            if (firstTime)
            {
                // The flag is cleared before the tasks start, so a later OnAppearing on the same
                // instance never restarts the connect work or the timer.
                firstTime = false;

                Task.Run(async () =>
                {
                    await ViewModel.OnAppearing(() =>
                    {
                        // The callback may arrive off the UI thread, so the visibility changes and
                        // playback are marshalled through the dispatcher.
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(
                            () =>
                            {
                                this.animationTop1.IsVisible = false;
                                this.animationTop2.IsVisible = true;

                                //Start the second animation
                                this.animationTop2.PlayAnimation();
                            });
                    });
                });

                //Allow abort during autoconnect
                Task.Run(async () =>
                {
                    // Nothing cancels this wait, so the cancel option appears after 30 seconds
                    // even if connecting has already finished.
                    await Task.Delay(AUTOCONNECT_TIMEOUT);

                    IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(
                        () =>
                        {
                            // This is checked again on the UI thread because the binding context
                            // may have changed during the delay.
                            if (ViewModel != null)
                            {
                                ViewModel.IsCancelVisible = true;
                            }
                        });
                });

            }

            // post
        }


        protected override void OnDisappearing()
        {
            if (ViewModel != null)
            {
                MobileWorkspace.Current.LoadCompleted -= ViewModel.MobileWorkspace_LoadCompleted;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Finished handler that hides animationBottom1, then shows and starts animationBottom2.
        /// </summary>
        private void animation2_OnFinishedAnimation(object sender, EventArgs e)
        {
            this.animationBottom1.IsVisible = false;
            this.animationBottom2.IsVisible = true;

            this.animationBottom2.PlayAnimation();
        }
    }
}
