/*
 * Process-wide static settings with plain accessors; GetLaunchOptions reads LogTypes and
 * LogDirectory, where null or empty means no logging or the TEMP directory.
 */
namespace ZalveTor
{
    /// <summary>
    /// This utility class holds AttachOptions Dialog configuration settings
    /// </summary>
    public static class OptionsPageSettings
    {
        private static string _kitDir;
        public static string KitDir { get { return _kitDir; } set { _kitDir = value; } }

        private static string _logTypes;
        public static string LogTypes { get { return _logTypes; } set { _logTypes = value; } }

        private static string _logDirectory;
        public static string LogDirectory { get { return _logDirectory; } set { _logDirectory = value; } }
    }
}
