/*
 * Base for the canvas attributes of a document object: pivot and bounds, hit testing, tooltips and
 * drawing. Pivot and bounds are mirrored into the owner's CustomValues under "Attr.Pivot" and
 * "Attr.Bounds", so they are restored whenever new attributes are built for the same owner. Draw
 * calls the subclass's Layout first, so Bounds is current before the capsule is drawn. Tooltips
 * are assembled from the owner's name, info and solution state, and the details object picks which
 * Frame.Show overload is used.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Diagnostics;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

namespace Grasshopper.Doc
{
  public abstract class Attributes<T> : IAttributes where T : IDocumentObject
  {
    #region privates

    private Eto.Drawing.PointF _pivot;
    private Eto.Drawing.RectangleF _bounds;

    #endregion privates

    public Attributes(T owner)
    {
      if (owner is null)
        throw new ArgumentNullException(nameof(owner));

      Owner = owner;

      // Restores the stored pivot, or falls back to the origin when none is stored.
      _pivot = owner.CustomValues.Get("Attr.Pivot", new Eto.Drawing.PointF());

      // The default bounds are a 60 by 20 box at the pivot just restored, used only when no bounds
      // were stored.
      var box = new Eto.Drawing.RectangleF(
        Pivot.X, Pivot.Y, 60.0f, 20.0f);

      _bounds = owner.CustomValues.Get("Attr.Bounds", box);
    }

    public T Owner { get; }

    IDocumentObject IAttributes.Owner => Owner;

    public Eto.Drawing.PointF Pivot
    {
      get => _pivot;
      set
      {
        // Assigning an equal value returns early, so it neither writes CustomValues nor raises
        // PivotMoved.
        if (_pivot.Equals(value))
          return;

        var oldPivot = _pivot;
        _pivot = value;
        Owner.CustomValues.Set("Attr.Pivot", value);
        PivotMoved(oldPivot, value);
      }
    }

    protected virtual void PivotMoved(Eto.Drawing.PointF oldPivot, Eto.Drawing.PointF newPivot)
    {
    }

    public virtual void Move(float dx, float dy)
    {
      // Goes through the Pivot setter, so a move is persisted and raises PivotMoved like any other
      // pivot change.
      Pivot = Pivot.Move(dx, dy);
    }

    public Eto.Drawing.RectangleF Bounds
    {
      get => _bounds;
      protected set
      {
        // Bounds are persisted on every real change, so whatever Layout computes survives for the
        // next instance.
        if (_bounds.Equals(value))
          return;

        _bounds = value;
        Owner.CustomValues.Set("Attr.Bounds", value);
      }
    }

    public abstract void Invalidate();

    public abstract void Layout(Shape shape);

    public virtual bool IsCoincident(Eto.Drawing.PointF point)
    {
      // Empty bounds are never hit, contained or intersecting, whatever the point or box.
      if (Bounds.IsEmpty)
        return false;

      return Bounds.Contains(point, 0.0f);
    }

    public virtual bool IsContained(Eto.Drawing.RectangleF box)
    {
      if (Bounds.IsEmpty)
        return false;

      return box.Contains(Bounds);
    }

    public virtual bool Intersects(Eto.Drawing.RectangleF box)
    {
      if (Bounds.IsEmpty)
        return false;

      return box.Intersects(Bounds);
    }

    public virtual bool ShowTooltipAt(Eto.Drawing.PointF point)
    {
      // Returns false when the point lies outside Bounds. The details value decides the overload:
      // a string becomes a single LazyStrings, and unknown types or null show no details.
      if (!DefaultTooltipContent(point,
        out var icon, out var caption, out var message, out var details, out var warnings, out var errors))
        return false;

      switch (details)
      {
        case string det:
          Frame.Show(icon, caption, message, new LazyStrings((LazyString)det, null), warnings, errors);
          break;

        case LazyStrings lzy:
          Frame.Show(icon, caption, message, lzy, warnings, errors);
          break;

        case LazyStrings[] lzy:
          Frame.Show(icon, caption, message, lzy, warnings, errors);
          break;

        case Action<Context, Rectangle> acr:
          Frame.Show(icon, caption, message, acr, Size.Empty, warnings, errors);
          break;

        default:
          Frame.Show(icon, caption, message, warnings, errors);
          break;
      }

      return true;
    }

    public virtual bool HandleDoubleClick(Eto.Drawing.PointF point)
    {
      return false;
    }

    /// <summary>
    /// The icon, caption and message are always filled in. A true result with null details means
    /// the object has no usable state or data yet.
    /// </summary>
    protected bool DefaultTooltipContent(Eto.Drawing.PointF point, out IIcon icon, out string caption, out string message, out object details, out bool warnings, out bool errors)
    {
      icon = Owner.Icon;
      caption = Owner.Nomen.Name;
      message = Owner.Nomen.Info;
      details = null;
      warnings = false;
      errors = false;

      if (!IsCoincident(point))
        return false;

      var state = Owner.State;

      if (state.Phase == Phase.Irrelevant || state.Data is null)
        return true;

      errors = state.Data.Messages.ErrorCount > 0;
      warnings = state.Data.Messages.WarningCount > 0;
      details = TooltipDetails(point, state);

      return true;
    }

    /// <summary>
    /// Checked in priority order: a custom painter, then a parameter's own description, then a
    /// description of the result tree, and otherwise null.
    /// </summary>
    protected virtual object TooltipDetails(Eto.Drawing.PointF point, ObjectSolutionState state)
    {
      if (Owner is ICustomTooltipPainter custom)
        return custom.TooltipPainter;

      if (Owner is AbstractParameter param)
        return param.VolatileDataDescription();

      var tree = state.Data.Tree();

      if (tree != null)
        return AbstractParameter.TreeDescription(tree, null);

      return null;
    }

    public virtual void Draw(Context context, Skin skin)
    {
      var shape = skin.Shape;

      Layout(shape);

      // if capable of displaying pins display pins
      if (Owner is IPinCushion pinCushion && !(pinCushion.Pins is null))
      {
        PinAttributes.LayoutPins(Owner);
        PinAttributes.DrawPinsAbove(context, skin, Owner);

        if (pinCushion.Pins.AtLeastOneAbove)
          shape = shape.WithCorners(shape.Corners.WithRadii(0.0f, null, 0.0f, null));

        if (pinCushion.Pins.AtLeastOneBelow)
        {
          shape = shape.WithThickness(0.0f);
          shape = shape.WithCorners(shape.Corners.WithRadii(null, 0.0f, null, 0.0f));
        }

        Draw(context, skin, Capsule.CreateFromOuter(shape, Bounds));

        PinAttributes.DrawPinsBelow(context, skin, Owner);
      }
      else
      {
        Draw(context, skin, Capsule.CreateFromOuter(shape, Bounds));
      }
    }

    protected virtual void Draw(Context context, Skin skin, Capsule capsule)
    {
      // The grips are drawn first and the slab is then filled with the owner's shade.
      capsule.DrawGrips(context.Graphics, skin);
      context.Graphics.DrawShape(capsule.Slab, skin.Shades[Owner]);
    }
  }
}
