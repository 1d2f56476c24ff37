/*
 * Fill kinds for vector icons, turned into Eto brushes per context: flat colour, a linear gradient
 * between two dots, and a radial gradient around a centre. The Make overloads choose the kind from
 * their arguments, and the implicit conversions from Color and Kel go through Make. FlatFill
 * reuses brushes through a per-instance slot and a shared cache keyed by ARGB. The gradient fills
 * build a new brush on every ToBrush call from current point and colour values. Update passes a
 * state change on to every part of a fill.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon.Vector
{
  public abstract class Fill : IStateDependent
  {
    public abstract void Store(IWriter writer);
    public abstract Brush ToBrush(IconContext context);
    public abstract void Update(string name, double value);

    /// <summary>Make Fill from Color.</summary>
    public static implicit operator Fill(Color colour) { return Make(colour); }

    /// <summary>Create a flat, single colour Fill from Kel.</summary>
    public static implicit operator Fill(Kel colour) { return Make(colour); }

    /// <summary>Create a flat, single colour Fill from Color.</summary>
    public static Fill Make(Color colour)
    {
      // cache colors used 'raw'.
      Fill result;
      // The same Color returns the same Fill instance, so all of its uses share one FlatFill and
      // its Kel.
      if (_flatCache.TryGetValue(colour, out result)) return result;
      result = Make(Kel.Make(colour));
      _flatCache.Add(colour, result);
      return result;
    }

    public static Fill Make(Kel colour)
    {
      return new FlatFill(colour);
    }

    /// <summary>Create a linearly interpolated color fill between two points.</summary>
    public static Fill Make(Dot point0, Dot point1, Kel colour0, Kel colour1)
    {
      return new LinearFill(point0, point1, colour0, colour1);
    }

    /// <summary>Create a radial interpolated transparent color fill.</summary>
    public static Fill Make(Dot centre, Nem radius, Kel centreColour)
    {
      // A null edge colour makes RadialFill fade to a fully transparent copy of the centre colour.
      return Make(centre, radius, centreColour, null);
    }

    /// <summary>Create a radial interpolated color fill.</summary>
    public static Fill Make(Dot centre, Nem radius, Kel centreColour, Kel edgeColour)
    {
      return new RadialFill(centre, radius, centreColour, edgeColour);
    }

    protected Fill() { }

    /// <summary>
    /// Keyed by raw Color, with no size limit, unlike the brush cache.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<Color, Fill> _flatCache = new System.Collections.Generic.Dictionary<Color, Fill>();
  }

  /// <summary>
  /// Straight from a single source colour.
  /// </summary>
  [IoId("00000000-F1E3-4888-8C0F-38D27611F862")]
  sealed class FlatFill : Fill
  {
    /// <summary>
    /// The last brush and the colours it was made for, kept per instance.
    /// </summary>
    Brush _cachedBrush;
    Color _cachedBack;
    Color _cachedFore;

    /// <param name="colour">Colour used to flat fill.</param>
    public FlatFill(Kel colour) { Colour = colour ?? throw new ArgumentNullException(nameof(colour)); }

    public FlatFill(IReader reader)
    {
      Colour = reader.Storable<Kel>("Colour");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("Colour", Colour);
    }

    public Kel Colour { get; }

    public override Brush ToBrush(IconContext context)
    {
      var colour = this.Colour.Resolve(context);
      var brush = _cachedBrush;
      // The earlier brush is reused only when both the resolved colour and the background match
      // the last call.
      if (brush is null || _cachedFore != colour || _cachedBack != context.Background)
      {
        brush = CreateOrRetrieve(colour);
        _cachedBrush = brush; _cachedFore = colour; _cachedBack = context.Background;
      }
      return brush;
    }

    /// <summary>
    /// Shared by all FlatFill instances and keyed by ARGB alone.
    /// </summary>
    private static readonly Dictionary<int, Brush> _brushCache = new Dictionary<int, Brush>();

    private static Brush CreateOrRetrieve(Color colour)
    {
      var tag = colour.ToArgb();
      lock (_brushCache)
      {
        Brush result;
        if (_brushCache.TryGetValue(tag, out result)) return result;
        // Past 256 entries the cache is cleared in full before the new brush is added.
        if (_brushCache.Count > 256) _brushCache.Clear();
        result = new SolidBrush(colour);
        _brushCache.Add(tag, result);
        return result;
      }
    }

    public override void Update(string name, double value)
    {
      Colour.Update(name, value);
    }
  }

  /// <summary>
  /// Directed gradient across two points.
  /// </summary>
  [IoId("00000000-54D2-466E-8A38-669A90138997")]
  sealed class LinearFill : Fill
  {
    public LinearFill(Dot point0, Dot point1, Kel colour0, Kel colour1)
    {
      P0 = point0 ?? throw new ArgumentNullException(nameof(point0));
      P1 = point1 ?? throw new ArgumentNullException(nameof(point1));
      C0 = colour0 ?? throw new ArgumentNullException(nameof(colour0));
      C1 = colour1 ?? throw new ArgumentNullException(nameof(colour1));
    }

    public LinearFill(IReader reader)
    {
      P0 = reader.Storable<Dot>("P0");
      P1 = reader.Storable<Dot>("P1");
      C0 = reader.Storable<Kel>("C0");
      C1 = reader.Storable<Kel>("C1");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("P0", P0);
      writer.Storable("P1", P1);
      writer.Storable("C0", C0);
      writer.Storable("C1", C1);
    }

    public Dot P0 { get; }

    public Dot P1 { get; }

    public Kel C0 { get; }

    public Kel C1 { get; }

    public override Brush ToBrush(IconContext context)
    {
      // Points are transformed from the current Dot values, so the gradient follows updates.
      var p0 = context.Transform(P0.Value);
      var p1 = context.Transform(P1.Value);
      var c0 = C0.Resolve(context);
      var c1 = C1.Resolve(context);
      // Pad extends the end colours beyond P0 and P1.
      return new LinearGradientBrush(c0, c1, p0, p1) { Wrap = GradientWrapMode.Pad };
    }

    public override void Update(string name, double value)
    {
      C0.Update(name, value);
      C1.Update(name, value);

      P0.Update(name, value);
      P1.Update(name, value);
    }
  }

  [IoId("00000000-A97E-4662-8348-1771274B8A66")]
  sealed class RadialFill : Fill
  {
    public RadialFill(Dot centre, Nem radius, Kel colour0, Kel colour1)
    {
      P = centre ?? throw new ArgumentNullException(nameof(centre));
      R = radius ?? throw new ArgumentNullException(nameof(radius));
      C0 = colour0 ?? throw new ArgumentNullException(nameof(colour0));
      // C1 may be null; ToBrush and Update both handle that case.
      C1 = colour1;
    }

    public RadialFill(IReader reader)
    {
      P = reader.Storable<Dot>("P");
      R = reader.Storable<Nem>("R");
      C0 = reader.Storable<Kel>("C0");
      C1 = reader.Storable<Kel>("C1");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("P", P);
      writer.Storable("R", R);
      writer.Storable("C0", C0);
      writer.Storable("C1", C1);
    }

    public Kel C0 { get; }

    public Kel C1 { get; }

    public Dot P { get; }

    public Nem R { get; }

    public override Brush ToBrush(IconContext context)
    {
      // The radius is found by transforming a point R to the right of the centre and measuring its
      // distance, so scaling applies. For example, centre (10,10) and R 4 under a plain 2x scale
      // give c=(20,20), d=(28,20), r=8.
      var c = context.Transform(P.Value);
      var d = context.Transform(P.Value + new SizeF(R.Value,0));
      float r = c.Distance(d);
      var c0 = C0.Resolve(context);
      // With no edge colour, the gradient ends at the centre colour with alpha 0.
      var c1 = C1 is null ? c0.WithA(0) : C1.Resolve(context);
      return new RadialGradientBrush(c0, c1, c, c, new SizeF(r, r)) { Wrap = GradientWrapMode.Pad };
    }

    public override void Update(string name, double value)
    {
      P.Update(name, value);
      R.Update(name, value);
      C0.Update(name, value);
      // Guarded because C1 is optional.
      if (C1 is object) C1.Update(name, value);
    }
  }
}
