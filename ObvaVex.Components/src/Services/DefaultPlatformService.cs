using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using ObvaVex.Components.ViewModels;
using ObvaVex.Utils;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Defines a default implementation for <see cref="IPlatformService"/>.
	/// </summary>
	public class DefaultPlatformService : IPlatformService
	{
		/// <summary>
		/// Occurs when the device's ability to connect to the internet changes.
		/// </summary>
		public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

		#region Fields

		private string _verboseDebugKey = "VerboseDebug";
		private bool? currentConnectionState;
		#endregion Fields

		protected void OnConnectionStatusChanged(bool isConnected)
		{
			if (!currentConnectionState.HasValue || currentConnectionState.Value != isConnected)
			{
				currentConnectionState = isConnected;
				ConnectionStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(isConnected));
			}
		}

		public virtual string ApplicationDataDirectory
		{
			get
			{
				string appDataDir = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pribero", AssemblyName);
				DirectoryUtils.CreateSafe(appDataDir);
				return appDataDir;
			}
		}

		public virtual string ApplicationReservedDirectory => ApplicationDataDirectory;

		public virtual string AssemblyName => System.Reflection.Assembly.GetEntryAssembly().GetName().Name;

		public virtual string AssemblyVersion => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version.ToString() ?? "0.0.0.0";

		public virtual string DocumentsDirectory => string.Empty;

		public virtual bool IsVerboseDebugEnabled
		{
			get
			{
				if (IoC.Instance.Resolve<IRegistryService>().TryGetValue(_verboseDebugKey, out bool isEnabled, false))
				{
					return isEnabled;
				}
				else
				{
					return false;
				}
			}

			set
			{
				IoC.Instance.Resolve<IRegistryService>().TrySetValue(_verboseDebugKey, value);
			}
		}

		public virtual PlatformOS CurrentPlatformOS => PlatformOS.Windows;

		public virtual IFileSystem IFileSystem { get; } = new LocalFileSystem();

		private class LocalFileSystem : IFileSystem
		{
			public void DeleteFile(string path)
			{
				if (System.IO.File.Exists(path))
					System.IO.File.Delete(path);
			}
		}

		public virtual void ActivateMainWiew()
		{
		}

		public virtual void ChangeTheme(string themeName)
		{
		}

		public virtual void DisableMainView(bool overrideCursor = true)
		{
		}

		public virtual void EnableMainView()
		{
		}

		/// <summary>
		/// Check if the device is connected to Internet by calling <see cref="TryConnectAsync"/>
		/// </summary>
		/// <param name="timeout">Optional timeout value. The check will fail if the connection takes more time then the timeout</param>
		/// <returns>whether the device is connected to Internet or not</returns>
		public virtual async Task<bool> IsConnectedAsync(int timeout = 5000)
		{
			return await TryConnectAsync(timeout);
		}

		/// <summary>
		/// The environment variable naming the sites the internet check tries, joined by ';': a host (fetched over http)
		/// or a URL. Unset: the two public hosts.
		/// </summary>
		public const string InternetHostsVariable = "OBVAVEX_INTERNET_HOSTS";

		public static async Task<bool> TryConnectAsync(int timeout = 5000)
		{
			var sites = (Environment.GetEnvironmentVariable(InternetHostsVariable) ?? "www.google.com;www.baidu.com")
				.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(site => site.Contains("://") ? site : string.Format("http://{0}", site)).ToArray();

			var cts = new CancellationTokenSource(timeout);
			try
			{

			// Firstly try DNS resolving and return false in case of failure
			var dnsTaskResultSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

			var dnsTasks = new List<Task<bool>>();

			foreach (var site in sites)
			{
				var t = default(Task<bool>);

				async Task<bool> DnsResolveFunc()
				{
					try
					{
						ServicePointManager.DnsRefreshTimeout = 0;
						var dnsResolveEntry = await Dns.GetHostEntryAsync(new Uri(site).DnsSafeHost);
						if (dnsResolveEntry?.AddressList != null && dnsResolveEntry.AddressList.Length > 0)
						{
                            _ = t?.ContinueWith(t1 =>
                                                          {
                                                              if (dnsTaskResultSource?.Task != null && !dnsTaskResultSource.Task.IsCompleted)
                                                              {
                                                                  dnsTaskResultSource.TrySetResult(true);
                                                              }
                                              });
                            return true;
						}

						return false;
					}
					catch
					{
						return false;
					}
				}

				t = Task.Run(DnsResolveFunc, cts.Token);
				dnsTasks.Add(t);
			}

			try
			{
				Task[] tasks = { Task.WhenAll(dnsTasks.ToArray()), dnsTaskResultSource.Task, cts.Token.WaitHandle.ToTask() };
				await Task.WhenAny(tasks);
			}
			catch
			{
				return false;
			}

			var resultValue = false;

			foreach (var t in dnsTasks)
			{
				if (t.IsCompleted && !t.IsCanceled)
				{
					resultValue |= t.Result;
					t.Dispose();
				}
			}

			if (!resultValue)
			{
				return false;
			}

			// Then try connecting to the websites
			var connectionTaskResultSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

			var connectionTasks = new List<Task<bool>>();

			foreach (string site in sites)
			{
				Task<bool> t = null;

				async Task<bool> ConnectionCheckFunc()
				{
					try
					{
						using (var webClient = new WebClient())
						{
							webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);

							using (Stream stream = await webClient.OpenReadTaskAsync(site))
							{
                                _ = t?.ContinueWith(t1 =>
                                                                      {
                                                                          if (connectionTaskResultSource?.Task != null && !connectionTaskResultSource.Task.IsCompleted)
                                                                          {
                                                                              connectionTaskResultSource.TrySetResult(true);
                                                                          }
                                                  });
                                return true;
                            }
						}
					}
					catch
					{
						return false;
					}
				}

				t = Task.Run(ConnectionCheckFunc, cts.Token);

				connectionTasks.Add(t);
			}

			try
			{
				Task[] tasks = { Task.WhenAll(connectionTasks.ToArray()), connectionTaskResultSource.Task, cts.Token.WaitHandle.ToTask() };
				await Task.WhenAny(tasks);
			}
			catch
			{
				return false;
			}

			resultValue = false;

			foreach (var t in connectionTasks)
			{
				if (t.IsCompleted && !t.IsCanceled)
				{
					resultValue |= t.Result;
					t.Dispose();
				}
			}

			return resultValue;
			}
			finally
			{
				// Cancelled first, so the wait registered on its handle by ToTask ends before the handle is released.
				cts.Cancel();
				cts.Dispose();
			}
		}

		/// <summary>
		/// Loads the serialized ViewsLayout and applies it to the current ViewModel
		/// </summary>
		public virtual void LoadViewsLayout(INavigableViewModel viewModel)
		{
		}

		/// <summary>
		/// Opens a file or folder located by the file path.
		/// </summary>
		/// <param name="filePath">The path.</param>
		public virtual bool OpenFilePath(string filePath)
		{
			return true;
		}

		/// <summary>
		/// Resets the Views layout to default values loaded from a file
		/// </summary>
		public virtual bool ResetViewsLayout(INavigableViewModel viewModel)
		{
			return false;
		}

		/// <summary>
		/// Serializes the current ViewsLayout and saves it in the application data
		/// </summary>
		public virtual void SaveViewsLayout(INavigableViewModel viewModel)
		{
		}

		/// <summary>
		/// Start the application same as double clicking the desktop executable.
		/// </summary>
		/// <param name="fileName">optional file name/argument to pass to the executable.</param>
		public virtual void StartApplication(string fileName = null)
		{
		}

		public virtual void SetNativeDarkTheme(ThemeEnum isDarkTheme)
		{
		}

		public virtual void SetDarkTheme(ThemeEnum isDarkTheme)
		{
		}

		public virtual async Task RequestNotificationPermissions()
		{
			await Task.CompletedTask;
		}
	}
}
