using System;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// Information about the system the bootstrapper runs on
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>
        /// Tells whether the operating system is 64-bit
        /// </summary>
        /// <returns>True on a 64-bit operating system, otherwise false</returns>
        public static bool IsWin64()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
