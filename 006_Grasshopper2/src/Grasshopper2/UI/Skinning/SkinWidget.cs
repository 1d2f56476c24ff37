using Eto.Drawing;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// One handle of the skin editor: the property it edits, the value in effect and the data needed
  /// to draw it.
  /// <para>
  /// A widget is placed either relative to an anchor in the content, or by absolute position in the
  /// control. Both produce the same kind of object.
  /// </para>
  /// </summary>
  internal sealed class SkinWidget
  {
    /// <summary>
    /// Default side length of a handle.
    /// </summary>
    public const float Size = 16.0f;

    public float Width { get; set; } = 16.0f;

    /// <summary>
    /// Content anchored: the centre follows the anchor, so the handle moves with the content.
    /// </summary>
    public SkinWidget(PropertyId id, PointF anchor, SizeF offset)
    {
      Id = id;
      Anchor = anchor;
      Offset = offset;
      IsAnchoredToContent = true;
    }

    /// <summary>
    /// Control anchored: the location is stored in Offset and Anchor stays at its default.
    /// </summary>
    public SkinWidget(PropertyId id, PointF controlLocation)
    {
      Id = id;
      Offset = new SizeF(controlLocation.X, controlLocation.Y);
      IsAnchoredToContent = false;
    }

    /// <summary>
    /// The property this handle edits.
    /// </summary>
    public PropertyId Id { get; }

    /// <summary>
    /// The anchor of a content anchored widget; <see cref="PointF.Empty"/> for a control anchored one.
    /// </summary>
    public PointF Anchor { get; }

    /// <summary>
    /// The anchor relative position of a content anchored widget; the absolute centre of a control
    /// anchored one.
    /// </summary>
    public SizeF Offset { get; set; }

    /// <summary>
    /// Chooses how Centre reads Offset; fixed at construction.
    /// </summary>
    public bool IsAnchoredToContent { get; }

    /// <summary>
    /// The value currently in effect.
    /// </summary>
    public SkinValue Value { get; set; }

    /// <summary>
    /// Whether the in-effect value comes from somewhere else.
    /// </summary>
    public bool IsInherited { get; set; }

    /// <summary>
    /// The word or symbol describing the property.
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// The colours offered for this handle.
    /// </summary>
    public Color[] Swatches { get; set; }

    /// <summary>
    /// Dash pattern used when drawing this handle.
    /// </summary>
    public float[] Dash { get; set; }

    /// <summary>
    /// Location and size of the handle.
    /// </summary>
    public RectangleF Box { get; set; }

    /// <summary>
    /// Resolves the centre of the handle for a specific control; the <paramref name="anchorInControl"/>
    /// is only consulted for content anchored widgets.
    /// </summary>
    public PointF Centre(PointF anchorInControl)
    {
      // A control anchored widget ignores the argument and keeps its stored absolute centre.
      if (!IsAnchoredToContent)
      {
        return new PointF(Offset.Width, Offset.Height);
      }

      return new PointF(anchorInControl.X + Offset.Width, anchorInControl.Y + Offset.Height);
    }
  }
}
