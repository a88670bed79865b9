using System.IO;
using System.Net.Http.Json;

namespace BelleFen.DigitalDispalySignage.Services
{
    /// <summary>
    /// The portal's client. Every call answers the reply body as a stream, or null when the portal
    /// can't be reached or answers an error status. The portal's address comes from the
    /// SIGNAGE_PORTAL setting.
    /// </summary>
    public class SignageService : ISignageService
    {
        public static readonly string PortalUrl = Environment.GetEnvironmentVariable("SIGNAGE_PORTAL") ?? "https://portal.signage-hub.example/";
        private static readonly HttpClient client = new HttpClient { BaseAddress = new Uri(PortalUrl) };
        private string mainDir = FileSystem.Current.AppDataDirectory;
        private string registrationKey = string.Empty;
        private string uuid = string.Empty;

        private string DeviceQuery => $"?registrationKey={Uri.EscapeDataString(registrationKey)}&uuid={Uri.EscapeDataString(uuid)}";

        public Stream Register(string registrationKey, string uuId, string osName, string appVersion)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, "api/device/register")
            {
                Content = JsonContent.Create(new { registrationKey, uuId, osName, appVersion })
            });
        }

        public Stream GetComputerConfig() => Send(new HttpRequestMessage(HttpMethod.Get, "api/device/computerconfig" + DeviceQuery));
        public Stream GetCurrentSchedule() => Send(new HttpRequestMessage(HttpMethod.Get, "api/device/currentschedule" + DeviceQuery));
        public Stream GetSchedule() => Send(new HttpRequestMessage(HttpMethod.Get, "api/device/schedules" + DeviceQuery));
        public Stream GetSettings() => Send(new HttpRequestMessage(HttpMethod.Get, "api/device/settings" + DeviceQuery));
        public Stream GetContent(int configId) => Send(new HttpRequestMessage(HttpMethod.Get, $"api/device/content/{configId}" + DeviceQuery));

        public async Task DownLoadFile(string path, string saveToPath)
        {
            using var response = await client.GetAsync(path);
            response.EnsureSuccessStatusCode();
            using var file = File.Create(saveToPath);
            await response.Content.CopyToAsync(file);
        }

        /// <summary>
        /// Reads the key and uuid that registration wrote; the device calls carry them.
        /// </summary>
        public void LoadRegistrationInformation()
        {
            var registrationFilePath = Path.Combine(mainDir, "registration.txt");
            var uuidFilePath = Path.Combine(mainDir, "uuid.txt");
            registrationKey = File.Exists(registrationFilePath) ? File.ReadAllText(registrationFilePath) : string.Empty;
            uuid = File.Exists(uuidFilePath) ? File.ReadAllText(uuidFilePath) : string.Empty;
        }

        public void ResetReboot() => Send(new HttpRequestMessage(HttpMethod.Post, "api/device/resetreboot" + DeviceQuery))?.Dispose();

        public Task<Stream> GetUpdates() => Task.Run(() => Send(new HttpRequestMessage(HttpMethod.Get, "api/updates" + DeviceQuery)));

        private static Stream Send(HttpRequestMessage request)
        {
            try
            {
                var response = client.Send(request);
                return response.IsSuccessStatusCode ? response.Content.ReadAsStream() : null;
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }
    }
}
