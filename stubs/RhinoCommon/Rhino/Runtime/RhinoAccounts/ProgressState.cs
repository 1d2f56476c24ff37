// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.ProgressState, the steps of a browser login.
namespace Rhino.Runtime.RhinoAccounts
{
  public enum ProgressState
  {
    WebAuth,
    RequestingToken,
    LicenseGenerating,
  }
}
