using System;

namespace Grasshopper2.Data
{
    /// <summary>
    /// Exception which is emitted whenever a negative path index is found where a position value was expected.
    /// </summary>
    public class NegativePathIndexException : Exception
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="NegativePathIndexException"/> class.
        /// </summary>
        public NegativePathIndexException()
            : base("Path elements may not be negative values")
        { }
    }

}
