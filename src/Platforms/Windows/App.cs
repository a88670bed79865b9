namespace BelleFen.DigitalDispalySignage.WinUI
{
    /// <summary>
    /// The Windows head: the WinUI application that hands over to the MAUI app.
    /// </summary>
    public partial class App : MauiWinUIApplication
    {
        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
