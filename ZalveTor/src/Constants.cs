/*
 * Holds the product version parts as string constants and joins them into the file and product
 * version strings, so the two versions always match.
 */
using System.Reflection;

namespace ZalveTor
{
    /// <summary>
    /// Constants for use in VisualStudio compatible framework uis.
    /// </summary>
    public abstract class Constants
    {
        /// <summary>
        /// Protected constructor on an abstract class, so only derived classes can create it.
        /// </summary>
        protected Constants()
        { }

        public abstract class ProductInfo
        {
            public const string VersionMajor = "82";
            public const string VersionMinor = "464";
            public const string VersionBuild = "35";

            /// <summary>
            /// Constant strings are joined at compile time, so with the values above this is
            /// "82.464.35".
            /// </summary>
            public const string AssemblyFileVersion = VersionMajor + "." + VersionMinor + "." + VersionBuild;
            public const string AssemblyProductVersion = VersionMajor + "." + VersionMinor + "." + VersionBuild;
        }
    }
}
