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
    [ProvideOptionPage(typeof(OptionsPage), "Pin Debugger", "Settings", 0, 0, true)]
    [ProvideService(typeof(PinEventService), IsAsyncQueryable = true)]
    public sealed class PinDebuggerPackage : AsyncPackage
    {
        public const string PackageGuidString = "3275694B-3655-4A69-A6A1-391D0F4ABF5A";

        public static readonly Guid CommandSet = new Guid("57279933-B7E5-4EF7-98C6-741A4DB62FF4");

        private AttachWindow attachWindow;

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            AddService(typeof(PinEventService), (container, token, serviceType) => Task.FromResult<object>(new PinEventService()), true);

            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            GuidList.ConcordPinAdx = new Guid(Constants.PinEngineId);
            PinConnectionsManager.Init();
            // The stored options reach OptionsPageSettings now, not only once the page is opened.
            GetDialogPage(typeof(OptionsPage)).LoadSettingsFromStorage();

            var commandService = (OleMenuCommandService)await GetServiceAsync(typeof(IMenuCommandService));
            commandService.AddCommand(new MenuCommand(ShowPinConsole, new CommandID(CommandSet, (int)PkgCmdIDList.cmdidViewPinConsole)));
            commandService.AddCommand(new MenuCommand(ShowAttachDialog, new CommandID(CommandSet, (int)PkgCmdIDList.cmdidViewPinAttachDialog)));
        }

        private void ShowPinConsole(object sender, EventArgs e)
        {
            _ = JoinableTaskFactory.RunAsync(() => ShowToolWindowAsync(typeof(PinConsoleWindow), 0, true, DisposalToken));
        }

        /// <summary>
        /// The dialog hides itself instead of closing, so one is kept and its process list is
        /// refreshed each time it is shown again.
        /// </summary>
        private void ShowAttachDialog(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (attachWindow == null)
            {
                attachWindow = new AttachWindow(
                    (IVsDebugger2)GetService(typeof(SVsShellDebugger)),
                    (IVsUIShell)GetService(typeof(SVsUIShell)),
                    GuidList.ConcordPinAdx,
                    PinEventService.ServiceGuid,
                    "Attach with Pin");
            }
            else
            {
                attachWindow.Refresh();
            }

            attachWindow.ShowDialog();
        }
    }
}
