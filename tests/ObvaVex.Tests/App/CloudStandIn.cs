using System;
using System.IO;
using System.Runtime.InteropServices;
using Cloud;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Services;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// stubs/Cloud in this process, on temporary folders, with the app's internet check pointed at it
    /// (OBVAVEX_INTERNET_HOSTS) while it runs. Its certificate authority is trusted through SSL_CERT_FILE: the file it
    /// names when nothing is there yet (.ci/run names one), else a temporary one named in the native environment, before
    /// the first TLS call.
    /// </summary>
    public sealed class CloudStandIn : IDisposable
    {
        private static readonly Lazy<LoopbackCertificates> certificates = new Lazy<LoopbackCertificates>(Trust);
        private readonly string previousHosts = Environment.GetEnvironmentVariable(DefaultPlatformService.InternetHostsVariable);

        public CloudStandIn()
        {
            Server = new CloudServer(new CloudSettings
            {
                PackagesDirectory = Path.Combine(Root, "packages"),
                ExtraDirectory = Path.Combine(Root, "extra"),
                Certificates = certificates.Value,
            });
            Server.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable(DefaultPlatformService.InternetHostsVariable, $"https://{Server.Tenant}/");
        }

        /// <summary>The stand-in's folders: packages/ and extra/.</summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "obvavex-cloud-" + Path.GetRandomFileName());

        public CloudServer Server { get; }

        /// <summary>Makes the started app's public tenant (the INI's [WELSALIA] PublicTenant) the stand-in.</summary>
        public void PointApp() =>
            File.WriteAllText(WorkspacePathsProvider.ApplicationSettingsPath, $"[WELSALIA]\nPublicTenant={Server.Tenant}\n");

        /// <summary>Adds a package to the content manager: its packet.json and its files (path, content).</summary>
        public void AddPackage(string name, string packetJson, params (string path, string content)[] files)
        {
            string folder = Path.Combine(Root, "packages", name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "packet.json"), packetJson);
            foreach (var (path, content) in files)
                WriteFile(Path.Combine(folder, "files", path), content);
        }

        /// <summary>The path of an extra file of the content manager.</summary>
        public string Extra(string path) => Path.Combine(Root, "extra", path);

        /// <summary>Writes a file, with its folder.</summary>
        public static void WriteFile(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        public void Dispose()
        {
            Server.Dispose();
            Environment.SetEnvironmentVariable(DefaultPlatformService.InternetHostsVariable, previousHosts);
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }

        private static LoopbackCertificates Trust()
        {
            LoopbackCertificates made = LoopbackCertificates.Create();
            string file = Environment.GetEnvironmentVariable("SSL_CERT_FILE");
            if (string.IsNullOrEmpty(file) || File.Exists(file))
            {
                // .NET reads the variable from the native environment, where Environment.SetEnvironmentVariable does not write.
                file = Path.Combine(Path.GetTempPath(), "obvavex-cloud-ca-" + Path.GetRandomFileName() + ".pem");
                Environment.SetEnvironmentVariable("SSL_CERT_FILE", file);
                setenv("SSL_CERT_FILE", file, 1);
            }
            made.WriteAuthority(file);
            return made;
        }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);
    }
}
