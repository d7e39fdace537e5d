namespace Intel.Debugger.PinUI
{
    /// <summary>
    /// Abstract only to group constants; never instantiated.
    /// </summary>
    internal abstract class Constants
    {
        public abstract class ProductInfo
        {
            /// <summary>
            /// Const, so each use compiles in this literal value.
            /// </summary>
            public const string Changeset = "81.507.1.1";
        }
    }
}
