// Stand-in for the host SDK: Rhino.Runtime.RhinoAccounts.RhinoAccountsManager, the host's sign-in service (a plain
// stand-in): nobody is signed in, so no auth tokens are kept or handed out.
using System;
using System.Threading.Tasks;

namespace Rhino.Runtime.RhinoAccounts
{
  public static class RhinoAccountsManager
  {
    /// <summary>Runs code that may ask for tokens, with the key of this run.</summary>
    public static Task ExecuteProtectedCodeAsync(Func<SecretKey, Task> code) => code(new SecretKey());

    /// <summary>The tokens kept for the application: none (nobody is signed in).</summary>
    public static Tuple<IOpenIDConnectToken, IOAuth2Token> TryGetAuthTokens(string clientId, SecretKey secretKey) => null;

    /// <summary>Signs in to get tokens for the application: nobody can sign in here, so none.</summary>
    public static Task<Tuple<IOpenIDConnectToken, IOAuth2Token>> GetAuthTokensAsync(string clientId, string clientSecret, SecretKey secretKey)
      => Task.FromResult<Tuple<IOpenIDConnectToken, IOAuth2Token>>(null);

    public static Task RevokeAuthTokenAsync(IOAuth2Token token, SecretKey secretKey) => Task.CompletedTask;
  }
}
