// Stand-in for the host SDK: Rhino.UI.IDialogService, the dialogs a platform layer provides.
using System;

namespace Rhino.UI
{
  public interface IDialogService
  {
    IntPtr ObjectToWindowHandle(object value, bool useMainRhinoWindowWhenNull);
  }
}
