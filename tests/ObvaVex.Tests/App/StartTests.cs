using System;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using Xunit;

namespace ObvaVex.Tests.App
{
    [Collection("IoC")]
    public class StartTests : IDisposable
    {
        private readonly AppHost app = new AppHost();

        public void Dispose() => app.Dispose();

        [Fact]
        public void FirstRunLeadsThroughDisclaimerAndSetupToHomeAndASecondStartGoesHome()
        {
            Assert.IsType<DisclaimerView>(app.Start());
            var disclaimer = Assert.IsType<DisclaimerViewModel>(app.ShownViewModel);
            Assert.False(disclaimer.Accept.CanExecute(null));
            AppHost.Ui(() =>
            {
                foreach (var element in disclaimer.Elements)
                    element.IsChecked = true;
            });
            AppHost.Ui(() => disclaimer.Accept.Execute(null));

            Assert.IsType<SetupView>(app.ShownPage);
            var setup = Assert.IsType<SetupViewModel>(app.ShownViewModel);
            // Next through the carousel's pages; on the last one the button finishes the setup.
            for (int page = 0; page < setup.Elements.Count; page++)
                AppHost.Ui(() => setup.CmdButton.Execute(null));

            // Home: the landing page, which goes on to the connection page (no device was used before).
            AppHost.WaitFor(() => app.ShownPage is ConnectionView);
            Assert.False(LandingViewModel.ShowLanding);

            Assert.IsNotType<DisclaimerView>(app.Restart());
            AppHost.WaitFor(() => app.ShownPage is ConnectionView);
        }
    }
}
