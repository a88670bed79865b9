/*
 * Declares the Windows RegisterApplicationRestart call, which asks the OS to relaunch the app with
 * a given command line.
 */
using System.Runtime.InteropServices;

namespace BelleFen.DigitalDispalySignage.Helper
{
    class RelaunchHelper
    {
        /// <summary>
        /// The flags can be combined, for example RESTART_NO_PATCH | RESTART_NO_REBOOT gives 12.
        /// </summary>
        [Flags]
        internal enum RestartFlags : int
        {
            NONE = 0,
            RESTART_NO_CRASH = 1,
            RESTART_NO_HANG = 2,
            RESTART_NO_PATCH = 4,
            RESTART_NO_REBOOT = 8
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint RegisterApplicationRestart(
            string pwzCommandLine,
            RestartFlags dwFlags);
    }
}
