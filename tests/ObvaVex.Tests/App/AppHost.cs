using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Components.Services;
using Xamarin.Forms;
using Xunit;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The app started headless as the Android head starts it, on a temporary data directory (the phone's storage).
    /// Tests using it belong to the "IoC" collection (the container and Xamarin.Forms' application are the process's).
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        private Host host;

        /// <summary>The phone's storage: it survives <see cref="Restart"/> and is deleted when the tests end.</summary>
        public string DataDirectory { get; } = Path.Combine(Path.GetTempPath(), "obvavex-app-" + Path.GetRandomFileName());

        /// <summary>The running host.</summary>
        public Host Host => host;

        /// <summary>The page the user sees.</summary>
        public Page ShownPage => host.ShownPage;

        /// <summary>The view model bound to the shown page.</summary>
        public object ShownViewModel => ShownPage?.BindingContext;

        /// <summary>Starts the app (for the first time on this storage, or again after <see cref="Restart"/>).</summary>
        public Page Start(Action<HostSettings> configure = null)
        {
            var settings = new HostSettings { DataDirectory = DataDirectory };
            configure?.Invoke(settings);
            // A new process shows the landing page once.
            LandingViewModel.ShowLanding = true;
            host = new Host();
            return host.Start(settings);
        }

        /// <summary>
        /// Starts the app as after its first run (disclaimer accepted, setup done) and waits for the home screen of a
        /// phone that never used a device: the connection page.
        /// </summary>
        public Page StartAtHome()
        {
            Start();
            var registry = ObvaVex.IoC.Instance.Resolve<IRegistryService>();
            registry.TrySetValue("EulaVersion", 1);
            registry.TrySetValue("FirstSetupStatus", FirstSetupWizardStatus.Completed);
            Restart();
            WaitFor(() => ShownPage is ConnectionView);
            return ShownPage;
        }

        /// <summary>Closes the app and starts it again on the same storage.</summary>
        public Page Restart() => Restart(null);

        /// <summary>Closes the app and starts it again on the same storage, with other settings.</summary>
        public Page Restart(Action<HostSettings> configure)
        {
            StopHost();
            return Start(configure);
        }

        /// <summary>Waits (ten seconds at most: the machine may be busy) for what the app does in the background, and asserts it happened.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        /// <summary>Presses the button showing <paramref name="text"/> in <paramref name="popup"/> and waits until it closes.</summary>
        public void Press(Rg.Plugins.Popup.Pages.PopupPage popup, string text)
        {
            ((IButtonController)Descendants(popup).OfType<Button>().First(b => b.Text == text)).SendClicked();
            WaitFor(() => !host.Popups.Contains(popup));
        }

        /// <summary><paramref name="element"/> and every element inside it.</summary>
        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        public void Dispose()
        {
            StopHost();
            ObvaVex.IoC.Instance.Reset();
            // The branded app's constants outlive it in this process; the other tests load other OEMs' devices.
            ObvaVex.Commissioning.CommissioningConstants.Whitelist_OEMID.Clear();
            // The closed app's background work may still write there (its crash log of a task that failed as the
            // device was left): the storage goes when the tests end.
            string directory = DataDirectory;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (IOException)
                {
                    // The temporary folder is cleaned later.
                }
            };
        }

        private void StopHost()
        {
            if (host == null)
                return;
            // The connection page goes on with its appearing 900 ms after it shows: let that end while the app runs.
            if (host.ShownPage is ConnectionView)
                Thread.Sleep(1000);
            host.Dispose();
            host.RestoreEnvironment();
            host = null;
        }
    }
}
