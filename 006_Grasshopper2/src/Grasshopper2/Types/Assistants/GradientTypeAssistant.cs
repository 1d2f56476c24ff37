/*
 * Tells the host how to handle colour gradients: how to copy, compare, format, parse, bound,
 * transform and preview them. Format and Parse share one textual form, and Same and Sort compare
 * gradients through that form. BoundingBox and Transform both treat the gradient's apparent domain
 * as a segment on the world x-axis. The nested Proxy draws the preview strip.
 */
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;
using static Grasshopper2.UI.Icon.StandardIcons;
using Grasshopper2.UI.Numberline;
using Rhino.Geometry;
using static Grasshopper2.Prose;
using System;
using System.Collections.Generic;
using eto = global::Eto;

namespace Grasshopper2.Types.Assistants;

/// <summary>
/// Defines the behaviour of <see cref="Types.Colour.Gradient"/>.
/// </summary>
public sealed class GradientTypeAssistant : TypeAssistant<Gradient>
{
  /// <summary>
  /// Creates a new instance.
  /// </summary>
  public GradientTypeAssistant() : base("gradient") { }

  /// <inheritdoc/>
  public override IIcon Icon { get; } = StandardIcons.Parameters.Gradient;

  /// <inheritdoc/>
  public override Gradient Copy(Gradient instance) =>
    //As gradients are immutable, no need to copy.
    instance;

  /// <inheritdoc/>
  public override string DescribePrimary(Pear<Gradient> pear) =>
    pear.Item.ToString();

  /// <inheritdoc/>
  public override string? DescribeSecondary(Pear<Gradient> pear) =>
    pear.Item.Mapping.ToString();

  /// <inheritdoc/>
  public override string Format(Gradient instance)
  {
    // An identity mapping without automatic bounds adds nothing, so only the gradient itself is
    // written.
    if (instance.Mapping.IsIdentity && !instance.Mapping.HasAutomaticBounds)
      return instance.ToString();

    // Otherwise the mapping follows the gradient, separated by a space.
    return $"{instance} {instance.Mapping}";
  }

  /// <inheritdoc/>
  public override Result<Gradient> Parse(string constructor, string text, Pear<Gradient>? existing) =>
    Interpret.Gradient(Fragments.Create(text));

  /// <inheritdoc/>
  public override IEnumerable<string> Constructors
  {
    get
    {
      // Either of these names can introduce gradient text for Parse.
      yield return "grad";
      yield return "gradient";
    }
  }

  /// <inheritdoc/>
  public override bool Same(Gradient? a, Gradient? b)
  {
    if (ReferenceEquals(a, b)) return true;
    if (a is null || b is null) return false;
    // Gradients count as the same whenever their formatted text matches exactly, mapping included,
    // even when they are different objects.
    return string.Equals(Format(a), Format(b), StringComparison.Ordinal);
  }

  /// <inheritdoc/>
  public override int Sort(Gradient? a, Gradient? b)
  {
    if (ReferenceEquals(a, b)) return 0;
    if (a is null) return -1;
    if (b is null) return +1;
    // An ordinal comparison of the formatted text gives a stable order; a null sorts before any
    // gradient.
    return string.CompareOrdinal(Format(a), Format(b));
  }

  /// <inheritdoc/>
  public override Text Text(Gradient instance) => "gradient:" + instance;

  /// <inheritdoc/>
  public override IValueDisplay Show(Pear<Gradient>? pair) =>
    pair is null ? base.Show(pair) : new Proxy(pair.Item);

  /// <inheritdoc/>
  public override BoundingBox BoundingBox(Gradient instance)
  {
    var (min, max) = instance.ApparentDomain;

    // The apparent domain may run backwards, so its ends are ordered before they become a flat box
    // on the x-axis.
    return new(Math.Min(min, max), 0, 0, Math.Max(min, max), 0, 0);
  }

  /// <inheritdoc/>
  public override object Transform(Gradient instance, Transform matrix)
  {
    var (min, max) = instance.ApparentDomain;

    var a = new Point3d(min, 0, 0);
    var b = new Point3d(max, 0, 0);

    a.Transform(matrix);
    b.Transform(matrix);

    // Only the x-coordinates of the moved endpoints are kept. For example, a shift of 5 along x
    // remaps the domain (0,1) to (5,6), and a mirror in x reverses it.
    return instance.Remap(a.X, b.X);
  }

  private sealed class Proxy : IValueDisplay
  {
    public Proxy(Gradient value)
    {
      Value = value;

      var (v0, v1) = value.ApparentDomain;

      // The padding is 5% of the domain width on each side. For example, the domain (0,10) gives
      // dt = 0.5, so the strip shows -0.5 to 10.5. A zero-width domain gets no padding, and T0
      // then equals T1.
      double dt = 0.05 * Math.Abs(v1 - v0);

      T0 = Math.Min(v0, v1) - dt;
      T1 = Math.Max(v0, v1) + dt;
    }

    private Gradient Value { get; }
    private double T0 { get; }
    private double T1 { get; }

    public DisplayHeight Height => DisplayHeight.Lean;

    public void Draw(Context context, eto.Drawing.Font font, eto.Drawing.Color background, ValueDisplayFrame frame)
    {
      if (Value is null)
      {
        context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.8f), "invalid gradient");
        return;
      }

      // The gradient fills the whole outer frame over the padded span, and the ticks are then laid
      // over it.
      Value.Draw(context.Graphics, frame.Outer, T0, T1);

      var properties = UI.Numberline.Properties.Default;

      // Ticks and labels both go above the number line.
      properties = properties.WithTickShape(TickShape.Above);
      properties = properties.WithLabelPlace(LabelPlace.Above);

      TickLayout
        .Create(frame.Outer, (decimal)T0, (decimal)T1, properties)
        .Draw(context.Graphics, null, Override, Override);
    }

    /// <summary>
    /// Each tick is coloured in contrast with the gradient colour at its own position, so it stays
    /// visible over the strip. This method serves as both colour callbacks.
    /// </summary>
    private eto.Drawing.Color Override(decimal t) =>
      Value.ColourAt((double)t).Contrast(0.8f);
  }
}
