// Stands in for Tmds.MDns (not served): the browser of DNS-SD services, whose multicast queries and answers go
// through Makaretu.Dns.Multicast. It keeps to the loopback interface, where this machine's devices announce.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Makaretu.Dns;

namespace Tmds.MDns
{
    /// <summary>
    /// Looks for the instances of some service types on the local network: queries them again every few seconds
    /// while it browses and reports each instance once its address, port and TXT records are known.
    /// </summary>
    public class ServiceBrowser
    {
        private const int QUERY_INTERVAL_MS = 2000;

        private readonly object sync = new object();
        private readonly Dictionary<string, ServiceAnnouncement> instances = new Dictionary<string, ServiceAnnouncement>(StringComparer.OrdinalIgnoreCase);
        private MulticastService multicast;
        private ServiceDiscovery discovery;
        private Timer timer;
        private string[] serviceTypes = new string[0];

        /// <summary>An instance was found (once per instance and browse).</summary>
        public event EventHandler<ServiceAnnouncementEventArgs> ServiceAdded;

        /// <summary>Whether the browser runs.</summary>
        public bool IsBrowsing => multicast != null;

        /// <summary>Starts looking for the instances of <paramref name="types"/> (such as "_http._tcp").</summary>
        public void StartBrowse(IEnumerable<string> types)
        {
            StopBrowse();
            lock (sync)
            {
                serviceTypes = types.ToArray();
                instances.Clear();
                multicast = new MulticastService(nics => NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)) { UseIpv6 = false };
                multicast.AnswerReceived += OnAnswer;
                discovery = new ServiceDiscovery(multicast);
                multicast.Start();
                timer = new Timer(_ => Query(), null, 0, QUERY_INTERVAL_MS);
            }
        }

        /// <summary>Stops looking.</summary>
        public void StopBrowse()
        {
            lock (sync)
            {
                timer?.Dispose();
                discovery?.Dispose();
                multicast?.Dispose();
                timer = null;
                discovery = null;
                multicast = null;
            }
        }

        private void Query()
        {
            lock (sync)
            {
                if (discovery == null)
                    return;
                foreach (string type in serviceTypes)
                    discovery.QueryServiceInstances(type);
            }
        }

        /// <summary>Gathers the records of each instance of the browsed types; asks for those still missing.</summary>
        private void OnAnswer(object sender, MessageEventArgs e)
        {
            var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
            var found = new List<ServiceAnnouncement>();
            lock (sync)
            {
                if (sender != multicast)
                    return;
                foreach (PTRRecord pointer in records.OfType<PTRRecord>())
                {
                    string type = serviceTypes.FirstOrDefault(t => DomainName.LabelsEqual(pointer.Name.ToString(), t + ".local"));
                    if (type == null || instances.ContainsKey(pointer.DomainName.ToString()))
                        continue;
                    instances[pointer.DomainName.ToString()] = new ServiceAnnouncement { Type = type, Instance = pointer.DomainName.Labels[0] };
                }
                foreach (var pair in instances.Where(i => !i.Value.Reported))
                {
                    ServiceAnnouncement service = pair.Value;
                    SRVRecord target = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name.ToString() == pair.Key);
                    if (target != null)
                    {
                        service.Hostname = target.Target.ToString();
                        service.Port = target.Port;
                    }
                    TXTRecord txt = records.OfType<TXTRecord>().FirstOrDefault(r => r.Name.ToString() == pair.Key);
                    if (txt != null)
                        service.Txt = txt.Strings.ToList();
                    foreach (AddressRecord address in records.OfType<AddressRecord>().Where(r => service.Hostname != null && r.Name.ToString() == service.Hostname))
                        if (!service.Addresses.Contains(address.Address))
                            service.Addresses.Add(address.Address);
                    if (service.Port != 0 && service.Txt != null && service.Addresses.Count > 0)
                    {
                        service.Reported = true;
                        found.Add(service);
                    }
                    else
                    {
                        multicast.SendQuery(pair.Key, type: DnsType.SRV);
                        multicast.SendQuery(pair.Key, type: DnsType.TXT);
                        if (service.Hostname != null)
                            multicast.SendQuery(service.Hostname, type: DnsType.A);
                    }
                }
            }
            foreach (ServiceAnnouncement service in found)
                ServiceAdded?.Invoke(this, new ServiceAnnouncementEventArgs(service));
        }
    }

    /// <summary>A service instance found: where it listens and its TXT records ("key=value").</summary>
    public class ServiceAnnouncement
    {
        /// <summary>The instance name (the device's name).</summary>
        public string Instance { get; internal set; }

        /// <summary>The service type browsed, such as "_http._tcp".</summary>
        public string Type { get; internal set; }

        internal string Hostname { get; set; }

        public IList<IPAddress> Addresses { get; } = new List<IPAddress>();

        public ushort Port { get; internal set; }

        public IList<string> Txt { get; internal set; }

        internal bool Reported { get; set; }
    }

    public class ServiceAnnouncementEventArgs : EventArgs
    {
        public ServiceAnnouncementEventArgs(ServiceAnnouncement announcement) => Announcement = announcement;

        public ServiceAnnouncement Announcement { get; }
    }
}
