/*
 * Checks the navigation and popup services through the app host. A view model's Appear pushes its
 * bound view over the home page, and Disappear pops it. A message popup completes its task with
 * the button that was pressed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Components.Services;
using Xamarin.Forms;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.App
{
    [Collection("IoC")]
    public class ViewsTests : IDisposable
    {
        private readonly AppHost app = new AppHost();

        public void Dispose() => app.Dispose();

        [Fact]
        public void AppearPushesTheViewBoundToItsViewModelAndDisappearGoesBack()
        {
            var home = app.StartAtHome();

            var credits = Container.Resolve<CreditsViewModel>();
            credits.Appear();
            var view = Assert.IsType<CreditsView>(app.ShownPage);
            Assert.Same(credits, view.BindingContext);
            // The stack holds home and then the credits view, and the view model's Parent is
            // home's view model.
            Assert.Equal(new[] { home, view }, view.Navigation.NavigationStack);
            Assert.Same(home.BindingContext, credits.Parent);

            // Disappear pops asynchronously, hence the wait for home to show again.
            credits.Disappear();
            AppHost.WaitFor(() => app.ShownPage == home);
        }

        [Fact]
        public async Task AMessagePopupReturnsTheButtonTheUserPressed()
        {
            app.StartAtHome();

            Task<DialogResult> answer = Container.Resolve<IPopupService>().ShowMessage(
                new DialogMessageSettings("Overwrite the device's parameters?", DialogMessageType.Question, DialogButton.YesNo));
            AppHost.WaitFor(() => app.Popups.Count == 1);
            var popup = app.Popups.Single();
            // The popup is drawn over the page, which stays on screen below it.
            Assert.False(Assert.IsType<ConnectionView>(app.ShownPage).IsDisappeared);
            var message = Assert.IsType<ShowMessageViewModel>(popup.BindingContext);
            // The task stays pending while the popup is open and completes only when a button is
            // pressed.
            Assert.False(answer.IsCompleted);

            app.Press(popup, message.NegativeButtonText);

            // The negative button maps to No and closes the popup; the 5-second limit keeps a hang
            // from blocking the test.
            Assert.Equal(DialogResult.No, await answer.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Empty(app.Popups);
        }
    }
}
