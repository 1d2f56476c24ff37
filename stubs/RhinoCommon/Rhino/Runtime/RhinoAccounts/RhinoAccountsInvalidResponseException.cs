// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsInvalidResponseException.
using System;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsInvalidResponseException : RhinoAccountsException
  {
    public RhinoAccountsInvalidResponseException(Exception inner) : base("The account server gave an answer that could not be read.", inner) { }
  }
}
