/*
 * Stroke description for vector icons, turned into an Eto Pen for a given drawing context. Both
 * Make overloads return a FlatEdge, with round caps and joins unless others are given. FlatEdge
 * resolves its colour against the context and remembers the last pen together with the colour,
 * background and scaling it was made for. When those differ, it asks a pen cache shared by all
 * edges, keyed by colour, width, cap and join. Update passes state changes on to colour and width
 * and drops the remembered pen.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using System;

namespace Grasshopper2.UI.Icon.Vector
{
  public abstract class Edge : IStateDependent
  {
    public abstract void Store(IWriter writer);
    public abstract Pen ToPen(IconContext context);
    public abstract void Update(string name, double value);
    public static Edge Make(Kel colour, Nem width)
    {
      return Make(colour, width, PenLineCap.Round, PenLineJoin.Round);
    }

    public static Edge Make(Kel colour, Nem width, PenLineCap cap, PenLineJoin join)
    {
      return new FlatEdge(colour, width, join, cap);
    }
    protected Edge() { }
  }

  [IoId("00000000-FA2D-4480-8A5A-E0C4BE24453F")]
  sealed class FlatEdge : Edge
  {
    /// <summary>
    /// The last pen and the inputs it was built from, kept per instance.
    /// </summary>
    Pen _cachedPen;
    Color _cachedBack;
    Color _cachedFore;
    float _cachedScale;
    /// <summary>
    /// Shared by every FlatEdge, so one pen object may be handed to many edges.
    /// </summary>
    static readonly Dictionary<string, Pen> _penCache = new Dictionary<string, Pen>();

    public FlatEdge(Kel colour, Nem width, PenLineJoin join, PenLineCap cap)
    {
      this.C = colour ?? throw new ArgumentNullException(nameof(colour));
      this.W = width ?? throw new ArgumentNullException(nameof(width));
      this.Lj = join;
      this.Lc = cap;
    }

    public FlatEdge(IReader reader)
    {
      C = reader.Storable<Kel>("C");
      W = reader.Storable<Nem>("W");
      Lc = (PenLineCap)reader.Integer32("Lc");
      Lj = (PenLineJoin)reader.Integer32("Lj");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("C", C);
      writer.Storable("W", W);
      writer.Integer32("Lc", (int)Lc);
      writer.Integer32("Lj", (int)Lj);
    }


    public Kel C { get; }

    public Nem W { get; }

    public PenLineCap Lc { get; }

    public PenLineJoin Lj { get; }

    /// <summary>
    /// Drops the pen so the next ToPen rebuilds it, since W.Value may have changed even when the
    /// colour did not.
    /// </summary>
    public override void Update(string name, double value)
    {
      C.Update(name, value);
      W.Update(name, value);
      _cachedPen = null;
    }

    public override Pen ToPen(IconContext context)
    {
      var colour = C.Resolve(context);
      var pen = _cachedPen;
      if (pen is null || _cachedScale != context.Scaling || _cachedFore != colour || _cachedBack != context.Background)
      {
        // Width goes through context.Transform so the stroke scales with the icon.
        pen = CreateOrRetrieve(colour, context.Transform(W.Value), Lc, Lj);
        _cachedPen = pen; _cachedFore = colour; _cachedBack = context.Background; _cachedScale = context.Scaling;
      }
      return pen;
    }

    static Pen CreateOrRetrieve(Color colour, float width, PenLineCap cap, PenLineJoin join)
    {
      // Width is formatted to two decimals, so 1.5 and 1.504 both become "1.50" and share a pen.
      string tag = $"{colour.ToArgb()}{width:0.00}{(int)cap}{(int)join}";
      lock (_penCache)
      {
        if (_penCache.TryGetValue(tag, out Pen result)) return result;
        // Past 512 entries the whole cache is emptied rather than trimmed. Pens already returned
        // stay held by their edges.
        if (_penCache.Count > 512) _penCache.Clear();
        result = new Pen(colour, width) { LineCap = cap, LineJoin = join };
        lock (_penCache) { _penCache.Add(tag, result); }
        return result;
      }
    }
  }
}
