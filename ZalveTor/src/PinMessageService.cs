using System;
using EnvDTE;
using Microsoft.VisualStudio.Debugger;

namespace ZalveTor
{
    /// <summary>
    /// Sends a text command to the Pin back end and turns the reply into either the command output
    /// or a user-visible error string.
    /// </summary>
    class PinMessageService
    {
        /// <summary>
        /// On return, response holds either the output or an error message. noerror is true only
        /// when the back end reported success and any requested cache invalidation also succeeded.
        /// With no process, noerror is left as the caller passed it.
        /// </summary>
        public static void Send(PinRequest pinRequest, ref string response, ref bool noerror)
        {
            if (pinRequest.Process == null)
            {
                response = UserVisibleStrings.GetSendingCommandToPinError();
                return;
            }
            // The debugger engine needs this thread registered as an IDE component before custom
            // messages can be sent. It is paired with UninitializeThread below, so each call to
            // Send must reach both.
            DkmComponentManager.InitializeThread(DkmComponentManager.IdeComponentId);

            SendMessage(pinRequest, ref response, ref noerror);

            DkmComponentManager.UninitializeThread(DkmComponentManager.IdeComponentId);
        }

        private static void SendMessage(PinRequest pinRequest, ref string response, ref bool noerror)
        {
            // Cleared first so that every early return below reports failure; it is set to true
            // only on the success path.
            noerror = false;

            try
            {
                // A Command message carries the command text as the request payload.
                DkmCustomMessage customMessage = DkmCustomMessage.Create(pinRequest.Process.Connection, pinRequest.Process, GuidList.CustomMessageRequest, (int)PinCustomMessage.MessageType.Command, null, pinRequest.Request);
                DkmCustomMessage responseMessage = customMessage.SendLower();

                if ((responseMessage == null) || (responseMessage.Parameter1 == null))
                {
                    // Pin did not return anything.
                    response = UserVisibleStrings.GetPinReturnedNotOutput(pinRequest.Request);
                    return;
                }
                // A reply from another source or with a code other than Reply is not a command answer,
                // so it is reported as a generic send error.
                if ((responseMessage.SourceId != GuidList.CustomMessageFromPinADX) || (responseMessage.MessageCode != (int)PinCustomMessage.MessageType.Reply))
                {
                    response = UserVisibleStrings.GetSendingCommandToPinError();
                    return;
                }
                
                // Parameter1 holds the back end status code. A value that does not convert to uint
                // throws, and the catch below turns that into an error message.
                uint errorCode = Convert.ToUInt32(responseMessage.Parameter1);


                switch (errorCode)
                {
                    // OK is success, and Parameter2 holds the output; a null payload becomes
                    // an empty response, not an error.
                    case (uint)PinCustomMessage.CustomCommandResult.OK:
                        if (responseMessage.Parameter2 != null) 
                        { 
                            response = responseMessage.Parameter2.ToString();
                        }
                        else
                        {
                            response = string.Empty;
                        }
                        // Only commands that changed target state carry invalidation flags. Zero
                        // skips the second round trip.
                        if (pinRequest.InvalidateFlags != 0)
                        {
                            InvalidateCachedState(pinRequest.InvalidateFlags, pinRequest.Process, pinRequest.ThreadID, ref response, ref noerror);
                            // InvalidateCachedState sets noerror to true only when its message was
                            // sent; otherwise response holds its error message and failure is
                            // reported.
                            if (!noerror) // there was an error in invalidating the cache, bail
                            {
                                return;
                            }
                        }
                        noerror = true;
                        return;
                    case (uint)PinCustomMessage.CustomCommandResult.Unrecognized:
                        response = UserVisibleStrings.GetPinDidNotUnderstandCommandError(pinRequest.Request);
                        return;
                    case (uint)PinCustomMessage.CustomCommandResult.NotStopped:
                        response = UserVisibleStrings.GetApplicationNotStoppedError();
                        return;
                    case (uint)PinCustomMessage.CustomCommandResult.PinCrash:
                        response = UserVisibleStrings.GetPinDidNotRespondError(pinRequest.Request);
                        return;
                    default:
                        response = UserVisibleStrings.GetPinReturnedUnknownError(errorCode.ToString());
                        return;
                }
            }
            catch (Exception e)
            {
                response = UserVisibleStrings.GetSendingCommandToPinError(e.Message);
            }
        }

        private static void InvalidateCachedState(UInt64 invalidateFlag, DkmProcess process, int threadID, ref string response, ref bool noerror)
        {
            try
            {
                // An InvalidateCachedState message asks the lower component to drop cached state. The flags select
                // what is dropped, and the thread ID is passed as uint.
                DkmCustomMessage customMessage = DkmCustomMessage.Create(process.Connection, process, GuidList.CustomMessageRequest, (int)PinCustomMessage.MessageType.InvalidateCachedState, invalidateFlag, (uint)threadID);
                customMessage.SendLower();
                // Success means only that SendLower did not throw; the reply is not inspected.
                noerror = true;

            }
            catch (Exception e)
            {
                response = UserVisibleStrings.GetSendingCommandToPinError(e.Message);
            }
        }
    }
}
