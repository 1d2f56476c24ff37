// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsInvalidStateException.
using System;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsInvalidStateException : RhinoAccountsException
  {
    public RhinoAccountsInvalidStateException() : base("The login answer does not carry the state that was sent.") { }
  }
}
