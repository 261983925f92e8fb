// Stands in for the controller device: a TCP server that answers what the app's CommMaster sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Controller
{
    /// <summary>
    /// The stand-in controller: listens on TCP and serves each connection with a <see cref="ControllerLink"/> over one
    /// shared <see cref="ControllerDevice"/>. Tests start it in-process with port 0 (a free loopback port, see <see cref="Port"/>).
    /// </summary>
    public class ControllerServer : IDisposable
    {
        readonly object sync = new object();
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;
        Thread acceptThread;

        /// <summary>The device state: session, memory, options</summary>
        public ControllerDevice Device { get; }

        /// <summary>Port listened on, once started</summary>
        public int Port { get; private set; }

        /// <summary>Host listened on</summary>
        public string Host => Device.Settings.Host;

        public ControllerServer(ControllerSettings settings = null)
        {
            Device = new ControllerDevice(settings ?? new ControllerSettings { Port = 0 });
        }

        /// <summary>Starts listening</summary>
        public void Start()
        {
            lock (sync)
            {
                if (listener != null)
                    return;

                listener = new TcpListener(IPAddress.Parse(Device.Settings.Host), Device.Settings.Port);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;

                acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "Controller accept" };
                acceptThread.Start(listener);
            }
        }

        /// <summary>Stops listening and closes the open connections</summary>
        public void Stop()
        {
            Thread thread;

            lock (sync)
            {
                if (listener == null)
                    return;

                listener.Stop();
                listener = null;
                thread = acceptThread;

                foreach (var client in clients)
                    client.Close();
                clients.Clear();
            }

            thread.Join();
        }

        public void Dispose()
        {
            Stop();
        }

        void AcceptLoop(object state)
        {
            var server = (TcpListener)state;

            while (true)
            {
                TcpClient client;
                try
                {
                    client = server.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;  // stopped
                }

                lock (sync)
                {
                    if (listener != server)
                    {
                        client.Close();
                        return;
                    }
                    clients.Add(client);
                }

                client.NoDelay = true;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "Controller connection" }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                new ControllerLink(Device, client.GetStream()).Run();
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException || e is SocketException || e is InvalidOperationException)
            {
                // connection closed
            }
            finally
            {
                lock (sync)
                    clients.Remove(client);
                client.Close();
            }
        }
    }
}
