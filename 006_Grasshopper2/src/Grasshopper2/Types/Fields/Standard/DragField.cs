/*
 * Displaces space with a set of drags, each made of an origin point and a motion vector. At any
 * point the result is the sum of every motion, scaled by the falloff function of the distance to
 * its origin. Drags whose falloff gives NaN are left out of that sum. Origins and motions are
 * parallel arrays read together by index, and TryModify reuses them unchanged while it swaps only
 * the falloff.
 */
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A <see cref="DragField"/> is a <see cref="VectorField"/> that deforms other fields
  /// by localised drags.
  /// </summary>
  [IoId("00000000-81c1-4216-b1c6-f4195eea6830")]
  public class DragField : VectorField
  {
    /// <summary>
    /// Parallel to _motions: index i in both arrays describes one drag.
    /// </summary>
    private readonly Point3d[] _origins;
    private readonly Vector3d[] _motions;
    private readonly Function _falloff;

    /// <summary>
    /// Construct a <see cref="DragField"/>.
    /// </summary>
    public DragField(Function? falloff = null, params (Point3d Origin, Vector3d Motion)[] motions)
    {
      // The tuples are split into two arrays so they can be stored as plain point and vector
      // arrays; with no motions both arrays are empty and VectorAt returns zero.
      _origins = new Point3d[motions.Length];
      _motions = new Vector3d[motions.Length];
      for (int i = 0; i < motions.Length; i++)
      {
        _origins[i] = motions[i].Origin;
        _motions[i] = motions[i].Motion;
      }
      // A null falloff falls back to a ReciprocalFunction with fixed parameters.
      _falloff = falloff ?? new ReciprocalFunction(-1, 0, 2);
    }

    #region IO

    /// <summary>
    /// Encode <see cref="DragField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      writer.Point3dArray("_origins", _origins);
      writer.Vector3dArray("_motions", _motions);
      writer.Storable("_falloff", _falloff);
    }

    /// <summary>
    /// Decode <see cref="DragField"/> from a file.
    /// </summary>
    public DragField(IReader reader)
    {
      _origins = reader.Point3dArray("_origins");
      _motions = reader.Vector3dArray("_motions");
      _falloff = reader.Storable<Function>("_falloff");
    }

    #endregion

    /// <inheritdoc/>
    public override string Name => "Drag";
    
    /// <inheritdoc/>
    public override string Format()
    {
      string? f = Falloffs.Notation(_falloff);
      return f == null
          ? FormatLabel
          : $"{FormatLabel} falloff:{f}";
    }

    /// <inheritdoc/>
    public override string ToString() => Format();

    /// <inheritdoc/>
    public override Result<Field> TryModify(string text)
    {
      if (!Interpret.Bind(ModifierArguments(text), _syntax, out Argument[] a, out Result<Field> fail))
        return fail;

      Function falloff = _falloff;
      (Point3d Origin, Vector3d Motion)[] motions;
      
      if (a[0] != null)
      {
        Result<Function> result = Falloffs.Parse(a[0].Value);
        if (!result.Success)
          return result.WithValue<Field>(this);
        falloff = result.Value;
      }

      // The drags are zipped back into tuples, so the new field keeps them and takes only the new
      // falloff.
      motions = new (Point3d Origin, Vector3d Motion)[_origins.Length];
      for (int i = 0; i < motions.Length; i++)
        motions[i] = (_origins[i], _motions[i]);
      return Result<Field>.Succeed(new DragField(falloff, motions), text);
    }

    
    private static readonly ArgumentSyntax[] _syntax =
    {
      ArgumentSyntax.Optional("drag falloff", "falloff", "fn", "f"),
    };

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      Vector3d vector = Vector3d.Zero;
      for (int i = 0; i < _origins.Length; i++)
      {
        // The falloff maps distance to weight: a drag whose falloff gives 0.25 at this distance
        // adds a quarter of its motion.
        double d = _origins[i].DistanceTo(point);
        double f = _falloff.Y(d);
        // A NaN weight skips that drag, so it cannot turn the whole sum into NaN.
        if (double.IsNaN(f))
          continue;
        vector += _motions[i] * f;
      }
      return vector;
    }
  }
}
