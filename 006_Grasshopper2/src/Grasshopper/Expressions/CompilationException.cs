using System;

namespace Grasshopper.Expressions
{
    /// <summary>
    /// Represents an exception that occurs during compilation.
    /// </summary>
    public sealed class CompilationException : Exception
    {
        /// <summary>
        /// Initializes a new Compilation Exception instance with a given message.
        /// </summary>
        public CompilationException(string message) : base(message)
        {
        }
    }
}
