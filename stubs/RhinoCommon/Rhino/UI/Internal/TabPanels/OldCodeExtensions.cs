// Stand-in for the host SDK: deletes a tool bar layout file the host has unloaded.
using System.IO;

namespace Rhino.UI.Internal.TabPanels
{
  public static class OldCodeExtensions
  {
    public static void DeleteRuiFile(string path)
    {
      if (File.Exists(path)) File.Delete(path);
    }
  }
}
