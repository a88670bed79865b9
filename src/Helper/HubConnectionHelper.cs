/*
 * Holds one shared SignalR connection to the portal's display hub and turns hub text messages into
 * device actions carried out through FetchConfigHelperNew. Connect builds the connection once,
 * starts it and blocks until it is up. RegisterDeviceWithHub then sends the device id, and
 * registration runs again after every automatic reconnect. Both the connection and the hub URL are
 * static, so every caller shares them.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System.Threading.Tasks;

namespace BelleFen.DigitalDispalySignage.Helper
{
    public static class HubConnectionHelper
    {
        /// <summary>
        /// True only while a built connection reports Connected, so it is false before Connect and
        /// during reconnect attempts.
        /// </summary>
        public static bool isConnected => connection != null && connection.State == HubConnectionState.Connected;

        public static void Connect()
        {
            if (connection == null)
            {
                connection = new HubConnectionBuilder().WithUrl(hubUrl).WithAutomaticReconnect().Build();
                // Messages are matched exactly and case-sensitively, and any other text is
                // ignored.
                connection.On<string>("ReceiveMessage", (message) =>
                {
                    if (message == "reboot")
                    {
                        FetchConfigHelperNew.ResetReboot();
                        // The reboot state is reset first, then Windows is told to restart with no
                        // delay.
                        System.Diagnostics.Process.Start("shutdown", "/r /t 0");
                    }
                    if (message == "reset")
                    {
                        FetchConfigHelperNew.ResetApp();
                    }
                    if (message == "schedulemodified")
                    {
                        FetchConfigHelperNew.FetchNew();
                        // Cleared after the fresh data is fetched and before LoadSchedule runs.
                        FetchConfigHelperNew.isPresentScheudleBusiness = null;
                        FetchConfigHelperNew.LoadSchedule();

                    }
                    if (message == "settingmodified")
                    {
                        FetchConfigHelperNew.FetchSettings();
                        FetchConfigHelperNew.isPresentScheudleBusiness = null;
                        FetchConfigHelperNew.LoadSchedule();
                    }
                });
            }

            // Wait blocks the caller until the start finishes, and a failed start is thrown as an
            // AggregateException.
            connection.StartAsync().Wait();
            // A reconnect gives a new connection id, so the device registers again on a pool
            // thread.
            connection.Reconnected += (connectionId) => Task.Run(() => FetchConfigHelperNew.RegisterDeviceinHub());
        }

        public static void RegisterDeviceWithHub(string deviceID)
        {
            if (isConnected)
            {
                //Call this method when the device has been successfully connected to the hub.
                connection.InvokeAsync("RegisterConnectionId", deviceID).Wait();

            }
        }

        /// <summary>
        /// Read once when the type is initialised, so later changes to PortalUrl do not change it.
        /// </summary>
        public static string hubUrl= Services.SignageService.PortalUrl + "digitalDisplayHub";
        public static HubConnection connection;
    }
}
