// Stand-in for the cloud servers: the program. It serves until it is stopped (Ctrl+C).
using System;
using System.Threading;

namespace Cloud
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CloudSettings settings;
            try
            {
                settings = CloudSettings.Parse(args);
            }
            catch (Exception exception) when (exception is ArgumentException || exception is FormatException)
            {
                Console.Error.WriteLine(exception.Message);
                Console.Error.WriteLine("usage: Cloud --packages DIR --extra DIR --ca-file PATH [--port N] [--hmac-key KEY] [--prepare-delay SECONDS] [--portal FILE] [--red FILE]");
                return 2;
            }

            using (var server = new CloudServer(settings))
            using (var stop = new ManualResetEventSlim())
            {
                server.StartAsync().GetAwaiter().GetResult();
                Console.WriteLine($"Cloud stand-in at https://{server.Tenant}/ (authority: {settings.AuthorityFile})");
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling the key press keeps the process alive, so Main leaves the using
                    // blocks, disposing the server, and returns 0.
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
            return 0;
        }
    }
}
