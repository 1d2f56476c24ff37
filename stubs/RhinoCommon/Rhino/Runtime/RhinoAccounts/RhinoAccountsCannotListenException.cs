// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsCannotListenException.
using System;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsCannotListenException : RhinoAccountsException
  {
    public RhinoAccountsCannotListenException() : base("No login redirect address could be listened on.") { }
    public RhinoAccountsCannotListenException(Exception inner) : base("No login redirect address could be listened on.", inner) { }
  }
}
