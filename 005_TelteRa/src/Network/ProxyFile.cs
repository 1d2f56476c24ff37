using Newtonsoft.Json;

namespace TelteRa.Network
{
  /// <summary>
  /// A basic file containing the protected(encrypted) data necessary for
  /// identifying and authenticating with a proxy server.
  /// </summary>
  public class ProxyFile
  {
    /// <summary>
    /// Basic constructor.
    /// </summary>
    public ProxyFile()
    {
    }

    /// <summary>
    /// Each field holds bytes protected for the current Windows user; JSON stores them as base64.
    /// </summary>
    [JsonProperty("username")]
    public byte[] Username { get; set; }

    [JsonProperty("password")]
    public byte[] Password { get; set; }

    [JsonProperty("proxy")]
    public byte[] Proxy { get; set; }
  }
}
