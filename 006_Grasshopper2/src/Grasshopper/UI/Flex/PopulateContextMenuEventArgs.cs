/*
 * Passed to handlers that fill a fresh, empty context menu for a mouse event on a flex control.
 * IsMenu turns true once any item is added, and a null control or event throws.
 */
using System;
using Eto.Forms;
namespace Grasshopper.UI.Flex
{
  public sealed class PopulateContextMenuEventArgs : EventArgs
  {
    public PopulateContextMenuEventArgs(IFlexControl control, MouseEventArgs mouseEvent)
    {
      if (control == null) { throw new ArgumentNullException(nameof(control)); }
      if (mouseEvent == null) { throw new ArgumentNullException(nameof(mouseEvent)); }
      Control = control;
      MouseEvent = mouseEvent;
      Menu = new ContextMenu();
    }

    public IFlexControl Control { get; }
    public MouseEventArgs MouseEvent { get; }
    public ContextMenu Menu { get; }
    public bool IsMenu => Menu.Items.Count > 0;
  }
}
