using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Primitives
{
  /// <summary>
  /// A capsule is a concrete visual embodiement of a <see cref="Slab"/>
  /// on the <see cref="Grasshopper2.UI.Flex.Canvas"/>. A <see cref="Capsule"/> has input and
  /// output <see cref="Plug"/>s. Many of the classes that cooperate with the
  /// <see cref="Grasshopper2.UI.Flex.Canvas"/>, such as <see cref="Blueprint"/>, produce
  /// <see cref="Capsule"/> outputs since they contain all the information
  /// needed on how to draw things.
  /// </summary>
  public sealed class Capsule
  {
    private Plug[] _inputs;
    private Plug[] _outputs;

    /// <summary>
    /// Initialize a new <see cref="Capsule"/>.
    /// </summary>
    /// <param name="slab">The geometrically underlying shape.</param>
    /// <param name="barHeight">The height of the messaging bar.</param>
    /// <exception cref="ArgumentException">Thrown when slab is invalid.</exception>
    public Capsule(SlabF slab, float barHeight = 0f)
    {
      if (slab.Bounds.IsEmpty)
        throw new ArgumentException(nameof(slab));

      Slab = slab;
      Bounds = slab.Bounds;
      // A negative bar height is clamped to zero, which makes DrawMessaging skip the bar entirely.
      BarHeight = Math.Max(0f, barHeight);

      // Bounds is copied from the slab, so this second check cannot fire once the first has
      // passed.
      if (Bounds.IsEmpty)
        throw new ArgumentException("Slab may not have empty bounds.");

      // Both plug arrays stay null until the first plug of that side is added; BumpArray allocates
      // them lazily.
      InputPlugCount = 0;
      OutputPlugCount = 0;
    }

    /// <summary>
    /// Create a new <see cref="Capsule"/> from an outer controll form.
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="outerBounds"></param>
    /// <returns></returns>
    public static Capsule CreateFromOuter(Shape shape, RectangleF outerBounds)
    {
      return new Capsule(
        new SlabF(outerBounds, shape.Thickness, shape.Corners),
        shape.Bar);
    }

    /// <summary>
    /// Create a new <see cref="Capsule"/> from an inner face of a
    /// <see cref="Flex.IFlexControl"/>.
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="innerBounds"></param>
    /// <returns></returns>
    public static Capsule CreateFromInner(Shape shape, RectangleF innerBounds)
    {
      // The inner face excludes the slab's side thickness, so the height grows by it to get the
      // full outer form.
      innerBounds.Height += shape.Thickness;

      return new Capsule(
        new SlabF(innerBounds, shape.Thickness, shape.Corners),
        shape.Bar);
    }

    /// <summary>
    /// <para>Gets the actual outer form of the <see cref="Capsule"/>.</para>
    /// <para>Parts belonging the<see cref="Capsule"/> can be housed
    /// outside of this.<see cref="Bounds"/>.</para>
    /// </summary>
    public RectangleF Bounds { get; }

    /// <summary>
    /// Gets the actual underlying slab of the <see cref="Capsule"/>.
    /// </summary>
    public SlabF Slab { get; }
    /// <summary>
    /// Corner radii shrink in proportion to the skin's form fade, so a Form of 0.5 halves every
    /// radius. At Form 1 or above, or with square corners, the slab comes back unchanged.
    /// </summary>
    private SlabF SlabFaded(Skin skin)
    {
      var slab = Slab;
      if (skin.Fades.Form < 1)
        if (!slab.Corners.AllZero)
          slab = slab.WithCorners(slab.Corners * skin.Fades.Form);

      return slab;
    }

    /// <summary>
    /// The height of the message bar.
    /// </summary>
    public float BarHeight { get; }

    #region Plugs

    /// <summary>
    /// The count is read before it is bumped, so the new plug always lands in the first free slot.
    /// </summary>
    private void AddInputPlug(Plug plug)
    {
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
    /// Grows in steps of six: the first plug allocates 6 slots, and the seventh grows the array to
    /// 12. Slots at or beyond the count stay null.
    /// </summary>
    private void BumpArray(ref Plug[] array, int threshold)
    {
      if (array == null)
      {
        array = new Plug[6];
      }
      else if (array.Length == threshold)
      {
        Array.Resize(ref array, array.Length + 6);
      }
    }

    /// <summary>
    /// Gets the number of input Plugs managed by this <see cref="Capsule"/>.
    /// </summary>
    public int InputPlugCount { get; private set; }

    /// <summary>
    /// Gets the number of output Plugs managed by this <see cref="Capsule"/>.
    /// </summary>
    public int OutputPlugCount { get; private set; }

    /// <summary>
    /// Retrieve an input <see cref="Plug"/> by its index.
    /// </summary>
    /// <param name="index">
    /// The index of the <see cref="Plug"/> object that is going to be retrieved.
    /// This value must be strictly less than <see cref="InputPlugCount"/>.
    /// </param>
    /// <returns>An input <see cref="Plug"/>.</returns>
    /// <exception cref="IndexOutOfRangeException">Thrown if index is out of bounds.</exception>
    public Plug InputPlug(int index)
    {
      // Only the upper bound is checked; a negative index fails through the array access itself.
      if (index >= InputPlugCount)
        throw new System.IndexOutOfRangeException(
          "Plug index must be strictly smaller than the InputPlugCount.");

      return _inputs[index];
    }

    /// <summary>
    /// Retrieve an output <see cref="Plug"/> by its index.
    /// </summary>
    /// <param name="index">
    /// The index of the <see cref="Plug"/> object that is
    /// going to be retrieved. This value must be strictly less
    /// than <see cref="OutputPlugCount"/>.
    /// </param>
    /// <returns>An output <see cref="Plug"/>.</returns>
    /// <exception cref="IndexOutOfRangeException">Thrown if index is out of bounds.</exception>
    public Plug OutputPlug(int index)
    {
      if (index >= OutputPlugCount)
        throw new System.IndexOutOfRangeException(
          "Plug index must be strictly smaller than the OutputPlugCount.");

      return _outputs[index];
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="Capsule"/> has
    /// input <see cref="Plug"/>s.
    /// </summary>
    public bool HasInputPlugs => InputPlugCount > 0;

    /// <summary>
    /// Gets a value indicating whether this <see cref="Capsule"/> has
    /// output <see cref="Plug"/>s.
    /// </summary>
    public bool HasOutputPlugs => OutputPlugCount > 0;

    /// <summary>
    /// Add an input <see cref="Plug"/> to this <see cref="Capsule"/>.
    /// </summary>
    /// <param name="yPosition">The Y position of the plug.</param>
    /// <param name="kind">The kind of plug.</param>
    public void AddInputPlug(float yPosition,
      GripKind kind = GripKind.Normal)
    {
      // Input plugs always sit on the left edge of the bounds and output plugs on the right, so
      // only the Y position is supplied.
      var plug = new Plug(
        new global::Eto.Drawing.PointF(Bounds.Left, yPosition),
        PlugSide.Input,
        kind);

      AddInputPlug(plug);
    }

    /// <summary>
    /// Add an output <see cref="Plug"/> to this <see cref="Capsule"/>.
    /// </summary>
    /// <param name="yPosition">The Y position of the plug.</param>
    /// <param name="kind">The kind of plug.</param>
    public void AddOutputPlug(float yPosition,
      GripKind kind = GripKind.Normal)
    {
      var plug = new Plug(
        new global::Eto.Drawing.PointF(Bounds.Right, yPosition),
        PlugSide.Output,
        kind);

      AddOutputPlug(plug);
    }

    /// <summary>
    /// Adds a custom-placed <see cref="Plug"/>.
    /// </summary>
    /// <param name="plug">The custom plug.</param>
    /// <exception cref="ArgumentNullException">Thrown if plug is <c>null</c>.</exception>
    public void AddCustomPlug(Plug plug)
    {
      if (plug == null)
        throw new ArgumentNullException(nameof(plug));

      // Any side other than Input is stored as an output plug.
      if (plug.Side == PlugSide.Input)
        AddInputPlug(plug);
      else
        AddOutputPlug(plug);
    }

    #endregion

    #region Messaging

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Capsule"/> should
    /// draw a yellow information bar.
    /// </summary>
    public bool HasInfoMessage { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Capsule"/> should
    /// draw an orange warning bar.
    /// </summary>
    public bool HasWarningMessage { get; set; }

    /// <summary>
    ///  Gets or sets a value indicating whether this <see cref="Capsule"/> should
    /// draw a red error bar.
    /// </summary>
    public bool HasErrorMessage { get; set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="Capsule"/> should
    /// paint a message bar.
    /// </summary>
    public bool HasAnyMessage => HasErrorMessage || HasWarningMessage || HasInfoMessage;

    #endregion

    #region Drawing

    public void Draw(Graphics graphics, Shade shade, Grasshopper2.UI.Skinning.Skin skin)
    {
      Draw(graphics, Parts.All, shade, skin);
    }

    /// <summary>
    /// Parts are painted in this order, so later parts cover earlier ones: grips first, under the
    /// faces, then messaging, overlay, and edges on top.
    /// </summary>
    public void Draw(Graphics graphics, Parts elements, Shade shade, Skin skin)
    {
      // Only graphics is checked; a null skin or shade fails in the first drawing call that reads
      // it.
      if (graphics is null)
        throw new ArgumentNullException(nameof(graphics));

      if (elements.HasFlag(Parts.Plugs))
        DrawGrips(graphics, skin);

      if (elements.HasFlag(Parts.Interior))
        DrawFaces(graphics, skin, shade);

      if (elements.HasFlag(Parts.Messaging))
        DrawMessaging(graphics,skin);

      if (elements.HasFlag(Parts.Overlay))
        DrawOverlay(graphics, skin, shade);

      if (elements.HasFlag(Parts.Edge))
        DrawEdges(graphics, skin, shade);
    }

    /// <summary>
    /// Draws the <see cref="Capsule"/>'s grips.
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="skin"></param>
    public void DrawGrips(Graphics graphics, Skin skin)
    {
      var fade = skin.Fades.Grip;
      // A fade of zero or less hides every grip. Otherwise both radii are scaled by it, so a fade
      // of 0.5 halves the grip size.
      if (fade <= 0f)
        return;

      for (var i = 0; i < InputPlugCount; i++)
      {
        var plug = _inputs[i];
        var location = plug.Location;
        var gripSkin = skin.Grips[plug.Kind];

        var inR = gripSkin.InnerRadius * fade;
        var outR = gripSkin.OuterRadius * fade;

        // The outer ring is drawn at the summed radius before the inner disc, so the inner colour
        // covers its centre. With InnerRadius 3 and OuterRadius 2, the outer ring spans radius 5.
        if (outR > 0f)
        {
          var circle = new CircleF(location, inR + outR);
          graphics.FillLeftSemiCircle(gripSkin.Outer, circle);
        }

        if (inR > 0f)
        {
          var circle = new CircleF(location, inR);
          graphics.FillLeftSemiCircle(gripSkin.Inner, circle);
        }
      }

      for (var i = 0; i < OutputPlugCount; i++)
      {
        var plug = _outputs[i];
        var location = plug.Location;
        var gripSkin = skin.Grips[plug.Kind];

        var inR = gripSkin.InnerRadius * fade;
        var outR = gripSkin.OuterRadius * fade;

        if (outR > 0f)
        {
          var circle = new CircleF(location, inR + outR);
          graphics.FillRightSemiCircle(gripSkin.Outer, circle);
        }

        if (inR > 0f)
        {
          var circle = new CircleF(location, inR);
          graphics.FillRightSemiCircle(gripSkin.Inner, circle);
        }
      }
    }

    /// <summary>
    /// Draws the <see cref="Capsule"/>'s main faces.
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="skin"></param>
    /// <param name="shade"></param>
    public void DrawFaces(Graphics graphics, Skin skin, Shade shade)
    {
      var slab = SlabFaded(skin);

      if (slab.Thickness > 0f)
      {
        // The side face can be a plain rectangle only when both lower corners are square; the
        // upper corners don't affect it.
        if (slab.Corners.LowerLeft.Equals(0f) && slab.Corners.LowerRight.Equals(0f))
        {
          graphics.FillRectangle(shade.SlabBrush, slab.Side); // square
        }
        else
        {
          using (var path = slab.SidePath) // pretty
            graphics.FillPath(shade.SlabBrush, path);
        }
      }

      if (slab.Corners.AllZero)
        graphics.FillRectangle(shade.ApexBrush, slab.Apex);
      else
        using (var path = slab.ApexPath)
          graphics.FillPath(shade.ApexBrush, path);
    }

    /// <summary>
    /// Draw the available <see cref="Capsule"/> messages.
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="skin"></param>
    public void DrawMessaging(Graphics graphics, Skin skin)
    {
      if (BarHeight <= 0f || !HasAnyMessage)
        return;

      var slab = SlabFaded(skin);

      // Returns early when the slab yields no bar. A null path means the bar is a plain rectangle.
      if (!slab.MessageBar(BarHeight, out var messagePath, out var rectangle))
        return;

      var brush = skin.Messaging.GetBrush(HasInfoMessage, HasWarningMessage, HasErrorMessage, slab.Apex.TopLeft);

      try
      {
        if (messagePath is null)
        {
          graphics.FillRectangle(brush, rectangle); // rectangles are cheaper than paths
        }
        else
        {
          graphics.FillPath(brush, messagePath);

          messagePath.Dispose();
        }
      }
      finally
      {
        // The brush is created per call, so it is disposed here even if filling fails.
        brush?.Dispose();
      }
    }

    /// <summary>
    /// Draw the overlay fill, if one is assigned.
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="skin"></param>
    /// <param name="shade"></param>
    public void DrawOverlay(Graphics graphics, Skin skin, Shade shade)
    {
      var fill = shade.Overlay;

      if (!fill.IsAssigned)
        return;

      fill = shade.Overlay;
      // The brush is anchored to the capsule's top-left corner, so gradient or texture fills line
      // up with the shape.
      var brush = fill.CreateBrush(Bounds.TopLeft);

      try
      {
        var slab = SlabFaded(skin);
        if (slab.Corners.AllZero)
          graphics.FillRectangle(brush, slab.Bounds);
        else
          using (var path = slab.FormPath)
            graphics.FillPath(brush, path);
      }
      finally
      {
        brush?.Dispose();
      }
    }

    /// <summary>
    /// Draw edge.
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="skin"></param>
    /// <param name="shade"></param>
    public void DrawEdges(Graphics graphics, Skin skin, Shade shade)
    {
      var slab = SlabFaded(skin);

      // A pen-drawn rectangle matches the form path whenever every corner radius is zero.
      if (slab.Corners.AllZero)
        graphics.DrawRectangle(shade.EdgePen, slab.Bounds); // square is cheaper
      else
        using (var path = slab.FormPath)
          graphics.DrawPath(shade.EdgePen, path);
    }

    #endregion



  }
}
