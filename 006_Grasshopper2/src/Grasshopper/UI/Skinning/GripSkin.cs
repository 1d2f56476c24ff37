/*
 * Describes a grip as an inner and an outer colour with matching radii, and supports fading,
 * blending and storage as an immutable value. Radii are clipped to 0..100 in the constructor,
 * which the reader constructor also passes through; colours are kept as given.
 */
using System;

using Eto.Drawing;

using Grasshopper.Extensions;

using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  public sealed class GripSkin : IStorable
  {
    private const string IoInnerKey = "inner";
    private const string IoOuterKey = "outer";
    private const string IoInnerRadiusKey = "innerRadius";
    private const string IoOuterRadiusKey = "outerRadius";

    public GripSkin(Color inner, Color outer, float innerRadius, float outerRadius)
    {
      Inner = inner;
      Outer = outer;
      InnerRadius = innerRadius.Clip(0.0f, 100.0f);
      OuterRadius = outerRadius.Clip(0.0f, 100.0f);
    }

    public Color Inner { get; }

    public Color Outer { get; }

    public float InnerRadius { get; }

    public float OuterRadius { get; }

    public GripSkin Fade(float factor)
    {
      // Factor 1 returns this instance; otherwise only the colours' alpha is scaled and the radii
      // stay.
      if (factor.Equals(1.0f))
        return this;

      return new GripSkin(
        inner: Inner.WithA(Inner.A * factor),
        outer: Outer.WithA(Outer.A * factor),
        innerRadius: InnerRadius,
        outerRadius: OuterRadius);
    }

    public GripSkin Interpolate(GripSkin other, float factor)
    {
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      // Radii blend linearly; inner radius 2 to 6 at factor 0.25 gives 0.75·2 + 0.25·6 = 3.
      var fb = 1.0f - factor;

      return new GripSkin(
        Inner.MoveTo(other.Inner, factor),
        Outer.MoveTo(other.Outer, factor),
        fb * InnerRadius + factor * other.InnerRadius,
        fb * OuterRadius + factor * other.OuterRadius);
    }

    /// <summary>
    /// Implemented explicitly, so it is reachable only through the IStorable interface.
    /// </summary>
    void IStorable.Store(IWriter writer)
    {

      writer.EtoColor(IoInnerKey, Inner);
      writer.EtoColor(IoOuterKey, Outer);
      writer.Number32(IoInnerRadiusKey, InnerRadius);
      writer.Number32(IoOuterRadiusKey, OuterRadius);
    }

    public GripSkin(IReader reader)
      : this(
        reader.EtoColor(IoInnerKey),
        reader.EtoColor(IoOuterKey),
        reader.Number32(IoInnerRadiusKey),
        reader.Number32(IoOuterRadiusKey))
    {
    }
  }
}
