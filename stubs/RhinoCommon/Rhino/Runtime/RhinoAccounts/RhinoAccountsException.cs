// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsException.
using System;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsException : Exception
  {
    public RhinoAccountsException() : base("The account operation failed.") { }
    public RhinoAccountsException(string message) : base(message) { }
    public RhinoAccountsException(string message, Exception inner) : base(message, inner) { }
  }
}
