using System;

using Rhino.Geometry;

using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Shapes;

using IStorable = GrasshopperIO.IStorable;
using IWriter = GrasshopperIO.IWriter;

/// <summary>
/// Reference to the idea that something has deformed, for example meshes or SubDs,
/// this abstract type merely breaks up the file reading 'tags' into a neat class.
/// This avoids issues with a constructor taking an Arc and a Circle, which are
/// then indistinguishable when trying to read from file.
/// Each subclass must have a constructor which takes (only) a (serialisation) IReader parameter.
/// </summary>
public abstract class Deform : IStorable
{
  public abstract void Store(IWriter writer);

  public abstract bool IsValid(out string? reasonWhyNot);

  public abstract override string ToString();

  public abstract string ToStringDetails();



  readonly object _lock = new();
  SpaceMorph? _morph = null;

  protected Deform()
  { }

  [Obsolete("Use the overload which takes a tolerance argument.")]
  public SpaceMorph ToMorph() { return ToMorph(1e-3); }
  /// <summary>
  /// The morph is cached per instance and rebuilt only when the clipped tolerance differs from the
  /// cached one.
  /// </summary>
  public SpaceMorph ToMorph(double tolerance)
  {
    // To avoid caching weridness or bad mesh generation, we clip
    // the tolerance to [1e-12, 1e6] with all non-finite values being
    // mapped to 1e6. Typical values are for mm shaped models are
    // thought to be in the range [1e-2, 1e-4], but our slider allows
    // a greater range of values.
    tolerance = tolerance.Clip(1e-12, 1e6);

    // The lock keeps concurrent callers from creating and publishing two different morphs at the
    // same time.
    lock (_lock)
    {
      var morph = _morph;
      if (morph is null || morph.Tolerance != tolerance)
      {
        // These settings are applied before the morph is published to _morph, so other callers
        // never see a half-configured morph.
        morph = CreateMorph();
        morph.QuickPreview = false;
        morph.Tolerance = tolerance;
        morph.PreserveStructure = false;
        _morph = morph;
      }
      return morph;
    }
  }
  public abstract SpaceMorph CreateMorph();
}
