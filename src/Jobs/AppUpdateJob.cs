/*
 * Runs a background loop that calls FetchConfigHelperNew.UpdateLatestVersion on each tick of a
 * periodic timer. Start launches the loop and keeps its task; StopAsync cancels the token, waits
 * for the loop to end and then disposes the token source. An exception from one update run is
 * caught and dropped, so later ticks still run.
 */
using BelleFen.DigitalDispalySignage.Helper;
using BelleFen.DigitalDispalySignage.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;
using System.Security.Cryptography;
using BelleFen.DigitalDispalySignage.Shared;


namespace BelleFen.DigitalDispalySignage.Jobs
{
    public class AppUpdateJob
    {
        private readonly PeriodicTimer _timer;
        private Task _timerTask; // Add this field to hold a reference to the running task.
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        string mainDir = FileSystem.Current.AppDataDirectory;
      

        public AppUpdateJob(TimeSpan interval)
        {
            _timer = new PeriodicTimer(interval);
         
        }

        public void Start()
        {
            // The task is not awaited here; the field keeps it so StopAsync has something to wait
            // on.
            _timerTask = DoWorkAsync();
        }

       

        private async Task DoWorkAsync()
        {
            while (await _timer.WaitForNextTickAsync(_cancellationTokenSource.Token))
            {
                try
                {
                    FetchConfigHelperNew.UpdateLatestVersion();
                }
                catch (Exception)
                {
                }

            }
        }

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
