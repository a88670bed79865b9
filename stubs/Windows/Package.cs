// Stand-in for Windows.ApplicationModel.Package (the program's own version) and
// Windows.Management.Deployment.PackageManager: UpdatePackageAsync downloads the package into the
// app-data folder's "updates" folder and logs it; it installs and replaces nothing.
using Microsoft.Maui.Storage;
using Serilog;

namespace Windows.ApplicationModel
{
	public struct PackageVersion { public ushort Major, Minor, Build, Revision; }
	public class PackageId
	{
		public PackageVersion Version
		{
			get
			{
				var v = Microsoft.Maui.WindowsStandIn.ProgramVersion;
				return new PackageVersion { Major = (ushort)v.Major, Minor = (ushort)v.Minor, Build = (ushort)Math.Max(v.Build, 0), Revision = (ushort)Math.Max(v.Revision, 0) };
			}
		}
	}
	public class Package
	{
		public static Package Current { get; } = new();
		public PackageId Id { get; } = new();
	}
}

namespace Windows.Management.Deployment
{
	[Flags] public enum DeploymentOptions { None = 0, ForceApplicationShutdown = 1 }

	public class PackageManager
	{
		static readonly HttpClient http = new();

		public async Task UpdatePackageAsync(Uri packageUri, IEnumerable<Uri>? dependencyPackageUris, DeploymentOptions options)
		{
			var folder = Directory.CreateDirectory(Path.Combine(FileSystem.Current.AppDataDirectory, "updates")).FullName;
			var path = Path.Combine(folder, Uri.UnescapeDataString(packageUri.Segments[^1].TrimEnd('/')) is { Length: > 0 } name ? name : "package");
			using (var response = await http.GetAsync(packageUri, HttpCompletionOption.ResponseHeadersRead))
			{
				response.EnsureSuccessStatusCode();
				await using var file = File.Create(path);
				await response.Content.CopyToAsync(file);
			}
			Log.Information("Package update downloaded from {PackageUri} to {PackagePath} (options {Options}); the stand-in package manager installs nothing.", packageUri, path, options);
		}
	}
}
