using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;

using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Parameters;

#nullable enable

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Contains position and drawing information for a Grasshopper object.
  /// </summary>
  public abstract class Attributes<T> : IAttributes where T : IDocumentObject
  {
    /// <summary>
    /// Owner must be non-null because the constructor reads its stored custom values right away.
    /// The saved pivot and bounds win over the defaults, so a reloaded object keeps its place.
    /// </summary>
    public Attributes(T owner)
    {
      if (owner is null) throw new ArgumentNullException(nameof(owner));
      Owner = owner;

      _pivot = owner.CustomValues.Get("Attr.Pivot", new PointF(0, 0));
      // A stored pivot gets the same rounding the setter applies, so a pivot read back from
      // storage follows the IntegerPivot rule too.
      if (IntegerPivot)
        _pivot = _pivot.Round();
      
      // This default is a 60 by 20 box at the pivot. It is only used when no "Attr.Bounds" value
      // was stored.
      RectangleF defaultBounds = new RectangleF(Pivot.X, Pivot.Y, 60, 20);
      _bounds = owner.CustomValues.Get("Attr.Bounds", defaultBounds);
    }

    private PointF _pivot;
    private RectangleF _bounds;

    /// <summary>
    /// The Document Object that is associated with these attributes.
    /// </summary>
    public T Owner { get; }
    IDocumentObject IAttributes.Owner => Owner;

    #region position

    /// <summary>
    /// Pivot is a location associated with the object that is used to position it.
    /// For components, it will be the top left corner.
    /// For param views, it will be on the left edge a configurable distance from the right edge.
    /// </summary>
    public PointF Pivot
    {
      get => _pivot;
      set
      {
        // Rounding happens before the equality check. A move that rounds back to the current pivot
        // is therefore a no-op, with no write to storage and no PivotMoved call.
        if (IntegerPivot)
          value = value.Round();
        
        if (_pivot.Equals(value)) return;
        var oldPivot = _pivot;
        _pivot = value;
        // The new value is written to custom values before PivotMoved runs. Overrides that read
        // storage see the new pivot.
        Owner.CustomValues.Set("Attr.Pivot", value);
        // Bounds and stack follow by the delta. For example, moving from (10,10) to (15,7) shifts
        // them by (5,-3).
        PivotMoved(oldPivot, value);
      }
    }

    protected virtual void PivotMoved(PointF oldPivot, PointF newPivot)
    {
      /* Though a bit roundabout, we always move the bounds and stack rather than simply setting
         their positions. This handles the case where they have changed due to an incoming value
         from a persistence system. */
      float dx = newPivot.X - oldPivot.X;
      float dy = newPivot.Y - oldPivot.Y;
      // Moving by the delta keeps any offset between pivot and bounds, including one loaded from
      // storage. Setting the position directly would lose that offset.
      Bounds = Bounds.Move(dx, dy);
      Stack = Stack.Move(dx, dy);
    }

    protected StackF Stack { get; set; }

    /// <summary>If true, the value will be cast to an integer after each change.</summary>
    protected virtual bool IntegerPivot => true;

    /// <summary>
    /// Moves the pivot by the specified amounts.
    /// </summary>
    virtual public void Move(float dx, float dy)
    {
      Pivot = Pivot.Move(dx, dy);
    }

    /// <summary>
    /// Bounds is the entire area occupied by the object.
    /// This is used for rubber-band selection and hit-testing.
    /// </summary>
    public RectangleF Bounds
    {
      get => _bounds;
      protected set
      {
        // Equal values skip the write, so unchanged bounds never touch custom values.
        if (_bounds.Equals(value)) return;
        _bounds = value;
        Owner.CustomValues.Set("Attr.Bounds", value);
      }
    }

    /// <summary>
    /// The bounds of this object, but also including the bounds of
    /// children. Currently only used in pinned parameters.
    /// </summary>
    public RectangleF AggregateBounds
    {
      get
      {
        // A pinned object reports the aggregate of the object it is pinned to. The whole pinned
        // cluster then shares one box.
        var obj = Owner.FoundingObject;
        if (obj is IPin pin)
        {
          var parent = Owner.Document?.Objects.Find(pin.PinningTarget);
          // If the pinning target is not found, or there is no document, this falls back to the
          // founding object's own bounds.
          if (parent is not null)
            return parent.Attributes.AggregateBounds;
        }

        var bounds = obj.Attributes.Bounds;
        // Bounds is a struct copy, so Union changes only this local value and never the owner's
        // stored bounds.
        if (obj is IPinCushion pinCush)
        {
          foreach (var p in pinCush.Pins.AboveAndBelow)
            bounds.Union(p.PinAttributes.Bounds);
        }
        return bounds;
      }
    }

    /// <summary>
    /// True if the object can participate in the pivot and bounds snapping rules.
    /// </summary>
    public virtual bool Snappable => true;

    /// <summary>
    /// Determines whether the specified point is contained within the attributes bounds.
    /// </summary>
    public virtual bool IsCoincident(PointF point)
    {
      // Empty bounds never hit, contain or intersect anything. Objects that have not been laid out
      // therefore stay unselectable.
      if (Bounds.IsEmpty) return false;
      return Bounds.Contains(point, 0f);
    }

    /// <summary>
    /// Determines whether the specified RectangleF is entirely contained within the
    /// attributes bounds.
    /// </summary>
    public virtual bool IsContained(RectangleF box)
    {
      if (Bounds.IsEmpty) return false;
      // The box must enclose the whole bounds, not just touch them.
      return box.Contains(Bounds);
    }

    /// <summary>
    /// Determines whether the specified RectangleF intersects with the attributes bounds.
    /// </summary>
    public virtual bool Intersects(RectangleF box)
    {
      if (Bounds.IsEmpty) return false;
      return box.Intersects(Bounds);
    }

    /// <summary>
    /// Determine whether the specified tooltip point is within range of the object and if so, show
    /// the tooltip and thereby indicate that the point is handled.
    /// </summary>
    public virtual bool ShowTooltipAt(PointF point)
    {
      // The out values pick the tooltip overload. If nothing is coincident, the point stays
      // unhandled so other objects can take it.
      if (!DefaultTooltipContent(point, out var icon, out var caption, out var message, out var details, out var warnings, out var errors))
        return false;

      // Details can be a string, lazy strings, an array of lazy strings or a paint callback. Any
      // other value, including null, shows the tooltip without details.
      if (details is string s)
        UI.Tooltip.Frame.Show(icon, caption, message, new UI.LazyStrings(s), warnings, errors);
      else if (details is UI.LazyStrings s1)
        UI.Tooltip.Frame.Show(icon, caption, message, s1, warnings, errors);
      else if (details is UI.LazyStrings[] s2)
        UI.Tooltip.Frame.Show(icon, caption, message, s2, warnings, errors);
      else if (details is Action<Context, Rectangle> s3)
        UI.Tooltip.Frame.Show(icon, caption, message, s3, default, warnings, errors);
      else
        UI.Tooltip.Frame.Show(icon, caption, message, warnings, errors);
      
      return true;
    }

    /// <summary>
    /// Generates a standard tooltip for the object if the point is coincident with the object and
    /// and there is a good default for this kind of object.
    /// </summary>
    /// <returns>True if a tooltip was produced; false otherwise.</returns>
    protected bool DefaultTooltipContent(PointF point, out UI.Icon.IIcon icon, out string caption, out string message,
      out object? details, out bool warnings, out bool errors)
    {
      icon = Owner.Icon;
      caption = Owner.Nomen.Name;
      message = Owner.Nomen.Info;
      details = (string?) null;
      warnings = false;
      errors = false;

      if (!IsCoincident(point))
        return false;

      // If we haven't solved, there's no way to produce a value here.
      var state = Owner.State;
      // Returning true here still shows a tooltip with name and info. It just carries no data
      // details and no warning or error flags.
      if (state.Phase == Phase.Irrelevant || state.Data is null)
        return true;

      errors = state.Data.Messages.ErrorCount > 0;
      warnings = state.Data.Messages.WarningCount > 0;
      details = TooltipDetails(point, state);
      return true;
    }

    /// <summary>
    /// Called whenever the default implementation of <see cref="ShowTooltipAt"/> produces a tooltip
    /// in response to hovering over the object.
    /// </summary>
    /// <param name="point">The hover point in component graph coordinates.</param>
    /// <param name="state">The solution state of the object.</param>
    /// <returns>The tooltip details, or null.</returns>
    protected virtual object? TooltipDetails(PointF point, ObjectSolutionState state)
    {
      // The checks run in priority order: a custom painter first, then a parameter's volatile data
      // description, then a generic tree description.
      if (Owner is ICustomTooltipPainter o)
        return o.TooltipPainter;

      if (Owner is AbstractParameter ap)
        return ap.VolatileDataDescription();

      if (state.Data.Tree() is { } tree)
        return AbstractParameter.TreeDescription(tree, null);

      return null;
    }

    /// <summary>
    /// Determine whether the double click on the specified point should be handled.
    /// </summary>
    /// <returns>True if the double click has been handled, false otherwise.</returns>
    public virtual bool HandleDoubleClick(PointF point) => false;

    #endregion

    /// <summary>
    /// Expire the draw state of the object.
    /// </summary>
    public virtual void InvalidateDisplay() => Owner?.OnDisplayChanged();

    /// <summary>
    /// Invalidate the layout state of the object
    /// </summary>
    public abstract void InvalidateLayout();

    #region drawing

    /// <summary>
    /// Draws the attributes using the context and skin.
    /// </summary>
    public virtual void Draw(Context context, Skin skin)
    {
      var shape = skin.Shape;
      // Layout must run before any drawing so that Bounds is current for the capsule below.
      Layout(shape);
      
      if (Owner is IPinCushion ipc && ipc.Pins is not null)
      {
        PinAttributes.DrawPinsAbove(context, skin, Owner);
        
        // Pins above square off the top corners so the capsule joins the pins flush.
        if (ipc.Pins.AtLeastOneAbove)
          shape = shape.WithCorners(shape.Corners.WithRadii(upperLeft: 0, upperRight: 0));
        
        if (ipc.Pins.AtLeastOneBelow)
        {
          // With pins below, the outline thickness is set to zero and the bottom corners are
          // squared.
          shape = shape.WithThickness(0);
          shape = shape.WithCorners(shape.Corners.WithRadii(lowerLeft: 0, lowerRight: 0));
        }
        
        Draw(context, skin, UI.Primitives.Capsule.CreateFromOuter(shape, Bounds));
        
        // Pins below are drawn after the main capsule and so paint over it.
        PinAttributes.DrawPinsBelow(context, skin, Owner);
      }
      else
      {
        Draw(context, skin, UI.Primitives.Capsule.CreateFromOuter(shape, Bounds));
      }
    }

    /// <summary>
    /// Draws the attributes using the context and capsule.
    /// </summary>
    protected virtual void Draw(Context context, Skin skin, UI.Primitives.Capsule capsule)
    {
      capsule.DrawGrips(context.Graphics, skin);
      context.Graphics.DrawShape(capsule.Slab, skin.Shades[Owner]);
    }

    /// <summary>
    /// Lay out the components of the attribute.
    /// </summary>
    public abstract void Layout(Shape shape);
    
    #endregion
  }
}
