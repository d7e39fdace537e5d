// Stand-in for the host's own "WindowsLocalDebugger" launch provider, a part of Visual Studio:
// it builds one target from the project's LocalDebugger* properties for the Pin debugger to wrap.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Microsoft.VisualStudio.ProjectSystem.Debuggers;
using Microsoft.VisualStudio.ProjectSystem.VS.Debuggers;

namespace Microsoft.VisualStudio.ProjectSystem.Utilities.DebuggerProviders
{
    [ExportDebugger("WindowsLocalDebugger")]
    [AppliesTo("VisualC")]
    public class WindowsLocalDebugger : DebugLaunchProviderBase
    {
        [ImportingConstructor]
        public WindowsLocalDebugger(ConfiguredProject configuredProject)
            : base(configuredProject)
        {
        }

        public override Task<bool> CanLaunchAsync(DebugLaunchOptions launchOptions)
        {
            return Task.FromResult(ConfiguredProject.GetEvaluatedPropertyValue("LocalDebuggerCommand").Length > 0);
        }

        public override Task<IReadOnlyList<IDebugLaunchSettings>> QueryDebugTargetsAsync(DebugLaunchOptions launchOptions)
        {
            // Only the command, arguments and working directory are set, leaving
            // LaunchDebugEngineGuid empty and Options null. Visual Studio's provider also chooses
            // the engine and sets the environment.
            var target = new DebugLaunchSettings(launchOptions)
            {
                Executable = ConfiguredProject.GetEvaluatedPropertyValue("LocalDebuggerCommand"),
                Arguments = ConfiguredProject.GetEvaluatedPropertyValue("LocalDebuggerCommandArguments"),
                CurrentDirectory = ConfiguredProject.GetEvaluatedPropertyValue("LocalDebuggerWorkingDirectory"),
            };
            return Task.FromResult<IReadOnlyList<IDebugLaunchSettings>>(new[] { target });
        }
    }
}
