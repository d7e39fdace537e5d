// Stand-in for the Visual Studio project system (CPS), which no registry serves: rule catalogs
// that bind a rule definition to the project's evaluated property values.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Build.Framework.XamlTypes;

namespace Microsoft.VisualStudio.ProjectSystem.Properties
{
    public interface IEvaluatedProperty
    {
        Task<string> GetEvaluatedValueAtEndAsync();
    }

    public interface IRule
    {
        string File { get; }

        string ItemType { get; }

        string ItemName { get; }

        /// <summary>
        /// Null when the rule does not define the property.
        /// </summary>
        IEvaluatedProperty GetProperty(string propertyName);
    }

    public interface IPropertyPagesCatalog
    {
        /// <summary>
        /// Null when the catalog holds no rule of that name.
        /// </summary>
        IRule BindToContext(string schemaName, string file, string itemType, string itemName);
    }

    public interface IProjectPropertiesContext
    {
        bool IsProjectFile { get; }

        string File { get; }

        string ItemType { get; }

        string ItemName { get; }
    }

    public class PropertyPagesCatalogProvider
    {
        private readonly ConfiguredProject project;
        private readonly IImmutableDictionary<string, IPropertyPagesCatalog> namedCatalogs;
        private readonly ConcurrentDictionary<string, PropertyPagesCatalog> memoryOnlyCatalogs = new ConcurrentDictionary<string, PropertyPagesCatalog>();

        internal PropertyPagesCatalogProvider(ConfiguredProject project, IEnumerable<Rule> projectRules)
        {
            this.project = project;
            var projectCatalog = new PropertyPagesCatalog(project);
            foreach (var rule in projectRules)
            {
                projectCatalog.Add(rule);
            }

            namedCatalogs = ImmutableDictionary<string, IPropertyPagesCatalog>.Empty.Add("Project", projectCatalog);
        }

        /// <summary>
        /// This catalog set holds one "Project" catalog with only the rules handed to
        /// ConfiguredProject. The Visual Studio project system also offers catalogs such as File
        /// and BrowseObject, filled from the rule files the project imports.
        /// </summary>
        public Task<IImmutableDictionary<string, IPropertyPagesCatalog>> GetNamedCatalogsAsync()
        {
            return Task.FromResult(namedCatalogs);
        }

        public IPropertyPagesCatalog GetMemoryOnlyCatalog(string context)
        {
            return memoryOnlyCatalogs.GetOrAdd(context, _ => new PropertyPagesCatalog(project));
        }
    }

    public class AdditionalRuleDefinitions
    {
        private readonly PropertyPagesCatalogProvider catalogs;

        internal AdditionalRuleDefinitions(PropertyPagesCatalogProvider catalogs)
        {
            this.catalogs = catalogs;
        }

        /// <summary>
        /// Registers the definition in the context's memory-only catalog; a second one of the same
        /// name replaces the first.
        /// </summary>
        public void AddRuleDefinition(Rule ruleDefinition, string context)
        {
            ((PropertyPagesCatalog)catalogs.GetMemoryOnlyCatalog(context)).Add(ruleDefinition);
        }
    }

    internal class PropertyPagesCatalog : IPropertyPagesCatalog
    {
        private readonly ConfiguredProject project;
        private readonly ConcurrentDictionary<string, Rule> rules = new ConcurrentDictionary<string, Rule>(StringComparer.OrdinalIgnoreCase);

        internal PropertyPagesCatalog(ConfiguredProject project)
        {
            this.project = project;
        }

        internal void Add(Rule rule)
        {
            rules[rule.Name] = rule;
        }

        public IRule BindToContext(string schemaName, string file, string itemType, string itemName)
        {
            return rules.TryGetValue(schemaName, out var rule) ? new BoundRule(project, rule, file, itemType, itemName) : null;
        }
    }

    internal class BoundRule : IRule
    {
        private readonly ConfiguredProject project;
        private readonly Rule definition;

        internal BoundRule(ConfiguredProject project, Rule definition, string file, string itemType, string itemName)
        {
            this.project = project;
            this.definition = definition;
            File = file;
            ItemType = itemType;
            ItemName = itemName;
        }

        public string File { get; }

        public string ItemType { get; }

        public string ItemName { get; }

        /// <summary>
        /// The value is read from the project under the property's persisted name when its data
        /// source gives one, else under the property's own name.
        /// </summary>
        public IEvaluatedProperty GetProperty(string propertyName)
        {
            var property = definition.Properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, propertyName));
            if (property == null)
            {
                return null;
            }

            var persistedName = property.DataSource?.PersistedName;
            return new EvaluatedProperty(project, string.IsNullOrEmpty(persistedName) ? property.Name : persistedName);
        }
    }

    internal class EvaluatedProperty : IEvaluatedProperty
    {
        private readonly ConfiguredProject project;
        private readonly string name;

        internal EvaluatedProperty(ConfiguredProject project, string name)
        {
            this.project = project;
            this.name = name;
        }

        /// <summary>
        /// The value comes from the dictionary given to ConfiguredProject, not from evaluating the
        /// project's MSBuild files as the project system does, so "at end" changes nothing here.
        /// </summary>
        public Task<string> GetEvaluatedValueAtEndAsync()
        {
            return Task.FromResult(project.GetEvaluatedPropertyValue(name));
        }
    }

    /// <summary>
    /// Base of the generated rule accessors: the project and the file and item that rules bind to.
    /// </summary>
    public abstract class StronglyTypedPropertyAccess
    {
        protected StronglyTypedPropertyAccess(ConfiguredProject configuredProject)
            : this(configuredProject, null, null, null)
        {
        }

        protected StronglyTypedPropertyAccess(ConfiguredProject configuredProject, string file, string itemType, string itemName)
        {
            ConfiguredProject = configuredProject ?? throw new ArgumentNullException(nameof(configuredProject));
            File = file;
            ItemType = itemType;
            ItemName = itemName;
        }

        protected StronglyTypedPropertyAccess(ConfiguredProject configuredProject, IProjectPropertiesContext projectPropertiesContext)
            : this(configuredProject, projectPropertiesContext.IsProjectFile ? null : projectPropertiesContext.File, projectPropertiesContext.ItemType, projectPropertiesContext.ItemName)
        {
        }

        protected StronglyTypedPropertyAccess(ConfiguredProject configuredProject, UnconfiguredProject unconfiguredProject)
            : this(configuredProject)
        {
        }

        public ConfiguredProject ConfiguredProject { get; }

        public string File { get; }

        public string ItemType { get; }

        public string ItemName { get; }

        protected Task<IImmutableDictionary<string, IPropertyPagesCatalog>> GetNamedCatalogsAsync()
        {
            return ConfiguredProject.Services.PropertyPagesCatalog.GetNamedCatalogsAsync();
        }
    }
}
