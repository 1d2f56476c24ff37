// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.IOpenIDConnectToken, an identity token of the sign-in service.
namespace Rhino.Runtime.RhinoAccounts
{
  public interface IOpenIDConnectToken
  {
    string RawToken { get; }
  }
}
