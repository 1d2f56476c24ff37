using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TelteRa.Network;

namespace TelteRa.Tests
{
  public class ProxyTests
  {
    // The host allows internet access (no administrator forbids it), so the client sends the request.
    [Fact]
    public void HttpClientGetsAnswerFromAServerOnThisMachine()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/ping/";
      probe.Stop();
      using var listener = new HttpListener();
      listener.Prefixes.Add(url);
      listener.Start();
      var serve = Task.Run(() =>
      {
        var context = listener.GetContext();
        var bytes = Encoding.UTF8.GetBytes("pong");
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
      });

      var (status, body) = Proxy.GetSynchronous(Proxy.CreateHttpClient(), url);

      Assert.Equal(HttpStatusCode.OK, status);
      Assert.Equal("pong", body);
      serve.Wait();
    }

    // No proxy is set on this machine, so a request goes direct.
    [Fact]
    public void RequestIsNotProxiedWhenNoProxyIsSet()
    {
      Assert.False(Proxy.RequestIsProxied("http://example.com/a"));
    }
  }
}
