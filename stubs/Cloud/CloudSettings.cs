// Part of the stand-in for the cloud servers: its settings (command line).
using System;
using System.IO;

namespace Cloud
{
    /// <summary>What the stand-in is given.</summary>
    public class CloudSettings
    {
        /// <summary>The port on 127.0.0.1; 0 takes a free one.</summary>
        public int Port { get; set; }

        /// <summary>
        /// The content manager's packages: one folder each, holding packet.json (the fields of the packet list) and the
        /// package's files under files/.
        /// </summary>
        public string PackagesDirectory { get; set; }

        /// <summary>The content manager's extra files (extra_upload stores there, extra_download reads there).</summary>
        public string ExtraDirectory { get; set; }

        /// <summary>Where the authority of the served certificate is written as PEM (for SSL_CERT_FILE).</summary>
        public string AuthorityFile { get; set; }

        /// <summary>The key of the AUTHAPP cookie's HMAC, as the app holds it.</summary>
        public string HmacKey { get; set; } = "HMAC_KEY_PLACEHOLDER";

        /// <summary>How long the AUTHAPP cookie's time stamp stays valid.</summary>
        public TimeSpan CookieLifetime { get; set; } = TimeSpan.FromMinutes(10);

        /// <summary>The seconds a prepared package takes until it can be downloaded.</summary>
        public int PrepareDelay { get; set; }

        /// <summary>The portal's data (users, plants, devices, models, metrics): see Portal.cs.</summary>
        public string PortalFile { get; set; }

        /// <summary>How long a token the portal issues is valid.</summary>
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

        /// <summary>The Red cloud's data (JSON, see RedData); null starts it empty.</summary>
        public string RedFile { get; set; }

        /// <summary>The certificates served; null makes new ones at start.</summary>
        public LoopbackCertificates Certificates { get; set; }

        /// <summary>
        /// Reads the command line: --port N, --packages DIR, --extra DIR, --ca-file PATH, --hmac-key KEY,
        /// --prepare-delay SECONDS, --portal FILE, --red FILE.
        /// </summary>
        public static CloudSettings Parse(string[] args)
        {
            var settings = new CloudSettings();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                string Next()
                {
                    if (i + 1 >= args.Length)
                        throw new ArgumentException($"{arg} needs a value");
                    return args[++i];
                }

                switch (arg)
                {
                    case "--port": settings.Port = int.Parse(Next()); break;
                    case "--packages": settings.PackagesDirectory = Next(); break;
                    case "--extra": settings.ExtraDirectory = Next(); break;
                    case "--ca-file": settings.AuthorityFile = Next(); break;
                    case "--hmac-key": settings.HmacKey = Next(); break;
                    case "--prepare-delay": settings.PrepareDelay = int.Parse(Next()); break;
                    case "--portal": settings.PortalFile = Next(); break;
                    case "--red": settings.RedFile = Next(); break;
                    default: throw new ArgumentException($"unknown setting {arg}");
                }
            }
            if (settings.PackagesDirectory == null || settings.ExtraDirectory == null || settings.AuthorityFile == null)
                throw new ArgumentException("--packages, --extra and --ca-file are required");
            return settings;
        }

        /// <summary>The full path of <paramref name="relative"/> inside <paramref name="root"/>, or null when it leaves it.</summary>
        public static string Inside(string root, string relative)
        {
            string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(fullRoot, (relative ?? "").Replace('\\', '/').TrimStart('/')));
            return full.StartsWith(fullRoot, StringComparison.Ordinal) && full.Length > fullRoot.Length ? full : null;
        }
    }
}
