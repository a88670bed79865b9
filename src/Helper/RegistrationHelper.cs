/*
 * Decides whether the device is registered by reading a registration key and a UUID from two text
 * files in the app data directory. It returns true only when the key is not blank and the UUID
 * parses to a non-empty GUID.
 */
using BelleFen.DigitalDispalySignage.Services;
using Serilog;

namespace BelleFen.DigitalDispalySignage.Helper
{
    public static class RegistrationHelper
    {
        private static string RegistrationKey = string.Empty;
        private static string registrationFileName = "registration.txt";
        private static string uuidFileName = "uuid.txt";

        private static Guid? UUID;


        private static string mainDir = Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory;


        public static bool IsRegistered()
        {

            string fileName = System.IO.Path.Combine(mainDir, registrationFileName);
            string uuidRegistered = System.IO.Path.Combine(mainDir, uuidFileName);

            if (System.IO.File.Exists(fileName))
            {
                // The static fields keep values from earlier calls, so a file deleted later does
                // not clear them.
                RegistrationKey = System.IO.File.ReadAllText(fileName);
            }
            if (System.IO.File.Exists(uuidRegistered))
            {
                // Throws a FormatException if the file's text is not a valid GUID.
                UUID = new Guid(System.IO.File.ReadAllText(uuidRegistered));
            }
            
            if (string.IsNullOrWhiteSpace(RegistrationKey) || UUID == null)
            {
                return false;
            }

            if (Guid.Empty == UUID) return false;
            return true;
        }

    }
}
