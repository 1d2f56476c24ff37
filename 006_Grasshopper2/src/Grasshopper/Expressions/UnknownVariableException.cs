using System;

namespace Grasshopper.Expressions
{
    /// <summary>
    /// Represents an attempt to access a non-existent variable in an expression resolver.
    /// </summary>
    public class UnknownVariableException : Exception
    {

        /// <summary>
        /// Represents an attempt to access a non-existent variable in an expression resolver.
        /// </summary>
        public UnknownVariableException(string name) : base($"Variable '{name}' is not defined within the scope of this expression.")
        { }

    }
}
