/*
 * Base for panels that draw a clickable list of files; a subclass picks the collection from the
 * model, lays out the items and hit-tests them. The panel keeps a snapshot list, m_files, rebuilt
 * from the source whenever the data context or the collection changes. m_hover holds the index
 * into that snapshot under the mouse, or -1, and drives the cursor and tooltip. Right-click shows
 * the model's file menu and left-click activates the file. While the model reports IsOpening,
 * hover is cleared and clicks are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet;
using RhinoGreet.Models;

namespace RhinoGreet.Controls
{
  /// <summary>
  /// Common implementation shared by the panels that show a list of files.
  /// </summary>
  abstract class PanelFiles : BaseDrawable
  {
    protected PanelFiles()
    {
      this.BindDataContext(Binding.Delegate<PanelFiles, bool>(null, (_, __) => Invalidate()), Binding.Property((RhinoGreetModel m) => m.IsOpening));
    }

    protected RhinoGreetModel m_vm;
    protected GreetFiles m_source;

    protected abstract GreetFiles GetFiles(RhinoGreetModel vm);
    protected abstract void Activate(RhinoGreetModel vm, GreetFile file);
    protected abstract int HitTest(Point pt);

    protected readonly List<GreetFile> m_files = new List<GreetFile>();
    protected int m_hover = -1;

    protected virtual bool ActivateOnSingleClick => true;

    protected bool IsOpening => m_vm?.IsOpening ?? false;

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      var vm = DataContext as RhinoGreetModel;
      // Same model again: the existing subscription is kept rather than added twice.
      if (ReferenceEquals(m_vm, vm))
        return;

      // Detaches from the old collection before switching, so its changes no longer refresh this
      // panel.
      if (m_source != null)
        m_source.CollectionChanged -= OnFilesChanged;

      m_vm = vm;
      m_source = vm == null ? null : GetFiles(vm);

      if (m_source != null)
        m_source.CollectionChanged += OnFilesChanged;

      Refresh();
    }

    protected virtual void OnFilesRefreshed() { }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (IsOpening)
      {
        if (m_hover != -1)
        {
          m_hover = -1;
          Cursor = Cursors.Default;
          ToolTip = string.Empty;
          Invalidate();
        }
        return;
      }

      // Points on or beyond the top or left edge are ignored and leave the current hover as it is.
      if (e.Location.X <= 0 || e.Location.Y <= 0)
        return;

      var hover = HitTest((Point)e.Location);
      if (hover == m_hover)
        return;

      m_hover = hover;
      Cursor = hover < 0 ? Cursors.Default : Cursors.Pointer;
      ToolTip = hover < 0 ? string.Empty : m_files[hover].Path;
      Invalidate();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      if (m_hover != -1)
      {
        m_hover = -1;
        Cursor = Cursors.Default;
        Invalidate();
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (m_hover >= 0)
        e.Handled = true; // prevent drag-and-drop in title bar
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (m_hover < 0 || m_vm == null || IsOpening)
        return;

      var file = m_files[m_hover];
      // The right button opens the context menu regardless of ActivateOnSingleClick. The left
      // button activates only when the subclass allows single-click activation.
      if (MouseButtons.Alternate == e.Buttons)
      {
        // Right-clicked: display the menu

        e.Handled = true;
        m_vm.GetGreetFileMenu(file).Show(this);
        return;
      }

      if (ActivateOnSingleClick && MouseButtons.Primary == e.Buttons)
      {
        // Left-clicked on some non-empty part of the control.

        Activate(m_vm, file);
      }
    }

    protected void OnFilesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      Refresh();
    }

    protected void Refresh()
    {
      m_files.Clear();
      if (m_source != null)
        m_files.AddRange(m_source);

      // Keeps m_hover a valid index into the rebuilt list, since OnMouseUp and the tooltip index
      // m_files with it.
      if (m_hover >= m_files.Count)
        m_hover = -1;

      OnFilesRefreshed();
      Invalidate();
    }

    /// <summary>
    /// Crop the image to align with the destination aspect (center crop).
    /// </summary>
    protected static RectangleF FillCrop(Image image, RectangleF dst)
    {
      var iw = (float)image.Width;
      var ih = (float)image.Height;
      // With a degenerate image or destination no crop can be computed, so the whole image
      // rectangle is returned.
      if (iw <= 0 || ih <= 0 || dst.Width <= 0 || dst.Height <= 0)
      {
        return new RectangleF(0, 0, iw, ih);
      }

      // Keeps the full image extent along one axis and trims the other to the destination aspect,
      // centered. A 400x200 image into a 100x100 box gives a 200x200 crop at (100, 0). A 200x400
      // image into 200x100 gives 200x100 at (0, 150).
      var dstAspect = dst.Width / dst.Height;
      var imgAspect = iw / ih;
      float cw, ch;
      if (imgAspect > dstAspect)
      {
        ch = ih;
        cw = ch * dstAspect;
      }
      else
      {
        cw = iw;
        ch = cw / dstAspect;
      }
      return new RectangleF((iw - cw) / 2f, (ih - ch) / 2f, cw, ch);
    }
  }
}
