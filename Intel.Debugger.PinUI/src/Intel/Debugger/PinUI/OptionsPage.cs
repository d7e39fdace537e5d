/*
 * Shows three text settings on a Visual Studio options page. The properties keep no state of their
 * own: each one reads and writes the static OptionsPageSettings. So what DialogPage loads from
 * storage, or what the user types, is at once what launch code reads, and a value set in
 * OptionsPageSettings elsewhere is what the page shows and saves.
 */
using System.ComponentModel;

using Microsoft.VisualStudio.Shell;

using ZalveTor;

namespace Intel.Debugger.PinUI
{
    /// <summary>
    /// Tools > Options > Pin Debugger > Settings. Each property is stored in OptionsPageSettings,
    /// which the launch and the attach read.
    /// </summary>
    public class OptionsPage : DialogPage
    {
        [Category(UserVisibleStrings.GeneralCategory)]
        [DisplayName(UserVisibleStrings.PinKitDirDisplayName)]
        [Description(UserVisibleStrings.PinKitDirDescription)]
        public string KitDir
        {
            get { return OptionsPageSettings.KitDir; }
            // Nothing is checked or trimmed here. A blank or missing kit directory is only
            // rejected later, when a launch queries its targets.
            set { OptionsPageSettings.KitDir = value; }
        }

        [Category(UserVisibleStrings.InternalLoggingCategory)]
        [DisplayName(UserVisibleStrings.LogDirDisplayName)]
        [Description(UserVisibleStrings.LogDirDescription)]
        public string LogDirectory
        {
            get { return OptionsPageSettings.LogDirectory; }
            set { OptionsPageSettings.LogDirectory = value; }
        }

        [Category(UserVisibleStrings.InternalLoggingCategory)]
        [DisplayName(UserVisibleStrings.LogOptionsDisplayName)]
        [Description(UserVisibleStrings.LoggingOptionsDescription)]
        public string LogTypes
        {
            get { return OptionsPageSettings.LogTypes; }
            set { OptionsPageSettings.LogTypes = value; }
        }
    }
}
