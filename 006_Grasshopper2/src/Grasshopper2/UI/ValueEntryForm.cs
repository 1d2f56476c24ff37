/*
 * Shows a data tree as a flat list of entries drawn on a FlexControl, where the user can select
 * entries and drag them with the mouse. For each path the list holds a header entry, one entry per
 * pear and a trailing entry built from the tree's type assistant. Each pear uses its own type's
 * assistant when one is found. The mouse handlers set selection, hover and drag flags on the
 * entries and update three drag fields. The draw handler reads that state and paints dragged
 * entries last, shifted by the current drag offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
namespace Grasshopper2.UI
{
  public class ValueEntryForm : Form
  {
    /// <summary>
    /// Drag states: NONE becomes ARMED on a primary press in a drag area, and ARMED becomes MOVE on
    /// the next primary-button move. MOVE returns to NONE on a move without the button, or when the
    /// mouse leaves.
    /// </summary>
    private const int DRAG_NONE = 0;
    private const int DRAG_ARMED = 1;
    private const int DRAG_MOVE = 2;

    public ValueEntryForm(Data.ITree tree)
    {
      OriginalTree = tree;
      _entries = ToList(tree);

      _control = CreateList();
      Content = _control;
    }

    public Data.ITree OriginalTree { get; }
    public Data.ITree ModifiedTree { get { return OriginalTree; } }

    /// <summary>
    /// Entries are emitted in path order. A tree with two paths of three pears each gives 2 × (1 +
    /// 3 + 1) = 10 entries.
    /// </summary>
    private static List<ValueEntry> ToList(Data.ITree tree)
    {
      var ta = Types.Assistant.TypeAssistantServer.FindByType(tree.Type);

      var bag = new List<ValueEntry>();

      for (int p = 0; p < tree.PathCount; ++p)
      {
        bag.Add(ValueEntry.Create(tree.Paths[p]));

        foreach (var pear in tree.Twigs[p].Pears)
        {
          // A null pear has no Type to look up, so it gets the tree's assistant.
          if (pear == null)
            bag.Add(ValueEntry.Create(pear, ta));
          else
            bag.Add(ValueEntry.Create(pear, Types.Assistant.TypeAssistantServer.FindByType(pear.Type) ?? ta));
        }
        bag.Add(ValueEntry.Create(ta));
      }

      return bag;
    }
    private FlexControl CreateList()
    {
      var fc = new FlexControl { AllowPan = false, AllowZoom = false };
      fc.MouseMove += MouseMoveHandler;
      fc.MouseLeave += MouseLeaveHandler;
      fc.MouseDown += MouseDownHandler;
      fc.MouseUp += MouseUpHandler;
      fc.Draw += DrawHandler;

      return fc;
    }

    /// <summary>
    /// On the first move after arming, the drag point is reset to the current location, so the
    /// offset is measured from where movement began.
    /// </summary>
    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (_dragMode == DRAG_ARMED && e.Buttons == MouseButtons.Primary)
      {
        _dragPoint = e.Location;
        _dragOffset = SizeF.Empty;
        _dragMode = DRAG_MOVE;
      }

      // While moving, each event recomputes the offset. When the primary button is no longer
      // reported, the drag ends and every Dragging flag clears. Either way the control repaints
      // and hover is not updated.
      if (_dragMode == DRAG_MOVE)
      {
        if (e.Buttons == MouseButtons.Primary)
        {
          _dragOffset = _dragPoint.SizeTo(e.Location);
        }
        else
        {
          _dragMode = DRAG_NONE;
          _dragPoint = PointF.Empty;
          _dragOffset = SizeF.Empty;

          foreach (var entry in _entries)
          {
            entry.Dragging = false;
          }
        }
        Invalidate();
        return;
      }

      // Hover is tracked only while no button is held.
      if (e.Buttons == MouseButtons.None)
      {
        foreach (var entry in _entries)
        {
          entry.PickHover = entry.HasPickArea && entry.PickBounds.Contains(e.Location);
        }
      }
    }

    private void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
      _dragMode = DRAG_NONE;
      _dragPoint = PointF.Empty;
      _dragOffset = SizeF.Empty;

      foreach (var entry in _entries)
      {
        entry.PickHover = false;
        entry.Dragging = false;
      }
    }

    /// <summary>
    /// A primary press is handled in order. A pick-area hit clears hover and stops; an edit-area
    /// hit stops. Otherwise selection changes by SelectionMode, then the drag check runs. Exclude
    /// and Inverse return at once, so no drag starts under them.
    /// </summary>
    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      Invalidate();
      
      if (e.Buttons == MouseButtons.Primary)
      {
        foreach (var entry in _entries)
        {
          if (entry.HasPickArea)
          {
            if (entry.PickBounds.Contains(e.Location))
            {
              entry.PickHover = false;
              return;
            }
          }
        }
      }

      if (e.Buttons == MouseButtons.Primary)
      {
        foreach (var entry in _entries)
        {
          var r = entry.Bounds;
          if (r.Contains(e.Location) && entry.HasEditArea)
          {
            r = entry.EditBounds;
            if (r.Contains(e.Location))
            {
              return;
            }
          }
        }
      }

      if (e.Buttons == MouseButtons.Primary)
      {
        foreach (var entry in _entries)
        {
          var r = entry.Bounds;
          if (r.Contains(e.Location))
          {
            switch (this.SelectionMode())
            {
              case SelectionMode.Promote:
                // Promote keeps an existing multi-selection when the pressed entry is already part
                // of it, so the group can be dragged; otherwise the pressed entry becomes the sole
                // selection.
                if (!entry.Selected)
                {
                  foreach (var other in _entries)
                  {
                    other.Selected = other == entry;
                  }
                }
                break;
              case SelectionMode.Include:
                entry.Selected = true;
                break;
              case SelectionMode.Exclude:
                entry.Selected = false;
                return;
              case SelectionMode.Inverse:
                entry.Selected = !entry.Selected;
                return;
            }
          }
        }
      }

      if (e.Buttons == MouseButtons.Primary)
      {
        foreach (var entry in _entries)
        {
          var r = entry.Bounds;
          if (r.Contains(e.Location) && entry.HasDragArea)
          {
            r = entry.DragBounds;
            if (r.Contains(e.Location))
            {
              // Every selected entry joins the drag, and the pressed entry joins even when it is
              // not selected.
              foreach (var other in _entries)
              {
                if (other.Selected)
                  other.Dragging = true;
                else
                  other.Dragging = false;
              }

              entry.Dragging = true;
              _dragMode = DRAG_ARMED;
              _dragPoint = e.Location;
              _dragOffset = SizeF.Empty;
              return;
            }
          }
        }
      }
    }

    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
    }

    /// <summary>
    /// Two passes make dragged entries paint over the rest. Their Bounds are shifted only while
    /// drawing and then restored, so layout is unchanged.
    /// </summary>
    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      foreach (var entry in _entries)
      {
        if (!entry.Dragging)
          entry.Draw(e.Graphics.ControlContext);
      }
      foreach (var entry in _entries)
      {
        if (entry.Dragging)
        {
          var bounds = entry.Bounds;
          entry.Bounds = bounds.Move(_dragOffset.Width, _dragOffset.Height);
          entry.Draw(e.Graphics.ControlContext);
          entry.Bounds = bounds;
        }
      }

      e.Graphics.Control.DrawLine(global::Eto.Drawing.Colors.Black, _dragPoint, _dragPoint + _dragOffset);
    }
    private readonly FlexControl _control;
    private readonly List<ValueEntry> _entries = new List<ValueEntry>();

    private int _dragMode;
    private PointF _dragPoint;
    private SizeF _dragOffset;
  }
}
