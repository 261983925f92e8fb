using System;
using System.Collections.Generic;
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
            Assert.Equal(new[] { home, view }, view.Navigation.NavigationStack);
            Assert.Same(home.BindingContext, credits.Parent);

            credits.Disappear();
            AppHost.WaitFor(() => app.ShownPage == home);
        }

        [Theory]
        [InlineData(true, DialogResult.Yes)]
        [InlineData(false, DialogResult.No)]
        public async Task AMessagePopupReturnsTheButtonTheUserPressed(bool pressYes, DialogResult expected)
        {
            app.StartAtHome();

            Task<DialogResult> answer = Container.Resolve<IPopupService>().ShowMessage(
                new DialogMessageSettings("Overwrite the device's parameters?", DialogMessageType.Question, DialogButton.YesNo));
            AppHost.WaitFor(() => app.Host.Popups.Count == 1);
            var popup = app.Host.Popups.Single();
            Assert.Same(popup, app.ShownPage);
            var message = Assert.IsType<ShowMessageViewModel>(popup.BindingContext);
            Assert.False(answer.IsCompleted);

            string text = pressYes ? message.PositiveButtonText : message.NegativeButtonText;
            Descendants(popup).OfType<Button>().Single(button => button.Text == text).SendClicked();

            Assert.Equal(expected, await answer.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Empty(app.Host.Popups);
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));
    }
}
