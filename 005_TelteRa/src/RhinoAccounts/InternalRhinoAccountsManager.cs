//! Standard System namespaces.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

//! Extra std namespaces
using TelteRa.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Rhino;
using Rhino.Runtime;
using Rhino.Runtime.RhinoAccounts;
using Rhino.UI;
using Timer = System.Timers;

namespace TelteRa.RhinoAccounts
{
  /// <summary>
  /// This class provides OpenID Connect and OAuth2 authentication and
  /// authorization support for applications that allow the user to
  /// connect to Rhino Accounts Server (RAS).
  /// </summary>
  /// <remarks>
  /// <para>
  /// You can use the GetAuthTokensAsync method to get fresh ticket
  /// from RAS.
  /// </para>
  /// <para>
  /// REMARK: On first use, since we are not able to embed browser windows yet,
  /// RhinoAccountsManager will open a new window at the system's default browser
  /// and show the address of the login page so that the user can copy and paste it
  /// to another browser manually.
  /// </para>
  /// <para>
  /// Opening a new window in the system's default browser requires RhinoAccountsManager to create an internal HTTP
  /// server waiting for the end of the authentication process.
  /// This HTTP server will bind to the port(s) needed to provide functionality.
  /// Please make sure your application does not use the given port(s) and that no firewall will prevent this operation.
  /// The operations may fail if the server cannot be bound to the needed ports.
  /// </para>
  /// </remarks>
  public static class InternalRhinoAccountsManager
  {
    #region Protected Code management

    static MethodBase _action;
    static SecretKey _secretKey;
    static readonly object _actionLock = new object();

    /// <summary>
    /// Executes the code passed (which should perform tasks allowed for licensed plug-ins).
    /// </summary>
    /// <param name="protectedCode">
    /// The code that should be allowed. Only one of these can be executed at a time.
    /// As a result, if this method is called while running another protected code, a
    /// RhinoAccountsOperationInProgressException will be thrown.
    /// </param>
    /// <remarks>
    /// This method allows executing a plug-in's code without the possibility to execute
    /// any other protected code of RAS that has not been authorized by Rhino.
    /// Shortly, it allows that certain piece of code to run while any other code attempting to
    /// use RAS will throw an "InvalidOperationException".
    /// </remarks>
    /// <exception cref="RhinoAccountsOperationInProgressException">
    /// Thrown if there is an attempt to execute this code while any other
    /// ExecuteProtectedCode is still running.
    /// </exception>
    public static async Task ExecuteProtectedCodeAsync(Func<SecretKey, Task> protectedCode)
    {
      // A fresh key is created for every protected run. _GetCallingAssembly compares against it,
      // so a key from an earlier run is rejected.
      var key = new SecretKey();

      lock(_actionLock)
      {
        // Only one protected run may be active at a time across all callers. The lock guards only
        // the check-and-set, not the run itself.
        if (_action != null)
          throw new RhinoAccountsOperationInProgressException(_action.DeclaringType.Assembly);

        _action = protectedCode.Method;
        _secretKey = key;
      }

      try
      {
        // _action stays set for the whole await, so any concurrent attempt is rejected until this
        // completes or throws.
        await protectedCode(key);
      }
      finally
      {
        // The slot is released in finally, so a throwing protected code does not block later runs.
        lock(_actionLock)
        {
          _action = null;
          _secretKey = null;
        }
      }
    }

    /// <summary>
    /// Executes the code passed (which should perform tasks allowed for licensed plug-ins).
    /// </summary>
    /// <param name="protectedCode">
    /// The code that should be allowed. Only one of these can be executed at a time.
    /// As a result, if this method is called while running another protected code, a
    /// RhinoAccountsOperationInProgressException will be thrown.
    /// </param>
    /// <remarks>
    /// This method allows executing a plug-in's code without the possibility to execute
    /// any other protected code of RAS that has not been authorized by Rhino.
    /// Shortly, it allows that certain piece of code to run while any other code attempting to
    /// use RAS will throw an "InvalidOperationException".
    /// </remarks>
    /// <exception cref="RhinoAccountsOperationInProgressException">
    /// Thrown if there is an attempt to execute this code while any other
    /// ExecuteProtectedCode is still running.
    /// </exception>
    public static void ExecuteProtectedCode(Action<SecretKey> protectedCode)
    {
      var key = new SecretKey();

      lock(_actionLock)
      {
        if (_action != null)
          throw new RhinoAccountsOperationInProgressException(_action.DeclaringType.Assembly);

        _action = protectedCode.Method;
        _secretKey = key;
      }

      try
      {
        protectedCode(key);
      }
      finally
      {
        lock(_actionLock)
        {
          _action = null;
          _secretKey = null;
        }
      }
    }

    #endregion

    #region Urls

    /// <summary>
    /// URL to the Rhino Accounts Server authorization endpoint.
    /// </summary>
    public const string RhinoAccountsAuthEndpoint = "https://accounts.priviza.com/oauth2/auth";

    /// <summary>
    /// URL to the Rhino Accounts Server token endpoint.
    /// </summary>
    public const string RhinoAccountsTokenEndpoint = "https://accounts.priviza.com/oauth2/token";

    /// <summary>
    /// URL to the Rhino Accounts Server user information endpoint.
    /// </summary>
    public const string RhinoAccountsUserInfoEndpoint = "https://accounts.priviza.com/oauth2/userinfo";

    /// <summary>
    /// URL to the Rhino Accounts Server token revocation endpoint.
    /// </summary>
    public const string RhinoAccountsRevokeEndpoint = "https://accounts.priviza.com/oauth2/revoke";

    #endregion

    #region Cache

    /// <summary>
    /// The same bytes are passed as entropy to both Protect and Unprotect. Changing them makes
    /// existing caches fail to decrypt, which the readers treat as an empty cache.
    /// </summary>
    private static readonly byte[] _salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

    private static string _StoragePath
    {
      get
      {
        try
        {
          // If the data folder cannot be resolved, the path falls back to the roaming application
          // data folder, which can lead to a different cache file.
          return Path.Combine(Rhino.ApplicationSettings.FileSettings.GetDataFolder(true), "ra_cache.txt");
        }
        catch
        {
          return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_COMPANY, "ra_cache.txt");
        }
      }
    }
    
    #endregion
    #region Utility

    static readonly string[] _redirectURIs = new[]
    {
      "http://127.0.0.1:1717/",
      "http://127.0.0.1:1718/",
      "http://127.0.0.1:1721/",
      "http://localhost:1717/",
      "http://localhost:1718/",
      "http://localhost:1721/",
    };

    const string APP_COMPANY = "TelteRa";
    const string APP_NAME = "Rhinoceros";

    const string APP_VERSION = "6.0";

    const string APP_TITLE = "License Manager";
    const string APP_FOLDER = "Licenses";

    public static string LicenseFolder()
    {
      var builder = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
      // The separator is placed before each part. This gives
      // ApplicationData\TelteRa\Rhinoceros\6.0\License Manager\Licenses on Windows.
      builder.AppendFormat("{0}{1}{0}{2}{0}{3}{0}{4}{0}{5}", Path.DirectorySeparatorChar, APP_COMPANY, APP_NAME, APP_VERSION, APP_TITLE, APP_FOLDER);
      return builder.ToString();
    }

    static byte[] _GenerateRandomBytes(ushort length)
    {
      using (var g = new RNGCryptoServiceProvider())
      {
        var data = new byte[length];
        // Every byte is non-zero, so each value has fewer possible bytes than a full random byte.
        g.GetNonZeroBytes(data);
        return data;
      }
    }

    static string _GenerateRandomURLSafeString(ushort length)
    {
      var state = Convert.ToBase64String(_GenerateRandomBytes(length), Base64FormattingOptions.None);
      // Base64 of n bytes yields at least n characters, so the cut to length never runs short. For
      // 64 bytes: 88 characters, 86 after trimming "==", then cut to 64. Swapping '+' and '/'
      // keeps the value safe in a query string without escaping.
      return state.TrimEnd('=').Replace('+', '-').Replace('/', '_').Substring(0, length);
    }

    static string _GetLanguageId(CultureInfo cultureInfo = null)
    {
      if (cultureInfo == null)
        cultureInfo = Thread.CurrentThread.CurrentUICulture;

      RegionInfo regionInfo = null;
      try
      {
        // Neutral and invariant cultures, and the other excluded id, have no region. Trying to
        // build one would throw or give nothing useful.
        if (!cultureInfo.IsNeutralCulture && cultureInfo.LCID != CultureInfo.InvariantCulture.LCID && cultureInfo.LCID != 0x1000)
          regionInfo = new RegionInfo(cultureInfo.LCID);
      }
      catch (Exception ex)
      {
        HostUtils.DebugString(ex?.ToString());
      }

      var rg = regionInfo != null ? regionInfo.TwoLetterISORegionName?.ToUpper() : null;
      var lg = cultureInfo.TwoLetterISOLanguageName?.ToLower();

      // For example, en-US gives "en-US", neutral French gives "fr", and a missing language falls
      // back to "en".
      return (lg ?? "en") + (rg == null ? "" : "-" + rg);
    }

    static StringWithQualityHeaderValue _AcceptLanguageHeader(CultureInfo cultureInfo = null)
    {
      return new StringWithQualityHeaderValue(_GetLanguageId(cultureInfo));
    }

    static AuthenticationHeaderValue _BasicAuthenticationHeader(string username, string password)
    {
      return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
    }

    static void _OpenResourceWithSystem(string resource)
    {
      Task.Run(() =>
      {
        // Started on the thread pool so the shell call cannot block the caller or the UI thread.
        Process.Start(new ProcessStartInfo(resource) { UseShellExecute = true });
      });
    }

    static string _ToQueryString(NameValueCollection nvc)
    {
      var builder = new StringBuilder();
      // Null or empty keys are skipped. A key with several values produces one key=value pair per
      // value.
      foreach (var key in nvc.Keys.Cast<string>().Where(key => !string.IsNullOrEmpty(key)))
      {
        var values = nvc.GetValues(key);
        if (values == null)
          continue;
        foreach (var value in values)
        {
          // An ampersand goes only between pairs, never at the start.
          builder.Append(builder.Length == 0 ? "" : "&");
          builder.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(value));
        }
      }

      return builder.ToString();
    }

    static List<CacheEntry> _ProcessReadCacheEntries(string encryptedEntriesAsString)
    {
      var decrypted = RhinoProtectedData.Unprotect(Convert.FromBase64String(encryptedEntriesAsString), _salt, DataProtectionScope.CurrentUser);
      return JsonConvert.DeserializeObject<List<CacheEntry>>(Encoding.UTF8.GetString(decrypted));
    }

    static List<CacheEntry> _ReadCachedEntriesFromDisk(string storagePath)
    {
      try
      {
        return _ProcessReadCacheEntries(File.ReadAllText(storagePath, Encoding.UTF8));
      }
      catch (Exception e) when (e is IOException || e is JsonException || e is CryptographicException || e is ArgumentNullException || e is FormatException)
      {
        return new List<CacheEntry>();
      }
    }

    static async Task<List<CacheEntry>> _ReadCachedEntriesFromDiskAsync(string storagePath)
    {
      try
      {
        using (var reader = new StreamReader(storagePath, Encoding.UTF8))
        {
          var encrypted = await reader.ReadToEndAsync().ConfigureAwait(false);
          return _ProcessReadCacheEntries(encrypted);
        }
      }
      catch (Exception e) when (e is IOException || e is JsonException || e is CryptographicException || e is ArgumentNullException || e is FormatException)
      {
        return new List<CacheEntry>();
      }
    }

    static async Task _WriteCachedEntriesToDiskAsync(string storagePath, List<CacheEntry> cachedEntries)
    {
      var json = JsonConvert.SerializeObject(cachedEntries);
      var encrypted = Convert.ToBase64String(RhinoProtectedData.Protect(Encoding.UTF8.GetBytes(json), _salt, DataProtectionScope.CurrentUser));

      // append is false, so the whole file is replaced with the new encrypted list.
      using (var writer = new StreamWriter(storagePath, false, Encoding.UTF8))
      {
        await writer.WriteAsync(encrypted).ConfigureAwait(false);
      }
    }

    static Assembly _GetCallingAssembly(SecretKey secretKey)
    {
      MethodBase action = null;
      SecretKey key = null;

      lock (_actionLock)
      {
        action = _action;
        key = _secretKey;
      }

      if (action == null)
        throw new InvalidOperationException($"The method you are trying to call in {nameof(InternalRhinoAccountsManager)} must be called within the protected code passed to {nameof(InternalRhinoAccountsManager)}.{nameof(ExecuteProtectedCodeAsync)}");

      // The key is compared against the one issued for the current run. The identity returned is
      // the assembly declaring the protected delegate's method, not the immediate caller.
      if (!key.Equals(secretKey))
        throw new InvalidOperationException($"The secret key passed is incorrect. You must pass the secret key passed to your protected code in {nameof(InternalRhinoAccountsManager)}.{nameof(ExecuteProtectedCodeAsync)}");

      // Cache entries are partitioned by this assembly, so different callers never see each
      // other's tokens through the lookups.
      return action.DeclaringType.Assembly;
    }

    #endregion

    #region Exceptions

    public static RhinoAccountsServerException CreateRhinoAccountsServerException(string rawResponse)
    {
      RhinoAccountsServerException e;

      try
      {
        var response = JsonConvert.DeserializeObject<Dictionary<string, object>>(rawResponse);

        // A body of "null" deserializes to null. It is routed to the same fallback as invalid
        // JSON.
        if (response == null)
          throw new JsonException("Response is null");

        // If deserialization succeeds we assume we have a valid OAuth2 error response

        // RhinoAccountsServerException.Message defaults to base Exception.Message, which has a default
        // of string.Empty so we can it as a safe value.
        if (response.ContainsKey("error_description"))
          e = new RhinoAccountsServerException(response["error_description"]?.ToString());
        else
          e = new RhinoAccountsServerException();

        foreach (var pair in response)
        {
          // We only really want to list the properties we got from the response
          if (pair.Value != null)
            e.Data[pair.Key] = (pair.Value.GetType().IsSerializable) ? pair.Value : pair.Value.ToString();
          else
            e.Data[pair.Key] = null;
        }
      }
      catch (JsonException)
      {
        // If deserialization fails the response is not a valid OAuth2 error response, so the meaning
        // of the error is unknown.
        e = new RhinoAccountsServerException();
      }

      return e;
    }

    #endregion

    #region GetAuthTokensAsync

    /// <summary>Tries to get an existing tokens if they are available.</summary>
    /// <remarks>
    /// This method will look in the RAS cache to find valid authentication credentials
    /// for the given client id and returns them if they exist and are valid.
    /// Returns <c>null</c> when there are no valid credentials for the user.
    /// </remarks>
    public static Tuple<OpenIDConnectToken, OAuth2Token> TryGetAuthTokens(string clientId, SecretKey secretKey)
    {
      return TryGetAuthTokens(clientId, null, secretKey);
    }

    /// <summary>Tries to get an existing tokens if they are available.</summary>
    /// <remarks>
    /// This method will look in the RAS cache to find valid authentication credentials
    /// for the given client id and returns them if they exist and are valid.
    /// Returns <c>null</c> when there are no valid credentials for the user.
    /// </remarks>
    public static Tuple<OpenIDConnectToken, OAuth2Token> TryGetAuthTokens(string clientId, IEnumerable<string> scope, SecretKey secretKey)
    {
      if (clientId == null)
        throw new ArgumentNullException(nameof(clientId));
      if (secretKey == null)
        throw new ArgumentNullException(nameof(secretKey));

      var callingAssembly = _GetCallingAssembly(secretKey);

      var entries = _ReadCachedEntriesFromDisk(_StoragePath);
      var scopeSet = (scope == null ? null : new HashSet<string>(scope));

      foreach (var entry in entries)
      {
        // The first entry for this assembly and client id that passes the scope check is returned.
        // Entries for other callers are never returned.
        if (callingAssembly.Equals(entry.GetAssembly()) && clientId == entry.ClientId)
        {
          if (scopeSet != null)
          {
            // When a scope is given, the cached scopes must equal it exactly; a superset does not
            // count.
            if (!scopeSet.SetEquals(entry.OAuth2Token.Scope))
              continue;
          }

          return Tuple.Create(entry.OpenIDConnectToken, entry.OAuth2Token);
        }
      }

      return null;
    }

    private static void RenderRedirectHTML(Uri redirectUri, HttpListenerContext context)
    {
      var html = $@"
            <!doctype html>
            <html>
            <head>
              <meta charset=""utf-8"">
              <title>Rhinoceros</title>
            </head>
            <body style=""text-align: center; font-family: Lato, 'Helvetica Neue', Helvetica, Arial, sans-serif;"">
	            <p><a href='{redirectUri}' href>{Localization.LocalizeString("Please click here to continue if you are not automatically redirected.", 17)}</a></p>
            </body>
            <script>
              //This delay is important.
              setTimeout(function() {{ window.location.href = '{redirectUri}'; }}, 1000);
            </script>
            </html>
          ";
      byte[] buffer = Encoding.UTF8.GetBytes(html);
      context.Response.Headers.Add("Content-Type", "text/html");
      context.Response.ContentLength64 = buffer.Length;
      context.Response.OutputStream.Write(buffer, 0, buffer.Length);
    }

    private static void RenderHTML(string message, HttpListenerContext context)
    {
      const string fadeInAnimationSnippet = @"<style>
  	            @keyframes fadeIn {
                    0% {opacity: 0.1;}
                    100% {opacity: 1;}
	              }
	
	              .fadeIn {
                      animation-duration: 5s;
		                  animation-name: fadeIn;
	              }
              </style>";
            
      var html = $@"
            <!doctype html>
            <html>
            <head>
              <meta charset=""utf-8"">
              <title>Rhinoceros</title>
              {fadeInAnimationSnippet}
            </head>
            <body style=""text-align: center; font-family: Lato, 'Helvetica Neue', Helvetica, Arial, sans-serif;"">
	            <div><img src=""https://images.vendor.example/media/2"" alt=""Rhinoceros"" style=""width: 256px; height: 256px;"" class=""fadeIn""></div>
	            <p>{message}</p>
            </body>
            </html>
          ";
      var buffer = Encoding.UTF8.GetBytes(html);
      context.Response.Headers.Add("Content-Type", "text/html");
      context.Response.ContentLength64 = buffer.Length;
      context.Response.OutputStream.Write(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Gets new tokens from RAS.
    /// </summary>
    /// <remarks>
    /// This method will start the login process by opening the default system browser where the user will need to
    /// enter their credentials.
    /// If the user does not successfully log in, this method will timeout 10 minutes after it is called.</remarks>
    /// <param name="clientId">RAS client id.</param>
    /// <param name="clientSecret">RAS client secret.</param>
    /// <param name="secretKey">
    /// A secret key passed to your protected code in <see cref="ExecuteProtectedCodeAsync"/>.
    /// </param>
    /// <param name="cancellationToken">Use this cancellation token to stop the login process.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the <paramref name="clientId"/> or <paramref name="clientSecret"/> arguments are <c>null</c>.
    /// </exception>
    /// <exception cref="InvalidOperationException">Thrown if the <paramref name="secretKey"/>
    /// passed is invalid (see <see cref="ExecuteProtectedCodeAsync"/>).</exception>
    /// <exception cref="RhinoAccountsServerException">
    /// Thrown if the server is not able to identify the user or if another OAuth2 error occurs.
    /// <para>For example, if the scope the app is requesting is not available for the application on RAS.</para>
    /// </exception>
    /// <exception cref="RhinoAccountsInvalidStateException">
    /// Thrown if the server returns an invalid state or the server does not return a state.
    /// </exception>
    /// <exception cref="RhinoAccountsAuthTokenMismatchException">Thrown if the tokens returned by the server
    /// belong to a user other than the one whose tokens are already cached on this device.
    /// </exception>
    /// <exception cref="RhinoAccountsOperationTimedOutException">
    /// Thrown if the login process does not finish normally and is not cancelled before the
    /// 10 minutes has elapsed.
    /// </exception>
    /// <exception cref="RhinoAccountsOperationCancelledException">
    /// Thrown if the <paramref name="cancellationToken"/> is canceled.
    /// </exception>
    /// <exception cref="RhinoAccountsCannotListenException">
    /// Thrown if the HTTP server required to obtain the authorization code is not able to listen or bind to the required URLs.
    /// <para>Please make sure your application does not use the ports required by RhinoAccountsManager and that no firewalls are
    /// preventing this operation.
    /// </para>
    /// </exception>
    /// <exception cref="RhinoAccountsException">
    /// Thrown if an unmanaged exception is thrown.
    /// </exception>
    public static Task<Tuple<OpenIDConnectToken, OAuth2Token>> GetAuthTokensAsync(
      string clientId, string clientSecret, SecretKey secretKey, CancellationToken cancellationToken)
    {
      return GetAuthTokensAsync(clientId, clientSecret, new[] { "openid", "email", "profile", "groups" }, null, null, true, null, secretKey, cancellationToken);
    }

    /// <summary>
    /// Gets new tokens from RAS.
    /// </summary>
    /// <remarks>
    /// This method will start the login process by opening the default system browser where the user will need to
    /// enter their credentials.
    /// If the user does not successfully log in, this method will timeout 10 minutes after it is called.</remarks>
    /// <param name="clientId">RAS client id.</param>
    /// <param name="clientSecret">RAS client secret.</param>
    /// <param name="secretKey">
    /// A secret key passed to your protected code in <see cref="ExecuteProtectedCodeAsync"/>.
    /// </param>
    /// <param name="scope">The scopes you need the tokens to cover.</param>
    /// <param name="prompt">Controls the login or consent form the user is presented. Accepted values are: login, consent or none or a list of them.</param>
    /// <param name="maxAge">maximum elapsed time allowed since last user authentication</param>
    /// <param name="showUI">if true, a Rhino modal window will display a progress window with cancellation buttons.</param>
    /// <param name="progress">This will report progress via a ProgressState on a separate thread.</param>
    /// <param name="cancellationToken">Use this cancellation token to stop the login process.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the <paramref name="scope"/>, <paramref name="clientId"/> or <paramref name="clientSecret"/> arguments are <c>null</c>.
    /// </exception>
    /// <exception cref="InvalidOperationException">Thrown if the <paramref name="secretKey"/>
    /// passed is invalid (see <see cref="ExecuteProtectedCodeAsync"/>).</exception>
    /// <exception cref="RhinoAccountsServerException">
    /// Thrown if the server is not able to identify the user or if another OAuth2 error occurs.
    /// <para>For example, if the scope the app is requesting is not available for the application on RAS.</para>
    /// </exception>
    /// <exception cref="RhinoAccountsInvalidStateException">
    /// Thrown if the server returns an invalid state or the server does not return a state.
    /// </exception>
    /// <exception cref="RhinoAccountsAuthTokenMismatchException">Thrown if the tokens returned by the server
    /// belong to a user other than the one whose tokens are already cached on this device.
    /// </exception>
    /// <exception cref="RhinoAccountsOperationTimedOutException">
    /// Thrown if the login process does not finish normally and is not cancelled before the
    /// 10 minutes has elapsed.
    /// </exception>
    /// <exception cref="RhinoAccountsOperationCancelledException">
    /// Thrown if the <paramref name="cancellationToken"/> is canceled.
    /// </exception>
    /// <exception cref="RhinoAccountsCannotListenException">
    /// Thrown if the HTTP server required to obtain the authorization code is not able to listen or bind to the required URLs.
    /// <para>Please make sure your application does not use the ports required by RhinoAccountsManager and that no firewalls are
    /// preventing this operation.
    /// </para>
    /// </exception>
    /// <exception cref="RhinoAccountsException">
    /// Thrown if an unmanaged exception is thrown.
    /// </exception>
    public static Task<Tuple<OpenIDConnectToken, OAuth2Token>> GetAuthTokensAsync(
      string clientId, string clientSecret, IEnumerable<string> scope, string prompt, int? maxAge, bool showUI, IProgress<RhinoAccoountsProgressInfo> progress, SecretKey secretKey, CancellationToken cancellationToken)
    {
      return GetAuthTokensAsync(clientId, clientSecret, scope, prompt, maxAge, showUI, progress, null, false, null, secretKey, cancellationToken);
    }

    /// <summary>
    /// Gets new tokens from RAS.
    /// </summary>
    /// <remarks>
    /// This method will start the login process by opening the default system browser where the user will need to
    /// enter their credentials.
    /// If the user does not successfully log in, this method will timeout 10 minutes after it is called.</remarks>
    /// <param name="clientId">RAS client id.</param>
    /// <param name="clientSecret">RAS client secret.</param>
    /// <param name="secretKey">
    /// A secret key passed to your protected code in <see cref="ExecuteProtectedCodeAsync"/>.
    /// </param>
    /// <param name="scope">The scopes you need the tokens to cover.</param>
    /// <param name="prompt">Controls the login or consent form the user is presented. Accepted values are: login, consent or none or a list of them.</param>
    /// <param name="maxAge">maximum elapsed time allowed since last user authentication</param>
    /// <param name="showUI">if true, a Rhino modal window will display a progress window with cancellation buttons.</param>
    /// <param name="progress">This will report progress via a ProgressState on a separate thread.</param>
    /// <param name="redirectUriFn">This will perform a callback after login at the browser. The callback receives the
    /// redirect URI, the tokens obtained and a CancellationToken, and returns the URI the browser is redirected to.</param>
    /// <param name="keepListening">If true and <paramref name="redirectUriFn"/> is given, the method keeps listening
    /// at the redirect URL for one more request after the login. Cancel this through the cancellation token.</param>
    /// <param name="userEmail">An e-mail address passed to the login page.</param>
    /// <param name="cancellationToken">Use this cancellation token to stop the login process.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the <paramref name="scope"/>, <paramref name="clientId"/> or <paramref name="clientSecret"/> arguments are <c>null</c>.
    /// </exception>
    /// <exception cref="InvalidOperationException">Thrown if the <paramref name="secretKey"/>
    /// passed is invalid (see <see cref="ExecuteProtectedCodeAsync"/>).</exception>
    /// <exception cref="RhinoAccountsServerException">
    /// Thrown if the server is not able to identify the user or if another OAuth2 error occurs.
    /// <para>For example, if the scope the app is requesting is not available for the application on RAS.</para>
    /// </exception>
    /// <exception cref="RhinoAccountsInvalidStateException">
    /// Thrown if the server returns an invalid state or the server does not return a state.
    /// </exception>
    /// <exception cref="RhinoAccountsAuthTokenMismatchException">Thrown if the tokens returned by the server
    /// belong to a user other than the one whose tokens are already cached on this device.
    /// </exception>
    /// <exception cref="RhinoAccountsOperationTimedOutException">
    /// Thrown if the login process does not finish normally and is not cancelled before the
    /// 10 minutes has elapsed.
    /// </exception>
    /// <exception cref="RhinoAccountsOperationCancelledException">
    /// Thrown if the <paramref name="cancellationToken"/> is canceled.
    /// </exception>
    /// <exception cref="RhinoAccountsCannotListenException">
    /// Thrown if the HTTP server required to obtain the authorization code is not able to listen or bind to the required URLs.
    /// <para>Please make sure your application does not use the ports required by RhinoAccountsManager and that no firewalls are
    /// preventing this operation.
    /// </para>
    /// </exception>
    /// <exception cref="RhinoAccountsException">
    /// Thrown if an unmanaged exception is thrown.
    /// </exception>
    public static async Task<Tuple<OpenIDConnectToken, OAuth2Token>> GetAuthTokensAsync(
      string clientId, string clientSecret, IEnumerable<string> scope, string prompt, int? maxAge, bool showUI, IProgress<RhinoAccoountsProgressInfo> progress, Func<Uri, Tuple<OpenIDConnectToken, OAuth2Token>, CancellationToken, Task<Uri>> redirectUriFn, bool keepListening, string userEmail, SecretKey secretKey, CancellationToken cancellationToken)
    {
      var progressModal = (ProgressModal)null;
      var linkedCts = (CancellationTokenSource)null;

      if (scope == null)
        throw new ArgumentNullException(nameof(scope));

      // "openid" is always requested, and the set removes duplicate scopes the caller passed.
      var scopeSet = new HashSet<string>(scope);
      scopeSet.Add("openid");
      scope = scopeSet;

      if (clientId == null)
        throw new ArgumentNullException(nameof(clientId));
      if (clientSecret == null)
        throw new ArgumentNullException(nameof(clientSecret));
      if (secretKey == null)
        throw new ArgumentNullException(nameof(secretKey));

      var callingAssembly = _GetCallingAssembly(secretKey);

      // We have a 10 minutes timeout for this operation
      var timedCts = new CancellationTokenSource(TimeSpan.FromMinutes(10d));
      // The actual cts is a combination of the given cancellation token
      // and the timeout cancellation token
      linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timedCts.Token);

      if (showUI)
      {
        // Invoke is synchronous, so progressModal is assigned before the AsyncInvoke below uses
        // it.
        Eto.Forms.Application.Instance.Invoke(() =>
        {
          progressModal = new ProgressModal(Localization.LocalizeString("Please Wait...", 9), true);

          progressModal.BrowserDidntOpenButton.Click +=
            (sender, e) =>
            {
              progressModal.BrowserDidntOpenButton.Visible = false;
              progressModal.URLLabel.Visible = true;
              progressModal.URLLabel.SelectAll();
              progressModal.CopyButton.Visible = true;
              progressModal.MessageLabel.Text = Localization.LocalizeString("Copy and paste the URL below into your browser:", 10);
            };

          progressModal.CancelButton.Click += (sender, e) => { linkedCts.Cancel(); };
          // Closing the window by any means cancels the login. That includes the Close in the
          // finally block, which runs before linkedCts is disposed.
          progressModal.Closed += (sender, e) => { linkedCts.Cancel(); };
        });

        // ShowModal blocks until the window closes, so it is queued asynchronously. Otherwise this
        // method would not continue.
        Eto.Forms.Application.Instance.AsyncInvoke(() =>
        {
          progressModal.ShowModal(RhinoEtoApp.MainWindow);
        });
      }

      try
      {
        Tuple<OpenIDConnectToken, OAuth2Token> tokens = null;
        string chosenRedirectUri = null;
        var state = _GenerateRandomURLSafeString(64);

        var proxy = WebRequest.DefaultWebProxy;
        // The redirect listener is on the loopback address, so a URI the default proxy would
        // forward can never reach it. Only URIs the proxy bypasses, or has no proxy for, are kept.
        var candidateRedirectUris = _redirectURIs
          .Where(x => proxy is null || proxy.IsBypassed(new Uri(x)) || proxy.GetProxy(new Uri(x)) == null);

        // candidateRedirectUris is a lazy query. FirstOrDefault evaluates the proxy filter here,
        // and the foreach below evaluates it again.
        if (candidateRedirectUris.FirstOrDefault() is null)
        {
          throw new RhinoAccountsProxyException();
        }

        foreach (var candidateRedirectUri in candidateRedirectUris)
        {
          if (AsyncHttpServer.CanBindToPrefix(candidateRedirectUri))
          {
            chosenRedirectUri = candidateRedirectUri;
            break;
          }
        }

        if (chosenRedirectUri is null)
        {
          throw new RhinoAccountsCannotListenException();
        }

        var entries = await _ReadCachedEntriesFromDiskAsync(_StoragePath).ConfigureAwait(false);

        Func<HttpListenerContext, Task> serverFunction = async (context) =>
        {
          OpenIDConnectToken idToken = null;
          OAuth2Token accessToken = null;
          CacheEntry newEntry = null;

          try
          {
            var query = context.Request.QueryString;

            var reState = query.Get("state");
            // The state must match the value sent in the authorization URL before the code is
            // used. A missing state is null and also fails this check.
            if (reState != state)
            {
              throw new RhinoAccountsInvalidStateException()
              {
                Data = {
                  {"Request State", query.Get("state")},
                  {"Inner State", state}}
              };
            }

            var code = query.Get("code");

            // An error in the query is checked after the code is read, so the code may be null
            // here. Nothing is sent to the token endpoint in that case.
            if (query.Get("error") != null)
              throw new RhinoAccountsException() { Data = { { "Error in Query String", query.Get("error") } } };

            var progressInfo1 = new RhinoAccoountsProgressInfo(ProgressState.RequestingToken);
            progress?.Report(progressInfo1);
            if (showUI)
            {
              Eto.Forms.Application.Instance.Invoke(() =>
              {
                progressModal.URLLabel.Text = "";
                progressModal.BrowserDidntOpenButton.Visible = false;
                progressModal.URLLabel.Visible = false;
                progressModal.CopyButton.Visible = false;
                progressModal.MessageLabel.Text = progressInfo1.Description;
              });
            }

            using (HttpClient client = TelteRa.Network.Proxy.CreateHttpClient())
            {
              try
              {
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("code", code),
                    new KeyValuePair<string, string>("redirect_uri", chosenRedirectUri),
                    new KeyValuePair<string, string>("grant_type", "authorization_code")
                });

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, RhinoAccountsTokenEndpoint);
                requestMessage.Headers.Authorization = _BasicAuthenticationHeader(clientId, clientSecret);
                requestMessage.Headers.AcceptLanguage.Add(_AcceptLanguageHeader());
                requestMessage.Content = content;

                var response = await client.SendAsync(requestMessage, linkedCts.Token).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                  throw CreateRhinoAccountsServerException(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseContent);

                // Initialized to null as some servers may return a response with no tokens
                idToken = null;
                accessToken = null;

                if (values.ContainsKey("id_token"))
                  idToken = new OpenIDConnectToken(values["id_token"].ToString(), (IDictionary<object, object>)null);
                if (values.ContainsKey("access_token"))
                  accessToken = new OAuth2Token(values["access_token"].ToString(), int.Parse(values["expires_in"].ToString()), values["scope"].ToString());
                
                // The cache is read again because the user can take minutes in the browser. The
                // copy read before the listener started is only used for the login hint.
                entries = await _ReadCachedEntriesFromDiskAsync(_StoragePath).ConfigureAwait(false);

                string storedUserSub = entries.FirstOrDefault()?.OpenIDConnectToken?.Sub;
                string storedUserName = entries.FirstOrDefault(x => x.OpenIDConnectToken?.Name != null)?.OpenIDConnectToken?.Name;
                string storedUserEmail = entries.FirstOrDefault(x => x.OpenIDConnectToken?.Emails?.FirstOrDefault() != null)?.OpenIDConnectToken?.Emails?.FirstOrDefault();

                // A mismatch is raised only when both a cached subject and a new ID token exist.
                // An empty cache, or a response without id_token, always passes.
                if (storedUserSub != null && idToken != null && storedUserSub != idToken.Sub)
                {
                  throw new RhinoAccountsAuthTokenMismatchException(
                    $"{storedUserName} - {storedUserEmail}",
                    $"{idToken?.Name} - {idToken?.Emails.FirstOrDefault()}"
                  );
                }

                // Remove the entries that match the current client id and assembly
                // Probably only one item will match here
                foreach (var entry in new List<CacheEntry>(entries))
                {
                  if (callingAssembly.Equals(entry.GetAssembly()) && clientId == entry.ClientId)
                    entries.Remove(entry);
                }

                newEntry = new CacheEntry()
                {
                  ClientId = clientId,
                  OAuth2Token = accessToken,
                  OpenIDConnectToken = idToken,
                };

                newEntry.SetAssembly(callingAssembly);

                // We add to the last entry, as the most used goes at the end
                entries.Add(newEntry);

                await _WriteCachedEntriesToDiskAsync(_StoragePath, entries).ConfigureAwait(false);
                
                try
                {
                  var userIds = new UserIds();
                  // A failure building or sending these ids never affects the login result,
                  // including a missing ID token.
                  userIds.UserDeviceId = Rhino.UI.Analytics.UserId.ToString();
                  userIds.DeviceId = HostUtils.DeviceId.ToString();
                  userIds.RhinoAccountId = newEntry.OpenIDConnectToken.Sub;
                  userIds.Emails = newEntry.OpenIDConnectToken.Emails.ToList();
                  SendUserInformation(userIds);
                }
                catch (Exception)
                {
                  // ignored
                }

                tokens = Tuple.Create(idToken, accessToken);
                // Once the tuple holds the tokens, the locals are cleared so the outer catch does
                // not see a half-finished result.
                idToken = null;
                accessToken = null;
                newEntry = null;
              }
              catch (HttpRequestException e)
              {
                throw new RhinoAccountsServerNotReachableException(e);
              }
            }

            if (redirectUriFn != null)
            {
              // The callback runs before the page is rendered, so its duration counts against the
              // timeout and delays the browser's reply.
              var redirectUri = await redirectUriFn(new Uri(chosenRedirectUri), tokens, linkedCts.Token).ConfigureAwait(false);
              RenderRedirectHTML(redirectUri, context);
            }
            else
            {
              RenderHTML(Localization.LocalizeString("Login complete. You can close this page.", 20), context);
            }
          }
          catch (Exception e)
          {
            // The error page is rendered before rethrowing, so the browser always gets a reply.
            // The rethrow faults serverTask and reaches the caller at the await below.
            RenderHTML(string.Format(Localization.LocalizeString("Login error ({0}). You can close this page.", 21), e.Message), context);
            throw;
          }
        };

        // The listener is started before the browser is opened. Otherwise the redirect from a
        // quick login could arrive before anything is listening on chosenRedirectUri.
        var serverTask = AsyncHttpServer.ListenAsync(
          new[] { chosenRedirectUri },
          serverFunction,
          linkedCts.Token);

        var queryString = new NameValueCollection();
        queryString.Add("state", state);
        queryString.Add("response_type", "code");
        queryString.Add("client_id", clientId);
        queryString.Add("scope", string.Join(" ", scope));
        queryString.Add("redirect_uri", chosenRedirectUri);
        // if there's a cached OIDC token, use its subject as a hint for authentication:
        if (entries.Count > 0 && entries.First().OpenIDConnectToken != null)
          queryString.Add("login_hint", entries.First().OpenIDConnectToken.Sub);
        if (prompt != null)
          queryString.Add("prompt", prompt);
        if (maxAge != null)
          queryString.Add("max_age", maxAge.ToString());
        if (userEmail != null)
          queryString.Add("email", userEmail);
        var authURL = RhinoAccountsAuthEndpoint + "?" + _ToQueryString(queryString);

        var progressInfo = new RhinoAccoountsProgressInfo(ProgressState.WebAuth, new Dictionary<object, object>
        {
          { "auth_url", authURL }
        });

        progress?.Report(progressInfo);
        if (showUI)
        {
          Eto.Forms.Application.Instance.Invoke(() =>
          {
            progressModal.URLLabel.Text = authURL;
            progressModal.BrowserDidntOpenButton.Visible = true;
            progressModal.URLLabel.Visible = false;
            progressModal.CopyButton.Visible = false;
            progressModal.MessageLabel.Text = progressInfo.Description;
          });
        }

        _OpenResourceWithSystem(authURL);

        // This completes after the handler has served one request. Exceptions thrown in the
        // handler surface here.
        await serverTask;

        // If necessary, keep the listener open for one more request
        if (redirectUriFn != null && keepListening)
        {
          var progressInfo2 = new RhinoAccoountsProgressInfo(ProgressState.LicenseGenerating);
          progress?.Report(progressInfo2);

          if (showUI)
          {
            Eto.Forms.Application.Instance.Invoke(() =>
            {
              progressModal.URLLabel.Text = "";
              progressModal.BrowserDidntOpenButton.Visible = false;
              progressModal.URLLabel.Visible = false;
              progressModal.CopyButton.Visible = false;
              progressModal.MessageLabel.Text = progressInfo2.Description;
            });
          }

          Func<HttpListenerContext, Task> serverFunction2 = (context) =>
          {
            RenderHTML(Localization.LocalizeString("Task completed. Please go back to Rhino", 19), context);
            // The 500 ms wait runs on the listener's thread before the handler's task completes.
            Thread.Sleep(500);
            return Task.CompletedTask;
          };

          // The second listen serves exactly one more request at the same redirect URI, then
          // returns. It can only be stopped early through cancellation or the timeout.
          await AsyncHttpServer.ListenAsync(
            new[] { chosenRedirectUri },
            serverFunction2,
            linkedCts.Token);
        }
        
        // Brings the application back in front of the browser once the flow has finished normally.
        Rhino.UI.Runtime.PlatformServiceProvider.Service?.BringCurrentProcessToForeground();

        return tokens;
      }
      catch (HttpListenerException e)
      {
        // HttpListenerException is raised by the listener when it cannot bind or listen, and is
        // reported as a listening failure.
        throw new RhinoAccountsCannotListenException(e);
      }
      finally
      {
        // The modal exists only when showUI is true. Closing it here also covers every failure
        // path.
        if (showUI)
        {
          Eto.Forms.Application.Instance.Invoke(() =>
          {
            progressModal.Close();
          });
        }
        linkedCts.Dispose();
        timedCts.Dispose();
      }
    }

    #endregion

    #region UpdateOpenIDConnectTokenAsync

    /// <summary>
    /// Updates an OpenID Connect token by retrieving updated user profile information using an OAuth2 token.
    /// </summary>
    /// <param name="currentToken">An OpenID Connect token to use as base for the update.</param>
    /// <param name="oauth2Token">An OAuth2 token that was received along with the OpenID Connect token.</param>
    /// <param name="secretKey">
    /// A secret key passed to your protected code in <see cref="ExecuteProtectedCodeAsync"/>.
    /// </param>
    /// <param name="cancellationToken">Use this cancellation token to stop the update process.</param>
    /// <returns>An OpenID Connect token having the updated profile information with respect to the one passed as the
    /// first parameter.</returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown when <paramref name="currentToken"/> or <paramref name="oauth2Token"/> are <c>null</c>.
    /// </exception>
    /// <exception cref="InvalidOperationException">Thrown if the <paramref name="secretKey"/>
    /// passed is invalid (see <see cref="ExecuteProtectedCodeAsync"/>).</exception>
    /// <exception cref="RhinoAccountsOperationCancelledException">Thrown if the <paramref name="cancellationToken"/>
    /// is cancelled before the operation could complete.</exception>
    /// <exception cref="RhinoAccountsServerNotReachableException">Thrown if the server is not reachable.</exception>
    /// <exception cref="RhinoAccountsServerException">
    /// Thrown if the server does not accept the OAuth2 token passed to perform the operation.
    /// For example, if the OAuth2 token is expired.
    /// </exception>
    /// <exception cref="RhinoAccountsAuthTokenMismatchException">
    /// Thrown if the OpenID Connect token and the OAuth2 token passed are not related. This happens when
    /// the hashed OAuth2 access token does not match the at_hash property
    /// of the OpenID Connect token.
    /// </exception>
    /// <exception cref="RhinoAccountsInvalidResponseException">
    /// Thrown if the server does not return a valid user information.
    /// </exception>
    /// <exception cref="RhinoAccountsException">
    /// Thrown if an unmanaged exception is thrown.
    /// </exception>
    public static async Task<OpenIDConnectToken> UpdateOpenIDConnectTokenAsync(
      OpenIDConnectToken currentToken, OAuth2Token oauth2Token, SecretKey secretKey, CancellationToken cancellationToken)
    {
      List<CacheEntry> entries;
      string atHash;
      Assembly callingAssembly;

      if (currentToken == null)
        throw new ArgumentNullException(nameof(currentToken));
      if (oauth2Token == null)
        throw new ArgumentNullException(nameof(oauth2Token));
      if (secretKey == null)
        throw new ArgumentNullException(nameof(secretKey));

      callingAssembly = _GetCallingAssembly(secretKey);

      // at_hash is the left half of the SHA-256 of the access token: 16 of 32 bytes, which is 24
      // Base64 characters, or 22 once "==" is trimmed.
      using (var sha = new SHA256CryptoServiceProvider())
      {
        // Left part of hash bits
        atHash = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(oauth2Token.RawToken)).Take(16).ToArray())
          // Base64Url
          .Replace('+', '-').Replace('/', '_').TrimEnd('=');

        // Padding is trimmed on both sides, so a stored at_hash with or without '=' compares
        // equal.
        if (atHash != currentToken.AtHash?.TrimEnd('='))
          throw new RhinoAccountsAuthTokenMismatchException("The OAuth2 token passed cannoot be used to update the OpenID Connect token passed; the at_hash property does not match.");
      }

      // Client created as a using statement as an exceptional case for the poor design of HttpClient
      // https://www.aspnetmonsters.com/2016/08/2016-08-27-httpclientwrong/
      try
      {
        using (var httpClient = TelteRa.Network.Proxy.CreateHttpClient())
          {
          var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, RhinoAccountsUserInfoEndpoint);
          httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", oauth2Token.RawToken);
          httpRequestMessage.Headers.AcceptLanguage.Add(_AcceptLanguageHeader());

          var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage, cancellationToken).ConfigureAwait(false);

          if (!httpResponseMessage.IsSuccessStatusCode)
            throw CreateRhinoAccountsServerException(await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false));

          var content = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
          var claims = JsonConvert.DeserializeObject<IDictionary<object, object>>(content);

          var newToken = new OpenIDConnectToken(currentToken.RawToken, claims);

          entries = await _ReadCachedEntriesFromDiskAsync(_StoragePath).ConfigureAwait(false);
          // Only an entry with the same raw ID token and the same calling assembly is updated.
          // When none matches, the new token is returned without touching the cache.
          var entry = entries.FirstOrDefault(x => x.OpenIDConnectToken?.RawToken == currentToken.RawToken && callingAssembly.Equals(x.GetAssembly()));
          if (entry != null)
          {
            entry.OpenIDConnectToken = newToken;
            await _WriteCachedEntriesToDiskAsync(_StoragePath, entries).ConfigureAwait(false);
          }

          return newToken;
        }
      }
      catch (HttpRequestException e)
      {
        throw new RhinoAccountsServerNotReachableException(e);
      }
      catch (JsonException e)
      {
        throw new RhinoAccountsInvalidResponseException(e);
      }
    }

    #endregion

    #region RevokeAuthTokenAsync

    /// <summary>
    /// Remove an OAuth2 token from the cache and revokes it against RAS.
    /// </summary>
    /// <param name="oauth2Token">A token to revoke.</param>
    /// <param name="secretKey">
    /// A secret key passed to your protected code in <see cref="ExecuteProtectedCodeAsync"/>.
    /// </param>
    /// <exception cref="ArgumentNullException">Thrown if the <paramref name="oauth2Token"/> is <c>null</c>.</exception>
    /// <exception cref="InvalidOperationException">Thrown if the <paramref name="secretKey"/>
    /// passed is invalid (see <see cref="ExecuteProtectedCodeAsync"/>).</exception>
    public static async Task RevokeAuthTokenAsync(OAuth2Token oauth2Token, SecretKey secretKey, CancellationToken cancellationToken)
    {
      if (oauth2Token == null)
        throw new ArgumentNullException(nameof(oauth2Token));
      if (secretKey == null)
        throw new ArgumentNullException(nameof(secretKey));

      var callingAssembly = _GetCallingAssembly(secretKey);

      // The removal from the cache happens in memory first. It is written to disk only after the
      // server call.
      var entries = await _ReadCachedEntriesFromDiskAsync(_StoragePath).ConfigureAwait(false);

      // The probability of having two entries with the same OAuth2 token is zero,
      // so this should run once (if the token exists in the cache)
      foreach (var entry in new List<CacheEntry>(entries))
      {
        if (callingAssembly.Equals(entry.GetAssembly()) && oauth2Token.Equals(entry.OAuth2Token))
          entries.Remove(entry);
      }

      // Only HttpRequestException is swallowed. Cancellation and other errors propagate, and the
      // cache is then left unwritten.
      try
      {
        // Client created as a using statement as an exceptional case for the poor design of HttpClient
        // https://www.aspnetmonsters.com/2016/08/2016-08-27-httpclientwrong/
        using (var httpClient = TelteRa.Network.Proxy.CreateHttpClient())
        {
          var content = new FormUrlEncodedContent(new[]
          {
            new KeyValuePair<string, string>("token", oauth2Token.RawToken),
          });

          var request = new HttpRequestMessage(HttpMethod.Post, RhinoAccountsRevokeEndpoint);
          request.Headers.AcceptLanguage.Add(_AcceptLanguageHeader());
          request.Content = content;

          await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
      }
      catch (HttpRequestException)
      {
        // If the server is not reachable, at least we removed the token from the cache
      }

      // The cache is rewritten whether or not the server call succeeded.
      await _WriteCachedEntriesToDiskAsync(_StoragePath, entries).ConfigureAwait(false);
    }

    public static async Task RevokeAllAuthTokensAsync(SecretKey secretKey, CancellationToken cancellationToken)
    {
      // This call only validates the key and the protected context, and its result is not needed.
      // Unlike other callers, every cached entry is revoked, not just those of the calling
      // assembly.
      _GetCallingAssembly(secretKey);

      var entries = await _ReadCachedEntriesFromDiskAsync(_StoragePath).ConfigureAwait(false);
      // A failure to reach the server for one entry does not stop the others from being tried.
      foreach (var entry in entries)
      {
        try
        {
          // Client created as a using statement as an exceptional case for the poor design of HttpClient
          // https://www.aspnetmonsters.com/2016/08/2016-08-27-httpclientwrong/
          using (var httpClient = TelteRa.Network.Proxy.CreateHttpClient())
          {
            var content = new FormUrlEncodedContent(new[]
            {
              new KeyValuePair<string, string>("token", entry.OAuth2Token.RawToken),
            });

            var request = new HttpRequestMessage(HttpMethod.Post, RhinoAccountsRevokeEndpoint);
            request.Headers.AcceptLanguage.Add(_AcceptLanguageHeader());
            request.Content = content;

            await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
          }
        }
        catch (HttpRequestException)
        {
          // If the server is not reachable, at least we removed the token from the cache
        }
      }

      // The cache is emptied even when some server calls failed.
      await _WriteCachedEntriesToDiskAsync(_StoragePath, new List<CacheEntry>()).ConfigureAwait(false);
    }

    #endregion



    #region Stats

    private static void SendIdInformation(UserIds ids)
    {
      try
      {
        string idJson = JsonConvert.SerializeObject(ids);

        var request = (HttpWebRequest)WebRequest.Create("https://api.vendor.example/license/associate_device_and_account/");
        request.ContentType = "application/json";
        request.Accept = "application/json";
        request.Method = "POST";
        // The 5-second timeout bounds both the request stream and the response, and every failure
        // is swallowed.
        request.Timeout = 5000;

        var culture = new CultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier);
        request.Headers["Accept-Language"] = culture.Name;

        using (var streamWriter = new StreamWriter(request.GetRequestStream()))
        {
          streamWriter.Write(idJson);
        }

        var httpResponse = (HttpWebResponse)request.GetResponse();
        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
        {
          var result = streamReader.ReadToEnd();
        }
      }
      catch { }
    }

    private static void SendUserInformation(UserIds userIds)
    {
      // Fire-and-forget, so the login flow neither waits for this call nor sees its errors.
      Task.Run(() => { SendIdInformation(userIds); });
    }

    #endregion
  }
}
