/*
 * Holds the text the debugger extension shows to users: error templates, window titles, validation
 * messages, and property categories, names and descriptions. Two substitution styles are used. The
 * Pin error catalog uses numbered String.Format placeholders, and GetPinError fills them according
 * to an error code. The Messages region uses named @tokens that each accessor replaces with
 * string.Replace. Accessors that take no argument return their constant unchanged, and the class
 * keeps no state, so calls can come in any order.
 */
using System;

namespace ZalveTor
{
    /// <summary>
    /// Every member is static or const, so callers use it through the type name and never need an
    /// instance.
    /// </summary>
    public class UserVisibleStrings
    {
        #region Pin Error message catalog
        /// <summary>
        /// In GetPinError, {0} takes the debugger type. Like every entry in this catalog, the
        /// template ends with \r\n.
        /// </summary>
        private const string PinOptionsErr = "Invalid internal option string. Check that your {0} Internal Logging property is correct.\r\n";
        private const string PinBadPEFileErr = "Application executable {0} cannot be opened, or does not have a valid PE file format.\r\n";
        private const string PinWrongHostErr = "Application executable {0} cannot be run on this host.\r\n";
        /// <summary>
        /// {0} is the debugger type and {1} is parameter2's text. The inner line break is \n alone,
        /// while the template ends with \r\n.
        /// </summary>
        private const string PinCodeAttachErr =
            "Attach to {0} process failed.\nCheck that the TCP port {1} is correct.\r\n";
        /// <summary>
        /// {0} appears twice, and String.Format fills both places from the one debuggerType slot.
        /// </summary>
        private const string PinUndefinedLaunchPinErr = "Error returned from CreateProcess() when launching {0}. Check that your {0} Kit Directory is correct.\r\n";
        /// <summary>
        /// Filled from the NUL-split parameter2, where {0} is the id and {1} the command line, and
        /// from debuggerType for {2}.
        /// </summary>
        private const string PinLaunchPinErr = "Error returned (id={0}) from CreateProcess() when launching {2}, command line is \"{1}\". Check that your {2} Kit Directory is correct.\r\n";
        /// <summary>
        /// The order is reversed from most templates: {0} is parameter2's text, the seconds value,
        /// and {1} is the debugger type.
        /// </summary>
        private const string PinLaunchTimeOutErr = "Not able to connect with the debugger after {0} seconds. Try increasing the '{1} Timeout' property. This could also indicate that the Pin tool crashed in its main() function.\r\n";
        private const string OldPinErr = "{0} version is too old, please upgrade.\r\n";
        private const string PinCrashErr =
            "{0} abruptly disconnected from debugger while it was running.  This could indicate that the Pin tool exited unexpectedly.\r\n";
        /// <summary>
        /// {0} is the debugger type and {1} the decimal text of the unmatched code.
        /// </summary>
        private const string PinUnknownPinErr = "Unknown {0} Error id={1}\r\n";
        #endregion

        /// <summary>
        /// Maps a launch or attach error code to a message. BadPEFile, WrongHost, CodeAttach,
        /// LaunchPin and LaunchTimeOut call parameter2.ToString(), so a null parameter2 throws for
        /// those codes. Options, OldPin, PinCrash and unknown codes ignore it.
        /// </summary>
        public static string GetPinError(UInt32 ErrorCode, string debuggerType, object parameter2)
        {
            // Always three slots, enough for the largest template. Unused slots stay null, and
            // String.Format prints them as empty.
            string[] parameters = new string[3];
            string message = string.Empty;

            // The enum members are cast to uint so that they can be compared with the raw code.
            switch (ErrorCode)
            {
                case (uint)PinCustomMessage.ErrorCode.Options:
                    message = UserVisibleStrings.PinOptionsErr;
                    parameters[0] = debuggerType;
                    break;
                case (uint)PinCustomMessage.ErrorCode.OldPin:
                    message = UserVisibleStrings.OldPinErr;
                    parameters[0] = debuggerType;
                    break;
                case (uint)PinCustomMessage.ErrorCode.PinCrash:
                    message = UserVisibleStrings.PinCrashErr;
                    parameters[0] = debuggerType;
                    break;
                case (uint)PinCustomMessage.ErrorCode.CodeAttach:
                    message = UserVisibleStrings.PinCodeAttachErr;
                    parameters[0] = debuggerType;
                    parameters[1] = parameter2.ToString();
                    break;
                case (uint)PinCustomMessage.ErrorCode.BadPEFile:
                    message = UserVisibleStrings.PinBadPEFileErr;
                    parameters[0] = parameter2.ToString();
                    break;
                case (uint)PinCustomMessage.ErrorCode.WrongHost:
                    message = UserVisibleStrings.PinWrongHostErr;
                    parameters[0] = parameter2.ToString();
                    break;
                case (uint)PinCustomMessage.ErrorCode.LaunchPin:
                    // The try covers both the split and the copy, so any failure while parsing
                    // parameter2 still yields a message.
                    try
                    {
                        // Splitting on a default char array splits on the NUL character.
                        // "7\0app.exe" gives {"7", "app.exe"}, which fills the id and command
                        // line.
                        string[] split = parameter2.ToString().Split(new char[1]);
                        // If there are fewer than two parts, or anything throws below, the message
                        // falls back to the template without an id or command line.
                        if (split.Length < 2 || split[0] == null || split[1] == null)
                        {
                            // This template needs only the debugger type, which fills both of its
                            // {0} places.
                            message = UserVisibleStrings.PinUndefinedLaunchPinErr;
                            parameters[0] = debuggerType;
                        }
                        else
                        {
                            message = UserVisibleStrings.PinLaunchPinErr;
                            // Copies the id into slot 0 and the command line into slot 1; slot 2
                            // takes the debugger type, matching {0}, {1} and {2} in the template.
                            Array.Copy(split, parameters, 2);
                            // Slot 2 is set after Array.Copy, which writes only slots 0 and 1, so
                            // the copy does not overwrite the debugger type.
                            parameters[2] = debuggerType;
                        }
                    }
                    catch (Exception)
                    {
                        message = UserVisibleStrings.PinUndefinedLaunchPinErr;
                        parameters[0] = debuggerType;
                    }
                    break;
                // Unlike the other cases, parameter2 goes into slot 0 and the debugger type into
                // slot 1, to match the reversed template.
                case (uint)PinCustomMessage.ErrorCode.LaunchTimeOut:
                    message = UserVisibleStrings.PinLaunchTimeOutErr;
                    parameters[0] = parameter2.ToString();
                    parameters[1] = debuggerType;
                    break;
                default:
                    // For example, code 42 with debuggerType "Pin" gives "Unknown Pin Error
                    // id=42\r\n".
                    message = UserVisibleStrings.PinUnknownPinErr;
                    parameters[0] = debuggerType;
                    parameters[1] = ErrorCode.ToString();
                    break;
            }

            // A template that refers to an index above 2 would throw a FormatException here.
            return String.Format(message, parameters);
        }
 
        #region Messages

        private const string PinNotCorrectlyInstalledErrorStr = "Cannot launch Pin Debugger. Pin was not installed correctly. Please reinstall.\r\n";
        private const string SendingCommandToPinErrorStr = "An error occured while sending the command to Pin.\r\n";
        private const string SendingCommandToPinMsgErrorStr = "An error occured while sending the command to Pin: @message.\r\n";
        private const string PinReturnedNotOutputStr = "Pin did not return any output for the command \"@command\".\r\n";
        private const string PinDidNotUnderstandCommandErrorStr = "The pin tool did not understand the command \"@command\".\r\n";
        private const string ApplicationNotStoppedErrorStr = "The application is currently running.  Commands can only be sent when the application is stopped in the debugger.\r\n";
        private const string PinDidNotRespondErrorStr = "Pin did not respond after sending the command \"@command\". This probably indicates that the Pin tool crashed while processing the command.  Terminate the debugger session via 'Terminate All'.\r\n";
        private const string PinReturnedUnknownErrorStr = "Pin returned an unknown error (code @errorCode).\r\n";


        /// <summary>
        /// The trailing space is part of the text and is returned as is.
        /// </summary>
        private const string NoConnectionStr = "No connection ";

        /// <summary>
        /// The HowToSet and plain variants differ only in the settings path hint. Unlike the Pin
        /// catalog, these entries carry no trailing \r\n.
        /// </summary>
        private const string PinDirectoryNotSpecifiedHowToSetStr = "Pin kit directory was not specified. To set it, go to Tools->Options->Pin Debugger->Settings->Pin Kit Directory.";
        private const string PinDirectoryNotSpecifiedStr = "Pin kit directory was not specified.";
        private const string PinKitPathNotFoundStr = "The specified Pin kit path \"@pinPath\" cannot be found.";
        private const string PinToolNotFoundStr = "The specified Pin tool \"@pinTool\" cannot be found.";
        private const string SdeDirectoryNotSpecifiedHowToSetStr = "SDE kit directory was not specified. To set it, go to Tools->Options->Intel(R) SDE Debugger->Settings->SDE Kit Directory.";
        private const string SdeDirectoryNotSpecifiedStr = "SDE kit directory was not specified.";
        private const string SdeKitPathNotFoundStr = "The specified SDE kit path \"@sdePath\" cannot be found.";
        private const string LogDirInvalidStr = "The specified log directory \"@logDir\" is invalid.";

        /// <summary>
        /// Short titles returned unchanged by the Get...WindowTitle accessors.
        /// </summary>
        private const string InvalidPathWindowTitleStr = "Error: Invalid Path";
        private const string InstallationErrorWindowTitleStr = "Installation Error";
        private const string PinStoppedNoticeWindowTitleStr = "Application Stopped";
        private const string PinMessageWindowTitleStr = "Pin Message";
        private const string SdeMessageWindowTitleStr = "SDE Message";

        /// <summary>
        /// Fixed validation messages with no tokens, so the value that failed is not included.
        /// </summary>
        private const string InvalidRegisterValueErrorStr = "Invalid register value";
        private const string InvalidTcpPortValueErrorStr = "Invalid TCP port";
        private const string InvalidProcessIdValueErrorStr = "Invalid Process ID";

        private const string LaunchDebugTargetsErrorStr = "Error returned from LaunchDebugTargets()@launcherror";

        #region Property Categories & Descriptions

        /// <summary>
        /// Unlike the private messages, these are public const values that other types read
        /// directly without an accessor.
        /// </summary>
        public const string GeneralCategory = "General";
        public const string InternalLoggingCategory = "Internal Logging";
        
        public const string LogDirDisplayName = "Log Directory";
        public const string LogOptionsDisplayName = "Internal Logging Options";

        public const string SdeKitDirDisplayName = "SDE Kit Directory";
        public const string PinKitDirDisplayName = "Pin Kit Directory";

        public const string PinKitDirDescription = "The root directory for the Pin kit.";
        public const string SdeKitDirDescription = "The root directory for the SDE kit.";
        public const string LogDirDescription = "The absolute pathname of the directory where an internal log file will be written. The default log directory is %TEMP%.";
        /// <summary>
        /// Lists the accepted logging option names only as text shown to the user.
        /// </summary>
        public const string LoggingOptionsDescription = "If specified, it enables internal logging. Enter a comma seperated list of one or more from the following logging options: errors, warnings, general, memory, register.";

        #endregion


        #endregion

        #region Public Message Accessors

        /// <summary>
        /// The accessors without parameters return the constant as it is, with no substitution.
        /// </summary>
        public static string GetPinNotCorrectlyInstalledError()
        {
            return PinNotCorrectlyInstalledErrorStr;
        }

        public static string GetSendingCommandToPinError()
        {
            return SendingCommandToPinErrorStr;
        }

        /// <summary>
        /// Replace substitutes every occurrence of the token. A null message removes the token
        /// instead.
        /// </summary>
        public static string GetSendingCommandToPinError(string message)
        {
            // For example, "timeout" gives "An error occured while sending the command to Pin:
            // timeout.\r\n".
            return SendingCommandToPinMsgErrorStr.Replace("@message", message);
        }

        public static string GetPinReturnedNotOutput(string command)
        {
            // For example, the command "regs" gives "Pin did not return any output for the command
            // \"regs\".\r\n".
            return PinReturnedNotOutputStr.Replace("@command", command);
        }

        public static string GetPinDidNotUnderstandCommandError(string command)
        {
            return PinDidNotUnderstandCommandErrorStr.Replace("@command", command);
        }

        public static string GetApplicationNotStoppedError()
        {
            return ApplicationNotStoppedErrorStr;
        }

        public static string GetPinDidNotRespondError(string command)
        {
            return PinDidNotRespondErrorStr.Replace("@command", command);
        }

        /// <summary>
        /// For example, "7" gives "Pin returned an unknown error (code 7).\r\n".
        /// </summary>
        public static string GetPinReturnedUnknownError(string errorCode)
        {
            return PinReturnedUnknownErrorStr.Replace("@errorCode", errorCode);
        }

        public static string GetNoConnection()
        {
            // The caller gets the trailing space as well, so any text it appends follows directly
            // after it.
            return NoConnectionStr;
        }

        public static string GetPinDirectoryNotSpecifiedHowToSet()
        {
            return PinDirectoryNotSpecifiedHowToSetStr;
        }

        public static string GetPinDirectoryNotSpecified()
        {
            return PinDirectoryNotSpecifiedStr;
        }

        public static string GetPinKitPathNotFound(string pinPath)
        {
            // A null pinPath removes the token and leaves empty quotes in the message. The same
            // holds for the other single-token accessors.
            return PinKitPathNotFoundStr.Replace("@pinPath", pinPath);
        }

        public static string GetPinToolNotFound(string pinTool)
        {
            return PinToolNotFoundStr.Replace("@pinTool", pinTool);
        }
        public static string GetSdeDirectoryNotSpecifiedHowToSet()
        {
            return SdeDirectoryNotSpecifiedHowToSetStr;
        }

        public static string GetSdeDirectoryNotSpecified()
        {
            return SdeDirectoryNotSpecifiedStr;
        }

        public static string GetSdeKitPathNotFound(string sdePath)
        {
            return SdeKitPathNotFoundStr.Replace("@sdePath", sdePath);
        }

        public static string GetLogDirInvalid(string logDir)
        {
            return LogDirInvalidStr.Replace("@logDir", logDir);
        }

        public static string GetInvalidPathWindowTitle()
        {
            return InvalidPathWindowTitleStr;
        }

        public static string GetInstallationErrorWindowTitle()
        {
            return InstallationErrorWindowTitleStr;
        }

        public static string GetPinStoppedNoticeWindowTitle()
        {
            return PinStoppedNoticeWindowTitleStr;
        }

        public static string GetPinMessageWindowTitle()
        {
            return PinMessageWindowTitleStr;
        }

        public static string GetSdeMessageWindowTitle()
        {
            return SdeMessageWindowTitleStr;
        }

        public static string GetInvalidRegisterValue()
        {
            return InvalidRegisterValueErrorStr;
        }

        public static string GetInvalidTcpPortValue()
        {
            return InvalidTcpPortValueErrorStr;
        }

        public static string GetInvalidProcessIdValue()
        {
            return InvalidProcessIdValueErrorStr;
        }

        /// <summary>
        /// With a null or empty error, the token is removed and no colon appears. "x" gives "Error
        /// returned from LaunchDebugTargets(): x".
        /// </summary>
        public static string GetLaunchDebugTargetsError(string error)
        {
            // The null test runs first, so Equals is never called on a null reference.
            if (error == null || error.Equals(string.Empty))
            {
                // For example, with no error text the result is "Error returned from
                // LaunchDebugTargets()".
                return LaunchDebugTargetsErrorStr.Replace("@launcherror", "");
            }
            else
            {
                return LaunchDebugTargetsErrorStr.Replace("@launcherror", ": " + error);
            }
        }

        #endregion
    }
}
