using System.Runtime.InteropServices;

namespace ZalveTor
{
    /// <summary>
    /// The Pin console tool window: hosts PinConsoleWindowControl and hands Pin's replies to it.
    /// </summary>
    [Guid("40C721AD-4F6A-40CC-B2FD-0372CB9C0FE6")]
    public class PinConsoleWindow : PinWindow
    {
        public PinConsoleWindow()
        {
            Caption = "Pin Console";
            Content = new PinConsoleWindowControl(this);
        }

        public override void OnResult(string pinResponse, bool noerror)
        {
            ((PinConsoleWindowControl)Content).Update(pinResponse);
        }
    }
}
