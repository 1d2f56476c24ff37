/*
 * Holds six opacity factors, one per drawing layer named by its property, each clipped to 0..1,
 * and lets them be scaled or blended as immutable values. Full, Empty and Normal are shared
 * presets; Normal differs from Full only in Zuis being 0.
 */
using System;

using Grasshopper.Extensions;

namespace Grasshopper.UI.Skinning
{
  public sealed class Fades : IEquatable<Fades>
  {
    public static readonly Fades Full = new Fades(1, 1, 1, 1, 1, 1);
    public static readonly Fades Empty = new Fades(0, 0, 0, 0, 0, 0);
    public static readonly Fades Normal = new Fades(1, 1, 1, 1, 1, 0);

    public Fades(float wire, float grip, float text, float icon, float form, float zuis)
    {
      Wire = wire.Clip(0.0f, 1.0f);
      Grip = grip.Clip(0.0f, 1.0f);
      Text = text.Clip(0.0f, 1.0f);
      Icon = icon.Clip(0.0f, 1.0f);
      Form = form.Clip(0.0f, 1.0f);
      Zuis = zuis.Clip(0.0f, 1.0f);
    }

    public float Wire { get; }

    public float Grip { get; }

    public float Text { get; }

    public float Icon { get; }

    public float Form { get; }

    public float Zuis { get; }

    public Fades Fade(float factor)
    {
      // A zero or negative factor returns the shared Empty preset. Factors above 1 scale up, but
      // the constructor clips each result back to 1.
      if (factor <= 0.0f)
        return Empty;

      return new Fades(
        Wire * factor,
        Grip * factor,
        Text * factor,
        Icon * factor,
        Form * factor,
        Zuis * factor);
    }

    public Fades Interpolate(Fades other, float factor)
    {
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      var fb = 1.0f - factor;

      // Each channel is blended linearly; 0.2 to 1.0 at factor 0.5 gives 0.6.
      return new Fades(
        fb * Wire + factor * other.Wire,
        fb * Grip + factor * other.Grip,
        fb * Text + factor * other.Text,
        fb * Icon + factor * other.Icon,
        fb * Form + factor * other.Form,
        fb * Zuis + factor * other.Zuis);
    }

    /// <summary>
    /// The hash comes from the text of the six values joined by commas.
    /// </summary>
    public override int GetHashCode() => string.Format("{0},{1},{2},{3},{4},{5}", Wire, Grip, Text, Icon, Form, Zuis).GetHashCode();

    public override bool Equals(object obj) => (obj is Fades other) && Equals(other);

    /// <summary>
    /// Channels are compared in order with exact float equality, so two nearly equal blends count
    /// as different.
    /// </summary>
    public bool Equals(Fades other)
    {
      if (other is null) return false;
      if (!Wire.Equals(other.Wire)) return false;
      if (!Grip.Equals(other.Grip)) return false;
      if (!Text.Equals(other.Text)) return false;
      if (!Icon.Equals(other.Icon)) return false;
      if (!Form.Equals(other.Form)) return false;
      return Zuis.Equals(other.Zuis);
    }
  }
}
