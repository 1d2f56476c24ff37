/*
 * Signals that an IDataAccess method was called on a parameter with the wrong access kind, and
 * keeps both access values.
 */
using Grasshopper2.Parameters;
using System;
using System.Collections.Immutable;
using System.Xml.Serialization;
namespace Grasshopper2.Components
{
  public sealed class AccessException : Exception
  {
    /// <summary>
    /// The message shows only the required access; the invoked one is kept in InvokedAccess.
    /// </summary>
    public AccessException(string methodName, Access required, Access invoked)
      : base(string.Format("The {0}.{1}<T>() method may not be called on a parameter whose access is {2}.", "IDataAccess", methodName, required))
    {
      RequiredAccess = required;
      InvokedAccess = invoked;
    }
    public AccessException() { }
    public AccessException(string message) : base(message) { }
    public AccessException(string message, Exception innerException) : base(message, innerException) { }

    public Access RequiredAccess { get; }
    public Access InvokedAccess { get; }
  }
}
