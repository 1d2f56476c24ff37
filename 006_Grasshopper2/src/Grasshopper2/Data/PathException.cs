using System;

namespace Grasshopper2.Data
{
    /// <summary>
    /// Exception which is emitted whenever path requirements are broken.
    /// </summary>
    public class PathException : Exception
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="PathException"/> class.
        /// </summary>
        /// <param name="message">Message to emit.</param>
        public PathException(string message)
            : base(message)
        { }
    }
}
