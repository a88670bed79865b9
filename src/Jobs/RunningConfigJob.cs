/*
 * On each timer tick, reads dayconfig/schedule.json and decides whether the schedule applies
 * today. On a scheduled day it copies config/screens.json into runningconfig, overwriting any
 * earlier copy. On other days it deletes runningconfig/screens.json, so that file follows the
 * schedule. A failed copy or delete is retried once after a short blocking pause. Any other
 * exception ends that tick and the next tick runs normally.
 */
using BelleFen.DigitalDispalySignage.Models;
using Serilog;
using System.Text.Json;

namespace BelleFen.DigitalDispalySignage.Jobs
{
    public class RunningConfigJob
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

        public RunningConfigJob(TimeSpan interval)
        {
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

            while (await _timer.WaitForNextTickAsync(_cancellationTokenSource.Token))
            {
                try
                {
                    // DayOfWeek.ToString gives the English enum name, such as "Wednesday",
                    // whatever the current culture is. It is lowercased below to match the switch
                    // labels.
                    string currentDay = DateTime.Now.DayOfWeek.ToString();
                    string scheduleFilePath = Path.Combine(dayConfigFolder, "schedule.json");
                    // When there is no schedule file the tick does nothing, and runningconfig
                    // keeps whatever it already holds.
                    if (File.Exists(scheduleFilePath))
                    {
                        using (FileStream openStream = File.OpenRead(scheduleFilePath))
                        {
                            // Deserialize is called without options, so JSON property names must
                            // match the Schedule property names exactly, including case.
                            var schedule = JsonSerializer.Deserialize<Schedule>(openStream);
                            // Get Matching shedule for day
                            bool isScheduledToday = false;
                            // A schedule marked as default applies every day and overrides the
                            // weekday flags. A null IsDefault falls through to the weekday check.
                            if (schedule.IsDefault != null && schedule.IsDefault == true)
                            {
                                isScheduledToday = true;
                            }
                            else
                            {
                                // Example: on a Wednesday, "Wednesday" becomes "wednesday" and
                                // IsWednesdayRepeat decides the result. A null flag counts as
                                // false because of the ?? operator.
                                switch (currentDay.ToLower())
                                {
                                    case "sunday":
                                        isScheduledToday = schedule?.IsSundayRepeat ?? false;
                                        break;
                                    case "monday":
                                        isScheduledToday = schedule?.IsMondayRepeat ?? false;
                                        break;
                                    case "tuesday":
                                        isScheduledToday = schedule?.IsTuesdayRepeat ?? false;
                                        break;
                                    case "wednesday":
                                        isScheduledToday = schedule?.IsWednesdayRepeat ?? false;
                                        break;
                                    case "thursday":
                                        isScheduledToday = schedule?.IsThursdayRepeat ?? false;
                                        break;
                                    case "friday":
                                        isScheduledToday = schedule?.IsFridayRepeat ?? false;
                                        break;
                                    case "saturday":
                                        isScheduledToday = schedule?.IsSaturdayRepeat ?? false;
                                        break;
                                }
                            }
                            
                            if (isScheduledToday)
                            {
                                
                                // Check Screen configuration
                                string screensFile = "screens.json";
                                string screensFilePath = Path.Combine(configFolder, screensFile);
                                // If config/screens.json is missing on a scheduled day, nothing is
                                // copied and any earlier running copy stays.
                                if (File.Exists(screensFilePath))
                                {
                                    try
                                    {
                                        // The overwrite argument is true, so a copy from an
                                        // earlier tick is replaced. The continue jumps to the next
                                        // tick, and the using block still closes the schedule
                                        // stream.
                                        File.Copy(screensFilePath, Path.Combine(runningconfigFolder, "screens.json"), true);
                                        continue;
                                    }
                                    catch
                                    {
                                        // The retry blocks the thread for 2000 ms and then tries
                                        // once more. If the second copy also fails, the exception
                                        // reaches the outer catch and the tick ends.
                                        Task.Delay(2000).Wait();
                                        File.Copy(screensFilePath, Path.Combine(runningconfigFolder, "screens.json"), true);
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // On a day outside the schedule, the running copy is removed so
                                // the next check finds no screens file.
                                var screensFile = Path.Combine(runningconfigFolder, "screens.json");
                                if (File.Exists(screensFile))
                                {
                                    try
                                    {
                                        File.Delete(screensFile);
                                        continue;
                                    }
                                    catch
                                    {
                                        // The delete gets the same single retry after a pause as
                                        // the copy above. If it fails again, the file stays until
                                        // a later tick succeeds.
                                        Task.Delay(2000).Wait();
                                        File.Delete(screensFile);
                                        continue;
                                    }
                                }
                            }


                            continue;
                        }
                    }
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
