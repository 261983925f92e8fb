/*
 * Builds a fixed list of third-party library credits for a credits page and lets each entry open
 * its license page. The constructor fills the list once. Each adapter holds a display name, the
 * credited holder text and a private URL. Its OnClick method passes that URL to the
 * Xamarin.Essentials browser.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class CreditsViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Get-only and backed by a plain List, so it raises no collection-change notifications.
        /// Entries must be in place before the view binds, which the constructor ensures.
        /// </summary>
        public IList<CreditAdapter> Credits { get; } = new List<CreditAdapter>();

        /// <summary>
        /// The order of the Add calls is the order in which the entries are listed, since nothing
        /// sorts the collection afterwards.
        /// </summary>
        public CreditsViewModel()
        {
            Credits.Add(new CreditAdapter("Acr Settings", "Allan Ritchie", "https://github.com/aritchie/settings/blob/master/LICENSE.md"));
            Credits.Add(new CreditAdapter("Lottie", "Martijn van Dijk", "https://github.com/Baseflow/LottieXamarin/blob/develop/LICENSE"));
            Credits.Add(new CreditAdapter("CsvHelper", "Josh Close", "https://github.com/JoshClose/CsvHelper/blob/master/LICENSE.txt"));
            Credits.Add(new CreditAdapter("lz4net", "Milosz Krajewski", "https://github.com/MiloszKrajewski/lz4net/blob/master/LICENSE.md"));
            Credits.Add(new CreditAdapter("Newtonsoft Json", "James Newton-King", "https://github.com/JamesNK/Newtonsoft.Json/blob/master/LICENSE.md"));
            Credits.Add(new CreditAdapter("Nito AsyncEx", "Stephen Cleary", "https://github.com/StephenCleary/AsyncEx/blob/master/LICENSE"));
            Credits.Add(new CreditAdapter("NPOI", "NPOI Contributors", "https://github.com/nissl-lab/npoi/blob/master/LICENSE"));
            Credits.Add(new CreditAdapter("Plugin.BluetoothLE", "aritchie", "https://github.com/aritchie/bluetoothle/blob/master/LICENSE.md"));
            Credits.Add(new CreditAdapter("Rg.Plugins.Popup", "Kirill Lyubimov", "https://github.com/rotorgames/Rg.Plugins.Popup/blob/develop/LICENSE.md"));
            Credits.Add(new CreditAdapter("SharpZipLib", "ICSharpCode", "https://github.com/icsharpcode/SharpZipLib/blob/master/LICENSE.txt"));
            Credits.Add(new CreditAdapter("SimpleInjector", "Simple Injector Contributors", "https://github.com/simpleinjector/SimpleInjector/blob/master/LICENSE"));
            Credits.Add(new CreditAdapter("sqlite-net-pcl", "SQLite-net", "https://github.com/praeclarum/sqlite-net/blob/master/LICENSE.txt"));
            Credits.Add(new CreditAdapter("System.Linq.Dynamic.Core", "ZZZ Projects, Stef Heyenrath, Microsoft, Scott Guthrie, King Wilder, Nathan Arnott", "https://github.com/zzzprojects/System.Linq.Dynamic.Core/blob/master/LICENSE"));
            Credits.Add(new CreditAdapter("Tmds.MDns", "Tom Deseyn", "https://github.com/tmds/Tmds.MDns/blob/master/LICENSE"));
            Credits.Add(new CreditAdapter("Xamarin.CommunityToolkit", "Microsoft", "https://github.com/xamarin/XamarinCommunityToolkit/blob/main/LICENSE"));
            Credits.Add(new CreditAdapter("Xamarin.Essentials", "Microsoft", "https://github.com/xamarin/Essentials/blob/main/LICENSE"));
            Credits.Add(new CreditAdapter("Xamarin.FFImageLoading.Forms", "Daniel Luberda, Fabien Molinet", "https://github.com/luberda-molinet/FFImageLoading/blob/master/LICENSE.md"));
            Credits.Add(new CreditAdapter("Xamarin.Forms", "Microsoft", "https://github.com/xamarin/Xamarin.Forms/blob/5.0.0/LICENSE"));
            Credits.Add(new CreditAdapter("GooglePlayServicesComponents", "Microsoft", "https://github.com/xamarin/GooglePlayServicesComponents/blob/main/LICENSE.md"));
            Credits.Add(new CreditAdapter("GoogleApisForiOSComponents", "Microsoft", "https://github.com/xamarin/GoogleApisForiOSComponents/blob/main/License.md"));
        }

        /// <summary>
        /// One credit row: Name is the library, Value is the holder text shown beside it, and Url
        /// is private so only OnClick reads it.
        /// </summary>
        public class CreditAdapter : Components.ViewModels.BaseViewModel
        {
            public string Name { get; }
            public string Value { get; }
            private string Url { get; }

            public CreditAdapter(string name, string value, string url)
            {
                Name = name;
                Value = value;
                Url = url;
            }

            /// <summary>
            /// Awaits Browser.OpenAsync in SystemPreferred mode, which uses the platform's in-app
            /// browser view where one exists and the external browser otherwise. Any exception from
            /// the call reaches the caller of OnClick.
            /// </summary>
            public async Task OnClick()
            {
                await Browser.OpenAsync(Url, BrowserLaunchMode.SystemPreferred);
            }
        }
    }
}
