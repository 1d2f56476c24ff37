/*
 * Attaches canvas behaviour to a scratch drawing object: it draws the object's shape and lets the
 * user reshape it by dragging control points called grips. Double-clicking the shape or a grip
 * toggles edit mode, and ShowControlPoints copies Owner.Shape.Grips into _gripInitialList. During
 * a drag, MouseDown duplicates that list into _gripModifiedList and captures the mouse, and
 * MouseDrag moves the pressed grip and its child grips in the copy. Draw previews the result
 * through DragGrips without touching Owner.Shape, MouseUp commits it with an undo record, and
 * Escape throws it away. If the shape changes from elsewhere the snapshot is re-read, and
 * disabling the owner leaves edit mode.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas.Shapes;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.SpecialObjects;

public sealed class ScratchAttributes : Attributes<ScratchObject>, IResponsive, IMouseDwellAttributes
{
  /// <summary>
  /// Position of the pressed grip in _gripInitialList, or -1 when no drag is in progress.
  /// </summary>
  private int _gripIndex = -1;
  /// <summary>
  /// Snapped drag direction drawn as a dashed guide, or Unset when no modifier key snaps the drag.
  /// </summary>
  private LineF _gripConstraint = LineF.Unset;
  private bool _gripEdit;
  /// <summary>
  /// Grips read from Owner.Shape while edit mode is on, or null outside edit mode; hit tests run
  /// against this list.
  /// </summary>
  private Grip[]? _gripInitialList;
  /// <summary>
  /// Working copy made on MouseDown that holds the dragged positions, or null when no drag is
  /// pending.
  /// </summary>
  private Grip[]? _gripModifiedList;
  private PointF _gripInitialPoint;
  /// <summary>
  /// Index of the grip under the dwelling mouse, drawn in the selected shade, or -1.
  /// </summary>
  private int _gripHover = -1;

  readonly ScratchResponder _responder;

  public ScratchAttributes(ScratchObject owner) : base(owner)
  {
    _responder = new(this);

    owner.ShapeChanged += ShapeChangedHandler;
    owner.ActivityChanged += (_, _) =>
    {
      // Only a switch to Disabled matters here; other activity changes leave edit mode alone.
      if (Owner.Activity != ObjectActivity.Disabled) return;

      if (_gripEdit)
      {
        _gripEdit = false;
        _gripInitialList = null;
        _gripModifiedList = null;
        _gripIndex = -1;
        Owner.OnLayoutChanged();
      }
    };
  }

  /// <summary>
  /// When the shape is replaced while grips are shown, any drag in progress is dropped and the
  /// grips are re-read, so stored indices always refer to the current shape.
  /// </summary>
  void ShapeChangedHandler(object? sender, EventArgs e)
  {
    if (_gripEdit)
    {
      _gripIndex = -1;
      _gripModifiedList = null;
      _gripInitialList = Owner.Shape.Grips;
    }
  }

  public override void InvalidateLayout()
  {
  }

  public override void Layout(UI.Skinning.Shape shape)
  {
    // Bounds are grown by a 6x6 box around each grip, so grips outside the shape outline still
    // fall inside the drawn and hit-tested area; during a drag the moved positions are used.
    var bbox = Owner.ShapeBounds;
    if (_gripEdit)
    {
      if (_gripModifiedList is not null)
      {
        foreach (var grip in _gripModifiedList)
        {
          bbox.Union(RectangleF.FromCenter(grip.Location, new SizeF(6F, 6F)));
        }
      }
      else
      {
        foreach (var grip in _gripInitialList!)
        {
          bbox.Union(RectangleF.FromCenter(grip.Location, new SizeF(6F, 6F)));
        }
      }
    }
    Bounds = bbox;
  }

  public override bool IsCoincident(PointF point)
  {
    if (Owner.Shape.Coincident(point, Owner.Style)) return true;
    // Grip hit regions count even outside the shape outline; they are assigned in DrawGrips from
    // the current zoom.
    if (_gripInitialList is not null and not [])
    {
      foreach (var grip in _gripInitialList)
      {
        if (grip.HitRegion.Contains(point)) return true;
      }
    }
    return false;
  }

  public override bool Snappable => false;

  protected override bool IntegerPivot => false;

  /// <summary>
  /// Moves the shape by the pivot delta; for example, a pivot going from (10,5) to (14,2) calls
  /// Translate(4,-3).
  /// </summary>
  protected override void PivotMoved(PointF oldPivot, PointF newPivot)
  {
    if (Owner.Activity == ObjectActivity.Disabled) return;

    float tx = newPivot.X - oldPivot.X;
    float ty = newPivot.Y - oldPivot.Y;
    Owner.Shape = Owner.Shape.Translate(tx, ty);
  }

  /// <summary>
  /// Returns true only when the hovered grip actually changes, so dwelling over the same grip
  /// reports nothing new.
  /// </summary>
  bool SetGripHover(int index)
  {
    if (_gripHover != index)
    {
      _gripHover = index;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Shows control points to edit the shape.
  /// </summary>
  public void ShowControlPoints()
  {
    // Only enabled objects enter edit mode, and a repeated call does nothing.
    if (_gripEdit || Owner.Activity != ObjectActivity.Enabled) return;

    _gripEdit = true;
    _gripIndex = -1;
    _gripInitialPoint = PointF.Empty;
    _gripInitialList = Owner.Shape.Grips;
    _gripModifiedList = null;

    Owner.OnLayoutChanged();
  }

  /// <summary>
  /// Hides any displayed control points.
  /// </summary>
  public void HideControlPoints()
  {
    if (!_gripEdit) return;

    _gripEdit = false;
    _gripIndex = -1;
    _gripInitialPoint = PointF.Empty;
    _gripInitialList = null;
    _gripModifiedList = null;

    Owner.OnLayoutChanged();
  }

  #region IResponsive Members

  Responses IResponsive.Responder => _responder;

  #endregion IResponsive Members

  #region IMouseDwellAttributes Members

  bool IMouseDwellAttributes.RespondToMouseDwell(PointF control, PointF content)
  {
    if (_gripEdit && Bounds.Contains(content) && _gripInitialList is not null and not [])
    {
      // Scans from last to first because later grips are drawn on top, so the visible grip wins
      // where hit regions overlap.
      for (int i = _gripInitialList.Length - 1; i >= 0; i--)
      {
        if (_gripInitialList[i].HitRegion.Contains(content))
          return SetGripHover(i);
      }
    }

    return SetGripHover(-1);
  }

  #endregion IMouseDwellAttributes Members

  public override bool ShowTooltipAt(PointF point)
  {
    if (_gripInitialList is not null and not [])
    {
      foreach (var grip in _gripInitialList)
      {
        if (grip.HitRegion.Contains(point))
        {
          UI.Tooltip.Frame.Show(Owner.Icon, grip.Name, grip.Info);
          return true;
        }
      }
    }
    return base.ShowTooltipAt(point);
  }

  public override void Draw(Context context, Skin skin)
  {
    Layout(skin.Shape);

    var canvas = skin.Canvas.Foreground;
    var style = Owner.Style;
    // A selected object is drawn in yellow while keeping the other style settings.
    if (Owner.Selected) style = new Style(OpenColor.Family.Yellow, style.Double, style.Stroke, style.ArrowHead, style.ArrowFactor);

    if (_gripEdit && _gripModifiedList is not null)
    {
      // The preview is built from the modified grips without assigning Owner.Shape, so
      // ShapeChanged does not fire until MouseUp commits.
      var modified = Owner.Shape.DragGrips(_gripModifiedList);
      modified.DrawShape(context.Graphics, canvas, style);
    }
    else
    {
      Owner.Shape.DrawShape(context.Graphics, canvas, style);
    }

    DrawGrips(context, skin);
  }

  void DrawGrips(Context context, Skin skin)
  {
    if (!_gripEdit) return;

    // During a drag the moved grips are drawn; otherwise the snapshot is drawn.
    var grips = _gripModifiedList ?? _gripInitialList!;
    if (grips.IsNullOrEmpty()) return;

    // The pen width, hit radius and circle radii are multiplied by the inverse zoom to keep them
    // the same size on screen; at zoom 2, invZoom is 0.5 and the hit radius becomes 4 content
    // units.
    float invZoom = context.ZoomInverse;
    var shade = skin.Shades[ShadeKind.Normal];
    var locs = new PointF[grips.Length];

    using (var p = new Pen(shade.Edge, 2F * invZoom))
    {
      p.SetDash(new float[] { 2F, 1F });

      if (_gripConstraint.IsValid && context.Control is not null)
      {
        var constraint = _gripConstraint;

        var c = constraint.Start;
        context.Graphics.FillCircle(shade.Edge, new CircleF(c, 4F * invZoom));
        var u = context.Control.VisibleFrame.FurthestPoint(c);
        float d = c.Distance(u);
        // The guide is extended both ways from its start along its tangent, by the distance to the
        // furthest visible corner, so it crosses the whole view.
        constraint = new LineF(c.X - (d * constraint.TangentX), c.Y - (d * constraint.TangentY), c.X + (d * constraint.TangentX), c.Y + (d * constraint.TangentY));

        context.Graphics.DrawLine(p, constraint);
      }

      for (int i = 0; i < grips.Length; i++)
      {
        var grip = grips[i];
        grip.HitRegion = new CircleF(grip.Location, invZoom * 8F);
        // Arrow reference point: by default 100 units toward positive y, which makes a parentless
        // arrow point toward negative y.
        locs[i] = grip.Location.Move(0F, 100F);
        // ParentIndex is matched against each grip's Index value, not its array position; a dashed
        // line joins parent and child, and the parent becomes the child's arrow reference.
        if (grip.ParentIndex >= 0)
        {
          foreach (var g in grips)
          {
            if (g.Index == grip.ParentIndex)
            {
              locs[i] = g.Location;
              context.Graphics.DrawLine(p, g.Location, grip.Location);
              break;
            }
          }
        }
      }
    }

    for (int i = 0; i < grips.Length; i++)
    {
      var grip = grips[i];
      var edge = shade.Edge;
      var apex = shade.Apex;
      if (_gripHover == i)
      {
        var shadeSelected = skin.Shades[ShadeKind.NormalSelected];
        edge = shadeSelected.Edge;
        apex = shadeSelected.Apex;
      }
      switch (grip.Shape)
      {
        case GripShape.Round:
          context.Graphics.FillCircle(edge, new CircleF(grip.Location, invZoom * 5F));
          context.Graphics.FillCircle(apex, new CircleF(grip.Location, invZoom * 4F));
          break;

        case GripShape.Square:
          context.Graphics.FillRectangle(edge, RectangleF.FromCenter(grip.Location, new Size(10, 10)));
          context.Graphics.FillRectangle(apex, RectangleF.FromCenter(grip.Location, new Size(8, 8)));
          break;

        case GripShape.Diamond:
          context.Graphics.FillDiamond(edge, grip.Location, 5F);
          context.Graphics.FillDiamond(apex, grip.Location, 4F);
          break;

        case GripShape.Arrow:
          // The arrow is rotated so its tip points along the line from the reference point to the
          // grip, away from the reference.
          var angle = Math.Atan2(grip.Location.Y - locs[i].Y, grip.Location.X - locs[i].X);
          var flat = Matrix.FromRotationAt(-90F + (float)RhinoMath.ToDegrees(angle), grip.Location);
          var pts = new[]
          {
            flat.TransformPoint(grip.Location.Move(0F, 6F * invZoom)),
            flat.TransformPoint(grip.Location.Move(-5F * invZoom, -3F * invZoom)),
            flat.TransformPoint(grip.Location.Move(5F * invZoom, -3F * invZoom))
          };
          context.Graphics.FillPolygon(apex, pts);
          using (var pen = new Pen(edge, invZoom))
          {
            context.Graphics.DrawPolygon(pen, pts);
          }

          break;
      }
    }
  }

  #region Buddy Classes

  sealed class ScratchResponder : Responses
  {
    readonly ScratchAttributes Atts;

    public ScratchResponder(ScratchAttributes atts) : base(CoordinateSystem.Content)
    {
      Atts = atts;
    }

    public override Response MouseDoubleClick(ResponseMouseArgs e)
    {
      // A double-click on the shape or any grip toggles grip editing.
      if (Atts.IsCoincident(e.ContentLocation))
      {
        if (Atts._gripEdit)
          Atts.HideControlPoints();
        else
          Atts.ShowControlPoints();

        return Response.Handled;
      }

      return Response.Ignored;
    }

    public override Response MouseDown(ResponseMouseArgs e)
    {
      if (Atts._gripEdit && e.Buttons == global::Eto.Forms.MouseButtons.Primary)
      {
        // Searches from last to first, as the hover test does. On a hit the grips are duplicated
        // and the mouse is captured, so MouseDrag and MouseUp reach this responder.
        for (int i = Atts._gripInitialList!.Length - 1; i >= 0; i--)
        {
          if (Atts._gripInitialList[i].HitRegion.Contains(e.ContentLocation))
          {
            Atts._gripIndex = i;
            Atts._gripConstraint = LineF.Unset;
            Atts._gripInitialPoint = e.ContentLocation;
            Atts._gripModifiedList = Atts._gripInitialList.Duplicate();
            return Response.Capture;
          }
        }
      }

      return Response.Ignored;
    }

    public override Response MouseDrag(ResponseMouseArgs e)
    {
      if (Atts._gripEdit && Atts._gripIndex >= 0 && e.Buttons == global::Eto.Forms.MouseButtons.Primary)
      {
        Atts._gripConstraint = LineF.Unset;

        // The offset is measured from the press point and applied to the snapshot location, so
        // each drag event starts again from the original rather than adding up.
        float x = e.ContentLocation.X - Atts._gripInitialPoint.X;
        float y = e.ContentLocation.Y - Atts._gripInitialPoint.Y;

        var grip = Atts._gripInitialList![Atts._gripIndex];
        // With Control, Shift or Application held, the offset snaps to the nearest multiple of 45
        // degrees and keeps its length; for example, (10,3) has length about 10.44 and angle 0.291
        // rad, 0.291/(π/4) rounds to 0, and the result is (10.44,0).
        if (e.Modifiers.HasFlag(global::Eto.Forms.Keys.Control) || e.Modifiers.HasFlag(global::Eto.Forms.Keys.Shift) || e.Modifiers.HasFlag(global::Eto.Forms.Keys.Application))
        {
          if (x != 0F || y != 0F)
          {
            double r = Math.Sqrt(x * x + y * y);
            double a = Math.Atan2(y, x);
            double sa = (Math.PI / 4) * Math.Round(a / (Math.PI / 4));
            x = (float) (Math.Cos(sa) * r);
            y = (float) (Math.Sin(sa) * r);
            Atts._gripConstraint = new LineF(grip.Location, grip.Location.Move(x, y));
          }
        }
        grip = grip.Move(x, y);
        
        Atts._gripModifiedList![Atts._gripIndex] = grip;

        // Grips whose ParentIndex equals the dragged grip's Index are moved by the same offset
        // from their snapshot positions.
        int parentIndex = Atts._gripModifiedList[Atts._gripIndex].Index;
        for (int i = 0; i < Atts._gripModifiedList.Length; i++)
        {
          if (Atts._gripModifiedList[i].ParentIndex == parentIndex)
          {
            //ensure grip is a child of the selected point
            Atts._gripModifiedList[i] = Atts._gripInitialList[i].Move(x, y);
          }
        }
        Atts.Owner.OnLayoutChanged();
        return Response.Handled;
      }

      return Response.Ignored;
    }

    public override Response MouseUp(ResponseMouseArgs e)
    {
      if (Atts._gripEdit && Atts._gripIndex >= 0 && e.Buttons == global::Eto.Forms.MouseButtons.Primary)
      {
        // The handler is unhooked so that assigning the shape does not re-run ShapeChangedHandler;
        // the undo record is added before Owner.Shape is reassigned, and the state is reset by
        // hand below.
        Atts.Owner.ShapeChanged -= Atts.ShapeChangedHandler;
        Atts.Owner.AddShapeUndoRecord(false);
        Atts.Owner.Shape = Atts.Owner.Shape.DragGrips(Atts._gripModifiedList!);
        Atts.Owner.ShapeChanged += Atts.ShapeChangedHandler;

        Atts._gripIndex = -1;
        Atts._gripConstraint = LineF.Unset;
        Atts._gripInitialPoint = PointF.Empty;
        Atts._gripModifiedList = null;
        // Edit mode stays on, and the grips are re-read from the committed shape so the next press
        // hits their new positions.
        Atts._gripInitialList = Atts.Owner.Shape.Grips;

        return Response.Release;
      }

      return Response.Ignored;
    }

    public override Response KeyDown(global::Eto.Forms.KeyEventArgs e)
    {
      if (e.Key == global::Eto.Forms.Keys.Escape && Atts._gripEdit && Atts._gripIndex >= 0)
      {
        // Escape releases mouse capture and drops the modified list; no commit happens here.
        Atts._gripIndex = -1;
        Atts._gripConstraint = LineF.Unset;
        Atts._gripInitialPoint = PointF.Empty;
        Atts._gripModifiedList = null;
        Atts.Owner.OnLayoutChanged();
        return Response.Release;
      }

      return Response.Ignored;
    }

    #endregion Buddy Classes
  }
}
