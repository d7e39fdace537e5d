/*
 * Lists the machine's running processes in a sortable grid and asks the Visual Studio debugger to
 * attach to the chosen one, using the engine GUID and a TCP port the user enters. The constructor
 * fills one ObservableCollection and binds it. Refresh and the refresh button refill that same
 * instance in place. The attach button runs LaunchDebugger, which validates the selection and
 * port, builds option text in GetLaunchOptions, marshals one VsDebugTargetInfo2 into unmanaged
 * memory and passes it to LaunchDebugTargets2. Cancel and a successful attach hide the window
 * rather than close it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System.Diagnostics;
using System.Windows.Controls;
using System.ComponentModel;

namespace ZalveTor
{
    public partial class AttachWindow : Window
    {
        /// <summary>
        /// The debugger service starts the attach; the shell service supplies error text when that
        /// call fails.
        /// </summary>
        private IVsDebugger2 _vsDebugger;
        private IVsUIShell _vsShell;
        /// <summary>
        /// The only engine handed to the attach, copied into unmanaged memory for pDebugEngines.
        /// </summary>
        private Guid _launchDebugEngine;
        /// <summary>
        /// Cleared and refilled in place, so bindings keep seeing the same instance.
        /// </summary>
        private ObservableCollection<MyProcess> _processes;
        private String _title;
        /// <summary>
        /// Placed between braces in the vs-service-guid launch option.
        /// </summary>
        private String _eventServiceGuid;
        /// <summary>
        /// Remembers the last sort: a second click on the same header flips direction, while a
        /// click on another header starts ascending.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// The list is filled before DataContext is set, so the first binding already sees the
        /// processes and a selected first row.
        /// </summary>
        public AttachWindow(IVsDebugger2 vsDebugger, IVsUIShell vsShell, Guid launchDebugEngine, string eventServiceGuid, string title)
        {
            InitializeComponent();
            _vsDebugger = vsDebugger;
            _vsShell = vsShell;
            _launchDebugEngine = launchDebugEngine;
            _eventServiceGuid = eventServiceGuid;
            _title = title;
            this.Title = _title;

            _processes = new ObservableCollection<MyProcess>();
            PopulateProcessesList();
            this.DataContext = _processes;

            if (Application.Current.MainWindow != null)
                Owner = Application.Current.MainWindow;
        }


        public ObservableCollection<MyProcess> Processes
        {
            get { return _processes; }
        }

        public void Refresh()
        {
            PopulateProcessesList();
            this.ProcessesList.DataContext = _processes;
        }

        private void PopulateProcessesList()
        {
            // Clearing first avoids duplicates on refresh; each Process becomes one row of name,
            // ID and main window title.
            _processes.Clear();
            Process[] processes = Process.GetProcesses();
            foreach (Process pr in processes)
                _processes.Add(new MyProcess(pr.ProcessName, pr.Id, pr.MainWindowTitle));

            // LaunchDebugger reads SelectedItem, so the first process becomes the default target,
            // or none when the list is empty.
            if (_processes.Count > 0)
                this.ProcessesList.SelectedIndex = 0;
            else
                this.ProcessesList.SelectedIndex = -1;
        }

        /// <summary>
        /// Returns an HRESULT: 0 on success, or E_INVALIDARG with a message for a bad selection or
        /// port. Otherwise it returns the LaunchDebugTargets2 result, or E_UNEXPECTED if that call
        /// throws.
        /// </summary>
        private int LaunchDebugger(out string error)
        {
            error = string.Empty;
            int launchDebugTargetsResult = VSConstants.E_UNEXPECTED;
            MyProcess selectedProcess = this.ProcessesList.SelectedItem as MyProcess;

            if (selectedProcess == null || selectedProcess.ID <= 0)
            {
                error = UserVisibleStrings.GetInvalidProcessIdValue();
                return VSConstants.E_INVALIDARG;
            }

            int tcpPort = 0;
            try
            {
                // Non-numeric text makes Convert throw, and the catch leaves tcpPort at 0 so the
                // check below reports it: " 5000 " gives 5000, while "abc" and "-3" both end as
                // errors.
                tcpPort = Convert.ToInt32(this.portTextBox.Text.Trim());
            }
            catch (Exception ex)
            {
                Debug.Assert(ex != null, ex.ToString());    //error handling   
            }

            if (tcpPort <= 0)
            {
                error = UserVisibleStrings.GetInvalidTcpPortValue();
                return VSConstants.E_INVALIDARG;
            }
            // C++ mgd code will de-allocate...
            IntPtr debugEnginePtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(_launchDebugEngine));
            // pDebugEngines now points to an array of exactly one GUID, matching
            // dwDebugEngineCount.
            Marshal.StructureToPtr(_launchDebugEngine, debugEnginePtr, false);

            string bstrOptions = string.Empty;
            GetLaunchOptions(tcpPort, out bstrOptions);


            // Attaches to an already running process by ID, and debugging stops when that process
            // ends. bstrExe is a fixed prefix followed by the ID in base 16, so ID 255 ends in ff.
            VsDebugTargetInfo2 targetInfo = new VsDebugTargetInfo2
            {
                cbSize = (uint)Marshal.SizeOf(typeof(VsDebugTargetInfo2)),
                dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_AlreadyRunning,
                LaunchFlags = (uint)__VSDBGLAUNCHFLAGS.DBGLAUNCH_StopDebuggingOnEnd,
                bstrArg = null,
                bstrEnv = null,
                bstrRemoteMachine = null,        // e.g. "machine"
                dwProcessId = (uint)selectedProcess.ID,
                dwDebugEngineCount = 1,
                pDebugEngines = debugEnginePtr,
                fSendToOutputWindow = true,
                bstrOptions = bstrOptions,
                bstrPortName = null,
                bstrExe = ("\00x" + Convert.ToString(selectedProcess.ID, 16))
            };

            // LaunchDebugTargets2 takes a pointer to an array of targets, here a count of 1, so
            // the struct is copied into a buffer of cbSize bytes.
            IntPtr targetsPtr = Marshal.AllocCoTaskMem((int)targetInfo.cbSize);
            Marshal.StructureToPtr(targetInfo, targetsPtr, false);
            
            try
            {
                launchDebugTargetsResult = _vsDebugger.LaunchDebugTargets2(1, targetsPtr);

                if (launchDebugTargetsResult != 0)
                {
                    string strError = string.Empty;
                    _vsShell.GetErrorInfo(out strError);

                    error = UserVisibleStrings.GetLaunchDebugTargetsError(strError);
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the result at E_UNEXPECTED, so the caller still sees a
                // failure.
                error = UserVisibleStrings.GetLaunchDebugTargetsError(ex.ToString());
            }
            finally
            {
                // Runs whether or not the launch succeeded.
                if (targetsPtr != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(targetsPtr);
            }

            return launchDebugTargetsResult;
        }


        /// <summary>
        /// With port 5000 and no log types the result is version:1, attach-port::5000,
        /// send-register-change-notifications::true, error-style::notification and
        /// vs-service-guid::{guid}, one per line.
        /// </summary>
        private void GetLaunchOptions(int tcpPort, out string bstrOptions)
        {
            bstrOptions = "version:1";
            bstrOptions += "\nattach-port::" + tcpPort;

            // Log options are added only when log types are set; an empty log directory then falls
            // back to the TEMP environment variable.
            if (OptionsPageSettings.LogTypes != null && !OptionsPageSettings.LogTypes.Equals(string.Empty))
            {
                if (OptionsPageSettings.LogDirectory == null || OptionsPageSettings.LogDirectory.Equals(string.Empty))
                    bstrOptions += "\nlog-directory::" + Environment.GetEnvironmentVariable("TEMP");
                else
                    bstrOptions += "\nlog-directory::" + OptionsPageSettings.LogDirectory;

                bstrOptions += "\nlog-types::" + OptionsPageSettings.LogTypes;
            }
            bstrOptions += "\nsend-register-change-notifications::true";
            bstrOptions += "\nerror-style::notification";
            bstrOptions += "\nvs-service-guid::{" + _eventServiceGuid + "}";
        }

        /// <summary>
        /// A zero result hides the window. A failure shows a warning only when a message exists.
        /// The port box is cleared either way.
        /// </summary>
        private void attachButton_Click(object sender, RoutedEventArgs e)
        {
            string error = string.Empty;

            if (LaunchDebugger(out error) == 0)
                this.Hide();
            else
            {
                if (error != null && !error.Equals(string.Empty))
                    showErrorMessage(error);
            }
            this.portTextBox.Clear();
        }

        private void button_refresh_processes_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
            // Keeps the reselected first row visible after the refill.
            if (ProcessesList.SelectedItem != null)
            {
                ProcessesList.ScrollIntoView(ProcessesList.SelectedItem);
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.portTextBox.Clear();
            this.Hide();
        }

        private void showErrorMessage(string errorMessage)
        {
            System.Windows.Forms.MessageBox.Show(errorMessage, _title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        }

        private void ProcessesListColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                // The padding header fills space past the last column and has no column to sort.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // The header text is used as the property name to sort by, so it must match a
                    // property of the row objects.
                    string header = headerClicked.Column.Header as string;
                    Sort(header, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Sorts the default view over the items, so the collection itself keeps its order.
            ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(ProcessesList.ItemsSource);

            // Clearing first leaves exactly one sort key instead of adding another on each click.
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }          
    }
}
