// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.SecretKey, the key handed to a plug-in's
// protected code; it is only ever compared with the key of the run in progress, by reference.
namespace Rhino.Runtime.RhinoAccounts
{
  public sealed class SecretKey
  {
  }
}
