/*
 * Starts an HttpListener on a loopback port and serves in a background task: each request's path
 * is looked up in Files and answered with those bytes, or with 404. Dispose closes the listener,
 * which ends the serving loop.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SolbeLor.Tests
{
  /// <summary>An HTTP server on 127.0.0.1 for one test: answers GET with the bytes a path maps to, 404 otherwise.</summary>
  sealed class LocalServer : IDisposable
  {
    readonly HttpListener _listener = new HttpListener();

    public LocalServer()
    {
      // Binding port 0 makes the system pick a free port, which is read and released for the
      // HttpListener.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      Url = $"http://127.0.0.1:{port}/";
      _listener.Prefixes.Add(Url);
      _listener.Start();
      Task.Run(Serve);
    }

    public string Url { get; }
    /// <summary>
    /// Concurrent because tests add entries while the serving task reads them.
    /// </summary>
    public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

    public void Add(string path, string text) => Files[path] = Encoding.UTF8.GetBytes(text);

    async Task Serve()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        // Closing the listener makes the pending wait throw, and the loop ends.
        try { context = await _listener.GetContextAsync(); }
        catch { return; }
        // AbsolutePath has no query and starts with "/", so keys look like "/files/name.txt".
        var path = context.Request.Url.AbsolutePath;
        if (Files.TryGetValue(path, out var bytes))
        {
          // Length is set before the body is written.
          context.Response.ContentLength64 = bytes.Length;
          context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        else
          context.Response.StatusCode = 404;
        // Requests are answered one at a time; Close sends the response before the next wait.
        context.Response.Close();
      }
    }

    public void Dispose() => _listener.Close();
  }
}
