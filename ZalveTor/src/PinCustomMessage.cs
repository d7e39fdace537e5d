namespace ZalveTor
{
    public class PinCustomMessage
    {
        public enum MessageType 
        { 
            Breakpoint, 
            Command, 
            Reply, 
            Error, 
            RegistersChanged, 
            InvalidateCachedState 
        };

        /// <summary>
        /// These are bit values, combined with OR into the request flags.
        /// </summary>
        public enum InvalidateFlag
        {
            /// <summary>
            /// Set for commands that change registers.
            /// </summary>
            InvalidateFlagRegisters = 1
        };

        public enum CustomCommandResult
        {
            OK,
            Unrecognized,
            NotStopped,
            PinCrash
        };

        public enum ErrorCode
        {
            Options, // incorrect options
            BadPEFile, // incorrect PE file
            WrongHost, // incorrect machine architecture
            CodeAttach, // unsupported attach
            OldPin, // unsupported Pin version
            LaunchPin, // couldn't start Pin
            LaunchTimeOut, // timeout during launch
            PinCrash, // Pin process crashed
            UnknownError // not recognized reason
        };

    }
}
