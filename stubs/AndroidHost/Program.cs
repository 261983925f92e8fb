// Stand-in for the Android host: the program. It starts the app as the Android head does and prints the page shown.
using System;
using System.Linq;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Program
    {
        /// <summary>
        /// Starts the app with the settings on the command line (see <see cref="HostSettings.Parse"/>), prints the page it
        /// shows and the popups over it, then closes it.
        /// </summary>
        public static int Main(string[] args)
        {
            HostSettings settings;
            try
            {
                settings = HostSettings.Parse(args);
            }
            catch (ArgumentException exception)
            {
                Console.Error.WriteLine(exception.Message);
                Console.Error.WriteLine("usage: AndroidHost --data-dir DIR [--tablet] [--language CODE] [--dark] [--pick-file PATH] [--pick-folder PATH] [--location LAT,LON[;ADDRESS]] [--ble-devices LIST] [--nfc-tag PATH] [--background-jobs] [--verbose] [--web-login NAME:PASSWORD]");
                return 2;
            }

            using (var host = new Host())
            {
                Page page = host.Start(settings);
                Console.WriteLine("Shown page: " + Host.Describe(page));
                foreach (var popup in host.Popups)
                    Console.WriteLine("Popup: " + Host.Describe(popup));
                return page != null ? 0 : 1;
            }
        }
    }
}
