using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Description of a grip at the end of a wire: an inner colour, an outer colour and a radius.
  /// </summary>
  /// <remarks>
  /// Only the radius is stored; when reading data without a radius, the sum of the stored inner and
  /// outer radii is used instead.
  /// </remarks>
  public sealed class GripSkin : IStorable
  {
    private const string IoInnerKey = "inner";
    private const string IoOuterKey = "outer";
    private const string IoRadiusKey = "radius";
    private const string IoInnerRadiusKey = "innerRadius";
    private const string IoOuterRadiusKey = "outerRadius";

    /// <summary>
    /// Width of the outer ring for a grip of a given total <paramref name="radius"/>; never more than
    /// the radius itself and never less than zero.
    /// </summary>
    public static float RingWidth(float radius) => System.Math.Max(0.0f, System.Math.Min(radius, (radius + 2.0f) / 3.0f));

    public GripSkin(Color inner, Color outer, float radius)
    {
      Inner = inner;
      Outer = outer;
      // Radius is clipped to 0 to 100, so loaded or blended values beyond that are limited too.
      Radius = radius.Clip(0.0f, 100.0f);
    }

    public Color Inner { get; }
    public Color Outer { get; }
    public float Radius { get; }

    /// <summary>
    /// The radius less the width of the outer ring.
    /// </summary>
    public float InnerRadius => System.Math.Max(0.0f, Radius - RingWidth(Radius));

    /// <summary>
    /// The width of the outer ring.
    /// </summary>
    public float OuterRadius => RingWidth(Radius);

    #region Methods

    public GripSkin Fade(float factor) => factor.Equals(1.0f) ? this : new GripSkin(
      inner: Inner.WithA(Inner.A * factor),
      outer: Outer.WithA(Outer.A * factor),
      radius: Radius);

    public GripSkin Interpolate(GripSkin other, float factor)
    {
      if (factor.Equals(0.0f))
        return this;

      if (factor.Equals(1.0f))
        return other;

      float inv = 1.0f - factor;
      Color inner = Inner.MoveTo(other.Inner, factor);
      Color outer = Outer.MoveTo(other.Outer, factor);
      float radius = inv * Radius + factor * other.Radius;
      return new GripSkin(inner, outer, radius);
    }
    #endregion

    #region IO

    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor(IoInnerKey, Inner);
      writer.EtoColor(IoOuterKey, Outer);
      writer.Number32(IoRadiusKey, Radius);
    }

    public GripSkin(IReader reader) : this(
      inner: reader.EtoColor(IoInnerKey),
      outer: reader.EtoColor(IoOuterKey),
      radius: reader.HasItem(IoRadiusKey)
        ? reader.Number32(IoRadiusKey)
        : (reader.Number32(IoInnerRadiusKey) + reader.Number32(IoOuterRadiusKey)))
    {
    }
    #endregion
  }
}
