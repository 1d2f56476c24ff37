// Stand-in for the host SDK: the host's window layout file; raises OnBeforeWriteFile before the host
// writes it (on close).
using System;

namespace Rhino.UI.Internal.TabPanels
{
  public static class WindowLayoutFile
  {
    public static event EventHandler OnBeforeWriteFile;
    public static void Write() => OnBeforeWriteFile?.Invoke(null, EventArgs.Empty);
  }
}
