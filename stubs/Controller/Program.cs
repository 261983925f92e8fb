// Stands in for the controller device: runs ControllerServer from the command line until Enter or Ctrl+C.
using System;
using System.Threading;

namespace Controller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ControllerSettings settings;
            try
            {
                settings = ControllerSettings.Parse(args);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: Controller [--host 127.0.0.1] [--port 4122] [--memory-size 65536] [--frame-size 1024] [--max-message 4096] [--compat 1.9.9] [--device-id N] [--node N] [--oem-id GUID] [--file N=path]... [--block CODE.SUB=path]...");
                return 2;
            }

            using (var server = new ControllerServer(settings))
            using (var stop = new ManualResetEventSlim())
            {
                server.Start();
                Console.WriteLine($"controller stand-in listening on {settings.Host}:{server.Port}, session {server.Device.SessionId:X4}");

                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                if (!Console.IsInputRedirected)
                    new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();

                stop.Wait();
            }

            return 0;
        }
    }
}
