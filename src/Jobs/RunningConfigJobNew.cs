/*
 * Uses the same timer-driven Start/StopAsync lifecycle as the other jobs. Here each tick hands the
 * schedule work to FetchConfigHelperNew.LoadSchedule instead of handling files itself. Unlike the
 * other jobs, a failing run is logged through Serilog with the exception and its message before
 * the loop waits for the next tick.
 */
using BelleFen.DigitalDispalySignage.Helper;
using BelleFen.DigitalDispalySignage.Models;
using Serilog;
using System.Text.Json;

namespace BelleFen.DigitalDispalySignage.Jobs
{
    public class RunningConfigJobNew
    {
        private readonly PeriodicTimer _timer;
        private Task _timerTask; // Add this field to hold a reference to the running task.
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Field initializers run before the constructor body, so these values are ready when the
        /// constructor combines them into folder paths.
        /// </summary>
        string mainDir = FileSystem.Current.AppDataDirectory;
        string dayConfigPath = "dayconfig";
        string configPath = "config";
        string runningconfigPath = "runningconfig";

        string dayConfigFolder;
        string configFolder;
        string runningconfigFolder;
        JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
        };

        string defaultScreensFileName = "defaultscreens.json";
        string businessScreensFileName = "businessscreens.json";


        public RunningConfigJobNew(TimeSpan interval)
        {
            _timer = new PeriodicTimer(interval);

            // Get folder paths
            dayConfigFolder = Path.Combine(mainDir, dayConfigPath);
            configFolder = Path.Combine(mainDir, configPath);
            runningconfigFolder = Path.Combine(mainDir, runningconfigPath);
        }

        public void Start()
        {
            // The task is kept so StopAsync can cancel it and wait for it to end.
            _timerTask = DoWorkAsync();
        }

        private async Task DoWorkAsync()
        { 
            while (await _timer.WaitForNextTickAsync(_cancellationTokenSource.Token))
            {
                // A failed load is logged so later ticks still run.
                try
                {
                   FetchConfigHelperNew.LoadSchedule();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error occured in RunningConfigJobNew, Exception Message: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Cancelling makes the pending tick wait end, which stops the loop. The source is disposed
        /// only after the loop task has been awaited.
        /// </summary>
        public async Task StopAsync()
        {
            if (_timerTask == null)
                return;

            _cancellationTokenSource.Cancel();
            await _timerTask;
            _cancellationTokenSource.Dispose();
        }
    }
}
