/*
 * Holds stroke widths for four kinds of mesh edge (welded, unwelded, naked and non-manifold), each
 * optional and marked unset by Defaults.UnsetNumber. The reader and Store mirror each other,
 * handling only set values, and IsEmpty reports when nothing is set. ResolveStandard builds a
 * complete instance by filling each missing width from a standard source.
 */
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper2.Display
{
[IoId("00000000-4325-43e5-b67f-b88c6a539198")]
internal sealed class GuiseMeshEdges : IStorable
  {
  public GuiseMeshEdges(float welded, float unwelded, float naked, float nonManifold)
    {
    Welded      = welded;
    Unwelded    = unwelded;
    Naked       = naked;
    NonManifold = nonManifold;
    }

  /// <summary>
  /// Each item is optional. A missing one becomes Defaults.UnsetNumber, the same marker the Has
  /// checks test for.
  /// </summary>
  public GuiseMeshEdges(IReader reader)
    {
    Welded      = reader.HasItem("Welded")      ? reader.Number32("Welded")      : Defaults.UnsetNumber;
    Unwelded    = reader.HasItem("Unwelded")    ? reader.Number32("Unwelded")    : Defaults.UnsetNumber;
    Naked       = reader.HasItem("Naked")       ? reader.Number32("Naked")       : Defaults.UnsetNumber;
    NonManifold = reader.HasItem("NonManifold") ? reader.Number32("NonManifold") : Defaults.UnsetNumber;
    }

  /// <summary>
  /// Only set widths are written, so an empty instance writes nothing and reads back empty.
  /// </summary>
  public void Store(IWriter writer)
    {
    if (HasWelded)
      writer.Number32("Welded",      Welded);
    if (HasUnwelded)
      writer.Number32("Unwelded",    Unwelded);
    if (HasNaked)
      writer.Number32("Naked",       Naked);
    if (HasNonManifold)
      writer.Number32("NonManifold", NonManifold);
    }

  public float Welded { get; }
  public bool HasWelded => !Defaults.IsUnset(Welded);

  public float Unwelded { get; }
  public bool HasUnwelded => !Defaults.IsUnset(Unwelded);

  public float Naked { get; }
  public bool HasNaked => !Defaults.IsUnset(Naked);

  public float NonManifold { get; }
  public bool HasNonManifold => !Defaults.IsUnset(NonManifold);
  
  public bool IsEmpty => !HasWelded && !HasUnwelded && !HasNaked && !HasNonManifold;

  /// <summary>
  /// Widths already set on edges win. A missing welded width comes from
  /// Defaults.Standard.MeshEdges, and the other three come from the Stroke of innerEdges,
  /// nakedEdges and nonManifold respectively. edges must not be null, while a curve guise is only
  /// read when its width is missing.
  /// </summary>
  internal static GuiseMeshEdges ResolveStandard(GuiseMeshEdges edges, GuiseCurve innerEdges, GuiseCurve nakedEdges,
    GuiseCurve nonManifold) => new GuiseMeshEdges
    (edges.HasWelded      ? edges.Welded       : Defaults.Standard.MeshEdges.Welded,
     edges.HasUnwelded    ? edges.Unwelded     : innerEdges.Stroke,
     edges.HasNaked       ? edges.Naked        : nakedEdges.Stroke,
     edges.HasNonManifold ? edges.NonManifold  : nonManifold.Stroke);
  }
}
