using System;

using GrasshopperIO;

using GH = GrasshopperIO.DataBase;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Outer is always present. Inner is optional, and null means the wire is drawn in one pass.
  /// </summary>
  public sealed class WireEdges : IStorable
  {
    /// <summary>
    /// Initialises a new instance of <see cref="WireEdges"/>.
    /// </summary>
    /// <param name="outer">The outer edge description (halo).</param>
    /// <param name="inner">The inner edge description (core), or null for a single-pass edge.</param>
    public WireEdges(EdgeDescription outer, EdgeDescription inner = null)
    {
      Outer = outer ?? throw new ArgumentNullException(nameof(outer));
      Inner = inner;
    }

    /// <summary>
    /// Gets the outer edge description (usually the halo).
    /// </summary>
    public EdgeDescription Outer { get; }

    /// <summary>
    /// Gets the inner edge description (usually the core), or null for a single-pass edge.
    /// </summary>
    public EdgeDescription Inner { get; }

    private const string IoOuterKey = "outer";
    private const string IoInnerKey = "inner";

    /// <summary>
    /// Constructs an interpolated set of edge descriptions that lies between this <see cref="WireEdges"/> and another.
    /// </summary>
    /// <param name="other">The edges that are obtained for interpolation factor 1.0.</param>
    /// <param name="factor">Interpolation factor. If 0.0 this instance is returned, if 1.0 the other is returned.</param>
    public WireEdges Interpolate(WireEdges other, float factor)
    {
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;
      // Inner goes through the static EdgeDescription.Interpolate because either side's Inner may
      // be null. Outer is never null, so it is interpolated through the instance.
      return new WireEdges(Outer.Interpolate(other.Outer, factor), EdgeDescription.Interpolate(Inner, other.Inner, factor));
    }

    /// <summary>
    /// A null Inner is written as no entry at all. The reader below treats a missing "inner" entry
    /// as null, so single-pass edges round-trip.
    /// </summary>
    void IStorable.Store(IWriter writer)
    {
      writer.Storable(IoOuterKey, Outer);
      if (Inner != null)
      {
        writer.Storable(IoInnerKey, Inner);
      }
    }

    public WireEdges(IReader reader)
    {
      Outer = reader.Storable<EdgeDescription>(IoOuterKey);
      if (reader.FindReader(IoInnerKey) != null)
      {
        Inner = reader.Storable<EdgeDescription>(IoInnerKey);
      }
    }
  }
}
