/*
 * Brushes for filling icon shapes. Fill.Make picks a flat, linear-gradient or radial-gradient
 * variant, and each turns its Kel colours, Dot points and Nem radius into an Eto Brush for a given
 * IconContext. Update(name, value) forwards a state change to every input so that later ToBrush
 * calls see the new values. The flat variant reuses brushes through a check against its last
 * result, backed by a shared keyed cache, while the gradient variants build a new brush on every
 * call. Constructor emits C# text that makes the fill again through Fill.Make.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  public abstract class Fill : IStateDependent, IStorable
  {
    protected Fill() { }

    public static implicit operator Fill(Color colour) => Make(colour);
    public static implicit operator Fill(Kel colour) => Make(colour);

    /// <summary>
    /// Holds one Fill per Color, so Make(Color) returns the same FlatFill object each time it is
    /// given an equal colour.
    /// </summary>
    static readonly Dictionary<Color, Fill> _flatCache = new();

    public static Fill Make(Color colour)
    {
      if (_flatCache.TryGetValue(colour, out var val)) return val;

      val = Make(Kel.Make(colour));
      _flatCache.Add(colour, val);

      return val;
    }

    public static Fill Make(Kel colour) => new FlatFill(colour);

    public static Fill Make(Dot point0, Dot point1, Kel colour0, Kel colour1)
      => new LinearFill(point0, point1, colour0, colour1);

    /// <summary>
    /// The three-argument radial form passes a null edge colour, which RadialFill turns into the
    /// centre colour made fully transparent.
    /// </summary>
    public static Fill Make(Dot centre, Nem radius, Kel centreColour)
      => Make(centre, radius, centreColour, null);

    public static Fill Make(Dot centre, Nem radius, Kel centreColour, Kel edgeColour)
      => new RadialFill(centre, radius, centreColour, edgeColour);

    public abstract void Store(IWriter writer);
    public abstract string Constructor { get; }
    public abstract Brush ToBrush(IconContext context);

    public abstract void Update(string name, double value);
  }

  [IoId("00000000-f1e3-4888-8c0f-38d27611f862")]
  sealed class FlatFill : Fill
  {
    static readonly Dictionary<int, Brush> _brushCache = new();
    Brush? _cachedBrush;
    Color _cachedBack;
    Color _cachedFore;

    public FlatFill(Kel colour) => this.Colour = colour ?? throw new System.ArgumentNullException(nameof(colour));

    public FlatFill(IReader reader) => this.Colour = reader.Storable<Kel>(nameof(this.Colour));

    public override void Store(IWriter writer) => writer.Storable(nameof(Colour), this.Colour);

    public Kel Colour { get; }

    /// <summary>
    /// The brush is looked up again only when there is none yet or when the resolved colour or the
    /// background differs from the last call. The colour is resolved on every call, so the Kel
    /// decides what context changes matter.
    /// </summary>
    public override Brush ToBrush(IconContext context)
    {
      var colour = this.Colour.Resolve(context);

      var brush = this._cachedBrush;
      if (brush is null || this._cachedFore != colour || this._cachedBack != context.Background)
      {
        brush = CreateOrRetrieve(colour);
        this._cachedBrush = brush;
        this._cachedFore = colour;
        this._cachedBack = context.Background;
      }

      return brush;
    }

    /// <summary>
    /// Keyed on the ARGB value, so equal colours share one SolidBrush. Once the cache holds more
    /// than 256 entries it is emptied entirely before the new brush is added.
    /// </summary>
    static Brush CreateOrRetrieve(Color colour)
    {
      var key = colour.ToArgb();

      lock (_brushCache)
      {
        if (_brushCache.TryGetValue(key, out var val)) return val;

        if (_brushCache.Count > 256) 
          _brushCache.Clear();
        
        val = new SolidBrush(colour);
        _brushCache.Add(key, val);
        
        return val;
      }
    }

    public override string Constructor => this.Colour.Constructor;

    public override void Update(string name, double value)
      => this.Colour.Update(name, value);
  }

  [IoId("00000000-54d2-466e-8a38-669a90138997")]
  sealed class LinearFill : Fill
  {
    public LinearFill(Dot point0, Dot point1, Kel colour0, Kel colour1)
    {
      this.P0 = point0 ?? throw new System.ArgumentNullException(nameof(point0));
      this.P1 = point1 ?? throw new System.ArgumentNullException(nameof(point1));
      this.C0 = colour0 ?? throw new System.ArgumentNullException(nameof(colour0));
      this.C1 = colour1 ?? throw new System.ArgumentNullException(nameof(colour1));
    }

    public LinearFill(IReader reader)
    {
      this.P0 = reader.Storable<Dot>(nameof(this.P0));
      this.P1 = reader.Storable<Dot>(nameof(this.P1));
      this.C0 = reader.Storable<Kel>(nameof(this.C0));
      this.C1 = reader.Storable<Kel>(nameof(this.C1));
    }

    public override void Store(IWriter writer)
    {
      writer.Storable(nameof(this.P0), this.P0);
      writer.Storable(nameof(this.P1), this.P1);
      writer.Storable(nameof(this.C0), this.C0);
      writer.Storable(nameof(this.C1), this.C1);
    }

    public Dot P0 { get; }

    public Dot P1 { get; }

    public Kel C0 { get; }

    public Kel C1 { get; }

    /// <summary>
    /// Both end points go through context.Transform, and NoWrap stops the gradient from repeating
    /// beyond the segment from p0 to p1.
    /// </summary>
    public override Brush ToBrush(IconContext context)
    {
      var p0 = context.Transform(this.P0);
      var p1 = context.Transform(this.P1);

      var colour0 = this.C0.Resolve(context);
      var colour1 = this.C1.Resolve(context);

      return new LinearGradientBrush(colour0, colour1, p0, p1) { Wrap = GradientWrapMode.NoWrap };
    }

    /// <summary>
    /// All four inputs are forwarded, so a state can move the gradient ends as well as change its
    /// colours.
    /// </summary>
    public override void Update(string name, double value)
    {
      this.C0.Update(name, value);
      this.C1.Update(name, value);

      this.P0.Update(name, value);
      this.P1.Update(name, value);
    }

    public override string Constructor
      => $"Fill.Make({this.P0.Constructor}, {this.P1.Constructor}, {this.C0.Constructor}, {this.C1.Constructor})";
  }

  [IoId("00000000-a97e-4662-8348-1771274b8a66")]
  sealed class RadialFill : Fill
  {
    public RadialFill(Dot centre, Nem radius, Kel colour0, Kel colour1)
    {
      this.P = centre ?? throw new System.ArgumentNullException(nameof(centre));
      this.R = radius ?? throw new System.ArgumentNullException(nameof(radius));
      this.C0 = colour0 ?? throw new System.ArgumentNullException(nameof(colour0));
      // The edge colour alone may be null; ToBrush and Update both allow for this.
      this.C1 = colour1;
    }

    public RadialFill(IReader reader)
    {
      this.P = reader.Storable<Dot>(nameof(this.P));
      this.R = reader.Storable<Nem>(nameof(this.R));
      this.C0 = reader.Storable<Kel>(nameof(this.C0));
      this.C1 = reader.Storable<Kel>(nameof(this.C1));
    }

    public override void Store(IWriter writer)
    {
      writer.Storable(nameof(this.P), this.P);
      writer.Storable(nameof(this.R), this.R);
      writer.Storable(nameof(this.C0), this.C0);
      writer.Storable(nameof(this.C1), this.C1);
    }

    public Kel C0 { get; }

    public Kel C1 { get; }

    public Dot P { get; }

    public Nem R { get; }

    /// <summary>
    /// The radius is measured in the transformed space: the point R units to the right of the
    /// centre is transformed and its distance from the transformed centre is used. For example, a
    /// centre at (10, 10) with R = 4 measures from the transform of (14, 10). The gradient is
    /// centred there with equal radii.
    /// </summary>
    public override Brush ToBrush(IconContext context)
    {
      var p0 = context.Transform(this.P);
      var p1 = context.Transform((PointF) this.P + new SizeF(this.R, 0));

      var r = p0.Distance(p1);

      var colour0 = this.C0.Resolve(context);
      // A missing edge colour fades the centre colour out to alpha 0.
      var colour1 = this.C1 is null 
        ? colour0.WithA(0) 
        : this.C1.Resolve(context);

      return new RadialGradientBrush(colour0, colour1, p0, p0, new SizeF(r, r)) { Wrap = GradientWrapMode.NoWrap };
    }

    public override void Update(string name, double value)
    {
      this.P.Update(name, value);
      this.R.Update(name, value);
      this.C0.Update(name, value);
      this.C1?.Update(name, value);
    }

    /// <summary>
    /// Emits the three-argument form when there is no edge colour, so the text matches the Make
    /// overload that made the fill.
    /// </summary>
    public override string Constructor
    {
      get
      {
        if (this.C1 is null)
          return $"Fill.Make({this.P.Constructor}, {this.R.Constructor}, {this.C0.Constructor})";

        return $"Fill.Make({this.P.Constructor}, {this.R.Constructor}, {this.C0.Constructor}, {this.C1.Constructor})";
      }
    }
  }
}
