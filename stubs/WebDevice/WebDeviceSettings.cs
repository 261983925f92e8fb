// Stands in for the web side of a device: what it serves (kind, identity, variables, credentials), from the command line.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WebDevice
{
    /// <summary>The web API the device serves.</summary>
    public enum WebDeviceKind
    {
        /// <summary>CPCO web, first version: /rest/parameters, no authentication.</summary>
        CpcoV1,
        /// <summary>CPCO web v2: /rest/*.cgi, HTTP digest.</summary>
        CpcoV2,
        /// <summary>PGDX display: /api/*, bearer token.</summary>
        Pgdx,
    }

    /// <summary>A variable of the device, kept in its memory from a register on (16-bit registers, high byte first).</summary>
    public class WebVariable
    {
        public string Name { get; set; }

        public string Description { get; set; } = string.Empty;

        /// <summary>BOOL and INT take one register, REAL two.</summary>
        public string Type { get; set; } = "INT";

        public int Register { get; set; }

        public string Min { get; set; }

        public string Max { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>An alarm: active while its value is not 0.</summary>
        public bool Alarm { get; set; }
    }

    public class WebDeviceSettings
    {
        public WebDeviceKind Kind { get; set; } = WebDeviceKind.CpcoV2;

        public string Host { get; set; } = "127.0.0.1";

        /// <summary>The HTTP port; 0 takes a free one.</summary>
        public int Port { get; set; } = 8080;

        /// <summary>The name it announces (the mDNS instance).</summary>
        public string Name { get; set; } = "WebDevice";

        /// <summary>Whether it announces itself over mDNS.</summary>
        public bool Announce { get; set; } = true;

        public string User { get; set; } = "admin";

        public string Password { get; set; } = "admin";

        public string Realm { get; set; } = "device";

        public int MemorySize { get; set; } = 1024;

        public Guid OemId { get; set; } = new Guid("0e0e0e0e-0000-4000-8000-000000000001");

        public string MachineCode { get; set; } = "M1";

        public Guid ProjectGuid { get; set; } = new Guid("0e0e0e0e-0000-4000-8000-000000000002");

        public string ProjectVersion { get; set; } = "1.0.0";

        public ulong Uuid { get; set; } = 0x00C0FFEE00000002UL;

        public int HWCode { get; set; } = 312;

        public int MachineType { get; set; } = 1;

        public string FirmwareRelease { get; set; } = "1.0";

        public List<WebVariable> Variables { get; } = new List<WebVariable>();

        /// <summary>
        /// --kind cpco1|cpco2|pgdx, --host, --port, --name, --no-announce, --user, --password, --realm, --memory-size,
        /// --oem-id, --machine-code, --project-guid, --project-version, --uuid (hex), --hw-code, --machine-type,
        /// --fw-release, --var NAME=REGISTER[:TYPE[:MIN:MAX]] (repeatable), --alarm NAME, --read-only NAME.
        /// </summary>
        public static WebDeviceSettings Parse(string[] args)
        {
            var settings = new WebDeviceSettings();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
                WebVariable Variable(string name) => settings.Variables.Find(v => v.Name == name) ?? throw new ArgumentException($"no variable {name}");
                switch (args[i])
                {
                    case "--kind":
                        string kind = Next();
                        settings.Kind = kind == "cpco1" ? WebDeviceKind.CpcoV1 : kind == "cpco2" ? WebDeviceKind.CpcoV2 : kind == "pgdx" ? WebDeviceKind.Pgdx : throw new ArgumentException($"unknown kind {kind}");
                        break;
                    case "--host": settings.Host = Next(); break;
                    case "--port": settings.Port = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--name": settings.Name = Next(); break;
                    case "--no-announce": settings.Announce = false; break;
                    case "--user": settings.User = Next(); break;
                    case "--password": settings.Password = Next(); break;
                    case "--realm": settings.Realm = Next(); break;
                    case "--memory-size": settings.MemorySize = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--oem-id": settings.OemId = Guid.Parse(Next()); break;
                    case "--machine-code": settings.MachineCode = Next(); break;
                    case "--project-guid": settings.ProjectGuid = Guid.Parse(Next()); break;
                    case "--project-version": settings.ProjectVersion = Next(); break;
                    case "--uuid": settings.Uuid = ulong.Parse(Next(), NumberStyles.HexNumber, CultureInfo.InvariantCulture); break;
                    case "--hw-code": settings.HWCode = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--machine-type": settings.MachineType = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--fw-release": settings.FirmwareRelease = Next(); break;
                    case "--var":
                        string[] parts = Next().Split('=', 2);
                        string[] layout = parts.Length == 2 ? parts[1].Split(':') : throw new FormatException("--var NAME=REGISTER[:TYPE[:MIN:MAX]]");
                        settings.Variables.Add(new WebVariable
                        {
                            Name = parts[0],
                            Register = int.Parse(layout[0], CultureInfo.InvariantCulture),
                            Type = layout.Length > 1 ? layout[1].ToUpperInvariant() : "INT",
                            Min = layout.Length > 3 ? layout[2] : null,
                            Max = layout.Length > 3 ? layout[3] : null,
                        });
                        break;
                    case "--alarm": Variable(Next()).Alarm = true; break;
                    case "--read-only": Variable(Next()).ReadOnly = true; break;
                    default: throw new ArgumentException($"unknown option {args[i]}");
                }
            }
            return settings;
        }
    }
}
