// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsServerNotReachableException.
using System;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsServerNotReachableException : RhinoAccountsException
  {
    public RhinoAccountsServerNotReachableException(Exception inner) : base("The account server could not be reached.", inner) { }
  }
}
