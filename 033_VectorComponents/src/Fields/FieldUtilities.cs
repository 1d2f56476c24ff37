using System.Threading;
using Grasshopper2.Types.Fields;
namespace VectorComponents.Fields;

/// <summary>
/// Sampling of level sets and field lines for the field display components.
/// </summary>
public static class FieldUtilities {
  /// <summary>Direction in which field lines are traced from their seeds.</summary>
  public enum FieldLineDirection {
    /// <summary>Along the field.</summary>
    Forward,
    /// <summary>Against the field.</summary>
    Backward,
    /// <summary>Against and then along the field, joined at the seed.</summary>
    Both,
  }

  /// <summary>Why a field line ends.</summary>
  public enum FieldLineStoppingReason {
    /// <summary>The line left the region where the field is sampled.</summary>
    Boundary,
    /// <summary>The line came closer than half the spacing to another line.</summary>
    Proximity,
    /// <summary>The line grew longer than the length limit.</summary>
    Length,
    /// <summary>The line closed on itself.</summary>
    Closed,
    /// <summary>The field vanished, so the line has no direction.</summary>
    Stagnation,
    /// <summary>The step size fell below what the accuracy allows, or the steps ran out.</summary>
    Stuck,
    /// <summary>The solution was cancelled.</summary>
    Cancelled,
  }

  #region level sets
  /// <summary>
  /// Points where the scalar field equals the isovalue field, with the unit gradient of their
  /// difference as normal: each of the samples starts at a random point of the box (seeded) and is
  /// moved onto the level set by Newton steps; samples that do not converge or end outside the box
  /// are dropped.
  /// </summary>
  public static PointCloud PopulateLevelSet(Field scalarField, Field isoField, Box box, int samples, int seed, CancellationToken token) {
    var cloud = new PointCloud();
    var random = new Random(seed);
    var diagonal = box.PointAt(0.0, 0.0, 0.0).DistanceTo(box.PointAt(1.0, 1.0, 1.0));
    var step = 1e-5 * diagonal;
    var tolerance = 1e-7 * diagonal;

    double Difference(Point3d p) => scalarField.ScalarAt(p) - isoField.ScalarAt(p);
    Vector3d Gradient(Point3d p) => new Vector3d(
      Difference(p + new Vector3d(step, 0, 0)) - Difference(p - new Vector3d(step, 0, 0)),
      Difference(p + new Vector3d(0, step, 0)) - Difference(p - new Vector3d(0, step, 0)),
      Difference(p + new Vector3d(0, 0, step)) - Difference(p - new Vector3d(0, 0, step))) / (2.0 * step);

    for (var i = 0; i < samples; i++) {
      if (i % 256 == 0) token.ThrowIfCancellationRequested();
      var point = box.PointAt(random.NextDouble(), random.NextDouble(), random.NextDouble());
      for (var iteration = 0; iteration < 16; iteration++) {
        var value = Difference(point);
        var gradient = Gradient(point);
        var squared = gradient.SquareLength;
        if (!(squared > 0.0) || double.IsNaN(value)) break;
        var move = -value / squared * gradient;
        // Newton steps longer than a quarter of the box are cut short, so a sample stays near the
        // part of the level set closest to where it started.
        if (move.Length > 0.25 * diagonal) move *= 0.25 * diagonal / move.Length;
        point += move;
        if (move.Length > tolerance) continue;
        if (box.Contains(point)) {
          gradient = Gradient(point);
          gradient.Unitize();
          cloud.Add(point, gradient);
        }
        break;
      }
    }
    return cloud;
  }

  /// <summary>
  /// One flat hexagon per point, across the point's normal, as wide as the size from corner to
  /// corner.
  /// </summary>
  public static Mesh Soup(PointCloud cloud, double size) {
    var mesh = new Mesh();
    var points = cloud.GetPoints();
    var normals = cloud.GetNormals();
    var radius = 0.5 * Math.Abs(size);
    for (var i = 0; i < points.Length; i++) {
      var normal = i < normals.Length && !normals[i].IsZero ? normals[i] : Vector3d.ZAxis;
      var plane = new Plane(points[i], normal);
      var centre = mesh.Vertices.Add(points[i]);
      for (var k = 0; k < 6; k++)
        mesh.Vertices.Add(plane.PointAt(radius * Math.Cos(k * Math.PI / 3.0), radius * Math.Sin(k * Math.PI / 3.0)));
      for (var k = 0; k < 6; k++)
        mesh.Faces.AddFace(centre, centre + 1 + k, centre + 1 + (k + 1) % 6);
    }
    return mesh;
  }
  #endregion

  #region field lines
  /// <summary>
  /// Evenly spaced field lines: a line is traced from every seed (and then from points beside the
  /// lines already traced, one spacing away) that lies at least the spacing away from all lines so
  /// far, and it ends once it comes closer than half the spacing to another line. The field gives a
  /// context (0 where it can be sampled) and a vector; lines follow its direction with an adaptive
  /// second/third order step whose error stays below absoluteError + relativeError * step length.
  /// </summary>
  public static (Curve, FieldLineStoppingReason)[] StreamPlotLines(Func<Point3d, (int, Vector3d)> field,
    IEnumerable<Point3d> seeds, FieldLineDirection direction, double spacing, double maxLength,
    double absoluteError, double relativeError, Solution solution) {
    var token = solution?.Token ?? CancellationToken.None;
    var lines = new List<(Curve, FieldLineStoppingReason)>();
    if (!(spacing > 0.0)) return lines.ToArray();

    var grid = new Dictionary<(long, long, long), List<Point3d>>();
    var candidates = new Queue<Point3d>(seeds);
    var maximumStep = 0.25 * spacing;
    var minimumStep = 1e-6 * maximumStep;

    while (candidates.Count > 0) {
      if (token.IsCancellationRequested) break;
      var seed = candidates.Dequeue();
      if (Near(seed, spacing) || field(seed).Item1 != 0) continue;

      var points = new List<Point3d>();
      FieldLineStoppingReason reason;
      if (direction == FieldLineDirection.Both) {
        points.AddRange(Trace(seed, -1.0, out _));
        points.Reverse();
        points.RemoveAt(points.Count - 1);
        points.AddRange(Trace(seed, 1.0, out reason));
      } else {
        points.AddRange(Trace(seed, direction == FieldLineDirection.Backward ? -1.0 : 1.0, out reason));
      }
      if (points.Count < 2) continue;

      lines.Add((new PolylineCurve(points), reason));
      foreach (var point in points) {
        var key = Cell(point);
        if (!grid.TryGetValue(key, out var list)) grid[key] = list = new List<Point3d>();
        list.Add(point);
      }

      // Candidate seeds one spacing away on either side of the line, across its tangent.
      for (var i = 0; i + 1 < points.Count; i++) {
        var tangent = points[i + 1] - points[i];
        if (!tangent.Unitize()) continue;
        var side = Vector3d.CrossProduct(tangent, Math.Abs(tangent.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis);
        side.Unitize();
        var other = Vector3d.CrossProduct(tangent, side);
        foreach (var offset in new[] { side, -side, other, -other })
          candidates.Enqueue(points[i] + spacing * offset);
      }
    }
    return lines.ToArray();

    (long, long, long) Cell(Point3d p) =>
      ((long)Math.Floor(p.X / spacing), (long)Math.Floor(p.Y / spacing), (long)Math.Floor(p.Z / spacing));

    bool Near(Point3d p, double distance) {
      var (x, y, z) = Cell(p);
      for (var i = x - 1; i <= x + 1; i++)
      for (var j = y - 1; j <= y + 1; j++)
      for (var k = z - 1; k <= z + 1; k++)
        if (grid.TryGetValue((i, j, k), out var list) && list.Any(q => q.DistanceTo(p) < distance))
          return true;
      return false;
    }

    // The unit field direction at a point; false where the field cannot be sampled or vanishes.
    bool Sample(Point3d p, double sign, out Vector3d direction, out FieldLineStoppingReason stop) {
      var (context, vector) = field(p);
      direction = sign * vector;
      stop = context != 0 ? FieldLineStoppingReason.Boundary : FieldLineStoppingReason.Stagnation;
      return context == 0 && direction.Unitize();
    }

    List<Point3d> Trace(Point3d start, double sign, out FieldLineStoppingReason stop) {
      var line = new List<Point3d> { start };
      var p = start;
      var h = maximumStep;
      var length = 0.0;
      if (!Sample(p, sign, out var k1, out stop)) return line;

      for (var steps = 0; steps < 100000; steps++) {
        if (token.IsCancellationRequested) { stop = FieldLineStoppingReason.Cancelled; return line; }
        // One Bogacki-Shampine step; the error is the distance between its third and second order
        // points. A step that samples where the field cannot be sampled is retried shorter.
        Point3d next = p;
        Vector3d k2 = Vector3d.Zero, k3 = Vector3d.Zero, k4 = Vector3d.Zero;
        var error = double.MaxValue;
        var ok = Sample(p + 0.5 * h * k1, sign, out k2, out stop) &&
                 Sample(p + 0.75 * h * k2, sign, out k3, out stop);
        if (ok) {
          next = p + h * (2.0 / 9.0 * k1 + 1.0 / 3.0 * k2 + 4.0 / 9.0 * k3);
          ok = Sample(next, sign, out k4, out stop);
          if (ok) error = next.DistanceTo(p + h * (7.0 / 24.0 * k1 + 0.25 * k2 + 1.0 / 3.0 * k3 + 0.125 * k4));
        }
        var tolerance = absoluteError + relativeError * h;
        if (!ok || error > tolerance) {
          if (h <= minimumStep) {
            if (ok) stop = FieldLineStoppingReason.Stuck;
            return line;
          }
          h = Math.Max(minimumStep, ok ? h * Math.Max(0.2, 0.9 * Math.Pow(tolerance / error, 1.0 / 3.0)) : 0.5 * h);
          continue;
        }

        line.Add(next);
        length += h;
        p = next;
        k1 = k4;
        if (length > maxLength) { stop = FieldLineStoppingReason.Length; return line; }
        if (length > 2.0 * spacing && p.DistanceTo(start) < 0.5 * maximumStep) {
          line.Add(start);
          stop = FieldLineStoppingReason.Closed;
          return line;
        }
        if (Near(p, 0.5 * spacing)) { stop = FieldLineStoppingReason.Proximity; return line; }
        h = Math.Min(maximumStep, error > 0.0 ? h * Math.Min(5.0, 0.9 * Math.Pow(tolerance / error, 1.0 / 3.0)) : maximumStep);
      }
      stop = FieldLineStoppingReason.Stuck;
      return line;
    }
  }
  #endregion
}
