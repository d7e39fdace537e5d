/*
 * Reuses the launch targets of the Visual Studio provider exported as "WindowsLocalDebugger", but
 * runs them under the debug engine GuidList.ConcordPinAdx with a generated options string. Visual
 * Studio calls CanLaunchAsync, which only checks that a program is set, and then
 * QueryDebugTargetsAsync. QueryDebugTargetsAsync clones the wrapped provider's targets and changes
 * their engine, then asks GetBstrOptionsField for the options. GetBstrOptionsField combines
 * options-page settings (KitDir, LogTypes, LogDirectory) with project properties evaluated through
 * RuleProperties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Intel.Debugger.PinUI.Rules;

using ZalveTor;

using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.ProjectSystem.Debuggers;
using Microsoft.VisualStudio.ProjectSystem.Utilities;
using Microsoft.VisualStudio.ProjectSystem.Utilities.DebuggerProviders;
using Microsoft.VisualStudio.ProjectSystem.VS.Debuggers;

using static ZalveTor.OptionsPageSettings;

namespace Intel.Debugger.PinUI
{
    [ExportDebugger("PinDebugger")]
    [AppliesTo("VisualC")]
    public class PinDebugger : DebugLaunchProviderBase
    {
        /// <summary>
        /// Metadata value matched against "DebuggerName" to select the provider whose targets are
        /// reused.
        /// </summary>
        private const string WrappedDebuggerName = "WindowsLocalDebugger";

        [ImportingConstructor]
        public PinDebugger(ConfiguredProject configuredProject)
            : base(configuredProject)
        {
        }

        [Import]
        private RuleProperties DebuggerProperties { get; set; }

        [ImportMany]
        public List<Lazy<IDebugLaunchProvider, IDictionary<string, object>>> DebugProviders { get; set; }

        /// <summary>
        /// Looked up again on every access; QueryDebugTargetsAsync treats any result that is not a
        /// DebugLaunchProviderBase as not found.
        /// </summary>
        protected IDebugLaunchProvider WrappedDebugger => DebugProviders.FindByMetadata<IDebugLaunchProvider>(
            "DebuggerName",
            WrappedDebuggerName);

        /// <summary>
        /// IsNullOrEmpty lets a whitespace-only command through, unlike the IsNullOrWhiteSpace
        /// checks used for the options.
        /// </summary>
        public override async Task<bool> CanLaunchAsync(DebugLaunchOptions launchOptions)
        {
            var debuggerProperties = await DebuggerProperties.GetPinDebuggerPropertiesAsync();

            var program = await debuggerProperties.LocalDebuggerCommand.GetEvaluatedValueAtEndAsync();

            return !string.IsNullOrEmpty(program);
        }

        public override async Task<IReadOnlyList<IDebugLaunchSettings>> QueryDebugTargetsAsync(DebugLaunchOptions launchOptions)
        {
            var launchDebugSetting = new DebugLaunchSettings(launchOptions);

            // An empty engine id is reported as a broken installation before the wrapped provider
            // is queried.
            if (GuidList.ConcordPinAdx == Guid.Empty)
            {
                throw new InvalidOperationException(UserVisibleStrings.GetPinNotCorrectlyInstalledError());
            }

            var wrappedDebuggerProviderBase = WrappedDebugger as DebugLaunchProviderBase;
            if (wrappedDebuggerProviderBase == null)
            {
                throw new InvalidOperationException($"Unable to find the {WrappedDebuggerName}.");
            }
            var targets = await wrappedDebuggerProviderBase.QueryDebugTargetsAsync(launchOptions);
            // The engine and options are changed on these clones, not on the objects the wrapped
            // provider returned.
            var settings = targets.Select(setting => setting.Clone()).ToList();
            settings.ForEach(setting => setting.LaunchDebugEngineGuid = GuidList.ConcordPinAdx);

            // Async methods cannot have out parameters, so the callbacks write results into these
            // locals.
            string bstrOptions = string.Empty, msg = string.Empty;
            if (!await GetBstrOptionsField(b => { bstrOptions = b; }, h => { msg = h; }))
            {
                throw new InvalidOperationException(msg);
            }

            // Every target gets the same options string.
            settings.ForEach(setting => setting.Options = bstrOptions);

            return settings.ToArray();
        }

        async Task<bool> GetBstrOptionsField(Action<string> bstrOptions, Action<string> error)
        {
            // Builds a "version:1" header followed by newline-separated "key::value" lines. With
            // KitDir C:\pin and nothing else set, the result is version:1, pin-root::C:\pin,
            // vs-service-guid::{...}, log-types:: and error-style::notification.
            string options = "version:1";

            // The kit directory is required and must exist; this is checked before any project
            // property is evaluated.
            if (string.IsNullOrWhiteSpace(KitDir))
            {
                error(UserVisibleStrings.GetPinDirectoryNotSpecifiedHowToSet());
                return false;
            }
            else if (!Directory.Exists(KitDir))
            {
                error(UserVisibleStrings.GetPinKitPathNotFound(KitDir));
                return false;
            }
            else
            {
                options += "\npin-root::" + KitDir;
            }

            var debuggerProperties = await DebuggerProperties.GetPinDebuggerPropertiesAsync();
            var pinCmdArg = await debuggerProperties.PinDebuggerCommandArguments.GetEvaluatedValueAtEndAsync();
            if (!string.IsNullOrWhiteSpace(pinCmdArg))
            {
                options += "\npin-arguments::" + pinCmdArg;
            }

            var pinToolPath = await debuggerProperties.PinToolPath.GetEvaluatedValueAtEndAsync();
            // A tool path is optional, but if one is given the file must exist.
            if (!string.IsNullOrWhiteSpace(pinToolPath))
            {
                if (File.Exists(pinToolPath))
                {
                    options += "\npin-tool::" + pinToolPath;
                }
                else
                {
                    error(UserVisibleStrings.GetPinToolNotFound(pinToolPath));
                    return false;
                }
            }

            var pinToolCmdArg = await debuggerProperties.PinToolCommandArguments.GetEvaluatedValueAtEndAsync();
            if (!string.IsNullOrWhiteSpace(pinToolCmdArg))
            {
                options += "\npin-tool-arguments::" + pinToolCmdArg;
            }

            var timeout = await debuggerProperties.PinTimeout.GetEvaluatedValueAtEndAsync();
            if (!string.IsNullOrWhiteSpace(timeout))
            {
                try
                {
                    // Parsing only validates the value, and the original text is appended. "30"
                    // passes, while "abc" or a value beyond Int32 range throws, and the catch
                    // turns that into an error.
                    Int32.Parse(timeout);
                    options += "\ntimeout::" + timeout;
                }
                catch
                {
                    error($"Error: '{timeout}' is not a valid Pin timeout value.");
                    return false;
                }
            }

            options += "\nvs-service-guid::{" + PinEventService.ServiceGuid + "}";

            // A log directory line is written only when log types are set, and it falls back to
            // the TEMP variable. Otherwise an empty log-types line is still emitted.
            if (!string.IsNullOrWhiteSpace(LogTypes))
            {
                if (string.IsNullOrWhiteSpace(LogDirectory))
                {
                    options += "\nlog-directory::" + Environment.GetEnvironmentVariable("TEMP");
                }
                else
                {
                    options += "\nlog-directory::" + LogDirectory;
                }

                options += "\nlog-types::" + LogTypes;
            }
            else
            {
                options += "\nlog-types::";
            }

            options += "\nerror-style::notification";

            // Reached only when every check passed. On failure, error is called once and false is
            // returned instead.
            bstrOptions(options);
            return true;
        }
    }
}
