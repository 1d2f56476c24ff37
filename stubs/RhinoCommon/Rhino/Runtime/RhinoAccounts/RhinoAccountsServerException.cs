// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsServerException.
using System;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsServerException : RhinoAccountsException
  {
    public RhinoAccountsServerException() : base("The account server reported an error.") { }
    public RhinoAccountsServerException(string message) : base(message) { }
  }
}
