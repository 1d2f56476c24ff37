/*
 * Checks the authorisation request a login builds, without opening a browser. A progress reporter
 * grabs the address from the first report that carries "auth_url" and throws to end the login. The
 * test then checks the query parameters of that address and calls its loopback redirect address.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Rhino.Runtime.RhinoAccounts;
using TelteRa.RhinoAccounts;

namespace TelteRa.Tests
{
  public class AccountsTests
  {
    class StopAtBrowser : IProgress<RhinoAccoountsProgressInfo>
    {
      public string AuthUrl;

      // Throwing here ends the login before the system browser is asked to open the address.
      public void Report(RhinoAccoountsProgressInfo value)
      {
        AuthUrl = (string)value.Data["auth_url"];
        throw new OperationCanceledException("stopped before the browser opens");
      }
    }

    [Fact]
    public async Task LoginBuildsTheAuthorisationRequestAndListensOnLoopback()
    {
      var progress = new StopAtBrowser();

      // The test passes only if the exception thrown in Report comes out of these calls as an
      // OperationCanceledException; the key given by ExecuteProtectedCodeAsync is passed straight
      // into GetAuthTokensAsync.
      await Assert.ThrowsAsync<OperationCanceledException>(() => InternalRhinoAccountsManager.ExecuteProtectedCodeAsync(key =>
        InternalRhinoAccountsManager.GetAuthTokensAsync("client-1", "secret", new[] { "email" }, null, null, false, progress, key, CancellationToken.None)));

      var uri = new Uri(progress.AuthUrl);
      var query = HttpUtility.ParseQueryString(uri.Query);
      Assert.Equal(InternalRhinoAccountsManager.RhinoAccountsAuthEndpoint, uri.GetLeftPart(UriPartial.Path));
      Assert.Equal("code", query["response_type"]);
      Assert.Equal("client-1", query["client_id"]);
      // The scope is sorted so that word order does not matter; "openid" is expected beside the
      // requested "email".
      Assert.Equal(new[] { "email", "openid" }, query["scope"].Split(' ').OrderBy(s => s));
      Assert.Equal(64, query["state"].Length);
      Assert.StartsWith("http://127.0.0.1:", query["redirect_uri"]);

      // The redirect listener is still waiting; an answer without the state is refused, which ends it.
      using var client = new HttpClient();
      // GetStringAsync throws on a status that is not a success, so the error page must come back
      // with a success status.
      var page = await client.GetStringAsync(query["redirect_uri"]);
      Assert.Contains("Login error", page);
    }
  }
}
