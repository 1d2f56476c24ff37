/*
 * Holds six fade intensities, one per aspect of an element, each clipped to zero to one by the
 * constructor. Fade and Interpolate either return an existing instance or build through that
 * constructor, so every instance stays in range. Fade scales all six by one factor, and
 * Interpolate blends two sets linearly. Instances are immutable, and equality compares the six
 * floats exactly.
 */
using System;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Describes the intensity of fading for the various aspects of an element. Every intensity is
  /// limited to the zero to one range.
  /// </summary>
  public sealed class Fades : IEquatable<Fades>
  {
    #region Statics

    /// <summary>
    /// Normal differs from Full only in Zuis, which is zero.
    /// </summary>
    public static readonly Fades Full = new Fades(1, 1, 1, 1, 1, 1);
    public static readonly Fades Empty = new Fades(0, 0, 0, 0, 0, 0);
    public static readonly Fades Normal = new Fades(1, 1, 1, 1, 1, 0);
    #endregion

    public Fades(float wire, float grip, float text, float icon, float form, float zuis)
    {
      Wire = wire.Clip(0.0f, 1.0f);
      Grip = grip.Clip(0.0f, 1.0f);
      Text = text.Clip(0.0f, 1.0f);
      Icon = icon.Clip(0.0f, 1.0f);
      Form = form.Clip(0.0f, 1.0f);
      Zuis = zuis.Clip(0.0f, 1.0f);
    }

    #region Properties

    public float Wire { get; }
    public float Grip { get; }
    public float Text { get; }
    public float Icon { get; }
    public float Form { get; }
    public float Zuis { get; }
    #endregion

    #region Methods

    public Fades Fade(float factor)
    {
      // Zero or negative factors return the shared Empty. Factors above one are not rejected; each
      // product is clipped instead, e.g. Wire 0.6 at factor 2 gives 1.2, which is stored as 1.
      if (factor <= 0.0f)
        return Empty;

      return new Fades(
        Wire * factor,
        Grip * factor,
        Text * factor,
        Icon * factor,
        Form * factor,
        Zuis * factor
        );
    }

    public Fades Interpolate(Fades other, float factor)
    {
      if (factor.Equals(0.0f))
        return this;
      if (factor.Equals(1.0f))
        return other;

      // Example: Wire 0.2 blended toward 1.0 at factor 0.25 gives 0.75 × 0.2 + 0.25 × 1.0 = 0.4.
      float inv = 1.0f - factor;
      return new Fades(
        inv * Wire + factor * other.Wire,
        inv * Grip + factor * other.Grip,
        inv * Text + factor * other.Text,
        inv * Icon + factor * other.Icon,
        inv * Form + factor * other.Form,
        inv * Zuis + factor * other.Zuis
        );
    }
    #endregion

    #region Overrides

    public override int GetHashCode() => String.Format("{0},{1},{2},{3},{4},{5}", Wire, Grip, Text, Icon, Form, Zuis).GetHashCode();

    public override bool Equals(object obj) => obj is Fades fs && Equals(fs);

    public bool Equals(Fades other) =>
      other is not null
      && Wire.Equals(other.Wire)
      && Grip.Equals(other.Grip)
      && Text.Equals(other.Text)
      && Icon.Equals(other.Icon)
      && Form.Equals(other.Form)
      && Zuis.Equals(other.Zuis);
    #endregion
  }
}
