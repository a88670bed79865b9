namespace BelleFen.DigitalDispalySignage.WinUI
{
    /// <summary>
    /// The entry point that WinUI generates for the Windows head.
    /// </summary>
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Microsoft.UI.Xaml.Application.Start(_ => new App());
        }
    }
}
