// Stand-in for the cloud servers the app calls (the content manager; the portal and Red go beside it as their own
// files): one loopback HTTPS server. Each service maps its paths in Start; "/" answers, for the app's internet check.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Cloud
{
    /// <summary>The stand-in's server.</summary>
    public sealed class CloudServer : IAsyncDisposable, IDisposable
    {
        private WebApplication app;

        public CloudServer(CloudSettings settings)
        {
            Settings = settings;
        }

        public CloudSettings Settings { get; }

        /// <summary>The port it listens on, once started.</summary>
        public int Port { get; private set; }

        /// <summary>What the app names as tenant: 127.0.0.1:port.</summary>
        public string Tenant => $"127.0.0.1:{Port}";

        /// <summary>The portal it serves.</summary>
        public Portal Portal { get; private set; }

        /// <summary>The Red cloud it serves.</summary>
        public RedCloud Red { get; private set; }

        /// <summary>Makes the certificates (when not given), writes their authority and starts listening.</summary>
        public async Task StartAsync()
        {
            Settings.Certificates = Settings.Certificates ?? LoopbackCertificates.Create();
            if (Settings.AuthorityFile != null)
                Settings.Certificates.WriteAuthority(Settings.AuthorityFile);

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel =>
                kestrel.Listen(IPAddress.Loopback, Settings.Port, listen => listen.UseHttps(Settings.Certificates.Server)));
            app = builder.Build();

            app.MapGet("/", () => "cloud stand-in");
            new ContentManager(Settings).Map(app);
            Portal = new Portal(Settings);
            Portal.Map(app);
            Red = new RedCloud(Settings);
            Red.Map(app);

            await app.StartAsync();
            Port = new Uri(app.Urls.First()).Port;
        }

        public async ValueTask DisposeAsync()
        {
            if (app != null)
            {
                await app.StopAsync();
                await app.DisposeAsync();
                app = null;
            }
        }

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}
