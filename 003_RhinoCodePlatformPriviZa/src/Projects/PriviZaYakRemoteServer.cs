/*
 * Publishes yak packages to a remote package API after signing in through Rhino accounts.
 * TryCreate builds the API repository from the source URI and logs failures instead of throwing,
 * and Empty builds an instance with the empty URI and no repository. TryAuthInto has to succeed
 * before Push, which sends the OAuth2 token it stored as credentials. TryAuthOut revokes that
 * token but leaves the field set.
 */
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.RhinoAccounts;
using Yak;

namespace RhinoCodePlatform.PriviZa.Projects;

public partial class PriviZaYakRemoteServer : PriviZaYakServer<ApiPackageRepository>
{
  private const string APP_ID = "YOUR_APP_ID";
  private const string APP_TOKEN = "YOUR_APP_SECRET";

  protected IOAuth2Token m_token;

  static readonly ProductHeaderValue s_header = new ProductHeaderValue("priviza_project_publish");

  public static bool TryCreate(Uri source, string id, string title, out PriviZaYakRemoteServer target)
  {
    target = null;
    try
    {
      var repo = (ApiPackageRepository)PackageRepositoryFactory.Create(source.ToString(), s_header);
      target = new PriviZaYakRemoteServer(source, repo, id, title);
      return true;
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error creating yak repo from source {source} | {e}");
    }
    return false;
  }
  
  public static PriviZaYakRemoteServer Empty(string id, string title) =>
    new PriviZaYakRemoteServer(id, title);

  protected PriviZaYakRemoteServer(string id, string title)
    : base(StorageExtensions.EmptyUri, null, id, title)
  {
  }

  public PriviZaYakRemoteServer(Uri source, ApiPackageRepository repo, string id, string title)
    : base(source, repo, id, title)
  {
    NeedsAuth = true;
  }

  public override async Task<bool> TryAuthInto()
  {
    Tuple<IOpenIDConnectToken, IOAuth2Token> tokens = null;
    await RhinoAccountsManager.ExecuteProtectedCodeAsync(async secretKey =>
    {
      // Cached tokens for the app are reused; a new sign-in through GetAuthTokensAsync is
      // requested only when none are found.
      tokens = RhinoAccountsManager.TryGetAuthTokens(APP_ID, secretKey);
      if (tokens is null)
      {
        tokens = await RhinoAccountsManager.GetAuthTokensAsync(APP_ID, APP_TOKEN, secretKey);
      }
    });
    // Only the OAuth2 part is kept; a null tuple leaves m_token null and reports failure.
    m_token = tokens?.Item2;
    return tokens is not null;
  }

  public override async Task<bool> TryAuthOut()
  {
    var token = m_token;
    if (token is not null)
    {
      await RhinoAccountsManager.ExecuteProtectedCodeAsync(async secretKey =>
        await RhinoAccountsManager.RevokeAuthTokenAsync(token, secretKey)
      );
    }
    // Reports success even when there was no token to revoke.
    return true;
  }

  public override async Task Push(
    string yakFile,
    IProgress<float> progress
  )
  {
    // Any failure is wrapped in ProjectPublishException naming the source, including the null
    // reference raised when TryAuthInto never set m_token.
    try
    {
      var client = new YakClient(m_repo)
      {
        Credentials = new Credentials(m_token.RawToken)
      };
      await client.Package.Push(yakFile, progress);
    }
    catch (Exception e)
    {
      throw new ProjectPublishException($"Error publishing project to yak @ {m_source}", e);
    }
  }
}
