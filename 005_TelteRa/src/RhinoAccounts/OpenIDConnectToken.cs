using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace TelteRa.RhinoAccounts
{
  /// <summary>
  /// An OpenID Connect ID token: the signed token text and its claims. Without claims given, the
  /// claims are read from the token's payload (the middle, base64url part).
  /// </summary>
  public sealed class OpenIDConnectToken
  {
    public OpenIDConnectToken(string rawToken, IDictionary<object, object> claims)
    {
      RawToken = rawToken;
      Claims = claims ?? ReadPayload(rawToken);
    }

    public string RawToken { get; }
    public IDictionary<object, object> Claims { get; }

    [JsonIgnore] public string Sub => Claim("sub") as string;
    [JsonIgnore] public string Name => Claim("name") as string;
    [JsonIgnore] public string AtHash => Claim("at_hash") as string;

    /// <summary>
    /// The "email" claim, a single address or a list of them.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<string> Emails
    {
      get
      {
        var email = Claim("email");
        if (email is string single) return new[] { single };
        if (email is IEnumerable many) return many.Cast<object>().Select(x => x.ToString()).ToArray();
        return Array.Empty<string>();
      }
    }

    object Claim(string name) => Claims.TryGetValue(name, out var value) ? value : null;

    static IDictionary<object, object> ReadPayload(string rawToken)
    {
      var parts = rawToken.Split('.');
      if (parts.Length < 2)
        throw new FormatException("The ID token is not a JSON Web Token.");
      var payload = parts[1].Replace('-', '+').Replace('_', '/');
      payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
      var json = Encoding.UTF8.GetString(Convert.FromBase64String(payload));
      return JsonConvert.DeserializeObject<Dictionary<object, object>>(json);
    }
  }
}
