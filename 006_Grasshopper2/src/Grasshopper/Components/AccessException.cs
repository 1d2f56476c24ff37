using System;
using Grasshopper.Parameters;
using static System.String;

namespace Grasshopper.Components
{
    /// <summary>
    /// Inidcates an Invalid Parameter Access Type.
    /// </summary>
    public sealed class AccessException : Exception
    {
        /// <summary>
        /// Gets the access mode that the parameter uses.
        /// </summary>
        public Access RequiredAccess { get; }

        /// <summary>
        /// Gets access mode that was attempted.
        /// </summary>
        public Access InvokedAccess { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessException"/> class.
        /// </summary>
        /// <param name="methodName">Name of the invoked method.</param>
        /// <param name="required">Required access level.</param>
        /// <param name="invoked">Invoked access level.</param>
        public AccessException(string methodName, Access required, Access invoked)
            : base(Format("The IDataAccess.{0}<T>() method may not be called on a parameter whose access is {1}.", methodName, required))
        {
            // Only this constructor fills RequiredAccess and InvokedAccess; the other constructors
            // leave both at the enum's default value.
            RequiredAccess = required;
            InvokedAccess = invoked;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessException"/> class.
        /// </summary>
        public AccessException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessException"/> class with a message.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AccessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessException"/> class with a message and an inner exception.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">Exception that caused this one.</param>
        public AccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
