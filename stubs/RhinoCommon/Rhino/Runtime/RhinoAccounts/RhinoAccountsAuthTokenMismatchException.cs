// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsAuthTokenMismatchException.
using System;

namespace Rhino.Runtime.RhinoAccounts
{
  public class RhinoAccountsAuthTokenMismatchException : RhinoAccountsException
  {
    public RhinoAccountsAuthTokenMismatchException(string message) : base(message) { }
    public RhinoAccountsAuthTokenMismatchException(string storedUser, string newUser) : base("The login belongs to " + newUser + ", not to " + storedUser + ".") { }
  }
}
