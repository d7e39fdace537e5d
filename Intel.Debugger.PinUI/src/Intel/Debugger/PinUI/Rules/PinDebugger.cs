/*
 * Wraps a project-system rule for the PinDebugger schema and reads nine debugger settings from it
 * as evaluated properties. The constructors either bind the rule from a catalog picked by context
 * name or take a ready-made rule, and they record the file and item it applies to. When the bound
 * rule is null, or lacks a property, each getter turns to a fallback rule. That rule is parsed
 * lazily from XAML embedded in the assembly, registered with the project, and bound to the same
 * file and item. The parsed XAML rule is static and shared, and one lock guards it.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.ProjectSystem.Properties;
using Microsoft.VisualStudio.ProjectSystem.Utilities;

using Microsoft.Build.Framework.XamlTypes;
using System.IO;
using System.Xaml;

namespace Intel.Debugger.PinUI.Rules
{
    internal class PinDebugger
    {
        /// <summary>
        /// GetRule binds catalogs to this name, and the embedded XAML is searched for a rule with
        /// this name, ignoring case.
        /// </summary>
        internal const string SchemaName = "PinDebugger";
        internal const string PrimaryDataSourceItemType = null;
        internal const string PrimaryDataSourceLabel = "";

        internal const string PinDebuggerCommandArgumentsProperty = "PinDebuggerCommandArguments";
        internal const string PinToolPathProperty = "PinToolPath";
        internal const string PinToolCommandArgumentsProperty = "PinToolCommandArguments";
        internal const string PinTimeoutProperty = "PinTimeout";
        internal const string LocalDebuggerCommandProperty = "LocalDebuggerCommand";
        internal const string LocalDebuggerCommandArgumentsProperty = "LocalDebuggerCommandArguments";
        internal const string LocalDebuggerWorkingDirectoryProperty = "LocalDebuggerWorkingDirectory";
        internal const string LocalDebuggerEnvironmentProperty = "LocalDebuggerEnvironment";
        internal const string LocalDebuggerMergeEnvironmentProperty = "LocalDebuggerMergeEnvironment";

        /// <summary>
        /// Static, so one lock serialises fallback setup across every instance, which also protects
        /// the shared deserializedFallbackRule.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Null when the context has no catalog; the getters then read from the fallback rule
        /// alone.
        /// </summary>
        private IRule rule;

        /// <summary>
        /// The file, item type and item name are passed again when the fallback rule is bound, so
        /// it addresses the same item as rule.
        /// </summary>
        private string file;

        private string itemType;

        private string itemName;

        private ConfiguredProject configuredProject;

        private IImmutableDictionary<string, IPropertyPagesCatalog> catalogs;

        private IRule fallbackRule;

        /// <summary>
        /// Parsed at most once and then reused by later instances; it is renamed before being
        /// registered with any project.
        /// </summary>
        private static Rule deserializedFallbackRule;

        /// <summary>
        /// This constructor sets no project, so GeneratedFallbackRule stays null and the getters
        /// can only read from this rule.
        /// </summary>
        internal PinDebugger(IRule rule)
        {
            this.rule = rule;
        }

        /// <summary>
        /// GetRule runs before this body, so a context key missing from catalogs yields a null rule
        /// rather than an error.
        /// </summary>
        internal PinDebugger(ConfiguredProject configuredProject, IImmutableDictionary<string, IPropertyPagesCatalog> catalogs, string context, string file, string itemType, string itemName) 
            : this (GetRule(catalogs.GetValueOrDefault(context), file, itemType, itemName))
        {
            if (configuredProject == null)
            {
                throw new ArgumentNullException("configuredProject");
            }
            
            this.configuredProject = configuredProject;
            this.catalogs = catalogs;
            this.file = file;
            this.itemType = itemType;
            this.itemName = itemName;
        }

        /// <summary>
        /// The rule's own File, ItemType and ItemName are copied so that a fallback binding targets
        /// the same item.
        /// </summary>
        internal PinDebugger(IRule rule, ConfiguredProject configuredProject)
            : this (rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            if (configuredProject == null)
            {
                throw new ArgumentNullException("configuredProject");
            }

            this.configuredProject = configuredProject;
            this.rule = rule;
            this.file = this.rule.File;
            this.itemType = this.rule.ItemType;
            this.itemName = this.rule.ItemName;
        }

        /// <summary>
        /// A project-file context becomes a null file through GetContextFile, while its item type
        /// and name pass through unchanged.
        /// </summary>
        internal PinDebugger(ConfiguredProject configuredProject, IImmutableDictionary<string, IPropertyPagesCatalog> catalogs, string context, IProjectPropertiesContext propertyContext)
            : this (configuredProject, catalogs, context, GetContextFile(propertyContext), propertyContext.ItemType, propertyContext.ItemName)
        {
        }

        /// <summary>
        /// Binds to the "Project" context with no file or item, that is, to project-level settings.
        /// </summary>
        internal PinDebugger(ConfiguredProject configuredProject, IImmutableDictionary<string, IPropertyPagesCatalog> catalogs)
            : this (configuredProject, catalogs, "Project", null, null, null)
        {
        }

        public IRule Rule
        {
            get { return rule; }
        }

        internal IEvaluatedProperty PinDebuggerCommandArguments
        {
            // Example: if rule is bound but GetProperty returns null for this name, the right side
            // asks the fallback rule; if rule is null, both sides query the fallback; the result
            // is null only when neither rule has the property.
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(PinDebuggerCommandArgumentsProperty) ?? GeneratedFallbackRule?.GetProperty(PinDebuggerCommandArgumentsProperty)); }
        }

        internal IEvaluatedProperty PinToolPath
        {
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(PinToolPathProperty) ?? GeneratedFallbackRule?.GetProperty(PinToolPathProperty)); }
        }

        internal IEvaluatedProperty PinToolCommandArguments
        {
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(PinToolCommandArgumentsProperty) ?? GeneratedFallbackRule?.GetProperty(PinToolCommandArgumentsProperty)); }
        }

        /// <summary>
        /// The timeout comes back as an evaluated property like the others; nothing here converts
        /// it to a number.
        /// </summary>
        internal IEvaluatedProperty PinTimeout
        {
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(PinTimeoutProperty) ?? GeneratedFallbackRule?.GetProperty(PinTimeoutProperty)); }
        }

        internal IEvaluatedProperty LocalDebuggerCommand
        {
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(LocalDebuggerCommandProperty) ?? GeneratedFallbackRule?.GetProperty(LocalDebuggerCommandProperty)); }
        }

        internal IEvaluatedProperty LocalDebuggerCommandArguments
        {
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(LocalDebuggerCommandArgumentsProperty) ?? GeneratedFallbackRule?.GetProperty(LocalDebuggerCommandArgumentsProperty)); }
        }

        internal IEvaluatedProperty LocalDebuggerWorkingDirectory
        {
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(LocalDebuggerWorkingDirectoryProperty) ?? GeneratedFallbackRule?.GetProperty(LocalDebuggerWorkingDirectoryProperty)); }
        }

        internal IEvaluatedProperty LocalDebuggerEnvironment
        {
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(LocalDebuggerEnvironmentProperty) ?? GeneratedFallbackRule?.GetProperty(LocalDebuggerEnvironmentProperty)); }
        }

        internal IEvaluatedProperty LocalDebuggerMergeEnvironment
        {
            get { return (IEvaluatedProperty)((rule ?? GeneratedFallbackRule)?.GetProperty(LocalDebuggerMergeEnvironmentProperty) ?? GeneratedFallbackRule?.GetProperty(LocalDebuggerMergeEnvironmentProperty)); }
        }

        /// <summary>
        /// Built lazily under a lock shared by all instances, since the parsed rule is static;
        /// checked again inside the lock so initialisation runs once per instance. It stays null
        /// for instances made from a bare rule, since they have no project.
        /// </summary>
        private IRule GeneratedFallbackRule
        {
            get
            {
                // The outer check skips the lock once fallbackRule is set, and it returns null
                // without locking when there is no project.
                if (fallbackRule == null && configuredProject != null)
                {
                    lock (locker)
                    {
                        if (fallbackRule == null)
                        {
                            InitializeFallbackRule();
                        }
                    }
                }

                return fallbackRule;
            }
        }

        /// <summary>
        /// A null catalog gives a null rule, so a missing context produces an instance that relies
        /// on the fallback.
        /// </summary>
        private static IRule GetRule(IPropertyPagesCatalog catalog, string file, string itemType, string itemName)
        {
            if (catalog == null)
            {
                return null;
            }

            return catalog.BindToContext(SchemaName, file, itemType, itemName);
        }

        private static string GetContextFile(IProjectPropertiesContext propertiesContext)
        {
            // Returning null for the project file makes binding address project-level properties
            // rather than a named file.
            if (propertiesContext.IsProjectFile)
            {
                return null;
            }

            return propertiesContext.File;
        }

        private void InitializeFallbackRule()
        {
            if (configuredProject == null)
            {
                return;
            }

            // Only the first caller parses the resource; later calls skip straight to registering
            // and binding.
            if (deserializedFallbackRule == null)
            {
                Stream resourceStream = null;

                // Hold on to this assembly locally, or else it will be unloaded before the stream is disposed, causing an exception to be 
                // thrown
                Assembly assembly = Assembly.GetExecutingAssembly();

                try
                {
                    resourceStream = assembly.GetManifestResourceStream("XamlRuleToCode:PinDebugger.xaml");
                    // The loaded root is cast to IProjectSchemaNode, and only its Rule objects are
                    // scanned.
                    foreach (object projectSchemaObject in ((IProjectSchemaNode)XamlServices.Load(resourceStream)).GetSchemaObjects(typeof(Rule)))
                    {
                        Rule schemaRule = (Rule)projectSchemaObject;
                        if (StringComparer.OrdinalIgnoreCase.Equals(schemaRule.Name, SchemaName))
                        {
                            deserializedFallbackRule = schemaRule;

                            // Change the instance name to a globally unique one
                            deserializedFallbackRule.Name = "7a010c3c-5406-43d9-95ee-9e6380b10991";
                            // Only the first rule whose name matches is kept.
                            break;
                        }
                    }
                }
                finally
                {
                    // The null-conditional call covers a stream that was never opened, and the
                    // finally block disposes it even when parsing throws.
                    resourceStream?.Dispose();
                }
            }

            // This runs once for each instance that initialises, adding the shared rule under a
            // fixed context name that the memory-only catalog below is read from.
            configuredProject.Services.AdditionalRuleDefinitions.AddRuleDefinition(deserializedFallbackRule, "FallbackRuleCodeGenerationContext");

            IPropertyPagesCatalog catalog = configuredProject.Services.PropertyPagesCatalog.GetMemoryOnlyCatalog(
                "FallbackRuleCodeGenerationContext");

            // Binding uses the renamed rule name together with this instance's file, item type and
            // item name.
            fallbackRule = catalog.BindToContext(deserializedFallbackRule.Name, file, itemType, itemName);
        }
    }
}
