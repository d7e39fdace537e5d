// Stand-in for the Visual Studio project system (CPS), which no registry serves: debug launch
// providers, their MEF export and the launch settings they return.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.ProjectSystem.VS.Debuggers;

namespace Microsoft.VisualStudio.ProjectSystem.Debuggers
{
    [Flags]
    public enum DebugLaunchOptions
    {
        /// <summary>
        /// Only None is defined here, while the project system's enum also carries flags such as
        /// NoDebug.
        /// </summary>
        None = 0
    }

    /// <summary>
    /// Unlike the project system's interface, this one declares no LaunchAsync, so nothing here
    /// starts a debugger and only targets can be queried.
    /// </summary>
    public interface IDebugLaunchProvider
    {
        Task<bool> CanLaunchAsync(DebugLaunchOptions launchOptions);
    }

    public abstract class DebugLaunchProviderBase : IDebugLaunchProvider
    {
        protected DebugLaunchProviderBase(ConfiguredProject configuredProject)
        {
            ConfiguredProject = configuredProject;
        }

        protected ConfiguredProject ConfiguredProject { get; }

        public abstract Task<bool> CanLaunchAsync(DebugLaunchOptions launchOptions);

        public abstract Task<IReadOnlyList<IDebugLaunchSettings>> QueryDebugTargetsAsync(DebugLaunchOptions launchOptions);
    }

    /// <summary>
    /// Exports a launch provider with its name as the "DebuggerName" metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportDebuggerAttribute : ExportAttribute
    {
        public ExportDebuggerAttribute(string debuggerName)
            : base(typeof(IDebugLaunchProvider))
        {
            DebuggerName = debuggerName;
        }

        public string DebuggerName { get; }
    }
}

namespace Microsoft.VisualStudio.ProjectSystem.VS.Debuggers
{
    using Microsoft.VisualStudio.ProjectSystem.Debuggers;

    public interface IDebugLaunchSettings
    {
        DebugLaunchOptions LaunchOptions { get; }

        string Executable { get; }

        string Arguments { get; }

        string CurrentDirectory { get; }

        Guid LaunchDebugEngineGuid { get; }

        string Options { get; }
    }

    /// <summary>
    /// This class holds only these few fields, while the project system's launch settings also
    /// carry a process id, environment, launch operation and more.
    /// </summary>
    public class DebugLaunchSettings : IDebugLaunchSettings
    {
        public DebugLaunchSettings(DebugLaunchOptions launchOptions)
        {
            LaunchOptions = launchOptions;
        }

        public DebugLaunchOptions LaunchOptions { get; }

        public string Executable { get; set; }

        public string Arguments { get; set; }

        public string CurrentDirectory { get; set; }

        public Guid LaunchDebugEngineGuid { get; set; }

        public string Options { get; set; }
    }
}

namespace Microsoft.VisualStudio.ProjectSystem.Utilities
{
    public static class ExportExtensions
    {
        /// <summary>
        /// The value of the first export whose metadata holds the key with an equal value; null
        /// when none does.
        /// </summary>
        public static T FindByMetadata<T>(this IEnumerable<Lazy<T, IDictionary<string, object>>> exports, string metadataName, object metadataValue)
            where T : class
        {
            return exports.FirstOrDefault(export => export.Metadata.TryGetValue(metadataName, out var value) && Equals(value, metadataValue))?.Value;
        }
    }
}

namespace Microsoft.VisualStudio.ProjectSystem.Utilities.DebuggerProviders
{
    using Microsoft.VisualStudio.ProjectSystem.VS.Debuggers;

    public static class DebugLaunchSettingsExtensions
    {
        public static DebugLaunchSettings Clone(this IDebugLaunchSettings settings)
        {
            return new DebugLaunchSettings(settings.LaunchOptions)
            {
                Executable = settings.Executable,
                Arguments = settings.Arguments,
                CurrentDirectory = settings.CurrentDirectory,
                LaunchDebugEngineGuid = settings.LaunchDebugEngineGuid,
                Options = settings.Options,
            };
        }
    }
}
