/*
 * Stroke styles for icon outlines. Edge.Make builds a FlatEdge from a Kel colour, a Nem width and
 * a line cap and join, and ToPen turns it into an Eto Pen for an IconContext. Update forwards
 * state changes to the colour and width and drops the instance's last pen, so the next ToPen makes
 * it again. Pens come from a static cache keyed on colour, transformed width, cap and join, so
 * edges that match on all four share one Pen object. Constructor writes C# text for Edge.Make.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Expressions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  public abstract class Edge : IStateDependent, IStorable
  {
    protected Edge() { }

    /// <summary>
    /// The short form makes round caps and joins, which is why Constructor leaves those arguments
    /// out when both are round.
    /// </summary>
    public static Edge Make(Kel colour, Nem width)
      => Make(colour, width, PenLineCap.Round, PenLineJoin.Round);

    public static Edge Make(Kel colour, Nem width, PenLineCap cap, PenLineJoin join)
      => new FlatEdge(colour, width, join, cap);

    public abstract void Store(IWriter writer);
    public abstract string Constructor { get; }
    public abstract Pen ToPen(IconContext context);
    public abstract void Update(string name, double value);
  }

  [IoId("00000000-fa2d-4480-8a5a-e0c4be24453f")]
  sealed class FlatEdge : Edge
  {
    /// <summary>
    /// Shared by every FlatEdge and guarded by a lock in CreateOrRetrieve; the per-instance fields
    /// below remember the last pen and the inputs it was made for.
    /// </summary>
    static readonly Dictionary<string, Pen> _penCache = new();
    Pen? _cachedPen;
    Color _cachedBack;
    Color _cachedFore;
    float _cachedScale;

    public FlatEdge(Kel colour, Nem width, PenLineJoin join, PenLineCap cap)
    {
      this.C = colour ?? throw new System.ArgumentNullException(nameof(colour));
      this.W = width ?? throw new System.ArgumentNullException(nameof(width));
      this.Lj = join;
      this.Lc = cap;
    }

    public FlatEdge(IReader reader)
    {
      this.C = reader.Storable<Kel>(nameof(this.C));
      this.W = reader.Storable<Nem>(nameof(this.W));
      this.Lc = (PenLineCap) reader.Integer32(nameof(this.Lc));
      this.Lj = (PenLineJoin) reader.Integer32(nameof(this.Lj));
    }

    public override void Store(IWriter writer)
    {
      writer.Storable(nameof(C), this.C);
      writer.Storable(nameof(W), this.W);
      writer.Integer32(nameof(this.Lc), (int) this.Lc);
      writer.Integer32(nameof(this.Lj), (int) this.Lj);
    }

    public Kel C { get; }

    public Nem W { get; }

    public PenLineCap Lc { get; }

    public PenLineJoin Lj { get; }

    /// <summary>
    /// Clearing the pen is needed because ToPen compares only the resolved colour, background and
    /// scaling; a changed width would otherwise keep the old pen.
    /// </summary>
    public override void Update(string name, double value)
    {
      this.C.Update(name, value);
      this.W.Update(name, value);
      this._cachedPen = null;
    }

    /// <summary>
    /// Reuses the last pen unless there is none yet or the context scaling, the resolved colour or
    /// the background differs from when it was made. The width goes through context.Transform
    /// before the cache lookup.
    /// </summary>
    public override Pen ToPen(IconContext context)
    {
      var colour = this.C.Resolve(context);

      var pen = this._cachedPen;
      if (pen is null ||
          this._cachedScale != context.Scaling ||
          this._cachedFore != colour ||
          this._cachedBack != context.Background
      )
      {
        pen = CreateOrRetrieve(colour, context.Transform(this.W), this.Lc, this.Lj);
        this._cachedPen = pen;
        this._cachedFore = colour;
        this._cachedBack = context.Background;
        this._cachedScale = context.Scaling;
      }

      return pen;
    }

    /// <summary>
    /// The key joins the ARGB value, the width to two decimals, the cap and the join. Two widths
    /// that round alike, such as 1.501 and 1.499, therefore share a pen. Once the cache holds more
    /// than 512 entries it is emptied entirely before the new pen is added.
    /// </summary>
    static Pen CreateOrRetrieve(Color colour, float width, PenLineCap cap, PenLineJoin join)
    {
      var key = $"{colour.ToArgb()}{width:0.00}{(int) cap}{(int) join}";
      lock (_penCache)
      {
        if (_penCache.TryGetValue(key, out var val)) return val;
        if (_penCache.Count > 512) _penCache.Clear();
        val = new Pen(colour, width) { LineCap = cap, LineJoin = join };
        lock (_penCache) _penCache.Add(key, val);
        return val;
      }
    }

    /// <summary>
    /// Emits Edge.Make(c, w) when cap and join are both round; otherwise it emits the four-argument
    /// form with enum member names such as PenLineCap.Square.
    /// </summary>
    public override string Constructor
    {
      get
      {
        var c = this.C.Constructor;
        var w = this.W.Constructor;

        if (this.Lc == PenLineCap.Round && this.Lj == PenLineJoin.Round)
          return $"Edge.Make({c}, {w})";

        var lc = $"{nameof(PenLineCap)}.{this.Lc}";
        var lj = $"{nameof(PenLineJoin)}.{this.Lj}";

        return $"Edge.Make({c}, {w}, {lc}, {lj})";
      }
    }
  }
}
