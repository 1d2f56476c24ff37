using System;

namespace Grasshopper.Expressions
{
    /// <summary>
    /// Represents an exception that occurs when code compiling or compiled code is being
    /// evaluated.
    /// </summary>
    public sealed class EvaluationException : Exception
    {
        /// <summary>
        /// Initializes a new Evaluation Exception instance with a given message.
        /// </summary>
        public EvaluationException(string message) : base(message)
        {
        }
    }
}
