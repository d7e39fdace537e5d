// Does the host's part of a launch under Pin: a project, the options page's values, the engine id,
// MEF composition; then prints what the Pin debugger would hand to Visual Studio.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using Intel.Debugger.PinUI;
using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.ProjectSystem.Debuggers;
using Microsoft.VisualStudio.ProjectSystem.Utilities;
using Microsoft.VisualStudio.ProjectSystem.Utilities.DebuggerProviders;
using ZalveTor;

namespace PinLaunch
{
    public static class Program
    {
        /// <summary>
        /// Arguments are Name=Value: KitDir, LogDirectory and LogTypes go to the options page's
        /// settings, every other name is a project property.
        /// </summary>
        public static int Main(string[] args)
        {
            var properties = args.Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
            OptionsPageSettings.KitDir = Take(properties, nameof(OptionsPageSettings.KitDir));
            OptionsPageSettings.LogDirectory = Take(properties, nameof(OptionsPageSettings.LogDirectory));
            OptionsPageSettings.LogTypes = Take(properties, nameof(OptionsPageSettings.LogTypes));
            GuidList.ConcordPinAdx = new Guid(Intel.Debugger.PinUI.Constants.PinEngineId);

            var pinDebugger = Compose(new ConfiguredProject(properties));
            try
            {
                var canLaunch = pinDebugger.CanLaunchAsync(DebugLaunchOptions.None).Result;
                Console.WriteLine("Can launch: " + canLaunch);
                if (!canLaunch)
                {
                    return 1;
                }

                foreach (var target in pinDebugger.QueryDebugTargetsAsync(DebugLaunchOptions.None).Result)
                {
                    Console.WriteLine("Program: " + target.Executable);
                    Console.WriteLine("Arguments: " + target.Arguments);
                    Console.WriteLine("Directory: " + target.CurrentDirectory);
                    Console.WriteLine("Engine: " + target.LaunchDebugEngineGuid.ToString("B"));
                    Console.WriteLine("Options:\n" + target.Options);
                }
                return 0;
            }
            catch (AggregateException e)
            {
                Console.WriteLine(e.InnerException.Message);
                return 1;
            }
        }

        /// <summary>
        /// Composes the launch providers for one project from a TypeCatalog, as Visual Studio's
        /// project system does, and returns the one exported as "PinDebugger".
        /// </summary>
        public static DebugLaunchProviderBase Compose(ConfiguredProject project)
        {
            var catalog = new TypeCatalog(typeof(Intel.Debugger.PinUI.PinDebugger), typeof(Intel.Debugger.PinUI.Rules.RuleProperties), typeof(WindowsLocalDebugger));
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue(project);
            return (DebugLaunchProviderBase)container.GetExports<IDebugLaunchProvider, IDictionary<string, object>>()
                .FindByMetadata<IDebugLaunchProvider>("DebuggerName", "PinDebugger");
        }

        private static string Take(IDictionary<string, string> properties, string name)
        {
            properties.TryGetValue(name, out var value);
            properties.Remove(name);
            return value;
        }
    }
}
