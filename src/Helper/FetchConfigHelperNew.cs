/*
 * Keeps the device's signage data in sync with the signage service. It downloads schedules and
 * settings, caches them as JSON under the app data directory, and expands each slideshow into a
 * flat list of screens: it downloads images, exports PowerPoint decks to one PNG per slide and
 * splits sales and listings into pages. FetchNew builds separate business and default screen
 * lists. FetchSettings stores the opening hours that LoadSchedule later reads to copy one of those
 * lists into the running-config folder. All methods share the static folder paths, one service
 * instance, a cached device id and the isPresentScheudleBusiness flag. The class also registers,
 * resets and relaunches the device, and installs package updates.
 */
using Microsoft.Maui.Storage;
using Microsoft.Office.Interop.PowerPoint;
using BelleFen.DigitalDispalySignage.Models;
using BelleFen.DigitalDispalySignage.Services;
using Serilog;
using System.Diagnostics;
using System.Text.Json;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace BelleFen.DigitalDispalySignage.Helper
{
    public static class FetchConfigHelperNew
    {
        /// <summary>
        /// Root for every folder and file path below; the registration and uuid files sit directly
        /// in it, the rest in named subfolders.
        /// </summary>
        private static string mainDir = FileSystem.Current.AppDataDirectory;
        /// <summary>
        /// The dayconfig folder holds fetched schedule and settings JSON. The config folder holds
        /// built screen lists. The content folder holds downloaded or exported media. The
        /// runningconfig folder holds the single screen list copied in by LoadSchedule.
        /// </summary>
        private static string dayConfigPath = "dayconfig";
        private static string configPath = "config";
        private static string contentPath = "content";
        private static string runningConfigPath = "runningconfig";
        /// <summary>
        /// Every service response in this class is deserialized with these camelCase options. Local
        /// JSON files are written and read back with default options, so those files stay
        /// consistent with each other.
        /// </summary>
        private static JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };
        /// <summary>
        /// One service instance is shared by all static methods. Fetch, FetchNew and FetchSettings
        /// each call LoadRegistrationInformation on it before making requests.
        /// </summary>
        private static ISignageService _signageService = new SignageService();
        /// <summary>
        /// Each folder path is fixed once at type initialization from mainDir.
        /// </summary>
        private static string dayConfigFolder = Path.Combine(mainDir, dayConfigPath);
        private static string configFolder = Path.Combine(mainDir, configPath);
        private static string contentFolder = Path.Combine(mainDir, contentPath);
        private static string runningconfigFolder = Path.Combine(mainDir, runningConfigPath);
        private static string screenFileName = "screens.json";        
        private static string businessScreenFileName = "businessscreens.json";
        private static string defaultScreenFileName = "defaultscreens.json";
        /// <summary>
        /// The business and default screen lists are built by FetchNew; targetFileScreens is the
        /// single list built by Fetch.
        /// </summary>
        private static string businessTargetFileScreens = Path.Combine(configFolder, businessScreenFileName);
        private static string defaultTargetFileScreens = Path.Combine(configFolder, defaultScreenFileName);
        private static string targetFileScreens = Path.Combine(configFolder, screenFileName);
        /// <summary>
        /// LoadSchedule overwrites or deletes this file; it always holds a copy of one of the lists
        /// in the config folder.
        /// </summary>
        private static string runningFileScreens = Path.Combine(runningconfigFolder, screenFileName);
        private static string businessscheduleFileName = "businessschedule.json";
        private static string defaultscheduleFileName = "defaultschedule.json";
        private static string schedulesFileName = "schedules.json";
        private static string scheduleFileName = "schedule.json";
        private static string settingsFileName = "settings.json";
        /// <summary>
        /// Starts as null, is set to true after the business list is copied and to false after the
        /// default list is copied. LoadSchedule compares it with the wanted kind to skip a repeat
        /// copy. Deleting the running file does not reset it.
        /// </summary>
        public static bool? isPresentScheudleBusiness = null;
        /// <summary>
        /// Both files live in mainDir itself and are removed by UnRegisterDevice.
        /// </summary>
        private static string registrationFileName = "registration.txt";
        private static string uuidFileName = "uuid.txt";
        /// <summary>
        /// Filled from uuid.txt the first time RegisterDeviceinHub finds that file, then reused
        /// without rereading.
        /// </summary>
        private static string uuid = string.Empty;

        /// <summary>
        /// Handles a single current schedule. The service result is compared with schedule.json;
        /// the screen list is then either rebuilt from scratch or patched per slideshow, or both
        /// screen files are deleted when the service reports no schedule.
        /// </summary>
        public static void Fetch()
        {
            try
            {

                // The folders must exist before any of the writes below.
                DirectoryHelper.CreateRequiredDirectoriesforApp();
                var isScheduleUpdated = false;
                List<int> slideShowIds = new List<int>();
                _signageService.LoadRegistrationInformation();

                #region fetch schedule from service

                // The using declaration keeps the stream open until the method ends. A null stream
                // leaves every stored file untouched.
                using var stream = _signageService.GetCurrentSchedule();
                if (stream != null)
                {
                    var currentScheduleResult = JsonSerializer.Deserialize<CurrentScheduleResult>(stream, jsonSerializerOptions);
                    // The status check ignores case, so "Success" and "SUCCESS" are accepted too.
                    if (currentScheduleResult.Status.ToLower() == "success")
                    {
                        var currentschedule = JsonSerializer.Serialize(currentScheduleResult.CurrentSchedule);
                        if (currentScheduleResult.CurrentSchedule != null)
                        {
                            Schedule presentSchedule = null;
                            var scheduleFilePath = Path.Combine(dayConfigFolder, scheduleFileName);
                            if (File.Exists(scheduleFilePath))
                            {
                                using var fs = File.OpenRead(scheduleFilePath);
                                presentSchedule = JsonSerializer.Deserialize<Schedule>(fs);
                            }

                            // A full rebuild happens when there is no stored schedule, the name
                            // differs, the service copy has a newer LastUpdatedDate, or
                            // screens.json is missing. Otherwise only individual slideshows with
                            // newer dates are refreshed.
                            if (presentSchedule == null || presentSchedule.Name.Equals(currentScheduleResult.CurrentSchedule.Name) == false || presentSchedule.LastUpdatedDate < currentScheduleResult.CurrentSchedule.LastUpdatedDate || !File.Exists(targetFileScreens))
                                isScheduleUpdated = true;
                            if (isScheduleUpdated)
                            {
                                // Ids are kept in the order the schedule lists its slideshows,
                                // which sets the order of the screens.
                                slideShowIds = currentScheduleResult?.CurrentSchedule?.SlideShows?.Select(s => s.Id).ToList();
                                try
                                {
                                    // The write is tried once more after two seconds. A second
                                    // failure reaches the outer catch, so the screens are not
                                    // rebuilt on this call.
                                    File.WriteAllText(scheduleFilePath, currentschedule);
                                }
                                catch
                                {
                                    Task.Delay(2000).Wait();
                                    File.WriteAllText(scheduleFilePath, currentschedule);
                                }
                                //Write Screens from SlideShows
                                List<Screen> screens = new List<Screen>();

                                // Distinct fetches a slideshow listed twice only once, keeping
                                // first-appearance order. A schedule with no slideshows leaves the
                                // ids null and writes nothing.
                                var currentSlideShowIds = slideShowIds?.Distinct().ToList();
                                if (currentSlideShowIds != null)
                                {
                                    foreach (var sid in currentSlideShowIds)
                                    {
                                        screens.AddRange(GetScreensBySlideShowId(sid));
                                    }
                                    // screens.json is overwritten with the concatenated screens of
                                    // all listed slideshows.
                                    WriteToFileScreens(screens);
                                }
                            }
                            else
                            {
                                // Same schedule and not newer, so only slideshows whose own
                                // LastUpdatedDate advanced are refetched.
                                CheckAndReloadModifiedSlideShows(currentScheduleResult.CurrentSchedule, presentSchedule);
                            }
                        }
                        else
                        {
                            // With no current schedule, both the built list and its running copy
                            // are removed, so no stale screen list remains on disk.
                            if (File.Exists(targetFileScreens))
                            {
                                try
                                {
                                    File.Delete(targetFileScreens);
                                }
                                catch
                                {
                                    Task.Delay(2000).Wait();
                                    File.Delete(targetFileScreens);
                                }
                            }
                            if (File.Exists(runningFileScreens))
                            {
                                try
                                {
                                    File.Delete(runningFileScreens);
                                }
                                catch
                                {
                                    Task.Delay(2000).Wait();
                                    File.Delete(runningFileScreens);
                                }
                            }
                        }
                    }

                }
                #endregion
            }
            catch (Exception ex)
            {
                // Every exception inside Fetch is logged and swallowed, so callers get no failure
                // signal.
                Log.Error(ex, "Error occured in Fetch Method, Exception Message: " + ex.Message);
            }
        }
        /// <summary>
        /// Handles two schedules at once. The first schedule with IsDefault false is the business
        /// schedule and the first with IsDefault true is the default one. Each is passed to
        /// ReloadSchedule with its own stored copy, and the screen file of a kind the service no
        /// longer returns is deleted.
        /// </summary>
        public static void FetchNew()
        {
            try
            {
                DirectoryHelper.CreateRequiredDirectoriesforApp();
                _signageService.LoadRegistrationInformation();
                #region fetch schedules from service
                using var stream = _signageService.GetSchedule();
                if (stream != null)
                {
                    var scheduleResult = JsonSerializer.Deserialize<ScheduleResult>(stream, jsonSerializerOptions);
                    if (scheduleResult.Status.ToLower() == "success")
                    {
                        var schedulesCurrentConfig = scheduleResult.Schedules;

                        #region Business Schedule
                        var businessSchedule = schedulesCurrentConfig.Where(s => s.IsDefault == false).FirstOrDefault();
                        if (businessSchedule != null)
                        {
                            Schedule presentSchedule = null;
                            var scheduleFilePath = Path.Combine(dayConfigFolder, businessscheduleFileName);
                            if (File.Exists(scheduleFilePath))
                            {
                                using var fs = File.OpenRead(scheduleFilePath);
                                presentSchedule = JsonSerializer.Deserialize<Schedule>(fs);
                            }
                            // ReloadSchedule picks the stored schedule file and the screen file
                            // from the schedule's IsDefault value.
                            ReloadSchedule(presentSchedule, businessSchedule);
                        }
                        else if (File.Exists(businessTargetFileScreens))
                        {
                            // Removing businessscreens.json makes LoadBusinessSchedule clear the
                            // running file instead of copying a stale list.
                            try
                            {
                                File.Delete(businessTargetFileScreens);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "Error occured while deleteing " + businessTargetFileScreens + ". Exception: " + ex.Message);
                                // One retry after two seconds. A second failure goes to the outer
                                // catch, so the default schedule section below is skipped on this
                                // call.
                                Task.Delay(2000).Wait();
                                File.Delete(businessTargetFileScreens);
                            }
                        }

                        #endregion
                        #region Default Schedule
                        // Same handling as the business section, but with the default schedule
                        // file and defaultscreens.json.
                        var defaultSchedule = schedulesCurrentConfig.Where(s => s.IsDefault == true).FirstOrDefault();
                        if (defaultSchedule != null)
                        {
                            Schedule presentSchedule = null;
                            var scheduleFilePath = Path.Combine(dayConfigFolder, defaultscheduleFileName);
                            if (File.Exists(scheduleFilePath))
                            {
                                using var fs = File.OpenRead(scheduleFilePath);
                                presentSchedule = JsonSerializer.Deserialize<Schedule>(fs);
                            }
                            ReloadSchedule(presentSchedule, defaultSchedule);
                        }
                        else if (File.Exists(defaultTargetFileScreens))
                        {
                            try
                            {
                                File.Delete(defaultTargetFileScreens);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "Error occured while deleteing " + defaultTargetFileScreens + ". Exception: " + ex.Message);
                                Task.Delay(2000).Wait();
                                File.Delete(defaultTargetFileScreens);
                            }
                        }
                        #endregion
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // All failures, including a failed retry inside either section, end here and are
                // only logged.
                Log.Error(ex, "Error occured in FetchNew Method, Exception Message: " + ex.Message);
            }
        }
        /// <summary>
        /// Refreshes, inside screens.json, only the slideshows whose LastUpdatedDate is newer than
        /// in the stored schedule. For example, with stored screens [A1,A2,B1,C1] and slideshow B
        /// changed: the index of B is 2, the list becomes [A1,A2,C1] after removal, and the new B
        /// screens are inserted at 2, giving [A1,A2,B1',B2',C1].
        /// </summary>
        private static void CheckAndReloadModifiedSlideShows(Schedule schedule, Schedule presentSchedule)
        {
            List<Screen> screens = null;
            foreach (var slideShow in schedule.SlideShows)
            {

                // The stored slideshow is matched by Id to get its previous LastUpdatedDate.
                var presentslideshowLastUpdatedate = presentSchedule.SlideShows.Where(s => s.Id == slideShow.Id).FirstOrDefault().LastUpdatedDate;
                if (presentslideshowLastUpdatedate < slideShow.LastUpdatedDate)
                {
                    // The file is read only when the first changed slideshow is found, and the
                    // same list is reused for the later ones.
                    if (screens == null)
                    {
                        if (File.Exists(targetFileScreens))
                        {
                            using var fs = File.OpenRead(targetFileScreens);
                            screens = JsonSerializer.Deserialize<List<Screen>>(fs);
                        }
                    }
                    // The index is taken before removal, so it marks where the slideshow's first
                    // screen sat.
                    var screenIndex = screens.FindIndex(s => s.SlideShowId == slideShow.Id);
                    //Delete old images and powerpoint slides
                    var oldFilenames = screens.Where(s => s.SlideShowId == slideShow.Id).Select(s => s.ContentKey);
                    // oldFilenames is a deferred query, and it is fully enumerated here before
                    // RemoveAll runs, so it still sees the old screens.
                    foreach (var filename in oldFilenames)
                    {
                        try
                        {
                            // Blank keys are skipped. File.Exists also skips keys that name no
                            // file, such as video ids.
                            if (!string.IsNullOrWhiteSpace(filename))
                            {
                                var oldfilepath = Path.Combine(contentFolder, filename);
                                if (File.Exists(oldfilepath))
                                {
                                    File.Delete(oldfilepath);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error occured while deleteing " + Path.Combine(contentFolder, filename) + ". Exception: " + ex.Message);
                            // One retry after two seconds; a second failure leaves this method.
                            Task.Delay(2000).Wait();
                            File.Delete(Path.Combine(contentFolder, filename));
                        }
                    }

                    // The old screens must be removed before inserting so the slideshow is not
                    // listed twice.
                    screens.RemoveAll(s => s.SlideShowId == slideShow.Id);
                    var newScreens = GetScreensBySlideShowId(slideShow.Id);
                    screens.InsertRange(screenIndex == -1 ? screens.Count : screenIndex, newScreens);//insert at index, or at the end for a slideshow with no stored screens
                }
            }
            // If no slideshow changed, screens is still null and WriteToFileScreens writes
            // nothing.
            WriteToFileScreens(screens);
        }
        /// <summary>
        /// Same per-slideshow refresh as CheckAndReloadModifiedSlideShows, but it reads and writes
        /// the default or business screen file chosen from the schedule's IsDefault.
        /// </summary>
        private static void CheckAndReloadModifiedSlideShowsNew(Schedule schedule, Schedule presentSchedule)
        {
            List<Screen> screens = null;
            // Only IsDefault true selects the default list; false or null selects the business
            // list.
            var schedulescreenFileName = schedule != null && schedule.IsDefault == true ? defaultTargetFileScreens : businessTargetFileScreens;
            foreach (var slideShow in schedule.SlideShows)
            {

                // The stored slideshow is found by Id to compare its last update date.
                var presentslideshowLastUpdatedate = presentSchedule.SlideShows.Where(s => s.Id == slideShow.Id).FirstOrDefault().LastUpdatedDate;
                if (presentslideshowLastUpdatedate < slideShow.LastUpdatedDate)
                {
                    if (screens == null)
                    {
                        if (File.Exists(schedulescreenFileName))
                        {
                            using var fs = File.OpenRead(schedulescreenFileName);
                            screens = JsonSerializer.Deserialize<List<Screen>>(fs);
                        }
                    }
                    var screenIndex = screens.FindIndex(s => s.SlideShowId == slideShow.Id);
                    //Delete old images and powerpoint slides
                    var oldFilenames = screens.Where(s => s.SlideShowId == slideShow.Id).Select(s => s.ContentKey);
                    foreach (var filename in oldFilenames)
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(filename))
                            {
                                var oldfilepath = Path.Combine(contentFolder, filename);
                                if (File.Exists(oldfilepath))
                                {
                                    File.Delete(oldfilepath);
                                }
                            }
                        }
                        catch
                        {
                            // Unlike the other method, a failed delete here is not logged before
                            // the single retry.
                            Task.Delay(2000).Wait();
                            File.Delete(Path.Combine(contentFolder, filename));
                        }
                    }

                    screens.RemoveAll(s => s.SlideShowId == slideShow.Id);
                    var newScreens = GetScreensBySlideShowId(slideShow.Id);
                    screens.InsertRange(screenIndex == -1 ? screens.Count : screenIndex, newScreens);//insert at index, or at the end for a slideshow with no stored screens
                }
            }
            // When no slideshow changed, screens stays null and no file is written.
            WriteToFileScreensNew(screens, schedulescreenFileName);
        }
        /// <summary>
        /// Writes the single-schedule screens.json. A null list is ignored; a failed write is
        /// retried once after two seconds and a second failure propagates.
        /// </summary>
        private static void WriteToFileScreens(List<Screen> screens)
        {
            if (screens != null)
            {
                var screensStr = JsonSerializer.Serialize(screens);
                try
                {
                    File.WriteAllText(targetFileScreens, screensStr);
                }
                catch
                {
                    Task.Delay(2000).Wait();
                    File.WriteAllText(targetFileScreens, screensStr);
                }
            }
        }
        /// <summary>
        /// Same as WriteToFileScreens but to a caller-chosen path, used for the business and
        /// default lists.
        /// </summary>
        private static void WriteToFileScreensNew(List<Screen> screens, string fileName)
        {
            if (screens != null)
            {
                var screensStr = JsonSerializer.Serialize(screens);
                try
                {
                    File.WriteAllText(fileName, screensStr);
                }
                catch
                {
                    Task.Delay(2000).Wait();
                    File.WriteAllText(fileName, screensStr);
                }
            }
        }
        /// <summary>
        /// Calls the service for one slideshow's content and turns each returned screen into zero
        /// or more playable screens. Video and SalesAndListings screens are added without a file
        /// check. Images are added only if their download left a file, and a PowerPoint deck
        /// becomes one Image screen per exported slide. Other type names add nothing. A null stream
        /// or a non-success status returns an empty list.
        /// </summary>
        private static List<Screen> GetScreensBySlideShowId(int slideShowId)
        {
            var screens = new List<Screen>();
            using var stream = _signageService.GetContent(slideShowId);
            if (stream != null)
            {
                var screenResult = JsonSerializer.Deserialize<ScreenResult>(stream, jsonSerializerOptions);
                if (screenResult.Status.ToLower() == "success")
                {
                    foreach (var response_screen in screenResult.Screens)
                    {
                        // The slideshow id is stamped on each screen so later refreshes can find
                        // and replace them.
                        response_screen.SlideShowId = slideShowId;
                        // Keeps the third '/'-separated segment, so "Content/1234/file.png"
                        // becomes "file.png". The key must have at least three segments.
                        response_screen.ContentKey = response_screen.ContentKey?.Split('/')[2];//Content/1234/file.png
                        // The file name is captured before the video branch can overwrite
                        // ContentKey, so the download check below still uses the file part.
                        var filename = response_screen.ContentKey;
                        //Can have multiple properties in a screen, add them all
                        if (response_screen.TypeName == "Video")
                        {
                            // VideoType 0 and 1 each rename the type and move the matching video
                            // id into ContentKey. Any other value keeps the name "Video". Video
                            // screens are added in every case.
                            if (response_screen.VideoType == 0)
                            {
                                response_screen.TypeName = "Youtube";
                                response_screen.ContentKey = response_screen.ContentId;
                            }
                            if (response_screen.VideoType == 1)
                            {
                                response_screen.TypeName = "Sprout";
                                response_screen.ContentKey = response_screen.SproutVideoId;
                            }
                            screens.Add(response_screen);
                        }
                        if (response_screen.TypeName == "SalesAndListings")
                        {
                            // Listings are properties with a ListDate that are not sold and have
                            // no SaleType. Sales are properties with a SaleDate that are sold or
                            // have a SaleType.
                            List<Property> listings = response_screen?.Properties
                                                                       .Where(p => p.ListDate != null && p.IsSold != true && String.IsNullOrEmpty(p.SaleType))
                                                                       .ToList();
                            // A property with a SaleType and both dates set goes only into sales,
                            // because the listings filter needs an empty SaleType.
                            List<Property> sales = response_screen?.Properties
                                                                       .Where(p => p.SaleDate != null && (p.IsSold == true || !string.IsNullOrEmpty(p.SaleType)))
                                                                       .ToList();

                            // The page count is driven by the longer of the two lists.
                            var totalPageCount = listings?.Count > sales?.Count ? listings.Count : sales?.Count;

                            // PageRowCount is nullable and cast directly, so it must be set for
                            // this screen type.
                            int pageRowCount = (int)response_screen.PageRowCount;
                            int? totalProperties = (totalPageCount + pageRowCount - 1);
                            // This is ceiling division. For example, 7 listings, 3 sales and
                            // PageRowCount 5 give (7+5-1)/5 = 2 pages.
                            int? totalPages = totalProperties / pageRowCount;
                            int? currentPage = 0;

                            // Each page takes up to pageRowCount from each list, so one page can
                            // hold twice that many properties. In the example, page 1 gets 5
                            // listings and 3 sales, and page 2 gets the last 2 listings.
                            while (listings.Any() || sales.Any())
                            {
                                currentPage += 1;
                                // Each page is a new screen. Its display time comes from
                                // PageTimeoutSeconds, and CurrentPage runs from 1 up to
                                // TotalPages.
                                var salesListingsSaleScreen = new Screen()
                                {
                                    ListingsColumnCount = response_screen.ListingsColumnCount,
                                    ListingsGoal = response_screen.ListingsGoal,
                                    ListingsLayout = response_screen.ListingsLayout,
                                    ListingsShowDate = response_screen.ListingsShowDate,
                                    ListingsShowPrice = response_screen.ListingsShowPrice,
                                    PageTimeoutSeconds = response_screen.PageTimeoutSeconds,
                                    SalesColumnCount = response_screen.SalesColumnCount,
                                    SalesGoal = response_screen.SalesGoal,
                                    SalesLayout = response_screen.SalesLayout,
                                    SalesShowDate = response_screen.SalesShowDate,
                                    SalesShowPrice = response_screen.SalesShowPrice,
                                    ScreenTimeoutSeconds = response_screen.PageTimeoutSeconds,
                                    SlideShowId = response_screen.SlideShowId,
                                    Type = response_screen.Type,
                                    TypeName = response_screen.TypeName,
                                    Properties = new List<Property>(),
                                    TotalPages = totalPages,
                                    CurrentPage = currentPage
                                };
                                if (listings.Any())
                                {
                                    salesListingsSaleScreen.Properties.AddRange(listings.Take(pageRowCount).ToList());
                                    // Skip rebuilds the list so the loop condition sees what is
                                    // left.
                                    listings = listings.Skip(pageRowCount).ToList();
                                }
                                if (sales.Any())
                                {
                                    salesListingsSaleScreen.Properties.AddRange(sales.Take(pageRowCount).ToList());
                                    sales = sales.Skip(pageRowCount).ToList();
                                }
                                screens.Add(salesListingsSaleScreen);
                            }
                        }
                        // Only screens with both a download URL and a file name reach the
                        // download. Video and sales screens were already added above.
                        if (!string.IsNullOrEmpty(response_screen.ContentUrl) && !string.IsNullOrEmpty(filename))
                        {
                            if (response_screen.TypeName == "Image" || response_screen.TypeName == "PowerPointSlideshow")
                            {
                                var filepath = Path.Combine(contentFolder, filename);
                                try
                                {
                                    // Wait blocks until the download finishes. A failure is logged
                                    // and retried once; a failed retry is logged only, and the
                                    // File.Exists checks below then decide whether anything is
                                    // added.
                                    _signageService.DownLoadFile(response_screen.ContentUrl, filepath).Wait();
                                }
                                catch (Exception ex)
                                {
                                    Serilog.Log.Error(ex, $"Error occured in DownLoadFile. Path:{response_screen.ContentUrl}, SavePath:{filepath}. Exception message: {ex.Message}");
                                    //retry downloading
                                    Serilog.Log.Information("Retrying one more time to download... ");
                                    try
                                    {
                                        _signageService.DownLoadFile(response_screen.ContentUrl, filepath).Wait();
                                    }
                                    catch (Exception ex2)
                                    {
                                        Serilog.Log.Error(ex2, $"Error occured in Retry DownLoadFile. Path:{response_screen.ContentUrl}, SavePath:{filepath}. Exception message: {ex2.Message}");
                                    }
                                }
                                // An image screen is kept only when its file is on disk.
                                if (response_screen.TypeName == "Image" && File.Exists(filepath))
                                {
                                    screens.Add(response_screen);
                                }

                                if (response_screen.TypeName == "PowerPointSlideshow" && File.Exists(filepath))
                                {
                                    // A new PowerPoint instance is created for each deck. The
                                    // arguments open the file read-only, untitled and without a
                                    // window.
                                    Microsoft.Office.Interop.PowerPoint.Application app = new Microsoft.Office.Interop.PowerPoint.Application();
                                    //open powerpoint without a window
                                    Presentation presentation = app.Presentations.Open(filepath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                                    // A null presentation or slide collection counts as zero
                                    // slides, so no screens are added.
                                    int slideCount = presentation?.Slides?.Count ?? 0;
                                    if (slideCount > 0)
                                    {
                                        // Slides are numbered from 1. Each one is exported as the
                                        // part of the file name before its first dot plus
                                        // "-slide-N.png", so "deck.pptx" yields "deck-slide-1.png"
                                        // and onward.
                                        for (int slide = 1; slide <= slideCount; slide++)
                                        {
                                            // the output image filename we will store in the screen.
                                            var slideFname = filename.Split('.')[0] + "-slide-" + slide + ".png";
                                            string outputPath = Path.Combine(contentFolder, slideFname);
                                            // The PNG is exported into the content folder, where
                                            // the Image screen's ContentKey points.
                                            presentation.Slides[slide].Export(outputPath, "png");

                                            // The deck itself is not added as a screen; only its
                                            // slide images are.
                                            screens.Add(new Screen()
                                            {
                                                SlideShowId = slideShowId,
                                                ContentKey = slideFname,
                                                ScreenTimeoutSeconds = response_screen.ScreenTimeoutSeconds,
                                                TypeName = "Image"
                                            });
                                        }
                                    }
                                    presentation.Close();
                                }
                            }
                        }
                    }
                }
            }

            return screens;
        }
        /// <summary>
        /// Shared by both FetchNew schedules. It rebuilds the screen list from scratch when the
        /// stored copy is missing, renamed or older, or when the kind's screen file is missing;
        /// otherwise it delegates to CheckAndReloadModifiedSlideShowsNew. IsDefault.Value is read
        /// here, so the schedule must have IsDefault set, which FetchNew's filters ensure.
        /// </summary>
        private static void ReloadSchedule(Schedule presentSchedule, Schedule schedule)
        {
            var isScheduleUpdated = false;
            List<int> slideShowIds = new List<int>();

            // The schedule is serialized with default options, matching the reads in FetchNew.
            var scheduleData = JsonSerializer.Serialize(schedule);

            if (presentSchedule == null || presentSchedule.Name.Equals(schedule.Name) == false || presentSchedule.LastUpdatedDate < schedule.LastUpdatedDate || !File.Exists(schedule.IsDefault.Value ? defaultTargetFileScreens : businessTargetFileScreens))
                isScheduleUpdated = true;
            if (isScheduleUpdated)
            {
                slideShowIds = schedule?.SlideShows?.Select(s => s.Id).ToList();
                var scheduleFilename = schedule != null && schedule.IsDefault.Value ? defaultscheduleFileName : businessscheduleFileName;
                var scheduleFilePath = Path.Combine(dayConfigFolder, scheduleFilename);
                // One retry after two seconds; a second failure propagates to FetchNew's catch.
                try
                {
                    File.WriteAllText(scheduleFilePath, scheduleData);
                }
                catch
                {
                    Task.Delay(2000).Wait();
                    File.WriteAllText(scheduleFilePath, scheduleData);
                }
                //Write Screens from SlideShows
                List<Screen> screens = new List<Screen>();

                // Distinct avoids fetching a repeated slideshow twice. Null ids mean no
                // slideshows, and then nothing is written.
                var currentSlideShowIds = slideShowIds?.Distinct().ToList();
                if (currentSlideShowIds != null)
                {
                    foreach (var sid in currentSlideShowIds)
                    {
                        screens.AddRange(GetScreensBySlideShowId(sid));
                    }

                    var scheduleScreenFileName = schedule != null && schedule.IsDefault.Value ? defaultTargetFileScreens : businessTargetFileScreens;
                    // The whole list for this kind is overwritten.
                    WriteToFileScreensNew(screens, scheduleScreenFileName);
                }
            }
            else
            {
                CheckAndReloadModifiedSlideShowsNew(schedule, presentSchedule);
            }
        }

        /// <summary>
        /// Stores the full settings result, including the time zone and per-day hours, in
        /// settings.json for ReadSettings. The previous file is kept unless the status is success
        /// and Settings is present, and failures are logged and swallowed.
        /// </summary>
        public static void FetchSettings()
        {
            try
            {
                _signageService.LoadRegistrationInformation();

                #region fetch settings from service
                using var stream = _signageService.GetSettings();
                if (stream != null)
                {
                    var settingResult = JsonSerializer.Deserialize<SettingResult>(stream, jsonSerializerOptions);
                    if (settingResult.Status.ToLower() == "success" && settingResult.Settings != null)
                    {
                        var serializedsettings = JsonSerializer.Serialize(settingResult);
                        var settingsFilePath = Path.Combine(dayConfigFolder, settingsFileName);
                        try
                        {
                            File.WriteAllText(settingsFilePath, serializedsettings);
                        }
                        catch
                        {
                            Task.Delay(2000).Wait();
                            File.WriteAllText(settingsFilePath, serializedsettings);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured in FetchSettings. Exception message:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns null when settings.json does not exist. A read or parse failure is logged and
        /// retried once after two seconds, and a second failure propagates to the caller.
        /// </summary>
        public static SettingResult ReadSettings()
        {
            SettingResult result = null;
            var settingsFilePath = Path.Combine(dayConfigFolder, settingsFileName);
            if (File.Exists(settingsFilePath))
            {
                try
                {
                    using var fs = File.OpenRead(settingsFilePath);
                    result = JsonSerializer.Deserialize<SettingResult>(fs);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error occured in ReadSettings. Exception: " + ex.Message);
                    Task.Delay(2000).Wait();
                    using var fs = File.OpenRead(settingsFilePath);
                    result = JsonSerializer.Deserialize<SettingResult>(fs);
                }
            }
            return result;
        }

        /// <summary>
        /// Picks which screen list is running from today's settings. Inside business hours on a
        /// business day it copies the business list; otherwise it copies the default list. With no
        /// stored settings it clears the running file. For example, with Open 09:00 and Close
        /// 17:00, 17:00 still counts as business time (both ends inclusive) and 17:01 loads the
        /// default list.
        /// </summary>
        public static void LoadSchedule()
        {
            #region Check Loading Business Schedule
            var settingResult = ReadSettings();
            if (settingResult != null)
            {
                var tzone = settingResult.TimeZone;
                var settings = settingResult.Settings;
                // The local time is converted into the stored system time zone id, so both the
                // weekday and the time of day are the store's.
                DateTime dateTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, tzone);
                // The day name is matched case-insensitively against DayOfWeek, for example
                // "monday" matches Monday.
                Setting todaySetting = settings.Where(s => s.Day.ToLower() == dateTime.DayOfWeek.ToString().ToLower()).FirstOrDefault();
                if (todaySetting != null && todaySetting.IsBusinessDay == true)
                {
                    if (todaySetting.Open != null && todaySetting.Close != null)
                    {
                        if (todaySetting.Open.Value.ToTimeSpan() <= dateTime.TimeOfDay && dateTime.TimeOfDay <= todaySetting.Close.Value.ToTimeSpan())
                        {
                            // The copy is skipped when the business list is already running,
                            // according to the flag.
                            if (isPresentScheudleBusiness == true)
                            {
                                return;
                            }
                            LoadBusinessSchedule();
                        }
                        else
                        {
                            if (isPresentScheudleBusiness == false)
                            {
                                return;
                            }
                            LoadDefaultSchedule();
                        }
                    }
                    else
                    {
                        if (isPresentScheudleBusiness == false)
                        {
                            return;
                        }
                        LoadDefaultSchedule();
                    }
                }
                else
                {
                    // On a non-business day or a day with no entry, the default list is copied
                    // without checking the flag.
                    LoadDefaultSchedule();
                }
            }
            else
            {
                // Without settings no schedule can be chosen, so the running list is removed; the
                // flag keeps its value.
                DeleteRunningConfigFile();
            }
            #endregion
        }
        /// <summary>
        /// Removes the running screen list, retrying once after two seconds.
        /// </summary>
        private static void DeleteRunningConfigFile()
        {
            //Delete Old Running Config file
            if (File.Exists(runningFileScreens))
            {
                try
                {
                    File.Delete(runningFileScreens);
                }
                catch
                {
                    Task.Delay(2000).Wait();
                    File.Delete(runningFileScreens);
                }
            }
        }
        /// <summary>
        /// Copies the default list over the running file and marks the default list as present. If
        /// that list does not exist, the running file is deleted and the flag is left unchanged.
        /// </summary>
        private static void LoadDefaultSchedule()
        {
            if (File.Exists(defaultTargetFileScreens))
            {
                try
                {
                    File.Copy(defaultTargetFileScreens, runningFileScreens, true); //overwrite
                }
                catch
                {
                    Task.Delay(2000).Wait();
                    File.Copy(defaultTargetFileScreens, runningFileScreens, true);
                }
                // The flag is set only after the copy succeeds; a failed retry throws before
                // reaching it.
                isPresentScheudleBusiness = false;
            }
            else
            {
                DeleteRunningConfigFile();
            }
        }
        /// <summary>
        /// Mirrors LoadDefaultSchedule for the business list and sets the flag to true.
        /// </summary>
        private static void LoadBusinessSchedule()
        {
            if (File.Exists(businessTargetFileScreens))
            {
                try
                {
                    File.Copy(businessTargetFileScreens, runningFileScreens, true); //overwrite
                }
                catch
                {
                    Task.Delay(2000).Wait();
                    File.Copy(businessTargetFileScreens, runningFileScreens, true);
                }
                isPresentScheudleBusiness = true;
            }
            else
            {
                DeleteRunningConfigFile();
            }
        }

        /// <summary>
        /// Reads the device id from uuid.txt once, connects the hub if it is not already connected,
        /// then registers the id. Without a stored id nothing is sent.
        /// </summary>
        public static void RegisterDeviceinHub()
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var uuidFilePath = Path.Combine(mainDir, uuidFileName);
                if (File.Exists(uuidFilePath))
                {
                    uuid = File.ReadAllText(uuidFilePath);
                }
            }
            if (!string.IsNullOrEmpty(uuid))
            {
                if (!HubConnectionHelper.isConnected)
                {
                    HubConnectionHelper.Connect();
                }
                HubConnectionHelper.RegisterDeviceWithHub(uuid);
            }
        }

        /// <summary>
        /// Simply passes the call to the signage service.
        /// </summary>
        public static void ResetReboot()
        {
            _signageService.ResetReboot();
        }
        /// <summary>
        /// Deletes the app folders and the registration and id files, then starts a new copy of the
        /// same executable and kills the current process. The files are deleted first, so the new
        /// process finds no stored registration.
        /// </summary>
        public static void ResetApp()
        {
            //Delete Folders
            DirectoryHelper.DeleteDirectoriesForApp();
            //Delete Uuid file
            UnRegisterDevice();
            //Restart App
            var currentProc = Process.GetCurrentProcess();
            // MainModule.FileName is the path of the running executable, so the same program is
            // relaunched.
            Process.Start(currentProc.MainModule.FileName);
            currentProc.Kill();
        }
        /// <summary>
        /// Copies the running executable next to itself with a .scr extension. File.Copy is called
        /// without overwrite, so it throws if that file already exists.
        /// </summary>
        public static void SetScreenSaver()
        {
            var myFilePath = Process.GetCurrentProcess().MainModule.FileName;
            string newFilePath = Path.ChangeExtension(myFilePath, ".scr");
            File.Copy(myFilePath, newFilePath);
        }

        /// <summary>
        /// Deletes registration.txt and uuid.txt from mainDir when they exist. The cached uuid
        /// field is not cleared.
        /// </summary>
        private static void UnRegisterDevice()
        {
            var registrationFilePath = Path.Combine(mainDir, registrationFileName);
            var uuidFilePath = Path.Combine(mainDir, uuidFileName);
            if (File.Exists(registrationFilePath))
            {
                File.Delete(registrationFilePath);
            }
            if (File.Exists(uuidFilePath))
            {
                File.Delete(uuidFilePath);
            }
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it; every failure is caught and logged here.
        /// It fetches the update list, keeps automatic updates that are currently available, not
        /// expired, already released and newer than the installed package, takes the highest
        /// version, and installs it.
        /// </summary>
        public static async void UpdateLatestVersion()
        {
            try
            {
                using Stream response = await _signageService.GetUpdates();
                // A null or empty list ends the method without updating.
                var result = JsonSerializer.Deserialize<List<Update>>(response, jsonSerializerOptions);
                if (result != null && result.Count > 0)
                {
                    Windows.ApplicationModel.PackageVersion versionInfo = Windows.ApplicationModel.Package.Current.Id.Version;
                    // The package version's four parts are turned into a Version so they compare
                    // numerically against ReleaseVersion.
                    var currentVersion = new Version(String.Format("{0}.{1}.{2}.{3}", versionInfo.Major, versionInfo.Minor, versionInfo.Build, versionInfo.Revision));
                    //Pick the latest update that got released before today and has a higher version than the current version
                    var latestUpdate = result.Where(u => u.Automatic == true)
                                     .Where(u => u.AvailableDate == null || u.AvailableDate <= DateTimeOffset.UtcNow)
                                     .Where(u => u.ExpirationDate == null || u.ExpirationDate >= DateTimeOffset.UtcNow)
                                     .Where(u => u.ReleaseDate <= DateTimeOffset.UtcNow)
                                     .Where(u => new Version(u.ReleaseVersion) > currentVersion)
                                     .OrderByDescending(u => new Version(u.ReleaseVersion))
                                     .FirstOrDefault();
                    if (latestUpdate != null)
                    {
                        // Restart registration must come before the update call, because
                        // ForceApplicationShutdown closes the app during the update.
                        RelaunchHelper.RegisterApplicationRestart(null, RelaunchHelper.RestartFlags.NONE);
                        await new PackageManager().UpdatePackageAsync(new Uri(latestUpdate.DownloadUrl), null, DeploymentOptions.ForceApplicationShutdown);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occured in Update Application. Exception: " + ex.Message);
            }
        }
    }
}
