// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsProxyException.
using System;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsProxyException : RhinoAccountsException
  {
    public RhinoAccountsProxyException() : base("The proxy would forward every login redirect address, so none can be listened on.") { }
  }
}
