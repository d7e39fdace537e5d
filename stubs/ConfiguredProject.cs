// Stand-in for the Visual Studio project system (CPS), which no registry serves: a configured
// project holding its evaluated property values and the rules that the project itself defines.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Microsoft.Build.Framework.XamlTypes;
using Microsoft.VisualStudio.ProjectSystem.Properties;

namespace Microsoft.VisualStudio.ProjectSystem
{
    public class ConfiguredProject
    {
        private readonly IImmutableDictionary<string, string> evaluatedProperties;

        public ConfiguredProject(IDictionary<string, string> evaluatedProperties, params Rule[] projectRules)
        {
            this.evaluatedProperties = evaluatedProperties.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase);
            Services = new ConfiguredProjectServices(this, projectRules);
        }

        public ConfiguredProjectServices Services { get; }

        /// <summary>
        /// An unset property reads as empty, as MSBuild evaluates it.
        /// </summary>
        public string GetEvaluatedPropertyValue(string name)
        {
            return evaluatedProperties.TryGetValue(name, out var value) ? value : string.Empty;
        }
    }

    public class ConfiguredProjectServices
    {
        internal ConfiguredProjectServices(ConfiguredProject project, IEnumerable<Rule> projectRules)
        {
            PropertyPagesCatalog = new PropertyPagesCatalogProvider(project, projectRules);
            AdditionalRuleDefinitions = new AdditionalRuleDefinitions(PropertyPagesCatalog);
        }

        public AdditionalRuleDefinitions AdditionalRuleDefinitions { get; }

        public PropertyPagesCatalogProvider PropertyPagesCatalog { get; }
    }

    /// <summary>
    /// The project before a configuration is chosen; the stand-in keeps project-level values only.
    /// </summary>
    public class UnconfiguredProject
    {
    }

    /// <summary>
    /// Export metadata naming the project kinds a part serves.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AppliesToAttribute : Attribute
    {
        public AppliesToAttribute(string appliesTo)
        {
            AppliesTo = appliesTo;
        }

        public string AppliesTo { get; }
    }
}
