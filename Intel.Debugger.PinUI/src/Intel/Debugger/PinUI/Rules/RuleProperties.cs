/*
 * Gives typed access to this project's rule properties. GetPinDebuggerPropertiesAsync waits for
 * the named property-page catalogs, then builds a PinDebugger property object bound to the
 * "Project" catalog and to this instance's File, ItemType and ItemName. MEF uses the importing
 * constructor with a shared ConfiguredProject; the other constructors target a file item, a
 * properties context or an unconfigured project.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.ProjectSystem.Properties;
using Microsoft.VisualStudio.ProjectSystem.Utilities;

namespace Intel.Debugger.PinUI.Rules
{
    [Export, AppliesTo("VisualC")]
    internal class RuleProperties : StronglyTypedPropertyAccess
    {
        [ImportingConstructor]
        public RuleProperties([Import(RequiredCreationPolicy = CreationPolicy.Shared)] ConfiguredProject configuredProject)
            : base(configuredProject)
        {
        }

        public RuleProperties(ConfiguredProject configuredProject, string file, string itemType, string itemName)
            : base(configuredProject, file, itemType, itemName)
        {
        }

        public RuleProperties(ConfiguredProject configuredProject, IProjectPropertiesContext projectPropertiesContext)
            : base(configuredProject, projectPropertiesContext)
        {
        }

        public RuleProperties(ConfiguredProject configuredProject, UnconfiguredProject unconfiguredProject)
            : base(configuredProject, unconfiguredProject)
        {
        }

        /// <summary>
        /// Static cached delegate: the instance is passed as ContinueWith state rather than
        /// captured, so no closure is created per call.
        /// </summary>
        private static readonly Func<Task<IImmutableDictionary<string, IPropertyPagesCatalog>>, object, PinDebugger> CreatePinDebuggerPropertiesDelegate = CreatePinDebuggerProperties;

        private static PinDebugger CreatePinDebuggerProperties(Task<IImmutableDictionary<string, IPropertyPagesCatalog>> namedCatalogs, object state)
        {
            // The state is always the RuleProperties passed by GetPinDebuggerPropertiesAsync. The
            // continuation runs only after the catalogs task finishes, so Result does not block,
            // but a fault there rethrows and faults the returned task.
            var properties = (RuleProperties)state;
            return new PinDebugger(
                properties.ConfiguredProject, namedCatalogs.Result, "Project", properties.File, properties.ItemType, properties.ItemName);
        }

        internal Task<PinDebugger> GetPinDebuggerPropertiesAsync()
        {
            // ExecuteSynchronously runs the construction on the thread that completed the catalogs
            // task, TaskScheduler.Default avoids any ambient scheduler, and the continuation
            // cannot be cancelled.
            return GetNamedCatalogsAsync().ContinueWith(
                CreatePinDebuggerPropertiesDelegate,
                this,
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }
    }
}
