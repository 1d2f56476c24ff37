using System;
using Grasshopper.Diagnostics;

namespace Grasshopper.Expressions
{
    /// <summary>
    /// Represents an exception thrown by the expression parser.
    /// </summary>
    public sealed class ParsingException : Exception
    {

        /// <summary>
        /// Creates a new parsing exception with the specified message.
        /// </summary>
        public ParsingException(string message) : base(message)
        { }

    }

}
