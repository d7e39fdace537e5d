using Microsoft.VisualStudio.Shell;

namespace ZalveTor
{
    /// <summary>
    /// Base for tool windows that issue Pin commands and receive the answer through OnResult.
    /// </summary>
    public abstract class PinWindow : ToolWindowPane, IRequestHandler
    {
        public enum WindowStatus
        {
            Idle = 0,
            Waiting
        }

        /// <summary>
        /// Waiting marks a window with a command in flight; the constructor starts every window as
        /// Idle.
        /// </summary>
        protected WindowStatus _status;

        public WindowStatus Status { get { return _status; } set { _status = value; } }

        /// <summary>
        /// No service provider is passed to the base pane.
        /// </summary>
        public PinWindow(): base(null)
        {
            _status = WindowStatus.Idle;
        }

        // implemented in the derived classes for the specific command that has been invoked
        public abstract void OnResult(string pinResponse, bool noerror);
    }
}
