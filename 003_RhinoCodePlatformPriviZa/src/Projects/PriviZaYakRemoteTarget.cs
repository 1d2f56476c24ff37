/*
 * Wraps a remote API package repository as a publish target that requires Rhino Accounts sign-in.
 * TryCreate builds the repository through the factory and reports failure as false after logging.
 * Empty makes a target with an empty URI and no repository. TryAuthInto stores the OAuth2 token,
 * which TryAuthOut later revokes.
 */
using System;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.RhinoAccounts;

using Yak;

namespace RhinoCodePlatform.PriviZa.Projects;

public class PriviZaYakRemoteTarget : PriviZaYakTarget<IPackageRepository>
{
  private const string APP_ID = "YOUR_APP_ID";
  private const string APP_TOKEN = "YOUR_APP_SECRET";

  /// <summary>
  /// Set by TryAuthInto and left null when sign-in fails. In that case TryAuthOut revokes nothing.
  /// </summary>
  protected IOAuth2Token m_token;

  public static bool TryCreate(Uri source, string id, string title, out PriviZaYakRemoteTarget target)
  {
    target = null;
    try
    {
      // If the factory maps the source to a non-API repository, this cast throws, and the catch
      // logs it and returns false.
      var repo = (ApiPackageRepository)PackageRepositoryFactory.Create(source.ToString(), s_header);
      target = new PriviZaYakRemoteTarget(source, repo, id, title);
      return true;
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error creating yak repo from source {source} | {ex}");
    }
    return false;
  }

  protected static readonly ProductHeaderValue s_header = new ProductHeaderValue("priviza_project_publish");

  public static PriviZaYakRemoteTarget Empty(string id, string title)
  {
    return new PriviZaYakRemoteTarget(id, title);
  }

  protected PriviZaYakRemoteTarget(string id, string title)
    : base(StorageExtensions.EmptyUri, null, id, title)
  { }

  public PriviZaYakRemoteTarget(Uri source, ApiPackageRepository repo, string id, string title)
    : base(source, repo, id, title)
  {
    NeedsAuth = true;
  }

  public override async Task<bool> TryAuthInto()
  {
    Tuple<IOpenIDConnectToken, IOAuth2Token> tokens = null;
    // Tokens are obtained inside this callback because the secret key is only supplied to it.
    await RhinoAccountsManager.ExecuteProtectedCodeAsync(async (secretKey) =>
      {
        tokens = RhinoAccountsManager.TryGetAuthTokens(APP_ID, secretKey);
        // Cached tokens are reused first, and new ones are requested only when none are found.
        if (tokens is null)
        {
          tokens = await RhinoAccountsManager.GetAuthTokensAsync(APP_ID, APP_TOKEN, secretKey);
        }
      }
    );
    m_token = tokens?.Item2;
    // Success means a token pair was obtained.
    return tokens is not null;
  }

  public override async Task<bool> TryAuthOut()
  {
    // Copied to a local so the lambda captures the value that was null-checked. The method returns
    // true even when no token was held.
    var token = m_token;
    if (token is not null)
    {
      await RhinoAccountsManager.ExecuteProtectedCodeAsync(async (secretKey) =>
        {
          await RhinoAccountsManager.RevokeAuthTokenAsync(token, secretKey);
        }
      );
    }
    return true;
  }
}
