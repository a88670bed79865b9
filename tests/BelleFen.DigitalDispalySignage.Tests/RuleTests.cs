/*
 * Checks the rules and error paths the jobs depend on: registration with refused or blank keys,
 * where a changed or refilled slideshow lands in the screen lists, LoadSchedule without settings,
 * an unreachable portal, and what IsRegistered accepts. Each test first resets the shared folders
 * and the portal data through Player, then reads the results back from the app-data folder.
 */
using Bunit;
using BelleFen.DigitalDispalySignage.Helper;
using BelleFen.DigitalDispalySignage.Models;
using BelleFen.DigitalDispalySignage.Shared;
using Xunit;
using static BelleFen.DigitalDispalySignage.Tests.Player;

namespace BelleFen.DigitalDispalySignage.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void RefusedKeyShowsThePortalsMessageAndBlankKeyDoesNothing()
        {
            Unregistered();
            using var context = new BunitContext();
            var layout = context.Render<MainLayout>();

            layout.Find("#registrationKey").Change("WRONG-KEY");
            layout.Find("#register").Click();
            // The portal's refusal text is shown, and no key is saved.
            Assert.Contains("Invalid registration key.", layout.Markup);
            Assert.False(File.Exists(PathOf("registration.txt")));

            layout.Find("#registrationKey").Change("   ");
            layout.Find("#register").Click();
            // A blank key sends nothing, so the message still showing is the one from the refused
            // key.
            Assert.Contains("Invalid registration key.", layout.Markup);
            // Find throws when nothing matches, so this confirms the form is still shown.
            Assert.NotNull(layout.Find("#register"));
        }

        [Fact]
        public void ModifiedSlideShowIsReloadedInItsPlace()
        {
            Registered();
            FetchConfigHelperNew.FetchNew();
            // A later lastUpdatedDate makes slideshow 1 count as modified on the next fetch.
            Edit("schedules.json", s => s[0]["slideShows"][0]["lastUpdatedDate"] = "2026-12-10T00:00:00");
            // Slideshow 1 had Image, Youtube and Sprout; removing index 2 drops Sprout.
            Edit("slideshows/1.json", s => s.AsArray().RemoveAt(2));

            FetchConfigHelperNew.FetchNew();

            var business = Read<List<Screen>>("config/businessscreens.json");
            // Slideshow 1 keeps its place at the front with 2 screens, followed by slideshow 2's
            // 5.
            Assert.Equal([1, 1, 2, 2, 2, 2, 2], business.Select(s => s.SlideShowId));
            Assert.DoesNotContain(business, s => s.TypeName == "Sprout");
        }

        [Fact]
        public void ReloadAddsASlideShowThatHadNoScreensAndRebuildsAMissingScreensFile()
        {
            Registered();
            System.Text.Json.Nodes.JsonNode[] welcome = null;
            // Saves DeepClone copies that have no parent and can be added back in a later Edit,
            // then empties slideshow 1, so the first fetch finds no screens for it.
            Edit("slideshows/1.json", s => { welcome = s.AsArray().Select(n => n.DeepClone()).ToArray(); s.AsArray().Clear(); });
            FetchConfigHelperNew.FetchNew();
            FetchConfigHelperNew.Fetch();
            Edit("slideshows/1.json", s => { foreach (var screen in welcome) s.AsArray().Add(screen); });
            Edit("schedules.json", s => s[0]["slideShows"][0]["lastUpdatedDate"] = "2026-12-10T00:00:00");

            FetchConfigHelperNew.FetchNew();
            FetchConfigHelperNew.Fetch();

            // The slideshow that had no screens is added after slideshow 2: 5 of slideshow 2, then
            // 3 of slideshow 1.
            Assert.Equal([2, 2, 2, 2, 2, 1, 1, 1], Read<List<Screen>>("config/businessscreens.json").Select(s => s.SlideShowId));
            Assert.Equal([2, 2, 2, 2, 2, 1, 1, 1], Read<List<Screen>>("config/screens.json").Select(s => s.SlideShowId));

            File.Delete(PathOf("config/businessscreens.json"));
            File.Delete(PathOf("config/screens.json"));
            FetchConfigHelperNew.FetchNew();
            FetchConfigHelperNew.Fetch();

            // Rebuilt from nothing, the lists follow schedule order, with slideshow 1 first.
            Assert.Equal([1, 1, 1, 2, 2, 2, 2, 2], Read<List<Screen>>("config/businessscreens.json").Select(s => s.SlideShowId));
            Assert.Equal([1, 1, 1, 2, 2, 2, 2, 2], Read<List<Screen>>("config/screens.json").Select(s => s.SlideShowId));
        }

        [Fact]
        public void LoadScheduleWithoutSettingsClearsTheRunningScreens()
        {
            Registered();
            File.WriteAllText(PathOf("runningconfig/screens.json"), "[]");

            // Registered() fetched no settings, so LoadSchedule has none to go by.
            FetchConfigHelperNew.LoadSchedule();

            Assert.False(File.Exists(PathOf("runningconfig/screens.json")));
        }

        [Fact]
        public async Task UnreachablePortalLeavesTheFoldersAsTheyWere()
        {
            Registered();
            FetchConfigHelperNew.FetchNew();
            FetchConfigHelperNew.FetchSettings();
            // Snapshot of every JSON file's path and content, sorted so that two snapshots compare
            // equal.
            string Folders() => string.Join("\n", Directory.GetFiles(AppData, "*.json", SearchOption.AllDirectories).Order().Select(f => f + File.ReadAllText(f)));
            var before = Folders();

            // Stopping the server makes each request from the player fail.
            await Server.StopAsync();
            try
            {
                FetchConfigHelperNew.FetchNew();
                FetchConfigHelperNew.FetchSettings();
            }
            finally
            {
                // Restarts on the same address, since url now holds the first server's real port,
                // so later tests and the player's portal setting still reach it.
                StartPortal();
            }

            Assert.Equal(before, Folders());
        }

        [Fact]
        public void RegisteredNeedsAKeyAndANonEmptyUuid()
        {
            Unregistered();
            Assert.False(RegistrationHelper.IsRegistered());

            File.WriteAllText(PathOf("registration.txt"), SampleKey);
            // A key alone is not enough: uuid.txt is still missing.
            Assert.False(RegistrationHelper.IsRegistered());

            File.WriteAllText(PathOf("uuid.txt"), Guid.Empty.ToString());
            // The all-zero GUID counts as no uuid.
            Assert.False(RegistrationHelper.IsRegistered());

            File.WriteAllText(PathOf("uuid.txt"), Guid.NewGuid().ToString());
            Assert.True(RegistrationHelper.IsRegistered());
        }
    }
}
