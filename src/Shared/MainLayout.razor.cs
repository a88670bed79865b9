/*
 * Drives a signage display. Until the device is registered it shows a form that registers a key
 * with a remote service. After that it cycles through screens read from a screens.json schedule
 * under the app data folder, showing an image, an embedded YouTube or Sprout video, or a
 * sales-and-listings board. SetData turns the current screen into fields that the render helpers
 * read: a video URL, an image data URI and a display mode. RunScreenJob advances the screen, calls
 * SetData, waits, then re-renders. LoadRunningConfigAndSetCurrentScreen rereads the schedule on
 * start-up, whenever the loop has no screen, and each time the cycle wraps.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BelleFen.DigitalDispalySignage.Helper;
using BelleFen.DigitalDispalySignage.Models;
using BelleFen.DigitalDispalySignage.Services;
using System.Linq.Expressions;
using System.Text.Json;

namespace BelleFen.DigitalDispalySignage.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to every element, markup strings included, so that styles
        /// scoped to this attribute match. An element built without it does not get those styles.
        /// </summary>
        private const string CssScope = "b-tlqrzwt267";
        /// <summary>
        /// Replaced by each reload of screens.json. If the file is missing, the old list is kept.
        /// </summary>
        private List<Screen>? screens;
        private string dayConfigPath = "dayconfig";
        private string configPath = "config";
        private string contentPath = "content";
        private string runningConfigPath = "runningconfig";
        /// <summary>
        /// Every content, running-config and registration path is combined under this folder.
        /// </summary>
        private string mainDir = Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory;
        private string? currentImageUrl;
        private string RegistrationKey = string.Empty;
        private string errorMessage = string.Empty;
        private string registrationFileName = "registration.txt";
        private string uuidFileName = "uuid.txt";
        private Screen? currentScreen;
        /// <summary>
        /// Is -1 from start-up until the loop first advances. After that it is the position in
        /// screens of the screen most recently prepared.
        /// </summary>
        private int currentIndex;
        private string? currentContentKey;
        private string? imageSource;
        private string? embedId;
        /// <summary>
        /// SetData fills {0} with the screen's ContentKey to build videoUrl. The Sprout template
        /// below works the same way.
        /// </summary>
        private string youtubeVideoUrl = "https://www.youtube.com/embed/{0}?rel=0?version=3&autoplay=1&controls=0&&showinfo=0&loop=1";
        private string sproutVideoUrl = "https://videos.sproutvideo.com/embed/{0}?autoPlay=true&type=hd&transparent=true";
        private string? videoUrl;
        /// <summary>
        /// Chooses between the registration form and the content. It is set from RegistrationHelper
        /// at start-up and set to true after a successful registration.
        /// </summary>
        private bool isRegisterd;
        /// <summary>
        /// Holds the name of the screen's DisplayViewType member, which becomes a CSS class on the
        /// image box. The value "tile" switches to a background image.
        /// </summary>
        private string? displayMode;
        /// <summary>
        /// Used only to read the registration reply. With the camel-case policy, JSON names such as
        /// "status" map to Status.
        /// </summary>
        JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };
        /// <summary>
        /// Builds the fixed page, main and article wrapper, then fills the article according to
        /// registration state and the current screen's TypeName. A TypeName that matches none of
        /// the three cases leaves the article empty.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "main");
            builder.AddAttribute(4, CssScope);
            builder.OpenElement(5, "article");
            builder.AddAttribute(6, "class", "content");
            builder.AddAttribute(7, CssScope);
            if (isRegisterd)
            {
                if (currentScreen != null)
                {
                    // TypeName is compared case-sensitively, so "image" would render nothing.
                    if (currentScreen.TypeName == "Image")
                    {
                        RenderImage(builder);
                    }
                    else if (currentScreen.TypeName == "Youtube" || currentScreen.TypeName == "Sprout")
                    {
                        RenderVideo(builder);
                    }
                    else if (currentScreen.TypeName == "SalesAndListings")
                    {
                        RenderSalesAndListings(builder, currentScreen);
                    }
                }
                else
                {
                    // Shown when registered but no screen is loaded yet, for example right after
                    // registering and before the loop has read screens.json.
                    builder.AddMarkupContent(8, $"<div class=\"registration\" {CssScope}><div {CssScope}><div class=\"row g-3\" {CssScope}><p class=\"text-center\" {CssScope}>No Data</p></div></div></div>");
                }
            }
            else
            {
                RenderRegistration(builder);
            }
            // These close article, main and the page div, in reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        private void RenderImage(RenderTreeBuilder builder)
        {
            // Tile mode paints the image as a CSS background. Every other mode places an img
            // inside a box whose class includes the mode name.
            if (displayMode == "tile")
            {
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "box tile");
                builder.AddAttribute(102, "style", "background-image:url('" + imageSource + "')");
                builder.AddAttribute(103, CssScope);
                // Keying on the data URI makes a changed image produce a new element instead of
                // patching the old one.
                builder.SetKey(imageSource);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "box " + displayMode);
                builder.AddAttribute(112, CssScope);
                builder.SetKey(imageSource);
                builder.OpenElement(113, "img");
                builder.AddAttribute(114, "class", "gridimage");
                builder.AddAttribute(115, "src", imageSource);
                builder.AddAttribute(116, CssScope);
                builder.SetKey(imageSource);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        /// <summary>
        /// The iframe source is videoUrl, which SetData built. When the URL changes, the frame
        /// loads the new video.
        /// </summary>
        private void RenderVideo(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "boxmedia");
            builder.AddAttribute(202, CssScope);
            builder.OpenElement(203, "iframe");
            builder.AddAttribute(204, "class", "gridmedia");
            builder.AddAttribute(205, "src", videoUrl);
            builder.AddAttribute(206, "frameBorder", "0");
            builder.AddAttribute(207, "allow", "accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture");
            builder.AddAttribute(208, "allowFullScreen");
            builder.AddAttribute(209, "title", "Embedded youtube");
            builder.AddAttribute(210, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Each render helper uses its own block of sequence numbers (100s, 200s, 300s, 500s), so
        /// branches never share numbers and diffing between screen types stays consistent.
        /// </summary>
        private static void RenderSalesAndListings(RenderTreeBuilder builder, Screen screen)
        {
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "id", "csvPlayer");
            builder.AddAttribute(302, CssScope);

            builder.OpenElement(303, "div");
            builder.AddAttribute(304, "class", "headerHolder");
            builder.AddAttribute(305, CssScope);

            builder.OpenElement(306, "div");
            builder.AddAttribute(307, "class", "listingHeader");
            builder.AddAttribute(308, CssScope);
            // RenderGoal uses sequences 309 to 316, which end before the 320 used next.
            RenderGoal(builder, 309, "listGoal", "Listings Goal: ", screen.ListingsGoal);
            // The actual-value span and the inner div are left empty here.
            builder.AddMarkupContent(320, $"\n<div class=\"headerLabel\" id=\"listActual\" {CssScope}>Listings Actual: <span {CssScope}></span>\n<div {CssScope}></div></div>\n");
            builder.AddMarkupContent(321, RangeMarkup("listRangeBorder"));
            builder.CloseElement();

            builder.AddMarkupContent(322, $"\n<div class=\"logoHeader logoHolder\" {CssScope}></div>\n");

            builder.OpenElement(323, "div");
            builder.AddAttribute(324, "class", "salesHeader");
            builder.AddAttribute(325, CssScope);
            RenderGoal(builder, 326, "saleGoal", "Sales Goal: ", screen.SalesGoal);
            builder.AddMarkupContent(337, $"\n<div class=\"headerLabel\" id=\"saleActual\" {CssScope}>Sales Actual: <span {CssScope}></span>\n<div {CssScope}></div></div>\n");
            builder.AddMarkupContent(338, RangeMarkup("saleRangeBorder"));
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(339, $"\n<div style=\"clear: both;\" {CssScope}></div>\n");

            builder.OpenElement(340, "div");
            builder.AddAttribute(341, "class", "csvContentHolder");
            builder.AddAttribute(342, CssScope);

            builder.OpenElement(343, "div");
            builder.AddAttribute(344, "class", "leftContent");
            builder.AddAttribute(345, CssScope);
            builder.AddMarkupContent(346, $"<div class=\"label\" {CssScope}>Listing</div>\n");
            // OpenTable takes 347 to 350 and leaves the table open. It is closed after the tbody,
            // at the third CloseElement below.
            OpenTable(builder, 347);
            builder.AddMarkupContent(352, $"<thead {CssScope}><th {CssScope}>#</th><th {CssScope}>Agent/Team</th><th {CssScope}>Property Address</th><th id=\"listDate\" {CssScope}>List Date</th><th id=\"listPrice\" {CssScope}>List Price</th></thead>");
            builder.OpenElement(353, "tbody");
            builder.AddAttribute(354, CssScope);
            // A property goes in the listing table if it has a list date, is not marked sold, or
            // has no sale type. Position i is taken after filtering, so rows are numbered 1, 2, 3
            // within this table.
            var listings = screen.Properties
                .Where(p => p.ListDate != null || p.IsSold != true || string.IsNullOrEmpty(p.SaleType))
                .Select((value, i) => (value, i));
            foreach (var (property, index) in listings)
            {
                builder.OpenElement(355, "tr");
                builder.AddAttribute(356, CssScope);
                // Each AddCell uses three sequence numbers, so the cells take 357 to 371 and the
                // next free number is 372.
                AddCell(builder, 357, index + 1);
                AddCell(builder, 360, property.AgentTeam);
                AddCell(builder, 363, property.PropertyAddress);
                AddCell(builder, 366, property.ListDate);
                AddCell(builder, 369, property.ListPrice);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(372, "\n");

            builder.OpenElement(373, "div");
            builder.AddAttribute(374, "class", "rightContent");
            builder.AddAttribute(375, CssScope);
            builder.AddMarkupContent(376, $"<div class=\"label\" {CssScope}>Sales</div>\n");
            OpenTable(builder, 377);
            builder.AddMarkupContent(382, $"<thead {CssScope}><th {CssScope}>#</th><th {CssScope}>Type</th><th {CssScope}>Agent/Team</th><th {CssScope}>Property Address</th><th id=\"saleDate\" {CssScope}>Sales Date</th><th id=\"salePrice\" {CssScope}>Sales Price</th></thead>");
            builder.OpenElement(383, "tbody");
            builder.AddAttribute(384, CssScope);
            // This filter is not the exact inverse of the listing filter. A property with both a
            // list date and a sale date appears in both tables.
            var sales = screen.Properties
                .Where(p => p.SaleDate != null || p.IsSold == true || !string.IsNullOrEmpty(p.SaleType))
                .Select((value, i) => (value, i));
            foreach (var (property, index) in sales)
            {
                builder.OpenElement(385, "tr");
                builder.AddAttribute(386, CssScope);
                AddCell(builder, 387, index + 1);
                AddCell(builder, 390, property.SaleType);
                AddCell(builder, 393, property.AgentTeam);
                AddCell(builder, 396, property.PropertyAddress);
                AddCell(builder, 399, property.SaleDate);
                AddCell(builder, 402, property.SalePrice);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(405, $"\n<div class=\"clear\" {CssScope}></div>");
            builder.CloseElement();

            builder.AddMarkupContent(406, "\n");

            builder.OpenElement(407, "div");
            builder.AddAttribute(408, "class", "csvFooter");
            builder.AddAttribute(409, CssScope);
            builder.AddContent(410, "Page ");
            builder.OpenElement(411, "span");
            builder.AddAttribute(412, "class", "currentPage");
            builder.AddAttribute(413, CssScope);
            // CurrentPage and TotalPages come straight from the screen. Nothing here pages the
            // rows.
            builder.AddContent(414, screen.CurrentPage);
            builder.CloseElement();
            builder.AddContent(415, " of ");
            builder.OpenElement(416, "span");
            builder.AddAttribute(417, "class", "totalPage");
            builder.AddAttribute(418, CssScope);
            builder.AddContent(419, screen.TotalPages);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        /// <summary>
        /// Writes a labelled goal line with the goal value in a span, using sequence numbers
        /// sequence to sequence+7. Callers must leave that gap free.
        /// </summary>
        private static void RenderGoal(RenderTreeBuilder builder, int sequence, string id, string label, object? goal)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "headerLabel");
            builder.AddAttribute(sequence + 2, "id", id);
            builder.AddAttribute(sequence + 3, CssScope);
            builder.AddContent(sequence + 4, label);
            builder.OpenElement(sequence + 5, "span");
            builder.AddAttribute(sequence + 6, CssScope);
            builder.AddContent(sequence + 7, goal);
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Opens a table and its attributes only. The caller adds the content and must close the
        /// element.
        /// </summary>
        private static void OpenTable(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenElement(sequence, "table");
            builder.AddAttribute(sequence + 1, "cellspacing", "0");
            builder.AddAttribute(sequence + 2, "cellpadding", "3");
            builder.AddAttribute(sequence + 3, CssScope);
        }
        /// <summary>
        /// Writes one td using sequence numbers sequence to sequence+2. A null value leaves the
        /// cell empty.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, object? value)
        {
            builder.OpenElement(sequence, "td");
            builder.AddAttribute(sequence + 1, CssScope);
            builder.AddContent(sequence + 2, value);
            builder.CloseElement();
        }
        /// <summary>
        /// Builds the range scale as markup. For "saleRangeBorder" it yields four divs of that
        /// class, labelled 20, 40, 60 and 80, under a single range line.
        /// </summary>
        private static string RangeMarkup(string borderClass)
        {
            var borders = string.Join("\n", new[] { 20, 40, 60, 80 }.Select(v => $"<div class=\"{borderClass}\" {CssScope}><p {CssScope}>{v}</p></div>"));
            return $"<div class=\"rangeHolder\" {CssScope}><div class=\"rangeLine\" {CssScope}></div>\n<div class=\"rangeBorderHolder\" {CssScope}>{borders}</div></div>";
        }
        /// <summary>
        /// Builds the registration form: a text input bound to RegistrationKey, a Register button,
        /// and a row that shows errorMessage.
        /// </summary>
        private void RenderRegistration(RenderTreeBuilder builder)
        {
            builder.OpenElement(500, "div");
            builder.AddAttribute(501, "class", "registration");
            builder.AddAttribute(502, CssScope);
            builder.OpenElement(503, "div");
            builder.AddAttribute(504, CssScope);
            builder.AddMarkupContent(505, $"<div class=\"row g-3\" {CssScope}><h3 {CssScope}>Registration</h3></div>\n");

            builder.OpenElement(506, "div");
            builder.AddAttribute(507, "class", "row g-3");
            builder.AddAttribute(508, CssScope);

            builder.OpenElement(509, "div");
            builder.AddAttribute(510, "class", "col-auto");
            builder.AddAttribute(511, CssScope);
            builder.OpenComponent<InputText>(512);
            builder.AddAttribute(513, "id", "registrationKey");
            builder.AddAttribute(514, "class", "form-control");
            builder.AddAttribute(515, "Value", RegistrationKey);
            // The handler writes the typed text into RegistrationKey, which RegisterDevice later
            // reads. ValueExpression tells InputText which field is bound.
            builder.AddAttribute(516, "ValueChanged", EventCallback.Factory.Create<string>(this, value => RegistrationKey = value));
            builder.AddAttribute(517, "ValueExpression", (Expression<Func<string>>)(() => RegistrationKey));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(518, "\n");

            builder.OpenElement(519, "div");
            builder.AddAttribute(520, "class", "col-auto");
            builder.AddAttribute(521, CssScope);
            builder.OpenElement(522, "button");
            builder.AddAttribute(523, "id", "register");
            // The handler is an EventCallback tied to this component, so the layout re-renders
            // after RegisterDevice returns. That is how the form gives way to the content view.
            builder.AddAttribute(524, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RegisterDevice));
            builder.AddAttribute(525, "class", "btn btn-primary mb-3");
            builder.AddAttribute(526, CssScope);
            builder.AddContent(527, "Register");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(528, "\n");

            builder.OpenElement(529, "div");
            builder.AddAttribute(530, "class", "row g-3");
            builder.AddAttribute(531, CssScope);
            // Empty unless the last registration reply was not a success. In that case it holds
            // the reply's message.
            builder.AddContent(532, errorMessage);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Loads the schedule and prepares the first screen before the first render. The screen
        /// loop itself starts later, in OnAfterRenderAsync.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            isRegisterd = RegistrationHelper.IsRegistered();
            if(isRegisterd)
            {
                // Marks that the loop has not advanced yet, so its first pass uses a fixed
                // 2-second delay.
                currentIndex = -1;
                try
                {
                    LoadRunningConfigAndSetCurrentScreen();
                }
                catch
                {
                    // One retry after 2 seconds. If the second load also throws, the exception
                    // leaves OnInitializedAsync.
                    await Task.Delay(2000);
                    LoadRunningConfigAndSetCurrentScreen();
                }
                SetData();
            }
        }
        /// <summary>
        /// Turns currentScreen into the fields the render helpers read. For any other TypeName
        /// nothing changes, and the last values stay as they were.
        /// </summary>
        private void SetData()
        {
            if (currentScreen != null)
            {
                var contentFolder = Path.Combine(mainDir, contentPath);
                if (currentScreen.TypeName == "Youtube")
                {
                    embedId = currentScreen.ContentKey;
                    videoUrl = string.Format(youtubeVideoUrl, embedId);
                }
                else if (currentScreen.TypeName == "Sprout")
                {
                    embedId = currentScreen.ContentKey;
                    videoUrl = string.Format(sproutVideoUrl, embedId);
                }
                else if (currentScreen.TypeName == "Image")
                {
                    // For example, ContentKey "a.png" resolves to mainDir/content/a.png.
                    currentContentKey = Path.Combine(contentFolder, currentScreen.ContentKey);
                    displayMode = Enum.GetName(currentScreen.DisplayViewType);
                    SetImageSource();
                }
            }
        }
        /// <summary>
        /// Starts the loop only on the first render. If the device was not registered then,
        /// RegisterDevice starts the loop after a successful registration.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && isRegisterd)
            {
                // The loop never exits on its own, so this await does not complete while the
                // component is alive.
                await RunScreenJob();
            }
        }
        private async Task RunScreenJob()
        {
            using PeriodicTimer timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            // The per-screen wait below is longer than the one-second period. A tick that fires
            // while no wait is pending lets the next WaitForNextTickAsync complete at once, so the
            // pacing mostly follows the delay.
            while (await timer.WaitForNextTickAsync())
            {
                try
                {
                    if (currentScreen != null)
                    {
                        int delay;
                        if (currentIndex != -1)
                        {
                            // The delay is read from the screen shown before the switch below. A
                            // screen with no timeout is shown for 2 seconds.
                            delay = (currentScreen.ScreenTimeoutSeconds ?? 2) * 1000;
                        }
                        else
                        {
                            // First pass: the screen loaded at start-up, screens[0], stays for 2
                            // seconds before the loop moves on.
                            delay = 2000;
                        }
                        if (currentIndex == -1)
                        {
                            currentIndex = 0;
                        }
                        if (screens != null && screens.Count > 0)
                        {
                            // Traced from start-up with three screens: the index goes from -1 to
                            // 0, then GetNextScreen moves it to 1 and prepares screens[1].
                            currentScreen = GetNextScreen();
                            SetData();
                        }
                        // The new screen is prepared before the wait but rendered only after it.
                        // The previous screen therefore stays visible for its own timeout.
                        await Task.Delay(delay);
                    }
                    else
                    {
                        try
                        {
                            // The schedule was not loaded yet. The loop retries each tick, with
                            // one 2-second retry on failure.
                            LoadRunningConfigAndSetCurrentScreen();
                        }
                        catch
                        {
                            await Task.Delay(2000);
                            LoadRunningConfigAndSetCurrentScreen();
                        }
                        SetData();
                    }
                    // Re-renders on the renderer's dispatcher, since this loop can resume on
                    // another thread. If the body throws, the empty catch skips the render and the
                    // loop carries on.
                    await InvokeAsync(StateHasChanged);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Moves to the next index. Past the last screen it rereads screens.json and starts again
        /// at 0, so schedule changes take effect once per cycle. With a single screen, that reload
        /// happens on every pass.
        /// </summary>
        private Screen GetNextScreen()
        {
            if (currentIndex < screens.Count - 1)
            {
                currentIndex++;
            }
            else
            {
                try
                {
                    LoadRunningConfigAndSetCurrentScreen();
                }
                catch
                {
                    // A blocking 2-second wait before the single retry. A second failure
                    // propagates to RunScreenJob's catch.
                    Task.Delay(2000).Wait();
                    LoadRunningConfigAndSetCurrentScreen();
                }
                // The reload may have changed the list length, so the index restarts at 0 rather
                // than keeping its old value.
                currentIndex = 0;
            }
            return screens[currentIndex];
        }
        /// <summary>
        /// If the file is missing, imageSource keeps its previous value and the last image stays on
        /// screen.
        /// </summary>
        private void SetImageSource()
        {
            if (File.Exists(currentContentKey))
            {
                byte[] imageBytes = File.ReadAllBytes(currentContentKey);
                imageSource = Convert.ToBase64String(imageBytes);
                // The data URI is labelled PNG whatever format the file holds.
                imageSource = string.Format("data:image/png;base64,{0}", imageSource);
            }
        }
        /// <summary>
        /// Reads the schedule and resets currentScreen to its first entry. If screens.json does not
        /// exist, neither field changes.
        /// </summary>
        private void LoadRunningConfigAndSetCurrentScreen()
        {
            var runningConfigFolder = Path.Combine(mainDir, runningConfigPath);
            if (File.Exists(Path.Combine(runningConfigFolder, "screens.json")))
            {
                using FileStream openStream = File.OpenRead(Path.Combine(runningConfigFolder, "screens.json"));
                // Uses default serializer options, not the camel-case ones, so JSON names must
                // match Screen's property names exactly.
                screens = JsonSerializer.Deserialize<List<Screen>>(openStream);
                currentScreen = screens[0];
            }
        }
        /// <summary>
        /// Registers the entered key with the service. On success it saves the key and device id to
        /// files under mainDir and switches to the content view. A blank or whitespace-only key
        /// does nothing.
        /// </summary>
        private void RegisterDevice()
        {
            if (!string.IsNullOrWhiteSpace(RegistrationKey))
            {
                errorMessage = string.Empty;
                // A new device id is generated for every attempt. Only the one from a successful
                // attempt is written to uuid.txt.
                var uuid = Guid.NewGuid();
                using var resultObj = new SignageService().Register(RegistrationKey, uuid.ToString(), Microsoft.Maui.Devices.DeviceInfo.Current.Platform.ToString(), Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString);
                if (resultObj != null)
                {
                    var result = JsonSerializer.Deserialize<RegistrationResult>(resultObj, jsonSerializerOptions);
                    // The status check ignores case, so "Success" also counts.
                    if (result.Status.ToLower() == "success")
                    {
                        var registrationFilePath = Path.Combine(mainDir, registrationFileName);
                        var uuidFilePath = Path.Combine(mainDir, uuidFileName);
                        using StreamWriter outputFile = File.CreateText(registrationFilePath);
                        outputFile.Write(RegistrationKey);
                        using StreamWriter uuidOutputFile = File.CreateText(uuidFilePath);
                        uuidOutputFile.Write(uuid.ToString());
                    }
                    else
                    {
                        // A failed reply leaves isRegisterd false, so the form stays up with this
                        // message under it.
                        errorMessage = result.Message;
                    }

                    // Success is judged by the reply's status, as above.
                    if (result.Status.ToLower() == "success")
                    {
                        // The re-render after the click handler will show "No Data" until the loop
                        // started below loads screens.json.
                        isRegisterd = true;
                        // Configuration fetch runs off the UI thread in this order, so the schedule
                        // loads after the settings; the screen loop starts last, on the renderer's
                        // dispatcher, even when the fetch fails.
                        Task.Run(() =>
                        {
                            try
                            {
                                FetchConfigHelperNew.FetchNew();
                                FetchConfigHelperNew.FetchSettings();
                                FetchConfigHelperNew.isPresentScheudleBusiness = null;
                                FetchConfigHelperNew.LoadSchedule();
                                FetchConfigHelperNew.RegisterDeviceinHub();
                            }
                            catch (Exception ex)
                            {
                                Serilog.Log.Error(ex, "Error occured in RegisterDevice, Exception Message: " + ex.Message);
                            }
                            // Not awaited. The dispatcher runs the screen loop from here on.
                            InvokeAsync(RunScreenJob);
                        });
                    }
                }
            }
        }
    }
}
