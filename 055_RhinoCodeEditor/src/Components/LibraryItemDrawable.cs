/*
 * Redraws a library-item row whenever its item's title or message flag changes. It also tracks
 * whether the mouse is over an icon hitbox that subclasses fill in.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using System;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Represents a drawable for a <see cref="ILibraryItem"/> in a <see cref="TreeGridView"/>.
  /// </summary>
  /// <typeparam name="TItem"></typeparam>
  public abstract class LibraryItemDrawable<TItem> : TreeItemDrawable<TItem>
    where TItem : class, ILibraryItem
  {
    protected bool m_iconHover = false;
    protected RectangleF m_iconHitbox = RectangleF.Empty;

    public LibraryItemDrawable(TreeGridView tree) : base(tree)
    {
      // These bindings discard the value and only invalidate, so a Title or HasMessage change
      // triggers a repaint without storing anything.
      this.BindDataContext(
        Binding.Delegate<LibraryItemDrawable<TItem>, string>(
          null, setValue: (d, _) => d.Invalidate()),
        Binding.Property((TItem m) => m.Title));

      this.BindDataContext(
        (Binding.Delegate<LibraryItemDrawable<TItem>, bool>(
          null, setValue: (d, hasMessage) => d.Invalidate())),
        Binding.Property((TItem m) => m.HasMessage));
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);
      Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // The hitbox starts empty, so hover stays false until a subclass assigns it.
      m_iconHover = m_iconHitbox.Contains((Point)e.Location);
      Invalidate();
    }
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      m_iconHover = false;
    }
  }
}
