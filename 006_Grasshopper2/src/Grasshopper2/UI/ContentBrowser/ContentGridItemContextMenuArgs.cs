/*
 * Carries the right-clicked item's content and the menu that handlers fill; the grid shows the
 * menu only if entries were added.
 */
using Eto.Forms;
using System;

namespace Grasshopper2.UI.ContentBrowser
{
  public sealed class ContentGridItemContextMenuArgs : EventArgs
  {
    public ContentGridItemContextMenuArgs(Content content, ContextMenu menu)
    {
      Content = content ?? throw new ArgumentNullException(nameof(content));
      Menu = menu ?? throw new ArgumentNullException(nameof(menu));
    }

    public Content Content { get; }
    public ContextMenu Menu { get; }
  }
}
