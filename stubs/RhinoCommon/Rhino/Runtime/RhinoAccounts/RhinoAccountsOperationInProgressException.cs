// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsOperationInProgressException.
using System;
using System.Reflection;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsOperationInProgressException : RhinoAccountsException
  {
    public RhinoAccountsOperationInProgressException(Assembly assembly) : base("Protected code of " + assembly?.GetName().Name + " is running already.") { }
  }
}
