/*
 * Holds the GUIDs the extension uses: fixed values parsed once from string constants, and one
 * settable GUID that stays empty until assigned.
 */
using System;

namespace ZalveTor
{
    public static class GuidList
    {
        /// <summary>
        /// Starts as Guid.Empty; DebuggingWithPin looks up engine settings for this value and for
        /// ConcordPinAdxSde.
        /// </summary>
        public static Guid ConcordPinAdx
        {
            get
            {
                return _concordPinAdx;
            }
            set
            {
                _concordPinAdx = value;
            }
        }

        private static Guid _concordPinAdx = Guid.Empty;

        /// <summary>
        /// The Guid fields below are built from these strings.
        /// </summary>
        public const string guidConcordPinAdxSdeString = "BF31BBA0-35FF-43DE-9DEC-5362D0225E9B";
        public const string guidCustomMessageRequestString = "2A00D322-A6DB-401D-A389-DAE37569FAA0";

        public const string guidConcordPinAdxPortSupplierString = "708C1ECA-FF48-11D2-904F-00C04FA302A1";

        public const string guidCustomMessageFromPinADX = "1353C90B-8146-4B4F-A21F-D10610EDCF4D";

        /// <summary>
        /// Parsed during type initialization, so a malformed constant throws there.
        /// </summary>
        public static readonly Guid ConcordPinAdxSde = new Guid(guidConcordPinAdxSdeString);

        public static readonly Guid CustomMessageRequest = new Guid(guidCustomMessageRequestString);
        
        public static readonly Guid CustomMessageFromPinADX = new Guid(guidCustomMessageFromPinADX);
    }
}
