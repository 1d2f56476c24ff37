using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.Doc.Attributes;

/// <summary>
/// Provides a base class for resizable attributes that owns a responder.
/// </summary>
/// <typeparam name="T">Type of the owning document object.</typeparam>
public abstract class ResizableAttributes<T> : Attributes<T>, IResizableAttributes, ICursorAwareAttributes, IResponsive where T : IDocumentObject
{

  /// <summary>
  /// The thickness of the resizeable edge area
  /// </summary>
  public const int EdgeSize = 6;

  private SizeF _size;
  private readonly ResizableResponder _responder;
  private UI.ResizingFrame? _resizer = null;
  private Grasshopper2.Undo.Action? _resizeUndo = null;

  /// <summary>
  /// Create a new instance of <see cref="ResizableAttributes{T}"/> for the specified owner.
  /// </summary>
  /// <param name="owner">The owing <see cref="IDocumentObject"/> of these attributes.</param>
  /// <param name="minimumSize">Mimimum component size.</param>
  /// <param name="maximumSize">Maximum component size.</param>
  protected ResizableAttributes(T owner, SizeF minimumSize, SizeF maximumSize)
    : base(owner)
  {
    this._responder = new ResizableResponder(this);
    // Swapping the bounds means arguments given in the wrong order still yield a valid range.
    this.MinimumSize = Maths.Min(minimumSize, maximumSize);
    this.MaximumSize = Maths.Max(minimumSize, maximumSize);

    // The default size is the large-object size clamped into the range. A stored "Attr.Size"
    // custom value takes precedence over it.
    SizeF size = new SizeF(StandardLayout.LargeObjectWidth, StandardLayout.LargeObjectHeight);
    size = Maths.Max(size, MinimumSize);
    size = Maths.Min(size, MaximumSize);
    // Assigning through the property clamps and rounds the stored value, and writes it back if it
    // differs.
    this.Size = owner.CustomValues.Get("Attr.Size", size);
  }

  /// <inheritdoc/>
  protected override void PivotMoved(PointF oldPivot, PointF newPivot)
  {
    base.PivotMoved(oldPivot, newPivot);

    // Bounds always follow the pivot, which is the top-left corner, and the current size.
    this.Bounds = new RectangleF(Pivot, _size);
    InvalidateLayout();
  }

  /// <summary>
  /// Gets the size of the component.
  /// </summary>
  public SizeF Size
  {
    get { return _size; }
    set
    {
      // Clamping happens before rounding, so the result is whole-numbered. With fractional limits,
      // though, it can land just outside them.
      value = Maths.Max(value, MinimumSize);
      value = Maths.Min(value, MaximumSize);
      value = value.Round();
      // An unchanged size does nothing. This avoids rewriting custom values and resetting bounds
      // while dragging.
      if (_size == value) return;

      _size = value;
      Owner.CustomValues.Set("Attr.Size", value);
      Bounds = new RectangleF(Pivot, _size);
      InvalidateLayout();
    }
  }

  /// <summary>
  /// Gets the minimum allowed Size for this component.
  /// </summary>
  public SizeF MinimumSize { get; }

  /// <summary>
  /// Gets the maximum allowed Size for this component.
  /// </summary>
  public SizeF MaximumSize { get; }

  /// <inheritdoc/>
  public override void InvalidateLayout()
  {
    // Don't invalidate anything important here. Size has changed shouldn't kill the measurement. 
  }

  /// <inheritdoc/>
  public override void Layout(UI.Skinning.Shape shape)
  {
    PinAttributes.LayoutPins(Owner);
  }

  /// <inheritdoc/>
  public Responses Responder => _responder;

  /// <summary>
  /// Gets the size of the finger-band for resizing.
  /// </summary>
  protected virtual Padding ResizeEdges => new Padding(EdgeSize);

  /// <summary>
  /// Gets the bands for this particular attribute object.
  /// </summary>
  /// <returns>Resize bands.</returns>
  private Padding ResizeBands()
  {
    var bands = ResizeEdges;

    // Horizontal resizers are disabled.
    if (this.MinimumSize.Height == this.MaximumSize.Height)
    {
      bands.Top = 0;
      bands.Bottom = 0;
    }

    // Vertical resizers are disabled.
    if (this.MinimumSize.Width == this.MaximumSize.Width)
    {
      bands.Left = 0;
      bands.Right = 0;
    }

    return bands;
  }

  Cursor? ICursorAwareAttributes.CursorAt(PointF point)
  {
    // The cursor is only resolved within half a unit of the bounds. Outside them, null leaves the
    // choice to others.
    if (this.Bounds.Contains(point, 0.5f))
    {
      // Test against nothing; we only care about the canvas cursor.
      UI.ResizingFrame probe = new UI.ResizingFrame(Bounds, MinimumSize, MaximumSize, null, null);

      return probe.CursorAt(point, this.ResizeBands());
    }

    return null;
  }

  private sealed class ResizableResponder : Responses
  {
    private readonly ResizableAttributes<T> Atts;

    public ResizableResponder(ResizableAttributes<T> atts)
      : base(CoordinateSystem.Content)
    {
      this.Atts = atts;
    }

    public override Response MouseDown(ResponseMouseArgs e)
    {
      if (e.Buttons is MouseButtons.Primary)
      {
        // The object's own instance id is passed so it doesn't snap to its own edges.
        UI.ResizingFrame rs = new UI.ResizingFrame(Atts.Bounds, Atts.MinimumSize, Atts.MaximumSize, SnappingConstraints.CreateFromDocument(Atts.Owner.Document, new Guid[] { Atts.Owner.InstanceId }), SnappingSettings.Current);
        if (rs.Begin(e.ContentLocation, Atts.ResizeBands()))
        {
          Atts._resizer = rs;
          // The undo action is created when the drag starts, so it can capture the size before the
          // resize. It is committed on mouse up.
          Atts._resizeUndo = new ResizeAction(Atts.Owner);

          return Response.Capture;
        }
        else
        {
          // A primary press outside any band clears the resizer, so later drags fall through to
          // the base handler.
          Atts._resizer = null;
        }
      }

      return base.MouseDown(e);
    }
    public override Response MouseDrag(ResponseMouseArgs e)
    {
      if (e.Buttons is MouseButtons.Primary)
      {
        if (Atts._resizer is UI.ResizingFrame rs)
        {
          rs.Continue(e.ContentLocation);

          // The pivot is set before the size. Moving the pivot rebuilds bounds with the old size,
          // and the size setter then rebuilds them again.
          Atts.Pivot = rs.Resized.Location;
          Atts.Size = rs.Resized.Size;

          return Response.Handled;
        }
      }

      return base.MouseDrag(e);
    }
    public override Response MouseUp(ResponseMouseArgs e)
    {
      if (e.Buttons is MouseButtons.Primary)
      {
        if (Atts._resizer is not null)
        {
          // Clear the snapping lines.
          UI.Editor.Instance.Canvas.SnapXAction = null;
          UI.Editor.Instance.Canvas.SnapYAction = null;

          // Commit to undo
          Atts.Owner.Document?.Undo.Do(("Resize", Atts.Owner.Nomen.Name), Atts._resizeUndo);
          // The undo action and resizer are cleared together, ending the drag so that later moves
          // aren't treated as resizing.
          Atts._resizeUndo = null;
          Atts._resizer = null;

          return Response.Release;
        }
      }

      return base.MouseUp(e);
    }
    public override Response KeyDown(KeyEventArgs e)
    {
      // The snapping toggle only works during an active resize, and only on an unmodified S key.
      if (Atts._resizer is not null && e.Modifiers is Keys.None)
      {
        if (e.Key is Keys.S)
        {
          // This flips a global setting, not one scoped to this drag.
          Settings.CanvasSnapToObjects.Value = !Settings.CanvasSnapToObjects.Value;
          e.Handled = true;
          return Response.Handled;
        }
      }

      return base.KeyDown(e);
    }
  }

}
