/*
 * Three unsigned command identifier constants, consecutive from 0x100.
 */
namespace Intel.Debugger.PinUI
{
    static class PkgCmdIDList
    {
        public const uint cmdidPinCmd = 0x100;
        public const uint cmdidViewPinConsole = 0x101;
        public const uint cmdidViewPinAttachDialog = 0x102;
    };
}
