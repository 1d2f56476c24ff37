using System.Runtime;

namespace ShrinkWrap
{
    internal class Import
    {
        /// <summary>
        /// Name of the native library used for interop.
        /// </summary>
        public const string lib = "ShrinkWrapLib";

        /// <summary>
        /// Private Ctor so that no-one can instantiate this class.
        /// </summary>
        private Import()
        {
        }
    }
}
