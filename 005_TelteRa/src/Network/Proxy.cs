/*
 * Sends HTTP requests and WebSocket connections through the system default proxy, and when the
 * proxy answers 407 Proxy Authentication Required, it gets credentials and tries again.
 * Credentials come first from an in-memory cache, then from a JSON file of protected bytes in the
 * data folder, and last from a modal ProxyDialog shown on the UI thread. Credentials the user
 * enters are cached and, if asked, written back to disk. AuthenticatedProxyHttpClientHandler and
 * AuthenticatedProxyWebSocket both start with any stored credentials for the resolved proxy URI.
 * On a rejection they pass the tried pair back, so the same pair is not offered again. A bypass
 * marker file, checked once and then cached, turns proxying off altogether.
 */
using Eto.Forms;
using Eto.Drawing;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using Rhino;
using Rhino.UI;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Net;
using Net = System.Net;

namespace TelteRa.Network
{
  /// <summary>
  /// Its static state is shared by every client and socket in the process.
  /// </summary>
  public static class Proxy
  {
    /// <summary>
    /// Last accepted credentials, read from disk or entered by the user; they apply only to
    /// _cachedCredentialsProxyUri and are read and written under _credentialsLock.
    /// </summary>
    private static Net.NetworkCredential _cachedCredentials;
    private static Uri _cachedCredentialsProxyUri;
    private static readonly object _credentialsLock = new object();
    /// <summary>
    /// Dialog currently on screen, if any; a second request arriving while it is open waits for
    /// that same dialog instead of opening another.
    /// </summary>
    private static ProxyDialog _proxyDialog;

    /// <summary>
    /// Path of the saved-credentials JSON in the host data folder; if asking the host throws, a
    /// TelteRa folder under roaming application data is used instead.
    /// </summary>
    static string _settingStorageFile
    {
      get
      {
        try
        {
          return Path.Combine(Rhino.ApplicationSettings.FileSettings.GetDataFolder(true), "proxy.txt");
        }
        catch (Exception)
        {
          // better safe than sorry
          return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelteRa", "proxy.txt");
        }
      }
    }
    /// <summary>
    /// Uses the same fallback as _settingStorageFile; only whether this file exists is ever
    /// checked.
    /// </summary>
    static string _bypassProxyStorageFile
    {
      get
      {
        try
        {
          return Path.Combine(Rhino.ApplicationSettings.FileSettings.GetDataFolder(true), "bypass_proxy.txt");
        }
        catch (Exception)
        {
          return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelteRa", "bypass_proxy.txt");
        }
      }
    }

    /// <summary>
    /// Queues the dialog onto the UI thread with AsyncInvoke and returns at once a task that
    /// completes with (credentials, remember) when the dialog closes. Credentials are null if the
    /// user cancels, and any exception faults the task.
    /// </summary>
    private static Task<Tuple<Net.NetworkCredential, bool>> _AskForCredentialsAsync(CancellationToken cancelToken, Uri proxiUri)
    {
      Trace.WriteLine("Begin _AskForCredentials");
      TaskCompletionSource<Tuple<Net.NetworkCredential, bool>> tcs = new TaskCompletionSource<Tuple<Net.NetworkCredential, bool>>();
      Application.Instance.AsyncInvoke(() =>
      {
        try
        {
          Net.NetworkCredential credentials = null;
          bool saveCredentials = false;

          // The first caller owns the dialog: ShowModal blocks inside this UI callback until the
          // dialog closes, then _proxyDialog is cleared so the next request opens a new one.
          if (_proxyDialog == null)
          {
            _proxyDialog = new ProxyDialog(proxiUri);
            _proxyDialog.Topmost = true;
            // Cancelling the request closes the dialog with false, so the task completes with null
            // credentials instead of staying pending.
            cancelToken.Register(() => { Application.Instance.AsyncInvoke(() => _proxyDialog?.Close(false)); });
            Trace.WriteLine("Before ShowModal");
            var result = false;
            // Inside Rhino the dialog is parented to the main window; otherwise it is shown with
            // no owner.
            if (Rhino.Runtime.HostUtils.RunningInRhino)
            {
              var reqWindow = new RhinoMainWindowHelper();
              var parent = reqWindow.GetMainWindow();
              result = _proxyDialog.ShowModal(parent);
            }
            else
            {
              result = _proxyDialog.ShowModal();
            }
            Trace.WriteLine("After ShowModal");
            if (result)
            {
              credentials = new Net.NetworkCredential(_proxyDialog.Username.Text, _proxyDialog.Password.Text);
              saveCredentials = _proxyDialog.RememberCredentials.Checked.Value;
            }
            _proxyDialog = null;
            tcs.SetResult(new Tuple<Net.NetworkCredential, bool>(credentials, saveCredentials));
          }
          else
          {
            // A dialog is already open for another request, so this caller hooks its Closed event
            // and receives the same answer.
            _proxyDialog.Closed += (object sender, EventArgs e) =>
            {
              if (_proxyDialog.Result)
              {
                credentials = new Net.NetworkCredential(_proxyDialog.Username.Text, _proxyDialog.Password.Text);
                saveCredentials = _proxyDialog.RememberCredentials.Checked.Value;
              }
              tcs.SetResult(new Tuple<Net.NetworkCredential, bool>(credentials, saveCredentials));
            };
          }
        }
        catch (Exception e)
        {
          tcs.SetException(e);
        }
      });
      Trace.WriteLine("End _AskCredentials");
      // AsyncInvoke only queues the work, so the task is usually returned before the dialog has
      // even appeared.
      return tcs.Task;
    }
    /// <summary>
    /// Null until the first successful check; after that the file system is never asked again, so
    /// adding or removing bypass_proxy.txt takes effect only in a new process.
    /// </summary>
    private static bool? _cachedBypassProxy = null;
    /// <summary>
    /// True when bypass_proxy.txt exists; its contents are never read. An IOException returns false
    /// without caching, so the next call checks again.
    /// </summary>
    private static bool _ShouldBypassProxy()
    {
      try
      {
        if (!_cachedBypassProxy.HasValue)
        {
          _cachedBypassProxy = File.Exists(_bypassProxyStorageFile);
        }

        return _cachedBypassProxy.Value;
      }
      catch (Exception e) when (e is IOException || e is JsonException)
      {
        return false;
      }
    }

    /// <summary>
    /// The same entropy bytes go to every Protect and Unprotect call here, with CurrentUser scope,
    /// so the file reads back only with these bytes under the user who wrote it.
    /// </summary>
    private static readonly byte[] _salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
    /// <summary>
    /// Returns (credentials, proxy URI) from the saved file, or (null, null) for a null path. An
    /// IOException, JSON error, CryptographicException or ArgumentNullException is swallowed, and
    /// whatever was decoded up to then is returned.
    /// </summary>
    private static Tuple<Net.NetworkCredential, Uri> _ReadCredentialsFromDisk(string storagePath)
    {
      Trace.WriteLine("Begin _ReadCredentialsFromDisk");
      Net.NetworkCredential storedCredentials = null;
      Uri proxyUri = null;
      if (storagePath == null)
      {
        return new Tuple<Net.NetworkCredential, Uri>(storedCredentials, proxyUri);
      }
      try
      {
        Trace.WriteLine("Before ReadAllText");
        var fromJson = File.ReadAllText(storagePath);
        Trace.WriteLine("After ReadAllText");
        ProxyFile fileTest = JsonConvert.DeserializeObject<ProxyFile>(fromJson);
        var proxy = fileTest.Proxy;
        var username = fileTest.Username;
        var password = fileTest.Password;

        Trace.WriteLine("Before Unprotect");
        storedCredentials = new Net.NetworkCredential(
          Encoding.UTF8.GetString(username.Unprotect(_salt, DataProtectionScope.CurrentUser)),
          Encoding.UTF8.GetString(password.Unprotect(_salt, DataProtectionScope.CurrentUser)));
        Trace.WriteLine("After Unprotect");
        // Decoded last, so if the proxy field fails, the credentials come back with a null URI,
        // which never equals a real proxy URI in _TryGetProxyCredentialsAsync.
        proxyUri = new Uri(Encoding.UTF8.GetString(proxy.Unprotect(_salt, DataProtectionScope.CurrentUser)));
      }
      catch (Exception e) when (e is IOException || e is JsonException || e is CryptographicException || e is ArgumentNullException) { }
      Trace.WriteLine("End _ReadCredentialsFromDisk");

      return new Tuple<Net.NetworkCredential, Uri>(storedCredentials, proxyUri);
    }

    /// <summary>
    /// Protects the proxy URI, user name and password separately and overwrites the JSON file. IO
    /// and protection errors are swallowed, so a failed save only means the user is asked again in
    /// a later session.
    /// </summary>
    private static void _WriteCredentialsToDisk(string storagePath, Net.NetworkCredential credentials, Uri proxyUri)
    {
      Trace.WriteLine("Begin _WriteCredentialsToDisk sotragePath: " + storagePath);
      if (storagePath == null)
      {
        return;
      }
      try
      {
        Trace.WriteLine("Before Protect");
        ProxyFile contentFile = new ProxyFile();
        contentFile.Proxy = Encoding.UTF8.GetBytes(proxyUri.ToString()).Protect(_salt, DataProtectionScope.CurrentUser);
        contentFile.Username = Encoding.UTF8.GetBytes(credentials.UserName).Protect(_salt, DataProtectionScope.CurrentUser);
        contentFile.Password = Encoding.UTF8.GetBytes(credentials.Password).Protect(_salt, DataProtectionScope.CurrentUser);
        Trace.WriteLine("After Protect");
        // Json.NET writes each protected byte array as a base64 string.
        var json = JsonConvert.SerializeObject(contentFile);
        Trace.WriteLine("Before WriteAllText");
        File.WriteAllText(storagePath, json);
        Trace.WriteLine("After WriteAllText");
      }
      catch (Exception e) when (e is IOException || e is CryptographicException) { }
      Trace.WriteLine("End _WriteCredentialsToDisk");
    }

    /// <summary>
    /// A null on either side counts as different, so when no previous pair is given, any cached or
    /// saved pair qualifies.
    /// </summary>
    private static bool _CredentialsEqual(Net.NetworkCredential a, Net.NetworkCredential b)
    {
      if (a == null || b == null)
      {
        return false;
      }
      return (a.UserName == b.UserName && a.Password == b.Password);
    }

    /// <summary>
    /// Looks for credentials for proxyUri in order: memory cache, then disk file, then the dialog
    /// if askUser is true. A source is skipped when its pair equals
    /// previouslyUsedCredentialsForProxy, the pair the proxy just rejected. Example: after a 407
    /// with cached alice/pw1, the caller passes alice/pw1; the cache and a file holding the same
    /// pair are both skipped, and the user is prompted. Returns null on cancellation, when the user
    /// cancels, or when nothing qualifies and askUser is false.
    /// </summary>
    private static async Task<Net.NetworkCredential> _TryGetProxyCredentialsAsync(CancellationToken cancelToken, Uri proxyUri, bool askUser, Net.NetworkCredential previouslyUsedCredentialsForProxy)
    {
      Trace.WriteLine("Begin _TryGetProxyCredentials");
      if (cancelToken.IsCancellationRequested)
      { 
        Trace.WriteLine("Returning in line 180");
        return null;
      }

      // The lock covers only the cache and disk read; it is released before the dialog is awaited,
      // because a lock cannot span an await.
      lock (_credentialsLock)
      {
        Trace.WriteLine("After _credentialsLock");
        if (_cachedCredentials != null && _cachedCredentialsProxyUri == proxyUri && !_CredentialsEqual(_cachedCredentials, previouslyUsedCredentialsForProxy))
        {
          Trace.WriteLine("Returning in line 187");
          return _cachedCredentials;
        }
        // Disk credentials count only if they were saved for this same proxy URI; a match is
        // copied into the memory cache.
        var tuple = _ReadCredentialsFromDisk(_settingStorageFile);
        if (tuple.Item1 != null && tuple.Item2 == proxyUri && !_CredentialsEqual(tuple.Item1, previouslyUsedCredentialsForProxy))
        {
          _cachedCredentials = tuple.Item1;
          _cachedCredentialsProxyUri = proxyUri;
          Trace.WriteLine("Returning in line 199");
          return _cachedCredentials;
        }
      }

      if (askUser)
      {
        // ConfigureAwait(false) lets the rest run on a pool thread instead of coming back to the
        // UI thread that ran the dialog.
        var credentialsTuple = await _AskForCredentialsAsync(cancelToken, proxyUri).ConfigureAwait(false);
        if (credentialsTuple.Item1 != null)
        {
          if (credentialsTuple.Item2)
          {
            // Written to disk only when Remember was ticked; otherwise the pair lives only in
            // memory for this process.
            _WriteCredentialsToDisk(_settingStorageFile, credentialsTuple.Item1, proxyUri);
          }
          lock (_credentialsLock)
          {
            _cachedCredentials = credentialsTuple.Item1;
            _cachedCredentialsProxyUri = proxyUri;
            Trace.WriteLine("Returning in line 199");
            return _cachedCredentials;
          }
        }
      }
      Trace.WriteLine("End _TryGetProxyCredentials");
      return null;
    }

    /// <summary>
    /// True when the default proxy sends this URI elsewhere; it goes direct when the proxy bypasses
    /// it or GetProxy returns null (.NET) or the URI itself (.NET Framework).
    /// </summary>
    public static bool RequestIsProxied(string Uri)
    {
      var proxy = Net.WebRequest.DefaultWebProxy;
      if (proxy == null)
      {
        return false;
      }

      // new Uri throws UriFormatException for a relative or malformed string.
      var uri = new Uri(Uri);
      if (proxy.IsBypassed(uri) || (proxy.GetProxy(uri) ?? uri) == uri)
      {
        return false;
      }
      else
      {
        return true;
      }
    }
    /// <summary>
    /// Wraps a fresh HttpClientHandler set up for one proxy and exposes SendAsync to the outer
    /// handler. A new one is built whenever credentials change, because HttpClientHandler settings
    /// cannot be changed after its first request.
    /// </summary>
    class ProxyDelegatingHandler : DelegatingHandler
    {
      private HttpClientHandler _httpClientHandler;

      public ProxyDelegatingHandler(Net.IWebProxy proxy) : base(new HttpClientHandler())
      {
        _httpClientHandler = (HttpClientHandler)InnerHandler;
        _httpClientHandler.Proxy = proxy;
        _httpClientHandler.PreAuthenticate = true;
        _httpClientHandler.UseDefaultCredentials = false;
        // With a null proxy, UseProxy is false and requests go out directly instead of falling
        // back to the system proxy.
        _httpClientHandler.UseProxy = proxy != null;
      }

      public Task<HttpResponseMessage> SendHttpRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken)
      {
        return SendAsync(request, cancellationToken);
      }
    }
    /// <summary>
    /// Message handler that resolves the default proxy for each request, attaches any stored
    /// credentials, and on a 407 gets new ones and resends through a new inner handler.
    /// </summary>
    public class AuthenticatedProxyHttpClientHandler : HttpMessageHandler
    {
      public uint ProxyAuthorizationRetryCount { get; private set; }

      public AuthenticatedProxyHttpClientHandler(uint proxyAuthorizationRetryCount = 2)
      {
        ProxyAuthorizationRetryCount = proxyAuthorizationRetryCount;
      }

      /// <summary>
      /// Throws before any network work when Rhino reports internet access as disallowed.
      /// </summary>
      protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
      {
        if (!RhinoApp.IsInternetAccessAllowed)
        {
          throw new HttpRequestException("Internet Access Blocked by System Administrator. See HKEY_LOCAL_MACHINE\\Software\\TelteRa\\DisableInternetAccess");
        }

        uint retryCount = ProxyAuthorizationRetryCount;
        Uri proxyUri = null;
        Net.NetworkCredential credentials = null;

        var proxy = Net.WebRequest.DefaultWebProxy;
        // The bypass file overrides system settings: proxy becomes null and the request goes out
        // directly.
        if (_ShouldBypassProxy())
        {
          proxy = null;
        }
        else if (proxy != null && !proxy.IsBypassed(request.RequestUri))
        {
          proxyUri = proxy.GetProxy(request.RequestUri);
          if (proxyUri != null)
          {
            // A separate WebProxy for the resolved address, so credentials are set on it rather
            // than on the shared DefaultWebProxy.
            proxy = new Net.WebProxy(proxyUri);
            // With askUser false, only cached or saved credentials are tried before the first
            // send; the dialog appears only after the proxy actually rejects the request.
            credentials = await _TryGetProxyCredentialsAsync(cancellationToken, proxyUri, false, null).ConfigureAwait(false);
            proxy.Credentials = credentials;
          }
        }
        var proxyDelegatingHandler = new ProxyDelegatingHandler(proxy);
        Func<Task<HttpResponseMessage>> retryLoop = null;
        // A self-calling lambda, declared null first so it can refer to itself; each retry runs
        // the same send-and-check through the updated handler.
        retryLoop = async () =>
        {
          try
          {
            // Process-wide setting enabling TLS 1.0, 1.1 and 1.2 for the ServicePointManager
            // stack; it is set again before every send.
            Net.ServicePointManager.SecurityProtocol = Net.SecurityProtocolType.Tls | Net.SecurityProtocolType.Tls11 | Net.SecurityProtocolType.Tls12;
            var result = await proxyDelegatingHandler.SendHttpRequestAsync(request, cancellationToken).ConfigureAwait(false);
            // On a 407 response the rejected pair is passed back so it is skipped, and if new
            // credentials arrive the request is resent through a new handler carrying them.
            if (result.StatusCode == Net.HttpStatusCode.ProxyAuthenticationRequired)
            {
              Trace.WriteLine("Before trying to get credentials (A)");
              credentials = await _TryGetProxyCredentialsAsync(cancellationToken, proxyUri, true, credentials).ConfigureAwait(false);
              proxy.Credentials = credentials;
              Trace.WriteLine("After trying to get credentials (A)");
              // Null means the user cancelled or nothing new was found, so the 407 response is
              // returned as is.
              if (proxy.Credentials != null)
              {
                proxyDelegatingHandler = new ProxyDelegatingHandler(proxy);
                retryCount--;
                return await retryLoop().ConfigureAwait(false);
              }
            }
            return result;
          }
          catch (HttpRequestException e)
          {
            Trace.WriteLine($"In catch hre: {e}");
            // When the 407 arrives as an HttpRequestException wrapping a WebException with an
            // HttpWebResponse, the same recovery runs, but only while a proxy is in use and
            // retryCount is above zero.
            if (e.InnerException is Net.WebException webException)
            {
              if (webException.Response is Net.HttpWebResponse webResponse)
              {
                if (webResponse.StatusCode == Net.HttpStatusCode.ProxyAuthenticationRequired && proxy != null && retryCount > 0)
                {
                  Trace.WriteLine("Before trying to get credentials (B)");
                  credentials = await _TryGetProxyCredentialsAsync(cancellationToken, proxyUri, true, credentials).ConfigureAwait(false);
                  proxy.Credentials = credentials;
                  Trace.WriteLine("After trying to get credentials (B)");
                  if (proxy.Credentials != null)
                  {
                    proxyDelegatingHandler = new ProxyDelegatingHandler(proxy);
                    retryCount--;
                    return await retryLoop().ConfigureAwait(false);
                  }
                }
              }
            }
            // Any other failure, or no new credentials, rethrows the original exception with its
            // stack.
            throw;
          }
        };
        return await retryLoop().ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Wraps a WebSocketSharp socket with the default proxy and stored credentials. When the socket
    /// closes with code 1006, it probes the same host over HTTP; if that shows a 407, it gets
    /// credentials and reconnects on a new socket, forwarding events from whichever socket is
    /// current.
    /// </summary>
    public class AuthenticatedProxyWebSocket
    {
      public event EventHandler<WebSocketSharp.CloseEventArgs> OnClose;
      public event EventHandler<WebSocketSharp.ErrorEventArgs> OnError;
      public event EventHandler<WebSocketSharp.MessageEventArgs> OnMessage;
      public event EventHandler OnOpen;
      private WebSocketSharp.WebSocket _websocket;
      /// <summary>
      /// Set by Close so that a deliberate close is never taken for a proxy failure and retried.
      /// </summary>
      private bool _manuallyClosed;
      /// <summary>
      /// Valid only after Connect has created the socket.
      /// </summary>
      public WebSocketState ReadyState
      {
        get
        {
          return _websocket.ReadyState;
        }
      }

      /// <summary>
      /// Runs synchronously: the credential lookup, and on a retry the HTTP probe and the dialog,
      /// are all waited on by blocking.
      /// </summary>
      public void Connect(CancellationToken cancelToken, string url, uint proxyAuthorizationRetryCount = 2, params string[] protocols)
      {
        var uri = new Uri(url);
        _websocket = new WebSocketSharp.WebSocket(url, protocols);
        // Only TLS 1.2 is enabled for wss connections, here and on every reconnect.
        _websocket.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;

        uint retryCount = proxyAuthorizationRetryCount;
        Uri proxyUri = null;
        Net.NetworkCredential credentials = null;

        var proxy = Net.WebRequest.DefaultWebProxy;
        if (_ShouldBypassProxy())
        {
          proxy = null;
        }
        else if (proxy != null && !proxy.IsBypassed(uri))
        {
          proxyUri = proxy.GetProxy(uri);
          if (proxyUri != null)
          {
            credentials = _TryGetProxyCredentialsAsync(cancelToken, proxyUri, false, null).GetAwaiter().GetResult();
            _websocket.SetProxy(proxyUri.ToString(), credentials?.UserName, credentials?.Password);
          }
        }

        Action retryLoop = null;
        retryLoop = () =>
        {
          // Adds the caller's current delegates to the socket, so handlers subscribed to OnOpen,
          // OnMessage or OnError after Connect is called are not added.
          _websocket.OnOpen += OnOpen;
          _websocket.OnMessage += OnMessage;
          _websocket.OnError += OnError;

          System.EventHandler<WebSocketSharp.CloseEventArgs> onClose = (sender, e) =>
          {
            // 1006 is the abnormal-closure code; a retry is tried only when the user did not call
            // Close, a proxy is in use and retries remain.
            if (!_manuallyClosed && e.Code == 1006 && proxy != null && retryCount > 0)
            {
              // 1006 it could be because of a 407, so do an http call
              using (HttpClient client = new HttpClient())
              {
                // The probe uses the same URL with wss mapped to https and anything else to http,
                // sent through a plain HttpClient.
                UriBuilder builder = new UriBuilder(uri);
                if (uri.Scheme == "wss")
                {
                  builder.Scheme = "https";
                }
                else
                {
                  builder.Scheme = "http";
                }

                try
                {
                  var result = client.GetAsync(builder.Uri, cancelToken).GetAwaiter().GetResult();
                  // The probe response only serves to detect a 407; any other status falls through
                  // to OnClose.
                  if (result.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
                  {
                    credentials = _TryGetProxyCredentialsAsync(cancelToken, proxyUri, true, credentials).GetAwaiter().GetResult();
                    if (credentials != null)
                    {
                      // A new socket with the new credentials replaces the closed one, and
                      // retryLoop wires its events and connects it; the return skips raising
                      // OnClose for the failed attempt.
                      _websocket = new WebSocketSharp.WebSocket(url, protocols);
                      _websocket.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                      _websocket.SetProxy(proxyUri.ToString(), credentials.UserName, credentials.Password);
                      retryCount--;
                      retryLoop();
                      return;
                    }
                  }
                }
                catch (HttpRequestException httpRequestException)
                {
                  if (httpRequestException.InnerException is Net.WebException webException)
                  {
                    if (webException.Response is Net.HttpWebResponse webResponse)
                    {
                      if (webResponse.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
                      {
                        credentials = _TryGetProxyCredentialsAsync(cancelToken, proxyUri, true, credentials).GetAwaiter().GetResult();
                        if (credentials != null)
                        {
                          _websocket = new WebSocketSharp.WebSocket(url, protocols);
                          _websocket.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                          _websocket.SetProxy(proxyUri.ToString(), credentials.UserName, credentials.Password);
                          retryCount--;
                          retryLoop();
                          return;
                        }
                      }
                    }
                  }
                }
              }
            }
            // Reached when no reconnect happened, so the close is passed on to the caller.
            OnClose?.Invoke(sender, e);
          };
          _websocket.OnClose += onClose;

          _websocket.Connect();
        };
        retryLoop();
      }

      public void Close()
      {
        // The flag is set before closing so the close handler sees it and does not reconnect.
        _manuallyClosed = true;
        _websocket.Close();
      }

      public void Send(string data)
      {
        _websocket.Send(data);
      }

      public void Send(byte[] data)
      {
        _websocket.Send(data);
      }

      public bool Ping()
      {
        return _websocket.Ping();
      }
    }

    /// <summary>
    /// Each client gets its own handler, with the default of 2 proxy-authorization retries.
    /// </summary>
    public static HttpClient CreateHttpClient()
    {
      return new HttpClient(new AuthenticatedProxyHttpClientHandler());
    }

    public static AuthenticatedProxyWebSocket CreateWebSocket()
    {
      return new AuthenticatedProxyWebSocket();
    }

    /// <summary>
    /// Runs the GET on a thread-pool thread and blocks until it finishes, returning the status and
    /// body text even for non-success codes.
    /// </summary>
    public static (Net.HttpStatusCode, string) GetSynchronous(HttpClient client, string url)
    {
      try
      {
        // Use a Task.Run to get around possibly deadlocking
        return Task.Run(async () =>
        {
          using (HttpResponseMessage msg = await client.GetAsync(url).ConfigureAwait(false))
          {
            var requestResult = await msg.Content.ReadAsStringAsync().ConfigureAwait(false);
            var statusCode = msg.StatusCode;
            return (statusCode, requestResult);
          }
        }).Result;
      }
      catch (AggregateException ae) when (ae.InnerException != null)
      {
        // Rethrows the inner exception of the AggregateException from .Result with its original
        // stack; the throw after it is not reached.
        ExceptionDispatchInfo.Capture(ae.InnerException).Throw();
        throw;
      }
    }

    /// <summary>
    /// Same as GetSynchronous, but sends content with a POST.
    /// </summary>
    public static (Net.HttpStatusCode, string) PostSynchronous(HttpClient client, string url, HttpContent content)
    {
      try
      {
        // Use a Task.Run to get around possibly deadlocking
        return Task.Run(async () =>
        {
          using (HttpResponseMessage msg = await client.PostAsync(url, content).ConfigureAwait(false))
          {
            var requestResult = await msg.Content.ReadAsStringAsync().ConfigureAwait(false);
            var statusCode = msg.StatusCode;
            return (statusCode, requestResult);
          }
        }).Result;
      }
      catch (AggregateException ae) when (ae.InnerException != null)
      {
        ExceptionDispatchInfo.Capture(ae.InnerException).Throw();
        throw;
      }
    }
  }
}
