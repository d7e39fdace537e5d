namespace Intel.Debugger.PinUI
{
    /// <summary>
    /// Abstract only to group constants; never instantiated.
    /// </summary>
    internal abstract class Constants
    {
        /// <summary>
        /// The id of the Pin debug engine, which the package puts into GuidList.ConcordPinAdx.
        /// </summary>
        public const string PinEngineId = "4D2D41BE-AD4A-40DB-9482-AC0BD62B25BD";

        public abstract class ProductInfo
        {
            /// <summary>
            /// Const, so each use compiles in this literal value.
            /// </summary>
            public const string Changeset = "81.507.1.1";
        }
    }
}
