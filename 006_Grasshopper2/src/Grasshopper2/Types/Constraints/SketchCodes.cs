using System;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol;

namespace Grasshopper2.Types.Constraints
{
  internal static class SketchCodes
  {
    /// <summary>The codes at an entity.  A point has the codes of every point coincident with it.

    public static string [] CodesAt (Consol.Sketch sketch, Entity item)
    {
      // Only points share codes by coincidence; other entities have only their own.
      if (item is not Consol.Point)
        return SketchConventions.OutputsOf (sketch, item.Id);

      // Coincidence is judged by the coordinates' roots, as in chain joining, so this includes the
      // point itself.
      var spot = SketchChains.Spot (sketch, (Consol.Point) item);
      return SketchConventions.SplitCodes (string.Join (",",
        sketch.Entities.OfType<Consol.Point> ()
          .Where (other => SketchChains.Spot (sketch, other) is var at &&
            at.Item1 == spot.Item1 && at.Item2 == spot.Item2)
          .SelectMany (other => SketchConventions.OutputsOf (sketch, other.Id))));
    }

    /// <summary>
    /// An id with no entity in the sketch is still read from the stored outputs directly.
    /// </summary>
    public static string [] CodesAt (Consol.Sketch sketch, Consol.ID id) =>
      sketch.Find (id) is {} entity ? CodesAt (sketch, entity) :
      SketchConventions.OutputsOf (sketch, id);

    /// <summary>Sets the codes at an entity.  For a point, the codes are first cleared from every
    /// other point coincident with it, so that none are left over there.

    public static Consol.Sketch WithCodes (Consol.Sketch sketch, Entity item, string codes)
    {
      // All of a spot's codes end up on one point, so reading the spot later gives just the codes
      // set here.
      if (item is Consol.Point point)
      {
        var spot = SketchChains.Spot (sketch, point);
        foreach (var other in sketch.Entities.OfType<Consol.Point> ())
          if (other.Id != point.Id && SketchChains.Spot (sketch, other) is var at &&
            at.Item1 == spot.Item1 && at.Item2 == spot.Item2)
            sketch = SketchConventions.WithOutputs (sketch, other.Id, null);
      }

      return SketchConventions.WithOutputs (sketch, item.Id, codes);
    }

    /// <summary>
    /// An id with no entity is written directly, with no clearing of coincident points.
    /// </summary>
    public static Consol.Sketch WithCodes (Consol.Sketch sketch, Consol.ID id, string codes) =>
      sketch.Find (id) is {} entity ? WithCodes (sketch, entity, codes) :
      SketchConventions.WithOutputs (sketch, id, codes);

    /// <summary>Whether codes can be set at an entity.

    public static bool IsCodeable (Consol.Sketch sketch, Consol.ID id) =>
      SketchConventions.IsCodeable (sketch, id);

    /// <summary>Whether an entity has a code, case aside, a point counting the codes of the
    /// points coincident with it.

    public static bool HasCode (Consol.Sketch sketch, Entity entity, string code) =>
      CodesAt (sketch, entity).Any (own => string.Equals (own, code, StringComparison.OrdinalIgnoreCase));

    /// <summary>The codes of a sketch, each with its kind of output and the number of curves,
    /// points and measures that carry it.

    public static (string Code, SketchOutputKind? Kind, int Standing) [] Summary (Consol.Sketch sketch)
    {
      // Standing adds curves, points and measures carrying the code; a code on two curves and one
      // point gives 3.
      return SketchConventions.Outputs (sketch)
        .Select (output => (
          output.Code,
          output.Kind,
          SketchConventions.CurvesCoded (sketch, output.Code).Count () +
            SketchConventions.PointsCoded (sketch, output.Code).Count () +
            SketchConventions.MeasuresCoded (sketch, output.Code).Count ()))
        .ToArray ();
    }
  }
}
