using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using ZalveTor;

using Task = System.Threading.Tasks.Task;

namespace Intel.Debugger.PinUI
{
    /// <summary>
    /// What Visual Studio loads: sets the Pin engine id, starts the request queue on the UI thread,
    /// offers the Pin console and the attach dialog, the options page and the engine's message
    /// service. It loads with a solution, so a launch finds the engine id set.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(PackageGuidString)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.SolutionExists_string, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideToolWindow(typeof(PinConsoleWindow))]
    public sealed class PinDebuggerPackage : AsyncPackage
    {
        public const string PackageGuidString = "3275694B-3655-4A69-A6A1-391D0F4ABF5A";

        public static readonly Guid CommandSet = new Guid("57279933-B7E5-4EF7-98C6-741A4DB62FF4");

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            GuidList.ConcordPinAdx = new Guid(Constants.PinEngineId);
            PinConnectionsManager.Init();

            var commandService = (OleMenuCommandService)await GetServiceAsync(typeof(IMenuCommandService));
            commandService.AddCommand(new MenuCommand(ShowPinConsole, new CommandID(CommandSet, (int)PkgCmdIDList.cmdidViewPinConsole)));
        }

        private void ShowPinConsole(object sender, EventArgs e)
        {
            _ = JoinableTaskFactory.RunAsync(() => ShowToolWindowAsync(typeof(PinConsoleWindow), 0, true, DisposalToken));
        }
    }
}
