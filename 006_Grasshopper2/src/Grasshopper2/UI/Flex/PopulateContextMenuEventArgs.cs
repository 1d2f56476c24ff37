/*
 * Hands a fresh empty context menu to handlers along with the control and the triggering mouse
 * event; IsMenu then reports whether any handler added items.
 */
using System;

using Eto.Forms;

namespace Grasshopper2.UI.Flex
{
  public sealed class PopulateContextMenuEventArgs : EventArgs
  {
    public PopulateContextMenuEventArgs(IFlexControl control, MouseEventArgs mouseEvent)
    {
      this.Control = control ?? throw new ArgumentNullException(nameof(control));
      this.MouseEvent = mouseEvent ?? throw new ArgumentNullException(nameof(mouseEvent));
      this.Menu = new ContextMenu();
    }

    public IFlexControl Control { get; }

    public MouseEventArgs MouseEvent { get; }

    public ContextMenu Menu { get; }

    public Boolean IsMenu => this.Menu.Items.Count > 0;
  }
}
