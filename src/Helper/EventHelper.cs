/*
 * Exposes a static method that JavaScript can call through JS interop; when the device reports as
 * registered, the call quits the application.
 */
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace BelleFen.DigitalDispalySignage.Helper
{
    public class EventHelper
    {
        [JSInvokable]
        public static Task HandleKeyPress(string key)
        {
            // Handle key press event here
            if (RegistrationHelper.IsRegistered())
            {
                Application.Current.Quit();
            }

            return Task.CompletedTask;
        }
    }
}
