// Stand-in for the host SDK: Rhino.UI.StackedDialogPage, a page of a stacked (options or properties) dialog.
using System;

namespace Rhino.UI
{
  public abstract class StackedDialogPage
  {
    /// <summary>The page's control (Windows Forms, WPF or Eto).</summary>
    public virtual object PageControl => null;

    /// <summary>The native window of the page; none here.</summary>
    public IntPtr Handle => IntPtr.Zero;
  }
}
