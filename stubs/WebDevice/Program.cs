// Stands in for the web side of a device: runs WebDeviceServer from the command line until Enter or Ctrl+C.
using System;
using System.Threading;

namespace WebDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            WebDeviceSettings settings;
            try
            {
                settings = WebDeviceSettings.Parse(args);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: WebDevice [--kind cpco1|cpco2|pgdx] [--host 127.0.0.1] [--port 8080] [--name NAME] [--no-announce] [--user U] [--password P] [--realm R] [--oem-id GUID] [--machine-code C] [--project-guid GUID] [--project-version V] [--uuid HEX] [--var NAME=REGISTER[:TYPE[:MIN:MAX]]]... [--alarm NAME] [--read-only NAME]");
                return 2;
            }

            using (var server = new WebDeviceServer(settings))
            using (var stop = new ManualResetEventSlim())
            {
                server.Start();
                Console.WriteLine($"{settings.Kind} web device stand-in '{settings.Name}' on http://{settings.Host}:{server.Port}/ ({WebDeviceServer.ServiceType(settings.Kind)})");

                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                if (!Console.IsInputRedirected)
                    new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();

                stop.Wait();
            }

            return 0;
        }
    }
}
