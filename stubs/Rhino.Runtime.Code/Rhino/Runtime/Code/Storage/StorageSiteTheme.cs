// Stand-in for the host scripting core (Rhino.Runtime.Code): the look of a storage site prompt.

namespace Rhino.Runtime.Code.Storage;

public class StorageSiteTheme
{
  public static StorageSiteTheme Empty { get; } = new StorageSiteTheme();

  /// <summary>Light or dark look.</summary>
  public Rhino.Runtime.Code.Display.Appearance Appearance { get; set; }
}
