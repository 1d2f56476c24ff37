/*
 * Builds a rounded slab shape with connection plugs along its left and right edges and paints it
 * in layers from a skin and a shade. Plugs are kept in two arrays that grow in blocks of six, and
 * each array has its own count. Only the first count entries of each array hold plugs. Draw paints
 * the requested parts in a fixed order: grips, faces, glint, messaging bar, overlay, then edges,
 * so later layers cover earlier ones. The skin's form fade shrinks the corner radii used by faces,
 * messaging, overlay and edges. Callers set the three message flags, which decide whether the bar
 * is drawn and with which brush.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Primitives
{
  /// <summary>
  /// Represents a rounded base rectangle with plugs along its sides.
  /// </summary>
  public sealed class Capsule
  {
    /// <summary>
    /// Stays null until the first plug is added; entries at or beyond the matching count are unused
    /// spare capacity.
    /// </summary>
    private Plug[] _inputs;
    private Plug[] _outputs;

    /// <summary>
    /// Create a new Capsule primitive.
    /// </summary>
    /// <param name="slab">Geometry of the capsule in world coordinates.</param>
    /// <param name="barHeight">Height of the messaging bar. Negative values are treated as zero.</param>
    public Capsule(SlabF slab, float barHeight = 0f)
    {
      if (slab.Bounds.IsEmpty)
        throw new ArgumentException(nameof(slab));
      Slab = slab;
      Bounds = slab.Bounds;
      // A negative bar height is clamped to zero, and DrawMessaging then draws nothing.
      BarHeight = Math.Max(0f, barHeight);
      if (Bounds.IsEmpty)
        throw new ArgumentException("Slab may not have empty bounds.");
      InputPlugCount = 0;
      OutputPlugCount = 0;
    }
    public static Capsule CreateFromOuter(Skinning.Shape shape, RectangleF outerBounds)
    {
      // The given bounds already include the wall, so they go into the slab unchanged along with
      // the shape's thickness, corners and bar height.
      return new Capsule(new SlabF(outerBounds, shape.Thickness, shape.Corners), shape.Bar);
    }
    public static Capsule CreateFromInner(Skinning.Shape shape, RectangleF innerBounds)
    {
      // The inner bounds leave out the bottom wall, so the height grows by the thickness while the
      // top stays fixed. For example, an inner size of 100×40 with thickness 4 gives a slab of
      // 100×44.
      innerBounds.Height += shape.Thickness;
      return new Capsule(new SlabF(innerBounds, shape.Thickness, shape.Corners), shape.Bar);
    }

    /// <summary>
    /// Bounds of the capsule in world coordinates.
    /// </summary>
    public RectangleF Bounds { get; }
    /// <summary>
    /// Geometry of the capsule in world coordinates. This geometry represents
    /// the outer edge of the capsule's wall at 100% opacity.
    /// </summary>
    public SlabF Slab { get; }

    /// <summary>
    /// Below a form fade of 1 the corner radii are scaled by the fade, so radius 6 at fade 0.5
    /// becomes 3. At full fade, or when every corner is already zero, the stored slab is returned
    /// as it is.
    /// </summary>
    private SlabF SlabFaded(Skinning.Skin skin)
    {
      var slab = Slab;
      if (skin.Fades.Form < 1f)
        if (!slab.Corners.AllZero)
          slab = slab.WithCorners(slab.Corners * skin.Fades.Form);
      return slab;
    }

    /// <summary>
    /// Gets a value indicating the height of the integrated messaging bar.
    /// </summary>
    public float BarHeight { get; }
    private void AddInputPlug(Plug plug)
    {
      // Ensures slot InputPlugCount exists before it is written; the count only rises after the
      // store succeeds.
      BumpArray(ref _inputs, InputPlugCount);
      _inputs[InputPlugCount] = plug;
      InputPlugCount++;
    }
    private void AddOutputPlug(Plug plug)
    {
      BumpArray(ref _outputs, OutputPlugCount);
      _outputs[OutputPlugCount] = plug;
      OutputPlugCount++;
    }
    /// <summary>
    /// On the first call the array is allocated with six slots. Later, threshold is the current
    /// count, so a length equal to it means the array is full and grows by six: adding a seventh
    /// plug to six resizes from 6 to 12.
    /// </summary>
    private void BumpArray(ref Plug[] array, int threshold)
    {
      if (array == null)
      {
        array = new Plug[6];
        return;
      }
      if (array.Length == threshold)
        Array.Resize(ref array, array.Length + 6);
    }

    public int InputPlugCount { get; private set; }
    public int OutputPlugCount { get; private set; }
    /// <summary>
    /// Only the upper bound is checked here; a negative index still throws IndexOutOfRangeException
    /// from the array access itself.
    /// </summary>
    public Plug InputPlug(int index)
    {
      if (index >= InputPlugCount)
        throw new IndexOutOfRangeException("Plug index must be strictly smaller than the InputPlugCount.");
      return _inputs[index];
    }
    public Plug OutputPlug(int index)
    {
      if (index >= OutputPlugCount)
        throw new IndexOutOfRangeException("Plug index must be strictly smaller than the OutputPlugCount.");
      return _outputs[index];
    }
    public bool HasInputPlugs => InputPlugCount > 0;
    public bool HasOutputPlugs => OutputPlugCount > 0;

    /// <summary>
    /// Creates and adds a new input plug to the capsule, using the capsule bounds to determine
    /// the required plug position.
    /// </summary>
    /// <param name="yPosition">World coordinate height of the plug's vertical position.</param>
    /// <param name="kind">Type of plug to create.</param>
    public void AddInputPlug(float yPosition, Skinning.GripKind kind)
    {
      // Input plugs sit on the left edge of the bounds at the given world height; the X position
      // is not taken from the caller.
      var plug = new Plug(new PointF(Bounds.Left, yPosition), PlugSide.Input, kind);
      AddInputPlug(plug);
    }
    public void AddOutputPlug(float yPosition, Skinning.GripKind kind)
    {
      // Output plugs mirror inputs on the right edge of the bounds.
      var plug = new Plug(new PointF(Bounds.Right, yPosition), PlugSide.Output, kind);
      AddOutputPlug(plug);
    }
    /// <summary>
    /// The plug keeps its own location. Any side other than Input is filed with the outputs.
    /// </summary>
    public void AddCustomPlug(Plug plug)
    {
      if (plug == null) throw new ArgumentNullException(nameof(plug));
      if (plug.Side == PlugSide.Input)
        AddInputPlug(plug);
      else
        AddOutputPlug(plug);
    }

    public bool HasInfoMessage { get; set; }
    public bool HasWarningMessage { get; set; }
    public bool HasErrorMessage { get; set; }
    /// <summary>
    /// Error is tested first, but all three flags only feed this combined check and the messaging
    /// brush.
    /// </summary>
    public bool HasAnyMessage => HasErrorMessage || HasWarningMessage || HasInfoMessage;

    #region drawing engine

    /// <summary>
    /// Draw the entire capsule using the provided graphics context.
    /// </summary>
    /// <param name="graphics">Graphics context to draw onto.</param>
    /// <param name="shade">Shade to use while drawing.</param>
    /// <param name="skin">Canvas skin to use while drawing.</param>
    public void Draw(Graphics graphics, Skinning.Shade shade, Skinning.Skin skin) => Draw(graphics, Parts.All, shade, skin);
    /// <summary>
    /// The parts are painted in a fixed sequence, so any later part covers whatever an earlier one
    /// drew where they overlap.
    /// </summary>
    public void Draw(Graphics graphics, Parts elements, Skinning.Shade shade, Skinning.Skin skin)
    {
      if (graphics == null)
        throw new ArgumentNullException(nameof(graphics));

      if (elements.HasFlag(Parts.Plugs))
        this.DrawGrips(graphics, skin);
      if (elements.HasFlag(Parts.Interior))
        this.DrawFaces(graphics, skin, shade);
      if (elements.HasFlag(Parts.Highlight))
        this.DrawGlint(graphics, shade);
      if (elements.HasFlag(Parts.Messaging))
        this.DrawMessaging(graphics, skin);
      if (elements.HasFlag(Parts.Overlay))
        this.DrawOverlay(graphics, skin, shade);
      if (elements.HasFlag(Parts.Edge))
        this.DrawEdges(graphics, skin, shade);
    }
    public void DrawGrips(Graphics graphics, Skinning.Skin skin)
    {
      // The grip fade scales both radii. A fade of zero or less skips every plug.
      float fade = skin.Fades.Grip;
      if (fade <= 0f)
        return;
      for (int i = 0; i < InputPlugCount; i++)
      {
        var plug = _inputs[i];
        var location = plug.Location;
        var style = skin.Grips[plug.Kind];
        // The outer ring is filled as a semicircle of radius inner plus outer, and the inner fill
        // is painted over it. For example, radii 3 and 2 at fade 0.5 give circles of 2.5 and 1.5.
        var ir = style.InnerRadius * fade;
        var or = style.OuterRadius * fade;
        if (or > 0f)
        {
          var circle = new CircleF(location, ir + or);
          // Inputs use the left half of the circle, so the grip points out from the left edge;
          // outputs below use the right half.
          graphics.FillLeftSemiCircle(style.Outer, circle);
        }
        if (ir > 0f)
        {
          var circle = new CircleF(location, ir);
          graphics.FillLeftSemiCircle(style.Inner, circle);
        }
      }
      for (int i = 0; i < OutputPlugCount; i++)
      {
        var plug = _outputs[i];
        var location = plug.Location;
        var style = skin.Grips[plug.Kind];
        var ir = style.InnerRadius * fade;
        var or = style.OuterRadius * fade;
        if (or > 0f)
        {
          var circle = new CircleF(location, ir + or);
          graphics.FillRightSemiCircle(style.Outer, circle);
        }
        if (ir > 0f)
        {
          var circle = new CircleF(location, ir);
          graphics.FillRightSemiCircle(style.Inner, circle);
        }
      }
    }
    public void DrawFaces(Graphics graphics, Skinning.Skin skin, Skinning.Shade shade)
    {
      var slab = SlabFaded(skin);

      // The side band is filled only when the slab has thickness. If both lower corners are zero,
      // a plain rectangle is enough instead of a path.
      if (slab.Thickness > 0f)
      {
        if (slab.Corners.LowerLeft.Equals(0f) && slab.Corners.LowerRight.Equals(0f))
          graphics.FillRectangle(shade.SlabBrush, slab.Side);
        else using (var path = slab.SidePath)
            graphics.FillPath(shade.SlabBrush, path);
      }

      // The apex is painted after the side band, so it covers the band where the two overlap.
      if (slab.Corners.AllZero)
        graphics.FillRectangle(shade.ApexBrush, slab.Apex);
      else using (var path = slab.ApexPath)
          graphics.FillPath(shade.ApexBrush, path);
    }
    public void DrawGlint(Graphics graphics, Skinning.Shade shade)
    {
      // Uses the unfaded slab. Walls thinner than one unit get no glint line.
      if (Slab.Thickness < 1f)
        return;
      if (shade.Glint.A.Equals(0f))
        return;
      // The line is inset by the lower corner radii. Bounds 10–110 with corners of 5 give a line
      // from 15 to 105, half a unit above the top of the wall band.
      var left = Slab.Bounds.Left + Slab.Corners.LowerLeft;
      var right = Slab.Bounds.Right - Slab.Corners.LowerRight;
      var y = Slab.Bounds.Bottom - Slab.Thickness - 0.5f;
      graphics.DrawFadingLine(shade.Glint, new PointF(left, y), new PointF(right, y), 1f);
    }
    public void DrawMessaging(Graphics graphics, Skinning.Skin skin)
    {
      if (BarHeight <= 0f)
        return;
      if (!HasAnyMessage)
        return;
      var slab = SlabFaded(skin);
      // If the slab cannot produce a bar, nothing is drawn. A null path means the bar is a plain
      // rectangle.
      if (!slab.MessageBar(BarHeight, out var path, out var rec))
        return;
      // The brush is chosen from all three message flags and anchored at the apex's top-left.
      using (var brush = skin.Messaging.GetBrush(HasInfoMessage, HasWarningMessage, HasErrorMessage, slab.Apex.TopLeft))
        if (path == null)
          graphics.FillRectangle(brush, rec);
        else
        {
          graphics.FillPath(brush, path);
          // The path comes from MessageBar and is released here once it has been filled.
          path.Dispose();
        }
    }
    public void DrawOverlay(Graphics graphics, Skinning.Skin skin, Skinning.Shade shade)
    {
      var overlay = shade.Overlay;
      if (!overlay.IsAssigned)
        return;
      // The overlay brush is anchored at the capsule's top-left, while the filled shape uses the
      // faded slab.
      using (var brush = overlay.CreateBrush(Bounds.TopLeft))
      {
        var slab = SlabFaded(skin);
        if (slab.Corners.AllZero)
          graphics.FillRectangle(brush, slab.Bounds);
        else
        {
          using (var path = slab.FormPath)
            graphics.FillPath(brush, path);
        }
      }
    }
    public void DrawEdges(Graphics graphics, Skinning.Skin skin, Skinning.Shade shade)
    {
      var slab = SlabFaded(skin);
      if (slab.Corners.AllZero)
      {
        // Square corners allow a plain rectangle outline; otherwise the faded form path is
        // stroked.
        graphics.DrawRectangle(shade.EdgePen, slab.Bounds);
      }
      else
        using (var path = slab.FormPath)
          graphics.DrawPath(shade.EdgePen, path);
    }
    #endregion
  }
}
