/*
 * Runs the Pin launch provider end to end. Each test sets the static OptionsPageSettings and
 * engine id, builds a ConfiguredProject from name/value pairs, and composes the providers with the
 * example's Compose. It then checks either the single target or the message of an
 * InvalidOperationException. xUnit makes a new instance for every test, so the constructor's
 * resets and a fresh kit directory precede each one, and Dispose removes that directory
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Build.Framework.XamlTypes;
using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.ProjectSystem.Debuggers;
using Microsoft.VisualStudio.ProjectSystem.Utilities;
using Xunit;
using ZalveTor;

namespace PinUI.Tests
{
    /// <summary>
    /// The launch under Pin, composed as the example composes it. One class, because the options
    /// page's settings and the engine id are process-wide.
    /// </summary>
    public class LaunchTests : IDisposable
    {
        /// <summary>
        /// Names a folder with a random 32-hex-digit name under the temp path. The field
        /// initializer creates it before the constructor body runs, so KitDir always names a
        /// directory that exists.
        /// </summary>
        private readonly string kit = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public LaunchTests()
        {
            OptionsPageSettings.KitDir = kit;
            OptionsPageSettings.LogDirectory = null;
            // These are reset for every test, since values a previous test set would otherwise
            // still be in place.
            OptionsPageSettings.LogTypes = null;
            // One test sets the engine id to Guid.Empty, so the real id is restored here before
            // each test.
            GuidList.ConcordPinAdx = new Guid(Intel.Debugger.PinUI.Constants.PinEngineId);
        }

        public void Dispose()
        {
            // The recursive delete also removes tool files a test wrote into the kit.
            Directory.Delete(kit, true);
        }

        private static ConfiguredProject Project(params string[] nameValues)
        {
            // Every project starts with a non-empty LocalDebuggerCommand so the wrapped
            // WindowsLocalDebugger can launch. A pair passed in may overwrite it, as the
            // empty-command test does.
            var values = new Dictionary<string, string> { ["LocalDebuggerCommand"] = "/work/app.exe" };
            // Expects an even count of strings read as name, value pairs; with an odd count,
            // nameValues[i + 1] runs past the end.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                values[nameValues[i]] = nameValues[i + 1];
            }
            return new ConfiguredProject(values);
        }

        private static async Task<string> OptionsAsync(ConfiguredProject project)
        {
            var targets = await PinLaunch.Program.Compose(project).QueryDebugTargetsAsync(DebugLaunchOptions.None);
            // Assert.Single fails the test unless exactly one target comes back, and returns that
            // target.
            return Assert.Single(targets).Options;
        }

        private static async Task<string> ErrorAsync(ConfiguredProject project)
        {
            // Only the message is returned, so tests can compare it with the UserVisibleStrings
            // texts. Any other exception type fails the test.
            return (await Assert.ThrowsAsync<InvalidOperationException>(() => OptionsAsync(project))).Message;
        }

        [Fact]
        public async Task TargetsCarryThePinEngineAndTheOptionsFromSettingsAndProperties()
        {
            var tool = Path.Combine(kit, "tool.dll");
            // The tool file has to exist, because an absent tool path stops the launch.
            File.WriteAllText(tool, "");
            OptionsPageSettings.LogDirectory = "/logs";
            OptionsPageSettings.LogTypes = "errors,general";
            var pinDebugger = PinLaunch.Program.Compose(Project(
                "LocalDebuggerCommandArguments", "-n 3", "LocalDebuggerWorkingDirectory", "/work",
                "PinDebuggerCommandArguments", "-follow_execv", "PinToolPath", tool,
                "PinToolCommandArguments", "-trace", "PinTimeout", "30"));

            Assert.True(await pinDebugger.CanLaunchAsync(DebugLaunchOptions.None));
            var target = Assert.Single(await pinDebugger.QueryDebugTargetsAsync(DebugLaunchOptions.None));
            Assert.Equal("/work/app.exe", target.Executable);
            Assert.Equal("-n 3", target.Arguments);
            Assert.Equal("/work", target.CurrentDirectory);
            Assert.Equal(GuidList.ConcordPinAdx, target.LaunchDebugEngineGuid);
            // The options are newline-separated key::value lines after version:1, in this fixed
            // order. The service guid is PinEventService's in braces, and error-style is
            // notification although no setting here chooses it.
            Assert.Equal(
                "version:1\npin-root::" + kit + "\npin-arguments::-follow_execv\npin-tool::" + tool +
                "\npin-tool-arguments::-trace\ntimeout::30\nvs-service-guid::{BE218192-65BA-4876-90F3-158F41212D21}" +
                "\nlog-directory::/logs\nlog-types::errors,general\nerror-style::notification",
                target.Options);
        }

        [Fact]
        public async Task CannotLaunchWithoutALocalDebuggerCommand()
        {
            // An empty value overrides the default command, so CanLaunchAsync reports false
            // instead of throwing.
            Assert.False(await PinLaunch.Program.Compose(Project("LocalDebuggerCommand", "")).CanLaunchAsync(DebugLaunchOptions.None));
        }

        [Fact]
        public async Task KitDirectoryBlankOrAbsentStopsTheLaunch()
        {
            // A whitespace-only kit directory counts as not specified rather than as a path that
            // is missing.
            OptionsPageSettings.KitDir = " ";
            Assert.Equal(UserVisibleStrings.GetPinDirectoryNotSpecifiedHowToSet(), await ErrorAsync(Project()));

            // A path under the kit that was never created gives the not-found message naming that
            // path.
            OptionsPageSettings.KitDir = Path.Combine(kit, "absent");
            Assert.Equal(UserVisibleStrings.GetPinKitPathNotFound(OptionsPageSettings.KitDir), await ErrorAsync(Project()));
        }

        [Fact]
        public async Task AbsentPinToolAndTimeoutOutsideInt32StopTheLaunch()
        {
            var tool = Path.Combine(kit, "absent.dll");
            Assert.Equal(UserVisibleStrings.GetPinToolNotFound(tool), await ErrorAsync(Project("PinToolPath", tool)));
            // 99999999999 is above Int32.MaxValue (2147483647), so it is rejected although it is
            // all digits.
            Assert.Equal("Error: '99999999999' is not a valid Pin timeout value.", await ErrorAsync(Project("PinTimeout", "99999999999")));
        }

        [Fact]
        public async Task EmptyEngineIdOrNoWrappedDebuggerStopsTheLaunch()
        {
            // The catalog leaves out WindowsLocalDebugger, so the Pin provider has nothing to
            // wrap.
            var catalog = new TypeCatalog(typeof(Intel.Debugger.PinUI.PinDebugger), typeof(Intel.Debugger.PinUI.Rules.RuleProperties));
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue(Project());
            var alone = (DebugLaunchProviderBase)container.GetExports<IDebugLaunchProvider, IDictionary<string, object>>()
                .FindByMetadata<IDebugLaunchProvider>("DebuggerName", "PinDebugger");
            // Composition still succeeds without the wrapped provider; its absence only shows when
            // targets are queried.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => alone.QueryDebugTargetsAsync(DebugLaunchOptions.None));
            Assert.Equal("Unable to find the WindowsLocalDebugger.", error.Message);

            // An empty engine id is reported as a broken install.
            GuidList.ConcordPinAdx = Guid.Empty;
            Assert.Equal(UserVisibleStrings.GetPinNotCorrectlyInstalledError(), await ErrorAsync(Project()));
        }

        [Fact]
        public async Task LogDirectoryFallsBackToTemp()
        {
            OptionsPageSettings.LogTypes = "errors";
            // TEMP is saved and restored in finally because environment variables are shared by
            // the whole process.
            var temp = Environment.GetEnvironmentVariable("TEMP");
            Environment.SetEnvironmentVariable("TEMP", "/var/tmp/pin");
            try
            {
                // LogDirectory is null, so the log-directory line takes the TEMP value.
                Assert.Contains("\nlog-directory::/var/tmp/pin\nlog-types::errors\n", await OptionsAsync(Project()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TEMP", temp);
            }
        }

        [Fact]
        public async Task ThePropertyComesFromTheProjectsOwnRuleElseFromTheEmbeddedDefault()
        {
            var projectRule = new Rule { Name = "PinDebugger" };
            // The project's own PinDebugger rule stores PinTimeout under the MSBuild name
            // ProjectPinTimeout.
            projectRule.Properties.Add(new StringProperty { Name = "PinTimeout", DataSource = new DataSource { PersistedName = "ProjectPinTimeout" } });
            var project = new ConfiguredProject(
                new Dictionary<string, string>
                {
                    ["LocalDebuggerCommand"] = "/work/app.exe",
                    ["ProjectPinTimeout"] = "45",
                    ["PinTimeout"] = "abc",
                    ["PinToolCommandArguments"] = "-trace",
                },
                projectRule);

            // The timeout is read through the project rule as 45, and the "abc" under PinTimeout
            // is not used. PinToolCommandArguments, which the project rule does not define, still
            // comes through as -trace.
            var options = await OptionsAsync(project);
            Assert.Contains("\ntimeout::45\n", options);
            Assert.Contains("\npin-tool-arguments::-trace\n", options);
        }
    }
}
