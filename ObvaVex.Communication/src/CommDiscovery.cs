/*
 * Finds devices on the local network by broadcasting the ASCII probe "Oi" over UDP to port 61131
 * from each IPv4 address of every interface that is up. It then collects replies for a few
 * seconds. Each reply that starts with "ST1" is parsed by DeviceInfo.FromString and tagged with
 * the sender's address and port. Results are reduced to one per device Id. Any exception is
 * logged, and the replies gathered before it are still returned.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace ObvaVex.Communication
{
    public static class CommDiscovery
    {
        private const int PORT = 61131;

        public class DeviceInfo
        {
            public string IPAddress;
            public int TCPPort;
            public string Name;
            public string Id;

            /// <summary>
            /// Splits on ':'. A segment starting with '(' becomes the Id with its parentheses
            /// trimmed, any other segment becomes the Name, and a later segment overwrites an
            /// earlier one. For "Pump:(A7)" this gives Name "Pump" and Id "A7"; if either part is
            /// missing the result is null.
            /// </summary>
            public static DeviceInfo FromString(string response)
            {
                DeviceInfo conn = new DeviceInfo();

                var spl = response.Split(':');
                foreach (var s in spl)
                {
                    if (s.StartsWith("("))
                    {
                        conn.Id = s.Trim('(' , ')');
                    }
                    else
                    {
                        conn.Name = s;
                    }
                }

                if (string.IsNullOrEmpty(conn.Name) || string.IsNullOrEmpty(conn.Id)) return null;

                return conn;
            }
        }

        public static DeviceInfo[] Discovery(int secs = 2)
        {
            var connections = new System.Collections.Generic.List<DeviceInfo> ();
            var sockets = new System.Collections.Generic.List<Socket>();

            try
            {
                #region intros
                var ifaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface item in ifaces)
                {
                    if (item.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties adapterProperties = item.GetIPProperties();

                        foreach (var unicastIPAddressInformation in adapterProperties.UnicastAddresses)
                        {
                            if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // Opens one socket per local IPv4 address, so each probe leaves
                                // through that address and the replies to it arrive on its own
                                // socket.
                                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                                sockets.Add(socket);
                                var endPoint = new IPEndPoint(IPAddress.Broadcast, PORT);
                                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, true);
                                // Bound to port 61132 on the local address; if that port is
                                // already taken there, Bind throws and discovery ends through the
                                // catch below.
                                socket.Bind(new IPEndPoint(unicastIPAddressInformation.Address, PORT + 1));

                                var buffer = Encoding.ASCII.GetBytes("Oi");
                                socket.SendTo(buffer, endPoint);
                            }
                        }
                    }
                }

                // Replies are polled, not awaited: the loop spins over every socket until secs
                // seconds pass, reading only from those with data waiting.
                var before = DateTime.Now;

                while (DateTime.Now.Subtract(before).TotalSeconds < secs)
                {
                    foreach (var socket in sockets)
                    {
                        if (socket.Available > 0)
                        {
                            byte[] Buffer = new byte[1000];
                            // ReceiveFrom overwrites ep with the sender's endpoint, which supplies
                            // the device's address and port below.
                            EndPoint ep = new IPEndPoint(IPAddress.Any, PORT);
                            int res = socket.ReceiveFrom(Buffer, ref ep); //FAZ O RECEIVE
                            var ipEndPoint = ep as IPEndPoint;
                            if (ipEndPoint != null)
                            {
                                string saida = Encoding.ASCII.GetString(Buffer, 0, res);
                                if (saida.StartsWith("ST1"))
                                {
                                    saida = saida.Substring("ST1".Length);
                                    var info = DeviceInfo.FromString(saida);
                                    if (info != null)
                                    {
                                        info.IPAddress = ipEndPoint.Address.ToString();
                                        // The port recorded is the UDP source port of the reply.
                                        info.TCPPort = ipEndPoint.Port;

                                        connections.Add(info);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                foreach (var socket in sockets)
                {
                    socket.Close();
                }
            }
            catch (Exception e)
            {
                // Failures are logged through the logger service resolved from IoC instead of
                // being thrown; the finally block closes the sockets either way.
                IoC.Instance.Resolve<ObvaVex.Services.ILoggerService>().Trace("DetectDevices is failed with following error: " + e.Message, null);
            }
            finally
            {
                foreach (var socket in sockets)
                {
                    socket.Close();
                }
            }

            var distinctResults = new System.Collections.Generic.Dictionary<string, DeviceInfo>();
            foreach (var conn in connections)
            {
                // Remove os duplicados
                if (distinctResults.ContainsKey(conn.Id))
                {
                    if ((distinctResults[conn.Id].IPAddress != "127.0.0.1") && 
                        (conn.IPAddress == "127.0.0.1"))
                    {
                        // Substitui qualquer IP pelo IP de localhost
                        distinctResults.Remove(conn.Id);
                        distinctResults.Add(conn.Id, conn);
                    }
                }
                else
                {
                    distinctResults.Add(conn.Id, conn);
                }
            }

            return distinctResults.Values.ToArray();
        }
    }
}
