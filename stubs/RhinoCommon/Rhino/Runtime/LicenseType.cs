// Stand-in for the host SDK: Rhino.Runtime.LicenseType, the kinds of licence a product runs under.
namespace Rhino.Runtime
{
  public enum LicenseType
  {
    Network = 1,
    NetworkLoanedOut = 2,
    NetworkCheckedOut = 3,
  }
}
