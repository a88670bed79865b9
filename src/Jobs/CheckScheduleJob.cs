/*
 * Drives FetchConfigHelperNew.Fetch from a PeriodicTimer loop. It uses the same lifecycle as the
 * other jobs: Start stores the running task, and StopAsync cancels and awaits it before disposing
 * the token source. An exception from a fetch is caught and discarded so the loop keeps going.
 */
using Microsoft.Maui.Platform;
using BelleFen.DigitalDispalySignage.Helper;
using BelleFen.DigitalDispalySignage.Models;
using BelleFen.DigitalDispalySignage.Services;
using Serilog;
using System.Text.Json;

namespace BelleFen.DigitalDispalySignage.Jobs
{
    public class CheckScheduleJob
    {
        private readonly PeriodicTimer _timer;
        private Task _timerTask; // Add this field to hold a reference to the running task.
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();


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

        ISignageService _signageService;

        public CheckScheduleJob(TimeSpan interval)
        {
            // The interval sets the gap between ticks, for example TimeSpan.FromMinutes(5) gives
            // one fetch every five minutes.
            _timer = new PeriodicTimer(interval);

            // Get folder paths
            dayConfigFolder = Path.Combine(mainDir, dayConfigPath);
            configFolder = Path.Combine(mainDir, configPath);
            runningconfigFolder = Path.Combine(mainDir, runningconfigPath);
        }

        public void Start()
        {
            _timerTask = DoWorkAsync();
        }

        

        private async Task DoWorkAsync()
        {
            // The loop waits for a tick before doing any work, so the first fetch runs one full
            // interval after Start rather than at once.
            while (await _timer.WaitForNextTickAsync(_cancellationTokenSource.Token))
            {
                try
                {
                    FetchConfigHelperNew.Fetch();
                }
                catch (Exception)
                {
                }
                
            }
        }

        public async Task StopAsync()
        {
            // If StopAsync is called before Start there is no task yet, so it returns at once.
            if (_timerTask == null)
                return;

            _cancellationTokenSource.Cancel();
            await _timerTask;
            // The source is disposed only after the loop has finished, so the loop never reads a
            // disposed token.
            _cancellationTokenSource.Dispose();
        }
    }
}
