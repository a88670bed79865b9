/*
 * Holds the paths of four working folders under the platform's app data directory and creates or
 * recursively deletes them as a set. The paths are computed once by static initializers, so every
 * call uses the same locations. Both methods check whether each folder exists before acting, so
 * calling either one again leaves the same result.
 */
namespace BelleFen.DigitalDispalySignage.Helper
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Static initializers run in the order they are written, so mainDir must stay above the
        /// folder fields that combine it.
        /// </summary>
        static string mainDir = FileSystem.Current.AppDataDirectory;
        static string dayConfigPath = "dayconfig";
        static string configPath = "config";
        static string contentPath = "content";
        static string runningConfigPath = "runningconfig";
        static string dayConfigFolder = Path.Combine(mainDir, dayConfigPath);
        static string configFolder = Path.Combine(mainDir, configPath);
        static string contentFolder = Path.Combine(mainDir, contentPath);
        static string runningconfigFolder = Path.Combine(mainDir, runningConfigPath);
        static string screenFileName = "screens.json";
        /// <summary>
        /// This relies on configFolder being initialized first; if this line moved above it,
        /// Path.Combine would get a null folder and throw during type initialization.
        /// </summary>
        static string targetFileScreens = System.IO.Path.Combine(configFolder,screenFileName);
        static string scheduleFileName = "schedule.json";

        public static void CreateRequiredDirectoriesforApp()
        {
            // Each folder is checked and created on its own, so a partly built layout is completed
            // rather than skipped.
            bool dayConfigStatus = System.IO.Directory.Exists(dayConfigFolder);
            bool configStatus = System.IO.Directory.Exists(configFolder);
            bool contentFolderStatus = System.IO.Directory.Exists(contentFolder);
            bool runningConfigStatus = System.IO.Directory.Exists(runningconfigFolder);

            if (!dayConfigStatus)
            {
                System.IO.Directory.CreateDirectory(dayConfigFolder);
            }
            if (!configStatus)
            {
                System.IO.Directory.CreateDirectory(configFolder);
            }
            if (!contentFolderStatus)
            {
                System.IO.Directory.CreateDirectory(contentFolder);
            }
            if (!runningConfigStatus)
            {
                System.IO.Directory.CreateDirectory(runningconfigFolder);
            }

        }

        /// <summary>
        /// Deleting with recursive set to true removes every file and subfolder inside each folder.
        /// A file that is still open can make Directory.Delete throw, which leaves the remaining
        /// folders in place.
        /// </summary>
        public static void DeleteDirectoriesForApp()
        {
            bool dayConfigStatus = System.IO.Directory.Exists(dayConfigFolder);
            bool configStatus = System.IO.Directory.Exists(configFolder);
            bool contentFolderStatus = System.IO.Directory.Exists(contentFolder);
            bool runningConfigStatus = System.IO.Directory.Exists(runningconfigFolder);

            if (dayConfigStatus)
            {
                System.IO.Directory.Delete(dayConfigFolder,true);
            }
            if (configStatus)
            {
                System.IO.Directory.Delete(configFolder, true);
            }
            if (contentFolderStatus)
            {
                System.IO.Directory.Delete(contentFolder, true);
            }
            if (runningConfigStatus)
            {
                System.IO.Directory.Delete(runningconfigFolder, true);
            }
        }
    }
}
