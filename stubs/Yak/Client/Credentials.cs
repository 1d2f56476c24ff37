// Stand-in for the package manager's library (Yak, not served): the token a client signs its server requests with.
namespace Yak
{
  public sealed class Credentials
  {
    public Credentials(string token) { Token = token; }
    public string Token { get; }
  }
}
