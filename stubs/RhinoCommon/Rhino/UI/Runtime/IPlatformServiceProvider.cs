// Stand-in for the host SDK: Rhino.UI.Runtime.IPlatformServiceProvider, services a platform layer gives the host.
using System;

namespace Rhino.UI.Runtime
{
  public interface IPlatformServiceProvider
  {
    Eto.Forms.Window GetEtoWindow(IntPtr windowHandle);
    void BringCurrentProcessToForeground();
  }
}
