using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Arc = Grasshopper2.Types.Constraints.Consol.Arc;
using Circle = Grasshopper2.Types.Constraints.Consol.Circle;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;
using Line = Grasshopper2.Types.Constraints.Consol.Line;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints {

  // what has to land because of a selection: free the fixes, follow the chains, find
  // the namesakes.
  internal static class SketchSelections {

    // only when every selected point is fixed (and not the origin) and every selected guide
    // is pinned. Fixes are matched by their point's root, so a fix on a merged twin goes too;
    // a pinned guide loses its intercept dimensions.
    public static Sketch Unfixed(Sketch sketch, Entity[] selection) {
      // An empty selection or any entity that is neither a fixed point nor a pinned guide gives
      // null, meaning nothing to unfix.
      if (selection.Length == 0 || !selection.All(entity => entity switch {
        Point point => sketch.IsFixed(point.X) && !sketch.IsOrigin(point.X),
        Guide guide => Measure.IsPinned(sketch, guide),
        _ => false
      })) {
        return null;
      }
      var roots = new HashSet<int>(selection.OfType<Point>().Select(point => sketch.Root(point.X)));
      var guides = new HashSet<ID>(selection.OfType<Guide>().Select(guide => guide.Id));
      var next = sketch;
      // Iterates the original sketch while removing from the copy, so removals never disturb the
      // loop.
      foreach (var constraint in sketch.Constraints) {
        switch (constraint) {
          case Fix fix when roots.Contains(sketch.Root(fix.Point.X)): next = next.Remove(fix); break;
          case Dimension dim when dim.Measure.Kind == MeasureKind.Intercept && guides.Contains(dim.Measure.Entities[0].Id): next = next.Remove(dim); break;
        }
      }
      return next;
    }

    // the selection's points, one per root, in first-seen order: arcs by their center and
    // ends, circles by their center, lines and bends by their ends.
    public static Point[] DragPoints(Sketch sketch, Entity[] selection) {
      var seen = new HashSet<int>();
      var result = new List<Point>();
      foreach (var point in selection.SelectMany(PointsOf)) {
        // Points merged onto one root move together, so only the first is kept to avoid dragging a
        // slot twice.
        if (seen.Add(sketch.Root(point.X))) { result.Add(point); }
      }
      return result.ToArray();
    }

    private static IEnumerable<Point> PointsOf(Entity entity) {
      switch (entity) {
        case Point point: yield return point; break;
        case Line line: yield return line.Start; yield return line.End; break;
        case Arc arc: yield return arc.Centre; yield return arc.Start; yield return arc.End; break;
        case Bend bend: yield return bend.Start; yield return bend.End; break;
        case Circle circle: yield return circle.Centre; break;
      }
    }

    // grows the selection by every chain it touches, regular and construction curves apart.
    public static Entity[] Chained(Sketch sketch, Entity[] selection) {
      var result = new List<Entity>(selection);
      // Runs two passes so a chain never mixes regular with construction curves; points are never
      // chain seeds.
      foreach (bool construction in new[] { false, true }) {
        var picked = new HashSet<ID>(selection.Where(item => item is not Point && SketchConventions.IsConstruction(sketch, item) == construction).Select(item => item.Id));
        if (picked.Count == 0) { continue; }
        var candidates = sketch.Entities.Where(entity => entity is not Point && SketchConventions.IsConstruction(sketch, entity) == construction);
        foreach (var chain in SketchChains.Join(sketch, candidates)) {
          if (chain.Segments.Any(segment => picked.Contains(segment.Item1.Id))) {
            // List.Contains makes this quadratic in the result size; it also keeps duplicates
            // already in the selection.
            result.AddRange(chain.Segments.Select(segment => segment.Item1).Where(curve => !result.Contains(curve)));
          }
        }
      }
      return result.ToArray();
    }

    // every entity with an output sharing a code with the selection, ignoring case.
    public static Entity[] SameCodes(Sketch sketch, Entity[] selection) {
      string[] codes = selection.SelectMany(item => SketchCodes.CodesAt(sketch, item)).Distinct(System.StringComparer.OrdinalIgnoreCase).ToArray();
      // An entity with no outputs never matches, even when it is itself selected.
      return sketch.Entities.Where(entity => SketchConventions.OutputsOf(sketch, entity.Id).Any(code => codes.Contains(code, System.StringComparer.OrdinalIgnoreCase))).ToArray();
    }
  }
}
