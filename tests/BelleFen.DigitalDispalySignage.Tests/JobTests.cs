/*
 * Runs each job of the player end to end against the portal server that Player starts, then checks
 * the files left in the app-data folder, the portal's device list and the markup bUnit renders.
 * Each test first resets the shared folders and registration with Registered() or Unregistered().
 * It then starts one path the way the program does: building the MAUI app, rendering MainLayout,
 * calling FetchConfigHelperNew directly, or running a timed job on Task.Run and ending it with
 * Stop. The jobs finish on other threads, so results are awaited with Until or WaitForAssertion
 * rather than read at once.
 */
using System.Reflection;
using System.Text.Json;
using Bunit;
using BelleFen.DigitalDispalySignage.Helper;
using BelleFen.DigitalDispalySignage.Jobs;
using BelleFen.DigitalDispalySignage.Models;
using BelleFen.DigitalDispalySignage.Shared;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;
using Xunit;
using static BelleFen.DigitalDispalySignage.Tests.Player;

namespace BelleFen.DigitalDispalySignage.Tests
{
    /// <summary>
    /// One test a job of the player, each from where the program starts it.
    /// </summary>
    public class JobTests
    {
        const string BusinessScreens = "config/businessscreens.json";
        const string RunningScreens = "runningconfig/screens.json";

        [Fact]
        public async Task StartFetchesLoadsTheScheduleAndJoinsTheHub()
        {
            var uuid = Registered();
            // Removes what Registered() just fetched, so every file checked below must come from
            // the app's own start-up.
            DirectoryHelper.DeleteDirectoriesForApp();
            // As in a new process: no hub connection yet.
            await (HubConnectionHelper.connection?.StopAsync() ?? Task.CompletedTask);
            HubConnectionHelper.connection = null;

            // Resolving IApplication constructs App, so the assertions below expect that
            // construction alone fetched, loaded the schedule, joined the hub and started logging.
            var app = MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();

            Assert.IsType<App>(app);
            Assert.True(File.Exists(PathOf(BusinessScreens)) && File.Exists(PathOf("config/defaultscreens.json")));
            Assert.True(File.Exists(PathOf(RunningScreens)));
            Assert.True(HubConnectionHelper.isConnected);
            // Devices() reads the portal's admin list; this device must appear with a connection
            // id, which shows the hub joined under this uuid.
            Assert.Contains(Devices(), d => d["uuid"].ToString() == uuid && d["connectionId"] != null);
            Assert.NotEmpty(Directory.GetFiles(AppData, "Log*.log"));

            // Back online while the hub is still connected: the handler's failure stays inside it.
            var changed = (EventHandler<ConnectivityChangedEventArgs>)Connectivity.Current.GetType()
                .GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Connectivity.Current);
            // A field-like event keeps its handlers in a private field of the same name, read
            // above by reflection. Invoking it runs every subscribed handler as a change to
            // Internet access would. If nothing had subscribed, the value would be null and this
            // call would throw.
            changed(Connectivity.Current, new ConnectivityChangedEventArgs(NetworkAccess.Internet, []));
            // The running screens survive, so a failure inside the handler did not remove them.
            Assert.True(File.Exists(PathOf(RunningScreens)));
        }

        [Fact]
        public void RegisterFormRegistersAndStartsTheScreens()
        {
            Unregistered();
            using var context = new BunitContext();
            var layout = context.Render<MainLayout>();

            // Change raises the input's change event with the key, as typing into the field and
            // leaving it would.
            layout.Find("#registrationKey").Change(SampleKey);
            layout.Find("#register").Click();

            Assert.Equal(SampleKey, File.ReadAllText(PathOf("registration.txt")));
            Assert.True(Guid.TryParse(File.ReadAllText(PathOf("uuid.txt")), out _));
            // Registration goes on to start the screens off the test thread, so this polls for up
            // to 15 seconds.
            Until(() => File.Exists(PathOf(RunningScreens)));
            // The first sample screen is an image, which the layout inlines as a PNG data URI.
            layout.WaitForAssertion(() => Assert.Contains("data:image/png;base64", layout.Markup), TimeSpan.FromSeconds(15));
        }

        [Fact]
        public void ScreensShowImageVideoAndSalesPageInTurn()
        {
            Registered();
            // Puts the portal's sample PNG in the content folder under the key that the first
            // screen below names.
            File.Copy(Path.Combine(Stubs, "Portal/data/content/1/welcome.png"), PathOf("content/tiled.png"));
            var listing = new Property { PropertyAddress = "1 Elm Street", ListDate = DateTime.Today, IsSold = false };
            // Writing the running screens directly skips fetching, so the layout plays exactly
            // these three in order.
            File.WriteAllText(PathOf(RunningScreens), JsonSerializer.Serialize(new List<Screen>
            {
                new() { TypeName = "Image", ContentKey = "tiled.png", DisplayViewType = DisplayViewType.tile, ScreenTimeoutSeconds = 1 },
                // No timeout: it still gives way to the next screen.
                new() { TypeName = "Youtube", ContentKey = "abc123" },
                new() { TypeName = "SalesAndListings", CurrentPage = 1, TotalPages = 2, ScreenTimeoutSeconds = 1, Properties = [listing] },
            }));
            using var context = new BunitContext();

            var layout = context.Render<MainLayout>();

            // DisplayViewType.tile shows up as the tile class in the markup.
            Assert.Contains("box tile", layout.Markup);
            Assert.Contains("background-image:url('data:image/png;base64,", layout.Markup);
            // The image's one-second timeout must pass before the video shows, so this waits up to
            // 10 seconds.
            layout.WaitForAssertion(() => Assert.Contains("https://www.youtube.com/embed/abc123", layout.Markup), TimeSpan.FromSeconds(10));
            // The sales screen's CurrentPage 1 and TotalPages 2 appear in the footer.
            layout.WaitForAssertion(() => Assert.Equal("Page 1 of 2", layout.Find(".csvFooter").TextContent), TimeSpan.FromSeconds(10));
            // The single unsold listing must appear under .leftContent.
            Assert.Contains("1 Elm Street", layout.Find(".leftContent").TextContent);
        }

        [Fact]
        public void FetchNewWritesBothSchedulesScreens()
        {
            Registered();

            FetchConfigHelperNew.FetchNew();

            var business = Read<List<Screen>>(BusinessScreens);
            // Eight screens: the portal's sample schedules give these types in this order.
            Assert.Equal(["Image", "Youtube", "Sprout", "SalesAndListings", "SalesAndListings", "Image", "Image", "Image"], business.Select(s => s.TypeName));
            Assert.Equal("welcome.png", business[0].ContentKey);
            // The image's content is downloaded into the content folder, not only named.
            Assert.True(File.Exists(PathOf("content/welcome.png")));
            // The second and third screens keep the video and Sprout keys from the portal.
            Assert.Equal(["M7lc1UVf-VE", "a49bd1b51a1ee1c3"], business.Skip(1).Take(2).Select(s => s.ContentKey));
            // 5 listings and 4 sales, 3 rows of each a page.
            var pages = business.Where(s => s.TypeName == "SalesAndListings").ToList();
            // Page 1 takes 3 listings and 3 sales, 6 properties; page 2 takes the remaining 2
            // listings and 1 sale, 3 properties; nine in all, so TotalPages is 2 on both pages.
            Assert.Equal([(1, 2, 6), (2, 2, 3)], pages.Select(p => (p.CurrentPage.Value, p.TotalPages.Value, p.Properties.Count)));
            // Outside business hours the default schedule holds a single screen, closed.png.
            Assert.Equal("closed.png", Read<List<Screen>>("config/defaultscreens.json").Single().ContentKey);
        }

        [Fact]
        public void PowerPointSlidesBecomeImageScreens()
        {
            Registered();

            FetchConfigHelperNew.FetchNew();

            var slides = Read<List<Screen>>(BusinessScreens).Where(s => s.SlideShowId == 2 && s.TypeName == "Image").ToList();
            // One image screen per slide of the slideshow-2 deck, named by slide number from 1 to
            // 3.
            Assert.Equal(["deck-slide-1.png", "deck-slide-2.png", "deck-slide-3.png"], slides.Select(s => s.ContentKey));
            Assert.All(slides, s => Assert.True(File.Exists(PathOf("content/" + s.ContentKey))));
            // Each slide screen carries a timeout, so the show moves past it.
            Assert.All(slides, s => Assert.NotNull(s.ScreenTimeoutSeconds));
        }

        [Fact]
        public async Task BusinessScreensRunInsideOpeningHoursDefaultOutside()
        {
            Registered();
            FetchConfigHelperNew.FetchNew();
            // The weekday is taken in UTC to match the time zone set next, so the portal's day
            // entry is today's.
            var today = DateTime.UtcNow.DayOfWeek.ToString();
            Edit("settings.json", s => s["timeZone"] = "UTC");
            // Opening from 00:00:00 to 23:59:59 makes nearly any moment today business hours.
            Edit("settings.json", s => s["settings"] = JsonSerializer.SerializeToNode(new[] { new { day = today, isBusinessDay = true, open = "00:00:00", close = "23:59:59" } }));
            FetchConfigHelperNew.FetchSettings();

            FetchConfigHelperNew.LoadSchedule();
            // Inside business hours the running screens are a copy of the business screens.
            Assert.Equal(File.ReadAllText(PathOf(BusinessScreens)), File.ReadAllText(PathOf(RunningScreens)));

            // With close equal to open, no moment today falls inside business hours.
            Edit("settings.json", s => s["settings"][0]["close"] = "00:00:00");
            FetchConfigHelperNew.FetchSettings();
            // A 100 ms interval lets the job reload the schedule many times within the wait below.
            var job = new RunningConfigJobNew(TimeSpan.FromMilliseconds(100));
            // Task.Run starts the job off the test's synchronization context, as the program does.
            await Task.Run(job.Start);
            // The job must switch the running screens to the default schedule once hours have
            // closed.
            Until(() => File.ReadAllText(PathOf(RunningScreens)) == File.ReadAllText(PathOf("config/defaultscreens.json")));
            await Stop(job.StopAsync);
        }

        [Fact]
        public void PortalCommandsReachThePlayerThroughTheHub()
        {
            var uuid = Registered();
            FetchConfigHelperNew.FetchNew();
            // Both hub calls must happen before the portal can push messages to this uuid.
            FetchConfigHelperNew.RegisterDeviceinHub();
            HubConnectionHelper.RegisterDeviceWithHub(uuid);

            Edit("schedules.json", s => s.AsArray().RemoveAt(0));
            // Send asks the portal to push a message to this device over the hub.
            Send(uuid, "schedulemodified");
            // With the first schedule gone from the portal, the test expects the refetch to delete
            // the business screens file.
            Until(() => !File.Exists(PathOf(BusinessScreens)));

            Send(uuid, "reboot");
            // Player puts its own shutdown program first on PATH; that program logs its arguments
            // to this file.
            Until(() => File.Exists(PathOf("shutdown-requests.log")));
            // shutdown's /r restarts and /t 0 sets a zero-second delay.
            Assert.Contains("/r /t 0", File.ReadAllText(PathOf("shutdown-requests.log")));
            // The portal must have recorded exactly one reboot for this device.
            Assert.Equal(1, (int)Devices().Single(d => d["uuid"].ToString() == uuid)["resetReboots"]);
        }

        [Fact]
        public async Task UpdateJobHandsTheNewestEligibleUpdateToThePackageManager()
        {
            Registered();
            // Newer than whatever program runs the tests, in the same order.
            Edit("updates.json", u => { foreach (var update in u.AsArray()) update["releaseVersion"] = "1000" + update["releaseVersion"]; });
            var job = new AppUpdateJob(TimeSpan.FromMilliseconds(200));

            await Task.Run(job.Start);

            Until(() => File.Exists(PathOf("updates/player-1.2.0.0.msix")));
            await Stop(job.StopAsync);
            // Only one package is downloaded, the newest eligible one, not every newer one.
            Assert.Single(Directory.GetFiles(PathOf("updates")));
            // Handing the package over must also request a restart.
            Assert.True(File.Exists(PathOf("restart-requests.log")));
        }

        [Fact]
        public void KeyPressQuitsOnlyWhenRegistered()
        {
            var quit = new QuitRecorder();
            // Gives the recorder a MAUI context, as the application handler gets one when the
            // program launches.
            quit.SetMauiContext(new MauiContext(new ServiceCollection().BuildServiceProvider()));
            // This new application, with the recorder as its handler, is the one whose Quit the
            // test watches.
            new Microsoft.Maui.Controls.Application().Handler = quit;

            Unregistered();
            // While unregistered, "q" must not quit.
            EventHelper.HandleKeyPress("q");
            Assert.False(quit.Quit);

            Registered();
            EventHelper.HandleKeyPress("q");
            Assert.True(quit.Quit);
        }

        [Fact]
        public async Task OlderPathFetchesTheCurrentScheduleAndFollowsTheDayFlags()
        {
            Registered();
            // The older path: CheckScheduleJob fetches the current schedule every 100 ms.
            var check = new CheckScheduleJob(TimeSpan.FromMilliseconds(100));
            await Task.Run(check.Start);
            Until(() => File.Exists(PathOf("config/screens.json")));
            await Stop(check.StopAsync);
            // The schedule saved for the day is the one named "Business hours" in the portal data.
            Assert.Equal("Business hours", Read<Schedule>("dayconfig/schedule.json").Name);

            var running = new RunningConfigJob(TimeSpan.FromMilliseconds(100));
            await Task.Run(running.Start);
            Until(() => File.Exists(PathOf(RunningScreens)));
            var schedule = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(PathOf("dayconfig/schedule.json")));
            // Clears today's repeat flag, for example IsMondayRepeat on a Monday, taken from local
            // time.
            schedule[$"Is{DateTime.Now.DayOfWeek}Repeat"] = false;
            File.WriteAllText(PathOf("dayconfig/schedule.json"), schedule.ToJsonString());
            // With today no longer flagged, the running job must remove the running screens.
            Until(() => !File.Exists(PathOf(RunningScreens)));
            await Stop(running.StopAsync);
        }

        /// <summary>
        /// The application's handler, recording the "Terminate" that Application.Quit sends.
        /// </summary>
        class QuitRecorder() : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, QuitRecorder>(),
            new CommandMapper<IApplication, QuitRecorder> { ["Terminate"] = (h, _, _) => h.Quit = true })
        {
            // Set by the "Terminate" command, which the test reads after each key press.
            public bool Quit;
            // The platform element is a plain object, because the recorder needs no platform view.
            protected override object CreatePlatformElement() => new();
        }
    }
}
