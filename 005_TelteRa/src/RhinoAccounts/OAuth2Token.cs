using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelteRa.RhinoAccounts
{
  /// <summary>
  /// An OAuth2 access token as the token endpoint returns it: the token text, its lifetime in
  /// seconds and the scopes it covers (space-separated on the wire). Two tokens are equal when
  /// their token text is.
  /// </summary>
  public sealed class OAuth2Token
  {
    public OAuth2Token(string rawToken, int expiresIn, string scope)
      : this(rawToken, expiresIn, (scope ?? string.Empty).Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
    {
    }

    [JsonConstructor]
    OAuth2Token(string rawToken, int expiresIn, string[] scope)
    {
      RawToken = rawToken;
      ExpiresIn = expiresIn;
      Scope = scope;
    }

    public string RawToken { get; }
    public int ExpiresIn { get; }
    public IReadOnlyCollection<string> Scope { get; }

    public override bool Equals(object obj) => obj is OAuth2Token other && other.RawToken == RawToken;
    public override int GetHashCode() => RawToken?.GetHashCode() ?? 0;
  }
}
