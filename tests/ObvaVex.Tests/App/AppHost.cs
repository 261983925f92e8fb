using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AndroidHost;
using ObvaVex.Commissioning.Mobile.Services;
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

        /// <summary>The page the user sees, once the UI thread has done what it was given.</summary>
        public Page ShownPage => Settled(() => host.ShownPage);

        /// <summary>The popups open over the page, the top one last, once the UI thread has done what it was given.</summary>
        public IReadOnlyList<Rg.Plugins.Popup.Pages.PopupPage> Popups => Settled(() => host.Popups);

        /// <summary>The view model bound to the shown page.</summary>
        public object ShownViewModel => ShownPage?.BindingContext;

        /// <summary>Starts the app (for the first time on this storage, or again after <see cref="Restart"/>).</summary>
        public Page Start(Action<HostSettings> configure = null)
        {
            var settings = new HostSettings { DataDirectory = DataDirectory };
            configure?.Invoke(settings);
            // A new process shows the landing page once, and runs no firmware update (one a test left is gone with it).
            LandingViewModel.ShowLanding = true;
            UploadFirmwareViewModel.alreadyUpdating = false;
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
        public static void WaitFor(Func<bool> condition, Func<string> whatIsSeen = null)
        {
            var watch = Stopwatch.StartNew();
            // What the app changes meanwhile may fail a look at it (a parameter between two watches): the last look counts.
            bool Holds() { try { return condition(); } catch (Exception) { return false; } }
            while (!Holds() && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            Assert.True(condition(), whatIsSeen?.Invoke());
        }

        /// <summary>Waits until the page shown is bound to a <typeparamref name="T"/> (a loading popup may cover it a moment) and gives that view model.</summary>
        public T WaitForShown<T>() where T : class
        {
            T shown = null;
            WaitFor(() => (shown = ShownViewModel as T) != null);
            return shown;
        }

        /// <summary>Presses the button showing <paramref name="text"/> in <paramref name="popup"/> and waits until it closes.</summary>
        public void Press(Rg.Plugins.Popup.Pages.PopupPage popup, string text)
        {
            Ui(() => ((IButtonController)Descendants(popup).OfType<Button>().First(b => b.Text == text)).SendClicked());
            WaitFor(() => !Popups.Contains(popup));
        }

        /// <summary>Taps the row showing <paramref name="text"/> in the list popup on top and waits until it closes.</summary>
        public void Choose(string text)
        {
            Rg.Plugins.Popup.Pages.PopupPage popup = null;
            WaitFor(() => (popup = Popups.LastOrDefault(p => p.BindingContext?.GetType().Name.StartsWith("SelectInputDialogViewModel") == true)) != null, Seen);
            var list = Descendants(popup).OfType<CollectionView>().Single();
            object row = ((System.Collections.IEnumerable)list.ItemsSource).Cast<object>().Single(r => (string)r.GetType().GetProperty("Value").GetValue(r) == text);
            var cell = (View)list.ItemTemplate.CreateContent();
            cell.Parent = popup;
            cell.BindingContext = row;
            Ui(() => cell.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(cell));
            WaitFor(() => !Popups.Contains(popup));
        }

        /// <summary>The page and popups shown, and the host's log: what a failed wait saw.</summary>
        public string Seen() => $"page {Host.Describe(host.ShownPage)}; popups {string.Join(", ", host.Popups.Select(Host.Describe))}\n"
            + File.ReadAllText(Path.Combine(DataDirectory, "host.log"));

        /// <summary>Does what the user does on the UI thread, as a touch comes there, and waits until that thread is idle.</summary>
        public static void Ui(Action action)
        {
            // A touch whose work never ends (the UI thread waits for itself) fails the test instead of stopping the run.
            var touch = System.Threading.Tasks.Task.Factory.StartNew(() => AndroidHost.Forms.HostMainThread.Invoke(action), System.Threading.Tasks.TaskCreationOptions.LongRunning);
            Assert.True(System.Threading.Tasks.Task.WaitAny(new[] { touch }, TimeSpan.FromSeconds(30)) == 0, "the UI thread is blocked");
            touch.GetAwaiter().GetResult();
            AndroidHost.Forms.HostMainThread.WaitForIdle(TimeSpan.FromSeconds(10));
        }

        /// <summary>What <paramref name="look"/> sees once the UI thread is idle, as a UI test looks at the screen.</summary>
        private static T Settled<T>(Func<T> look)
        {
            AndroidHost.Forms.HostMainThread.WaitForIdle(TimeSpan.FromSeconds(10));
            return look();
        }

        /// <summary>
        /// Answers OK (the positive button) to each message the app shows until <paramref name="done"/> holds, a hundred
        /// looks at most, a tenth of a second apart when no message shows; gives the messages answered.
        /// </summary>
        public List<string> AnswerMessagesUntil(Func<bool> done)
        {
            var messages = new List<string>();
            for (int i = 0; i < 100 && !done(); i++)
                if (Popups.LastOrDefault() is Rg.Plugins.Popup.Pages.PopupPage { BindingContext: ShowMessageViewModel message } popup)
                {
                    messages.Add(message.Message);
                    Press(popup, message.PositiveButtonText);
                }
                else
                    Thread.Sleep(100);
            return messages;
        }

        /// <summary><paramref name="element"/> and every element inside it.</summary>
        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        public void Dispose()
        {
            StopHost();
            ObvaVex.IoC.Instance.Reset();
            // The closed app's work that failed goes with it, as at the end of its process: its faults are finalized now,
            // while no app's handler is registered, not later in another app's crash log.
            GC.Collect();
            GC.WaitForPendingFinalizers();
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
            // A parameter list refreshes in the background as the workspace's visible parameters change (its close empties
            // them), even one whose page is gone; that work reads the workspace and the container, which the tests reset
            // once the app is closed: it ends first.
            if (MobileWorkspace.IsInitialized)
            {
                var lists = typeof(BindingList<ObvaVex.Commissioning.Parameter>).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(ListChangedEventHandler));
                var refreshing = typeof(VariableListViewModel).GetField("_isDoing", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (var list in ((Delegate)lists.GetValue(MobileWorkspace.Current.VisibleParameters))?.GetInvocationList().Select(d => d.Target).OfType<VariableListViewModel>() ?? Enumerable.Empty<VariableListViewModel>())
                    WaitFor(() => !(bool)refreshing.GetValue(list));
            }
            // What the app gave the UI thread is done while it runs, and what its close gives it before the next app starts.
            // A UI thread blocked for good (the test failed on it) can close nothing: the app is left as it is.
            if (!AndroidHost.Forms.HostMainThread.WaitForIdle(TimeSpan.FromSeconds(10)))
            {
                host = null;
                return;
            }
            host.Dispose();
            AndroidHost.Forms.HostMainThread.WaitForIdle(TimeSpan.FromSeconds(10));
            host.RestoreEnvironment();
            host = null;
        }
    }
}
