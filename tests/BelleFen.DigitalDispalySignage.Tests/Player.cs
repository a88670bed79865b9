using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using BelleFen.DigitalDispalySignage.Helper;
using BelleFen.DigitalDispalySignage.Services;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelleFen.DigitalDispalySignage.Tests
{
    /// <summary>
    /// What the start gives the player, once for the whole run: the Windows stand-ins, an app-data
    /// folder and the portal stand-in on a loopback port with a copy of its sample data. The tests
    /// share them (the player's helpers are static), so they run one at a time.
    /// </summary>
    static class Player
    {
        public const string SampleKey = "DEMO-KEY-1234";
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        public static readonly string AppData = Directory.CreateTempSubdirectory("signage-appdata-").FullName;
        static readonly string PortalData = Directory.CreateTempSubdirectory("signage-portal-").FullName;
        static string url = "http://127.0.0.1:0";
        public static WebApplication Server;

        [ModuleInitializer]
        internal static void Start()
        {
            // "reboot" runs shutdown: only ever the stand-in.
            Environment.SetEnvironmentVariable("PATH", Stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("SIGNAGE_APPDATA", AppData);
            setenv("SIGNAGE_APPDATA", AppData, 1); // for the kernel32 stand-in, which reads the native environment
            StartPortal();
            Environment.SetEnvironmentVariable("SIGNAGE_PORTAL", url);
            Microsoft.Maui.WindowsStandIn.Install();
        }

        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        public static void StartPortal()
        {
            Server = global::Portal.PortalServer.Create(PortalData, url);
            Server.StartAsync().Wait();
            url = Server.Urls.First() + "/";
        }

        /// <summary>
        /// Empty player folders and the portal's sample data.
        /// </summary>
        static void Fresh()
        {
            DirectoryHelper.DeleteDirectoriesForApp();
            DirectoryHelper.CreateRequiredDirectoriesforApp();
            var sample = Path.Combine(Stubs, "Portal", "data");
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(PortalData, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            FetchConfigHelperNew.isPresentScheudleBusiness = null;
        }

        /// <summary>
        /// No registration files, and nothing kept of an earlier registration: as at a first start.
        /// </summary>
        public static void Unregistered()
        {
            Fresh();
            File.Delete(Path.Combine(AppData, "registration.txt"));
            File.Delete(Path.Combine(AppData, "uuid.txt"));
            typeof(RegistrationHelper).GetField("RegistrationKey", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
            typeof(RegistrationHelper).GetField("UUID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(FetchConfigHelperNew).GetField("uuid", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        }

        /// <summary>
        /// A device registered with the portal (the one uuid of this run), with empty folders.
        /// </summary>
        public static string Registered()
        {
            Fresh();
            var uuidFile = Path.Combine(AppData, "uuid.txt");
            var uuid = File.Exists(uuidFile) ? File.ReadAllText(uuidFile) : Guid.NewGuid().ToString();
            using var reply = new SignageService().Register(SampleKey, uuid, "WinUI", "1.0.0.0");
            Assert.Equal("success", JsonNode.Parse(reply)["status"].ToString());
            File.WriteAllText(Path.Combine(AppData, "registration.txt"), SampleKey);
            File.WriteAllText(uuidFile, uuid);
            return uuid;
        }

        public static string PathOf(string file) => Path.Combine(AppData, file);

        public static T Read<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(PathOf(file)));

        /// <summary>
        /// Changes a file of the portal's data, which it re-reads on each request.
        /// </summary>
        public static void Edit(string file, Action<JsonNode> change)
        {
            var node = JsonNode.Parse(File.ReadAllText(Path.Combine(PortalData, file)));
            change(node);
            File.WriteAllText(Path.Combine(PortalData, file), node.ToJsonString());
        }

        public static JsonArray Devices() => new HttpClient().GetFromJsonAsync<JsonArray>(url + "admin/devices").Result;

        public static void Send(string uuid, string message) =>
            new HttpClient().PostAsync($"{url}admin/send?uuid={uuid}&message={message}", null).Result.EnsureSuccessStatusCode();

        public static void Until(Func<bool> condition, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            bool Holds() { try { return condition(); } catch (IOException) { return false; } }
            while (!Holds() && DateTime.Now < end) Thread.Sleep(100);
            Assert.True(Holds());
        }

        /// <summary>
        /// Stops a job (the tests start them with Task.Run, off the test's synchronization context, as the
        /// program does); its loop ends by the cancellation it throws.
        /// </summary>
        public static async Task Stop(Func<Task> stop) => await Assert.ThrowsAnyAsync<OperationCanceledException>(stop);
    }
}
