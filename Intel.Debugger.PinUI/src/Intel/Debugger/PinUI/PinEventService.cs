using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

using ZalveTor;

namespace Intel.Debugger.PinUI
{
    /// <summary>
    /// The Visual Studio service that the launch and attach options name (vs-service-guid): the Pin
    /// engine sends its errors here as custom debugger events, and each error is shown to the user.
    /// </summary>
    [Guid(ServiceGuid)]
    public class PinEventService : IVsCustomDebuggerEventHandler110
    {
        public const string ServiceGuid = "BE218192-65BA-4876-90F3-158F41212D21";

        public int OnCustomDebugEvent(ref Guid ProcessId, VsComponentMessage message)
        {
            if (message.MessageCode == (uint)PinCustomMessage.MessageType.Error)
            {
                MessageBox.Show(
                    UserVisibleStrings.GetPinError(Convert.ToUInt32(message.Parameter1), "Pin", message.Parameter2),
                    UserVisibleStrings.GetPinMessageWindowTitle(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            return VSConstants.S_OK;
        }
    }
}
