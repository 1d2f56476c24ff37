// Stand-in for the host scripting core (Rhino.Runtime.Code): a pair of uris, for the light and the dark look.

namespace Rhino.Runtime.Code.Display;

public sealed class UriSet
{
  public UriSet(Uri light, Uri dark)
  {
    Light = light;
    Dark = dark;
  }

  public Uri Light { get; }
  public Uri Dark { get; }
}
