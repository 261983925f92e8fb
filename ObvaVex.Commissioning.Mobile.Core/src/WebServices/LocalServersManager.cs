using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ObvaVex.Components.Entities;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise;
using ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI;
using ObvaVex.Commissioning.Mobile.WebServices.Contracts;

namespace ObvaVex.Commissioning.Mobile.WebServices
{
	/// <summary>
	/// Launches an HTTP server in a separate thread which listens to the loopback
	/// address and serves requests for file resources.
	/// </summary>
	public class LocalServersManager : DisposableEntity
	{
		public event EventHandler ListenStart;

		protected void NotifyListenStart()
			=> ListenStart?.Invoke(this, EventArgs.Empty);

		public event EventHandler ListenStop;

		protected void NotifyListenStop()
			=> ListenStop?.Invoke(this, EventArgs.Empty);

		/// <summary>
		/// Directory to serve files from.
		/// </summary>
		public static string FilesRootPath { get; set; }

		/// <summary>
		/// Determine if the server is listening
		/// </summary>
		public bool IsActive { get; private set; }

		private IList<IRequestManager> RegisteredRequestManager { get; }

		private HttpListener Listener { get; }

		private static string localIpAddress = null;

		public static string LocalIpAddress
		{
			get
			{
				return localIpAddress ?? (localIpAddress = GetLocalIpAddress());
			}
		}

		private static int currentPort = -1;
		private const int MAX_START_ATTEMPTS = 10;

		public static int CurrentPort
		{
			get
			{
				if (currentPort != -1) return currentPort;
				return currentPort = GetLocalFreePort();
			}
		}

		public LocalServersManager()
		{
			// Create a listener.
			RegisteredRequestManager = new List<IRequestManager>();
			Listener = new HttpListener
			{ AuthenticationSchemes = AuthenticationSchemes.None, IgnoreWriteExceptions = true };
			Listener.Prefixes.Add(GetBaseUri().ToString());
		}

		/// IANA Local Port Assignments : https://tools.ietf.org/html/rfc6335

		private static string GetLocalIpAddress()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			try
			{
				listener.Start();
				return ((IPEndPoint)listener.LocalEndpoint).Address.ToString();
			}
			finally
			{
				listener.Stop();
			}
		}
		private static int GetLocalFreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			try
			{
				listener.Start();
				return ((IPEndPoint)listener.LocalEndpoint).Port;
			}
			finally
			{
				listener.Stop();
			}
		}

		/// <summary>
		/// Sends response data to the client on the specified context (if the file,
		/// or equivalent, exists).
		/// </summary>
		/// <param name="ctx">A context from the listener.</param>
		/// <returns>True if the file was found and served, false otherwise.</returns>
		private bool TryServeFile(HttpListenerContext ctx)
		{
			var fileName = FilesRootPath + ctx.Request.Url.AbsolutePath;
			if (!File.Exists(fileName)) return false;
			using (var stream = new FileStream(fileName, FileMode.Open))
			{
				if (stream.Length > 2)
				{
					// Check the first two bytes to see if this file is gzip encoded.
					if (stream.ReadByte() == 0x1f && stream.ReadByte() == 0x8b)
					{
						if (!ClientAcceptGzip(ctx.Request))
						{
							// The files are gzip compressed but the client can't manage compressed files
							ctx.Response.StatusCode = (int)HttpStatusCode.NotAcceptable;
							return true;
						}
						// Indicate to client that we are serving a GZIP file.
						ctx.Response.AddHeader("Content-Encoding", "gzip");
					}

					// Rewind stream back to the first byte
					stream.Position = 0;
				}
				// Indicate the total length of the stream in the header.
				ctx.Response.ContentLength64 = stream.Length;

				// Set the mime type in the header based on the URI extension.
				ctx.Response.ContentType = MimeTypes.GetMimeType(ctx.Request.Url.AbsolutePath);

				// Copy the local file stream to the output stream of the response.
				stream.CopyTo(ctx.Response.OutputStream);
			}
			return true;
		}

		private bool ClientAcceptGzip(HttpListenerRequest request)
		{
			//Check if gzip is in the accepted header encoding request
			string acceptedEncoding = request.Headers["Accept-Encoding"];
			if (acceptedEncoding != null && acceptedEncoding.Contains("gzip")) return true;
			//else check in the user agent request (for android devices)
			//leave empty here, seems that android can handle gzip compressed files
			return false;
		}

		/// <summary>
		/// Gets the base URI of the server.
		/// </summary>
		/// <returns>The base URI.</returns>
		public static Uri GetBaseUri()
		{
			// Create a URI builder for the server
			UriBuilder builder = new UriBuilder()
			{
				Scheme = Uri.UriSchemeHttp,
				Host = LocalIpAddress,
				Port = CurrentPort,
				Path = "/"
			};
			return builder.Uri;
		}

		/// <summary>
		/// Starts listening for requests. Listening will continue until
		/// the instance is disposed.
		/// </summary>
		public void StartListen()
		{
			if (IsActive) return;
			RegisterRequestManagers(ObvaVex.IoC.Instance.Resolve<AtviseRequestManager>());
			RegisterRequestManagers(ObvaVex.IoC.Instance.Resolve<PriberoCGIRequestManager>());

			// A port taken meanwhile is left for another free one; a failure that lasts reaches the caller.
			int attempts = 0;
			while (!IsActive)
			{
				try
				{
					Listener.Start();
					IsActive = true;
				}
				catch (Exception) when (++attempts < MAX_START_ATTEMPTS)
				{
					localIpAddress = null;
					currentPort = -1;
					Listener.Prefixes.Clear();
					Listener.Prefixes.Add(GetBaseUri().ToString());
				}
			}
			Listener.BeginGetContext(new AsyncCallback(ListenerCallback), Listener);
			NotifyListenStart();
		}

		/// <summary>
		/// Stop listening for requests.
		/// </summary>
		public void StopListen()
		{
			if (IsActive)
			{
				ClearRequestManagers();
				IsActive = false;
				Listener.Stop();
				NotifyListenStop();
			}
		}

		public void RegisterRequestManagers(IRequestManager requestManager)
		{
			if (!RegisteredRequestManager.Contains(requestManager))
				RegisteredRequestManager.Add(requestManager);
		}

		public void UnRegisterRequestManagers(IRequestManager requestManager)
		{
			if (RegisteredRequestManager.Contains(requestManager))
				RegisteredRequestManager.Remove(requestManager);
		}

		public void ClearRequestManagers()
		{
			RegisteredRequestManager?.Clear();
		}

		public void ListenerCallback(IAsyncResult result)
		{
			if (!IsActive) return;
			try
			{
				HttpListenerContext context = Listener.EndGetContext(result);
				try
				{
					//Don't use persistent connection
					context.Response.KeepAlive = false;

					bool isRequestManage = false;
					foreach (var requestManager in RegisteredRequestManager)
					{
						if (requestManager.ManageRequest(context))
						{
							isRequestManage = true;
							break;
						}
					}
					//not manager response sent
					if (!isRequestManage)
						if (TryServeFile(context))
							context.Response.Close();
						else
							context.Response.StatusCode = (int)HttpStatusCode.NotFound;
				}
				finally
				{
					context?.Response?.OutputStream?.Close();
					context?.Response?.Close();
				}
			}
			finally
			{
				if (IsActive) Listener.BeginGetContext(new AsyncCallback(ListenerCallback), Listener);
			}
		}
	}
}
