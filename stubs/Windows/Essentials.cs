// Stand-in for the Windows implementations of MAUI Essentials (FileSystem, Connectivity, DeviceInfo,
// AppInfo) and of MAUI's dispatcher. WindowsStandIn.Install() puts them in place through the internal
// static SetCurrent methods (and DispatcherProvider.SetCurrent); Application.Start calls it, tests call it
// before touching code that reads FileSystem.Current.
using System.Net.NetworkInformation;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui
{
	public static class WindowsStandIn
	{
		static bool installed;

		public static void Install()
		{
			lock (typeof(WindowsStandIn))
			{
				if (installed) return;
				Set(typeof(FileSystem), new StandInFileSystem());
				Set(typeof(Connectivity), new StandInConnectivity());
				Set(typeof(DeviceInfo), new StandInDeviceInfo());
				Set(typeof(AppInfo), new StandInAppInfo());
				DispatcherProvider.SetCurrent(new StandInDispatcher());
				installed = true;
			}
		}

		static void Set(Type essential, object implementation) =>
			essential.GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);

		internal static Version ProgramVersion => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);
	}

	// AppDataDirectory: $SIGNAGE_APPDATA, or a folder under the user's local application data; created if missing.
	class StandInFileSystem : IFileSystem
	{
		public string AppDataDirectory => Directory.CreateDirectory(Environment.GetEnvironmentVariable("SIGNAGE_APPDATA") is { Length: > 0 } dir ? dir
			: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BelleFen.DigitalDispalySignage")).FullName;
		public string CacheDirectory => Directory.CreateDirectory(AppDataDirectory.TrimEnd(Path.DirectorySeparatorChar) + "-cache").FullName;
		public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
		public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
	}

	// Internet while a non-loopback network interface is up; ConnectivityChanged when that changes.
	class StandInConnectivity : IConnectivity
	{
		NetworkAccess last;
		public StandInConnectivity()
		{
			last = NetworkAccess;
			NetworkChange.NetworkAddressChanged += (_, _) => Check();
			NetworkChange.NetworkAvailabilityChanged += (_, _) => Check();
		}
		static IEnumerable<NetworkInterface> Up => NetworkInterface.GetAllNetworkInterfaces()
			.Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
		public NetworkAccess NetworkAccess => Up.Any() ? NetworkAccess.Internet : NetworkAccess.None;
		public IEnumerable<ConnectionProfile> ConnectionProfiles => Up.Select(n => n.NetworkInterfaceType switch
		{
			NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT => ConnectionProfile.Ethernet,
			NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
			_ => ConnectionProfile.Unknown
		}).Distinct().ToList();
		public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
		void Check()
		{
			var now = NetworkAccess;
			if (now == last) return;
			last = now;
			ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(now, ConnectionProfiles));
		}
	}

	class StandInDeviceInfo : IDeviceInfo
	{
		public string Model => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
		public string Manufacturer => "Unknown";
		public string Name => Environment.MachineName;
		public string VersionString => Version.ToString();
		public Version Version => Environment.OSVersion.Version;
		public DevicePlatform Platform => DevicePlatform.WinUI;
		public DeviceIdiom Idiom => DeviceIdiom.Desktop;
		public DeviceType DeviceType => DeviceType.Physical;
	}

	// The program's own (entry assembly's) name and version.
	class StandInAppInfo : IAppInfo
	{
		public string PackageName => Assembly.GetEntryAssembly()?.GetName().Name ?? "";
		public string Name => PackageName;
		public string VersionString => Version.ToString();
		public Version Version => WindowsStandIn.ProgramVersion;
		public string BuildString => Version.Build.ToString();
		public void ShowSettingsUI() { }
		public AppTheme RequestedTheme => AppTheme.Light;
		public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
		public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
	}

	// One dispatcher for every thread: actions run at once on the calling thread, delayed ones and timers on the thread pool.
	class StandInDispatcher : IDispatcherProvider, IDispatcher
	{
		public IDispatcher GetForCurrentThread() => this;
		public bool IsDispatchRequired => false;
		public bool Dispatch(Action action) { action(); return true; }
		public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => action()); return true; }
		public IDispatcherTimer CreateTimer() => new Timer();

		class Timer : IDispatcherTimer
		{
			System.Threading.Timer? timer;
			public TimeSpan Interval { get; set; }
			public bool IsRepeating { get; set; } = true;
			public bool IsRunning => timer != null;
			public event EventHandler? Tick;
			public void Start()
			{
				Stop();
				timer = new System.Threading.Timer(_ => { if (!IsRepeating) Stop(); Tick?.Invoke(this, EventArgs.Empty); }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
			}
			public void Stop() { timer?.Dispose(); timer = null; }
		}
	}
}
