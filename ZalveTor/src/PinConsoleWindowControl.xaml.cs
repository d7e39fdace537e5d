/*
 * Runs a command console inside a debugging window. The text box's last line starts with a ">"
 * prompt, and keys are intercepted so only text after it can be edited. Enter turns that text into
 * a PinRequest queued on PinConnectionsManager. Debugger events decide when a prompt appears,
 * which DKM process and thread requests target, and when the console is cleared. While a request
 * is outstanding the status is Waiting and keys are swallowed; Update prints the response, shows a
 * new prompt and returns to Idle. Up and Down swap the typed text for HistoryBuffer entries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.CallStack;
using EnvDTE80;
using EnvDTE;

namespace ZalveTor
{
    /// <summary>
    /// Interaction logic for PinConsoleWindowControl.
    /// </summary>
    public partial class PinConsoleWindowControl : UserControl
    {
        /// <summary>
        /// Line starts are offset by this length to find where a typed command begins.
        /// </summary>
        private const string _prompt = ">";
        private HistoryBuffer _buffer;
        private PinWindow _window;
        private DTE2 _dte;
        private DebuggerEvents _debugEvents;
        /// <summary>
        /// Null after debugging ends, which makes the next context change print a fresh prompt.
        /// </summary>
        private EnvDTE.Process _dteProcess;
        private DkmProcess _process;     //DKM process: to this process we send requests
        /// <summary>
        /// Set when a set-reg command is sent; Update runs a debugger statement after the response
        /// and clears it.
        /// </summary>
        private bool _UIRefresh = false;
        /// <summary>
        /// Taken from the last context change and sent with each request.
        /// </summary>
        private int _threadID;
        private string _noPinConnection = UserVisibleStrings.GetNoConnection();

        /// <summary>
        /// Initializes a new instance of the <see cref="PinConsoleWindowControl"/> class.
        /// </summary>
        public PinConsoleWindowControl(PinWindow window)
        {
            this.InitializeComponent();
            _window = window;
            _buffer = new HistoryBuffer();
            _dte = (DTE2)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE));
            // The events object is kept in a field because EnvDTE stops raising events from an
            // event object that is no longer referenced.
            _debugEvents = _dte.Events.DebuggerEvents;
            _debugEvents.OnEnterBreakMode += OnEnterBreakModeEvent;
            _debugEvents.OnEnterDesignMode += OnEnterDesignModeEvent;
            _debugEvents.OnEnterRunMode += OnEnterRunModeEvent;
            _debugEvents.OnContextChanged += OnContextChangedEvent;
        }

        /// <summary>
        /// True when engine settings exist for either GUID; ConcordPinAdx is Guid.Empty until
        /// something assigns it.
        /// </summary>
        private bool DebuggingWithPin()
        {
            if (DkmEngineSettings.FindSettings(GuidList.ConcordPinAdx) != null || DkmEngineSettings.FindSettings(GuidList.ConcordPinAdxSde) != null)
                return true;
            return false;
        }

        /// <summary>
        /// Returns null when the DTE frame has no matching DKM frame, and requests then carry a
        /// null process.
        /// </summary>
        private DkmProcess GetProcessFromFrame(EnvDTE.StackFrame dteFrame)
        {
            DkmStackFrame stackFrame = DkmStackFrame.ExtractFromDTEObject(dteFrame);
            if (stackFrame == null)
                return null;
            return stackFrame.Process;
        }

        #region Debugging events
        private void OnEnterBreakModeEvent(dbgEventReason reason, ref dbgExecutionAction executionAction)
        {
        }

        /// <summary>
        /// When debugging ends, the console is cleared and set Idle, history points past its end,
        /// and the process is forgotten.
        /// </summary>
        private void OnEnterDesignModeEvent(dbgEventReason reason)
        {
            textBox.Clear();
            _window.Status = PinWindow.WindowStatus.Idle;
            _buffer.ResetHistoryIndex();
            _dteProcess = null;
        }

        private void OnEnterRunModeEvent(dbgEventReason Reason)
        {
            if (DebuggingWithPin() == false)
            {
                // clear the terminal window when running, but not with Pin debugging
                textBox.Clear();
            }
        }

        /// <summary>
        /// Partial contexts are ignored. A prompt is printed when not in a Pin session, on the
        /// first context after start, or when the process changes; a process switch first ends the
        /// old line. Stops within the same Pin process reuse the existing prompt.
        /// </summary>
        private void OnContextChangedEvent(EnvDTE.Process NewProcess, EnvDTE.Program NewProgram, EnvDTE.Thread NewThread, EnvDTE.StackFrame NewStackFrame)
        {
            if (NewProcess == null || NewProgram == null || NewThread == null || NewStackFrame == null)
                return;

            if (DebuggingWithPin() == false || _dteProcess == null || NewProcess.ProcessID != _dteProcess.ProcessID)
            {
                if (_dteProcess != null && NewProcess.ProcessID != _dteProcess.ProcessID)
                    AppendText("\r\n");
                DisplayPrompt();
            }
            // These three values target every request built in OnKeyRETURN until the next context
            // change.
            _dteProcess = NewProcess;
            _process = GetProcessFromFrame(NewStackFrame);
            _threadID = NewThread.ID;
        }

        #endregion

        #region Text display, prompt operations
        private string GetLastLine()
        {
            int lastLine = textBox.LineCount - 1;
            if (lastLine < 0)
                return null;
            return textBox.GetLineText(lastLine);
        }

        /// <summary>
        /// Inserts at the caret when it is on the last line; otherwise appends at the end so
        /// earlier output never changes. The caret lands after the inserted text.
        /// </summary>
        private void TextInsert(string text)
        {
            if (textBox.LineCount < 0)
                return;
            if (textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex) != textBox.LineCount - 1)
            {
                // if caret is not on the last line, set focus first
                textBox.Text = textBox.Text.Insert(textBox.Text.Length, text);
                textBox.CaretIndex = textBox.Text.Length;
                return;
            }
            textBox.Text = textBox.Text.Insert(textBox.CaretIndex, text);
            textBox.CaretIndex += text.Length;
        }

        /// <summary>
        /// True when the caret is on the last line at or before the prompt end, e.g. line start 10
        /// and caret 11 with a one-character prompt; Left and Backspace stop there.
        /// </summary>
        private bool IsCaretAtPrompt()
        {
            int lastLine = textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex);
            if (lastLine == (textBox.LineCount - 1))
            {
                int promptPosition = textBox.GetCharacterIndexFromLineIndex(lastLine);
                promptPosition += _prompt.Length;
                if (textBox.CaretIndex <= promptPosition)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes everything typed after the prompt and moves the caret to the end; a bare prompt
        /// is left as is.
        /// </summary>
        private void ClearLastLine()
        {
            if (textBox.Text.Length > GetPromptPosition())
            {
                int promptPosition = GetPromptPosition();
                if (promptPosition < 0)
                    return;
                textBox.Text = textBox.Text.Remove(promptPosition);
                textBox.CaretIndex = textBox.Text.Length;
            }
        }
        #endregion

        #region Text and key event handlers

        /// <summary>
        /// Input is dropped when no line exists; a caret above the current line jumps to the end
        /// before the character arrives.
        /// </summary>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int position = GetPromptPosition();
            if (position < 0)
            {
                e.Handled = true;
                return;
            }

            if (position > textBox.CaretIndex)
                textBox.CaretIndex = textBox.Text.Length; // if cursor is in a "previous line",move it into the current(last) line          
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void textBox_TextInput(object sender, TextCompositionEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("Entered text: " + e.Text);

            TextInsert(e.Text);
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// All keys are swallowed while a request is outstanding, while the debuggee runs, or
        /// outside a Pin session. Keys not listed below, such as letters, fall through to normal
        /// input.
        /// </summary>
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_window.Status == PinWindow.WindowStatus.Waiting || _dte.Debugger.CurrentMode == dbgDebugMode.dbgRunMode ||
              DebuggingWithPin() == false)
            {
                e.Handled = true;
                return;
            }

            switch (e.Key)
            {
                case Key.Enter:
                    OnKeyRETURN();
                    e.Handled = true;
                    break;
                case Key.Back:
                    OnKeyBACK();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    OnKeyESCAPE();
                    e.Handled = true;
                    break;
                case Key.System:
                    e.Handled = true;
                    break;
                case Key.Left:
                    if (IsCaretAtPrompt())
                        e.Handled = true;
                    break;
                case Key.Right:
                    break;
                case Key.Delete:
                    OnKeyDELETE();
                    e.Handled = true;
                    break;
                case Key.Down:
                    OnKeyDOWN();
                    e.Handled = true;
                    break;
                case Key.Up:
                    OnKeyUP();
                    e.Handled = true;
                    break;
                case Key.Home:
                    OnKeyHOME();
                    e.Handled = true;
                    break;
                case Key.End:
                    OnKeyEND();
                    e.Handled = true;
                    break;
            }
        }

        private void OnKeyBACK()
        {
            if (textBox.LineCount < 0)
                return;
            int lastLine = textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex);
            // Removes the character before the caret only on the last line and past the prompt,
            // keeping the caret at the deletion point.
            if (textBox.CaretIndex > 0 && lastLine == (textBox.LineCount - 1) && IsCaretAtPrompt() == false)
            {
                int oldCaretIndex = textBox.CaretIndex;
                textBox.Text = textBox.Text.Remove(textBox.CaretIndex - 1, 1);
                textBox.CaretIndex = oldCaretIndex - 1;
            }
        }

        /// <summary>
        /// Deletes the character under the caret; at the end of the text there is nothing to
        /// delete.
        /// </summary>
        private void OnKeyDELETE()
        {
            int lastLine = textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex);
            // Delete works only on the last line after the prompt.
            if (lastLine != (textBox.LineCount - 1) || textBox.CaretIndex < GetPromptPosition())
                return;
            int maxCaretIndex = textBox.Text.Length;
            if (textBox.CaretIndex < maxCaretIndex)
            {
                int oldCaretIndex = textBox.CaretIndex;
                textBox.Text = textBox.Text.Remove(textBox.CaretIndex, 1);
                textBox.CaretIndex = oldCaretIndex;
            }
        }

        /// <summary>
        /// Processes the command from the user.
        /// Handles UI refresh.
        /// </summary>
        private void OnKeyRETURN()
        {
            // WPF reports LineCount as -1 when layout is not yet available.
            if (textBox.LineCount < 0)
                return;

            // A bare prompt starts a new prompt line without sending anything.
            if (textBox.Text.Length <= GetPromptPosition())
            {
                AppendText(Environment.NewLine + _prompt);
                return;
            }

            // Get entered command
            int lineLength = textBox.GetLineLength(textBox.LineCount - 1) - _prompt.Length;
            // The last line's length minus the prompt gives the command length, read from the end
            // of the text: for ">bt" that is 3 − 1 = 2, so the command is "bt".
            string command = textBox.Text.Substring(textBox.Text.Length - lineLength);
            // Recorded before the blank check, so blank entries also enter history.
            _buffer.AppendCommand(command);

            // Do not send empty commands or only some whitespace
            if (command.TrimEnd().Equals(string.Empty) == true)
            {
                AppendText(Environment.NewLine + _prompt);
                return;
            }

            // cls clears the box but is still sent as a request below.
            if (command.ToLower().Equals("cls") == true)
            {
                textBox.Clear();
            }

            ulong flags = 0;
            PinRequest request;


            // A command containing set-reg marks registers for invalidation and schedules the
            // refresh done in Update.
            if (command.Contains("set-reg"))
            {
                _UIRefresh = true;
                flags |= (ulong)PinCustomMessage.InvalidateFlag.InvalidateFlagRegisters;
            }

            request = new PinRequest(command, _process, _threadID, _window, flags);
            PinConnectionsManager.AppendRequest(request);
            // Waiting blocks further keys until Update sets the status back to Idle.
            _window.Status = PinWindow.WindowStatus.Waiting;
        }

        private void OnKeyESCAPE()
        {
            ClearLastLine();
        }

        private void OnKeyEND()
        {
            textBox.CaretIndex = textBox.Text.Length;
        }

        private void OnKeyHOME()
        {
            textBox.CaretIndex = GetPromptPosition();
        }

        /// <summary>
        /// A caret above the current line is only moved to the end. Otherwise the typed text is
        /// replaced by the next history entry, which is empty past the newest command.
        /// </summary>
        private void OnKeyDOWN()
        {
            int promptPosition = GetPromptPosition();
            if (promptPosition < 0)
                return;

            if (textBox.CaretIndex < promptPosition)
            {
                //if cursor is in a "previous line",move it into the current(last) line
                textBox.CaretIndex = textBox.Text.Length;
                return;
            }

            ClearLastLine();
            AppendText(_buffer.GetNextCommand());
        }

        /// <summary>
        /// Works like Down but walks back through history, stopping at the empty first entry.
        /// </summary>
        private void OnKeyUP()
        {
            int promptPosition = GetPromptPosition();
            if (promptPosition < 0)
                return;

            if (textBox.CaretIndex < promptPosition)
            {
                //if cursor is in a "previous line",move it into the current(last) line
                textBox.CaretIndex = textBox.Text.Length;
                return;
            }

            ClearLastLine();
            AppendText(_buffer.GetPrevCommand());
        }
        #endregion

        #region Text display methods
        /// <summary>
        /// Prints the response between line breaks, then a new prompt, and returns the console to
        /// Idle.
        /// </summary>
        public void Update(string pinResponse)
        {
            AppendText("\r\n");
            AppendText(pinResponse);
            AppendText("\r\n");
            DisplayPrompt();
            _window.Status = PinWindow.WindowStatus.Idle;

            // Runs once after a set-reg command, then resets the flag.
            if (_UIRefresh == true)
            {
                _dte.Debugger.ExecuteStatement("1", -1, false);
                _UIRefresh = false;
            }
        }

        /// <summary>
        /// Gets the index of text where the prompt was printed
        /// </summary>
        /// <returns>Index in text in the Pin window where the prompt was printed</returns> 
        private int GetPromptPosition()
        {
            // -1 means there is no line to hold a prompt, and callers check for it. For text
            // "a\r\n>ls" the last line starts at 3, so the position is 4.
            if (textBox.LineCount < 1)
                return -1;
            return textBox.GetCharacterIndexFromLineIndex(textBox.LineCount - 1) + _prompt.Length;
        }

        /// <summary>
        /// Displays the prompt (">").
        /// </summary>
        public void DisplayPrompt()
        {
            // Outside a Pin session the whole console is replaced by the no-connection message,
            // and no prompt is shown.
            if (DebuggingWithPin() == false)
            {
                textBox.Clear();
                AppendText(_noPinConnection);
                return;
            }
            textBox.CaretIndex = textBox.Text.Length;
            AppendText(_prompt);
        }

        /// <summary>
        /// Keeps the caret at the very end after each append.
        /// </summary>
        private void AppendText(string text)
        {
            textBox.AppendText(text);
            textBox.CaretIndex = textBox.Text.Length;
        }
        #endregion
    }


}
