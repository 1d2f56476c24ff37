// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.IOAuth2Token, an access token of the sign-in service.
namespace Rhino.Runtime.RhinoAccounts
{
  public interface IOAuth2Token
  {
    string RawToken { get; }
  }
}
