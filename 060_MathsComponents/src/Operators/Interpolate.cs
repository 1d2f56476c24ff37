/*
 * Blends the items of one list at a normalised parameter t and outputs a single value. Process
 * turns t into a fractional index x across the list and picks sample indices and weights for the
 * chosen scheme, using CatmullWeights for the cubic case. It passes both arrays to TryInterpolate,
 * which finds the items' common type and calls a type-specific weighted sum, or falls back to
 * generic Arithmetic multiply-and-add. Every weight set built here sums to 1, so the weighted sums
 * of positions, radii and times stay within the span of the samples, apart from cubic overshoot.
 */
using System.Threading;
using Grasshopper2.Data.Meta;
namespace MathsComponents.Operators;

[IoId("00000000-f2ff-4834-bdf6-5afb1b3a2d7b")]
[Author("JDoe")]
public sealed class Interpolate : Component
{
  public Interpolate() : base(new Nomen("Interpolate", "Interpolate values in a list.", "Maths", "Operator", 10)) { }
  
  public Interpolate(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // The whole list arrives in one call, so every index into it is a position within that one
    // list.
    inputs.AddGeneric("Values", "V", "Values to interpolate.", Access.Twig);
    inputs.AddNumber("Parameter", "t", "Normalised interpolation parameter.", new(3, 0m, 0m, 1m), Access.Item);
    // Linear is used when no method is chosen.
    inputs.AddEnum("Interpolation Method", "Mt", "Method to use for interpolating.", InterpolationScheme.Linear, Access.Item);
  }

  protected override void AddOutputs(OutputAdder outputs) => outputs.AddGeneric("Value", "Vl", "Interpolated value.", Access.Item);

  /// <summary>
  /// Reads the list, t and scheme, handles lists too short to blend, maps t to a fractional index,
  /// and then either copies a sample or blends neighbours through TryInterpolate.
  /// </summary>
  protected override void Process(IDataAccess access)
  {
    access.GetITwig(0, out var twig);
    access.GetItem(1, out double t);
    access.GetItem(2, out InterpolationScheme scheme);

    switch (twig.LeafCount)
    {
      // An empty list produces no output at all.
      case 0:
        return;

      // A single sample has nothing to blend with, so it is passed through unchanged, with a
      // warning.
      case 1:
        access.AddWarning("Insufficient Samples", "Interpolation requires at least two samples.");
        access.SetPear(0, twig[0]);
        return;

      case 2:
        // With only two samples the cubic has no outer neighbours, so Linear is used instead.
        if (scheme == InterpolationScheme.Catmull) scheme = InterpolationScheme.Linear;
        break;
    }

    t = t.Clip(0, 1);
    // Example: 5 values and t = 0.3 give x = 1.2, so a = 1 and b = 0.2. Because x is never
    // negative after clipping, the int cast acts as a floor.
    double x = t * (twig.LeafCount - 1);
    int a = (int)x;
    double b = x - a;

    // When x is close enough to the whole index a by this measure, sample a is copied unchanged. A
    // whole x, such as t = 1 giving a = n - 1, must take this branch, because the later branches
    // read index a + 1.
    if (x.NumbersBetween(a) <= 4)
    {
      access.SetPear(0, twig[a]);
      return;
    }

    switch (scheme)
    {
      // Step behaviour: returns the sample at or before x.
      case InterpolationScheme.Immediate:
        access.SetPear(0, twig[a]);
        break;

      case InterpolationScheme.Nearest:
        // Math.Round rounds halves to even, so x = 1.5 and x = 2.5 both select index 2. The clip
        // keeps the result inside the list.
        a = (int)Math.Round(x);
        a = a.Clip(0, twig.LeafCount - 1);
        access.SetPear(0, twig[a]);
        break;

      default:
        // Only the two bracketing samples are checked here. The Catmull outer neighbours are
        // checked inside TryInterpolate, which then returns true with a null pear.
        if (twig.NullAt(a) || twig.NullAt(a + 1))
        {
          access.SetItem(0, null);
          break;
        }

        int[] indices = null;
        double[] weights = null;

        switch (scheme)
        {
          case InterpolationScheme.Linear:
            indices = [a, a + 1];
            weights = [1 - b, b];
            break;

          case InterpolationScheme.Smooth:
            // Only the fraction is eased; the weights still sum to 1.
            b = Maths.SmoothStep(b);
            indices = [a, a + 1];
            weights = [1 - b, b];
            break;

          case InterpolationScheme.Smoother:
            b = Maths.SmootherStep(b);
            indices = [a, a + 1];
            weights = [1 - b, b];
            break;

          case InterpolationScheme.Smoothest:
            b = Maths.SmoothestStep(b);
            indices = [a, a + 1];
            weights = [1 - b, b];
            break;

          case InterpolationScheme.Catmull:
            CatmullWeights(x, twig.LeafCount, out indices, out weights);
            break;
        }

        // A true result can still carry a null pear, for example when a sample is null or the
        // items are surfaces. In that case a null is written to the output.
        if (TryInterpolate(twig, indices, weights, out var pear, out var failure, access.Solution.Token))
          access.SetPear(0, pear);
        if (failure is object)
          access.AddMessage(failure);

        break;
    }
  }

  /// <summary>
  /// Computes cubic Catmull-Rom weights for the four samples around x. With f = 0.5 the weights are
  /// -0.0625, 0.5625, 0.5625 and -0.0625, which sum to 1. The negative outer weights let results
  /// overshoot the neighbouring samples.
  /// </summary>
  private static void CatmullWeights(double x, int length, out int[] indices, out double[] weights)
  {
    int i0 = (int)Math.Floor(x);
    double f = x - i0;
    int im = Math.Max(0, i0 - 1);
    int il = i0;
    int ir = Math.Min(length - 1, i0 + 1);
    int ir2 = Math.Min(length - 1, i0 + 2);

    double t = f, t2 = t * t, t3 = t2 * t;
    double la = 0.5 * (-t3 + 2.0 * t2 - t);
    double lb = 0.5 * (3.0 * t3 - 5.0 * t2 + 2.0);
    double lc = 0.5 * (-3.0 * t3 + 4.0 * t2 + t);
    double ld = 0.5 * (t3 - t2);

    // At the start of the list (i0 = 0) the left neighbour clamps onto il, so its weight is merged
    // into il's. At the end, ir2 clamps onto ir. Each sample therefore appears once, and the
    // weights still sum to 1. Both merges can only coincide with two samples, which Process has
    // already turned into Linear.
    if (im == il)
    {
      indices = [il, ir, ir2];
      weights = [la + lb, lc, ld];
    }
    else if (ir == ir2)
    {
      indices = [im, il, ir];
      weights = [la, lb, lc + ld];
    }
    else
    {
      indices = [im, il, ir, ir2];
      weights = [la, lb, lc, ld];
    }
  }

  /// <summary>
  /// Blends the items at the given indices with their matching weights. Returns false with a
  /// failure message when the type cannot be blended, and true otherwise. Curve and mesh blending
  /// check the token and can throw on cancellation, and the polyline and curve helpers throw on
  /// incompatible input.
  /// </summary>
  public static bool TryInterpolate(ITwig twig, int[] indices, double[] weights, out IPear pear, out Message failure, CancellationToken token)
  {
    pear = null;
    failure = null;

    // Any null sample yields success with no value, rather than an error.
    foreach (int i in indices)
    {
      if (twig.NullAt(i))
        return true;
    }

    var meta = new List<MetaData>();

    foreach (int i in indices)
      meta.Add(twig.MetaAt(i));

    // The output keeps only the metadata shared by all the blended samples.
    var common = MetaData.FindCommonData(meta);
    var type = ResolveTypeOverlap(twig, indices);

    if (type == typeof(double))
    {
      double d = InterpolateDoubles(indices.Convert(i => (double)twig.ItemAt(i)), weights);
      pear = Garden.Pear(d, common);
      return true;
    }

    if (type == typeof(int))
    {
      // Integers blend into a double, so a fractional result is not truncated.
      double d = InterpolateIntegers(indices.Convert(i => (int)twig.ItemAt(i)), weights);
      pear = Garden.Pear(d, common);
      return true;
    }

    if (type == typeof(DateTime))
    {
      var date = InterpolateDates(indices.Convert(i => (DateTime)twig.ItemAt(i)), weights);
      pear = Garden.Pear(date, common);
      return true;
    }

    if (type == typeof(TimeSpan))
    {
      var time = InterpolateTimes(indices.Convert(i => (TimeSpan)twig.ItemAt(i)), weights);
      pear = Garden.Pear(time, common);
      return true;
    }

    if (type == typeof(Interval))
    {
      var i = InterpolateIntervals(indices.Convert(i => (Interval)twig.ItemAt(i)), weights);
      pear = Garden.Pear(i, common);
      return true;
    }

    if (type == typeof(Plane))
    {
      var p = InterpolatePlanes(indices.Convert(i => (Plane)twig.ItemAt(i)), weights);
      pear = Garden.Pear(p, common);
      return true;
    }

    if (type == typeof(Line))
    {
      var l = InterpolateLines(indices.Convert(i => (Line)twig.ItemAt(i)), weights);
      pear = Garden.Pear(l, common);
      return true;
    }

    if (type == typeof(Triangle))
    {
      var t = InterpolateTriangles(indices.Convert(i => (Triangle)twig.ItemAt(i)), weights);
      pear = Garden.Pear(t, common);
      return true;
    }

    if (type == typeof(Rectangle3d))
    {
      var r = InterpolateRectangles(indices.Convert(i => (Rectangle3d)twig.ItemAt(i)), weights);
      pear = Garden.Pear(r, common);
      return true;
    }

    if (type == typeof(Polyline))
    {
      var p = InterpolatePolylines(indices.Convert(i => (Polyline)twig.ItemAt(i)), weights);
      pear = Garden.Pear(p, common);
      return true;
    }

    if (type == typeof(Circle))
    {
      var c = InterpolateCircles(indices.Convert(i => (Circle)twig.ItemAt(i)), weights);
      pear = Garden.Pear(c, common);
      return true;
    }

    if (type == typeof(Arc))
    {
      var a = InterpolateArcs(indices.Convert(i => (Arc)twig.ItemAt(i)), weights);
      pear = Garden.Pear(a, common);
      return true;
    }

    // Any Curve subtype is accepted here, and the result is always a NurbsCurve.
    if (typeof(Curve).IsAssignableFrom(type))
    {
      var c = InterpolateCurves(indices.Convert(i => (Curve)twig.ItemAt(i)), weights, token);
      pear = Garden.Pear(c, common);
      return true;
    }

    if (type == typeof(Box))
    {
      var b = InterpolateBoxes(indices.Convert(i => (Box)twig.ItemAt(i)), weights);
      pear = Garden.Pear(b, common);
      return true;
    }

    if (type == typeof(Tube))
    {
      var t = InterpolateTubes(indices.Convert(i => (Tube)twig.ItemAt(i)), weights);
      pear = Garden.Pear(t, common);
      return true;
    }

    if (type == typeof(Sphere))
    {
      failure = Message.Error("Undefined Interpolation", "Spheres don't work yet.");
      return false;
    }

    if (type == typeof(Mesh))
    {
      var meshes = indices.Convert(i => (Mesh)twig.ItemAt(i));
      // Vertex positions are blended index by index, so the meshes must match in vertex count,
      // face count, colour count and face layout first.
      if (!ValidateMeshes(meshes, out var meshFailure))
      {
        failure = Message.Error("Incompatible Meshes", meshFailure);
        return false;
      }

      var m = InterpolateMesh(meshes, weights, token);
      pear = Garden.Pear(m, common);
      return true;
    }

    if (typeof(Surface).IsAssignableFrom(type))
      return true;

    // Fallback for other types: each item is scaled by its weight through Arithmetic, and then the
    // scaled items are summed left to right. The first failure of either step aborts the blend.
    var objs = new object[indices.Length];

    for (int i = 0; i < indices.Length; i++)
    {
      objs[i] = TryMul(twig.ItemAt(indices[i]), weights[i]);

      if (objs[i] is null)
      {
        failure = Message.Error("Unsupported Data", "This type if data cannot be interpolated.");
        return false;
      }
    }

    var obj = objs[0];

    for (int i = 1; i < objs.Length; i++)
    {
      obj = TryAdd(obj, objs[i], out failure);

      if (obj is null)
        return false;
    }

    pear = Garden.IPear(obj, common);
    return true;
  }

  /// <summary>
  /// Returns null instead of throwing when Arithmetic cannot multiply this item by a number.
  /// </summary>
  private static object TryMul(object item, double factor)
  {
    try
    {
      return Arithmetic.Apply(Arithmetic.Operation.Mul, item, factor);
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// Reports a null sum and an exception with the same failure message, so the caller only needs to
  /// test for null.
  /// </summary>
  private static object TryAdd(object itemA, object itemB, out Message failure)
  {
    try
    {
      var rs = Arithmetic.Apply(Arithmetic.Operation.Add, itemA, itemB);
      failure = rs is null ? Message.Error("Arithmetic Failure", "Values of these types cannot be added and thus not interpolated.") : null;
      return rs;
    }
    catch
    {
      failure = Message.Error("Arithmetic Failure", "Values of these types cannot be added and thus not interpolated.");
      return null;
    }
  }

  /// <summary>
  /// A value-type constraint on the list already fixes the type. Otherwise the common type of the
  /// selected items is computed, so a mixed list of curve subtypes can resolve to a shared base
  /// type.
  /// </summary>
  private static Type ResolveTypeOverlap(ITwig twig, int[] indices)
  {
    var constraint = twig.Constraint;

    if (constraint.IsValueType)
      return constraint;

    var to = new TypeOverlap(twig.TypeAt(indices[0]));

    for (int i = 1; i < indices.Length; i++)
      to.Include(twig.TypeAt(indices[i]));

    return to.CommonType;
  }

  /// <summary>
  /// Blends vertex positions and vertex colours across meshes that ValidateMeshes has accepted. The
  /// result reuses the first mesh's faces.
  /// </summary>
  public static Mesh InterpolateMesh(Mesh[] meshes, double[] weights, CancellationToken token)
  {
    // Catmull weights can push colour channels outside 0..255, so each channel is rounded and
    // clamped. The three-argument FromArgb makes the result fully opaque.
    int B(double d) => ((int)Math.Round(d)).Clip(0, 255);

    var verts = new Point3d[meshes[0].Vertices.Count];
    // Colours are accumulated as vectors so the weighted sums can hold fractions and negative
    // values until they are clamped at the end.
    var colours = new Vector3d[meshes[0].VertexColors.Count];

    for (int i = 0; i < meshes.Length; i++)
    {
      token.ThrowIfCancellationRequested();

      var mesh = meshes[i];
      double w = weights[i];

      for (int j = 0; j < verts.Length; j++)
        verts[j] += w * mesh.Vertices.Point3dAt(j);

      if (colours.Length > 0)
      {
        for (int j = 0; j < verts.Length; j++)
        {
          token.ThrowIfCancellationRequested();

          var c = mesh.VertexColors[j];
          colours[j] += w * new Vector3d(c.R, c.G, c.B);
        }
      }
    }

    var m = new Mesh();
    m.Vertices.AddVertices(verts);
    m.Faces.AddFaces(meshes[0].Faces);

    // Colours are written only when every vertex has one.
    if (colours.Length == verts.Length)
    {
      for (int i = 0; i < colours.Length; i++)
      {
        token.ThrowIfCancellationRequested();

        var c = colours[i];
        var z = System.Drawing.Color.FromArgb(B(c.X), B(c.Y), B(c.Z));
        m.VertexColors.SetColor(i, z);
      }
    }

    // Blended positions invalidate the input normals, so both vertex and face normals are
    // recomputed.
    m.Normals.ComputeNormals();
    m.FaceNormals.ComputeFaceNormals();
    return m;
  }

  public static bool ValidateMeshes(Mesh[] meshes, out string failure)
  {
    int faces = meshes[0].Faces.Count;
    int verts = meshes[0].Vertices.Count;
    int colours = meshes[0].VertexColors.Count;

    for (int i = 1; i < meshes.Length; i++)
    {
      if (meshes[i].Vertices.Count != verts)
      {
        failure = "Meshes must have an identical number of vertices.";
        return false;
      }

      if (meshes[i].Faces.Count != faces)
      {
        failure = "Meshes must have an identical number of faces.";
        return false;
      }

      if (meshes[i].VertexColors.Count != colours)
      {
        failure = "Meshes must have an identical number of vertex colours.";
        return false;
      }
    }

    // Equal face counts are not enough: the flattened vertex indices of every face must match
    // those of the first mesh.
    var fs0 = meshes[0].Faces.ToIntArray(false);

    for (int i = 1; i < meshes.Length; i++)
    {
      var fsI = meshes[i].Faces.ToIntArray(false);

      for (int j = 0; j < fs0.Length; j++)
      {
        if (fs0[j] != fsI[j])
        {
          failure = "Meshes must have identical facet topologies.";
          return false;
        }
      }
    }

    failure = null;
    return true;
  }

  /// <summary>
  /// Blends control points, control-point weights and both knot vectors of surfaces with matching
  /// layouts, such as those ValidateSurfaces accepts. Equal point counts and degrees give equal
  /// knot counts, so the knot loops line up.
  /// </summary>
  public static NurbsSurface InterpolateSurface(NurbsSurface[] surfaces, double[] weights)
  {
    var ns = surfaces[0].Duplicate() as NurbsSurface;

    for (int i = 0; i < ns.Points.CountU; i++)
    {
      for (int j = 0; j < ns.Points.CountV; j++)
      {
        var pt = Point3d.Origin;
        double w = 0;

        for (int k = 0; k < surfaces.Length; k++)
        {
          var cp = surfaces[k].Points.GetControlPoint(i, j);
          pt += weights[k] * cp.Location;
          w += weights[k] * cp.Weight;
        }

        // A blended weight within a few representable steps of 1 is snapped to exactly 1.
        if (w.NumbersBetween(1) < 16)
          w = 1;

        ns.Points.SetControlPoint(i, j, new ControlPoint(pt, w));
      }
    }

    for (int i = 0; i < ns.KnotsU.Count; i++)
    {
      double k = 0;

      for (int j = 0; j < surfaces.Length; j++)
        k += weights[j] * surfaces[j].KnotsU[i];

      ns.KnotsU[i] = k;
    }

    for (int i = 0; i < ns.KnotsV.Count; i++)
    {
      double k = 0;

      for (int j = 0; j < surfaces.Length; j++)
        k += weights[j] * surfaces[j].KnotsV[i];

      ns.KnotsV[i] = k;
    }

    return ns;
  }

  /// <summary>
  /// Checks the properties that InterpolateSurface depends on: control-point counts, degree and
  /// periodicity in both directions must all match the first surface.
  /// </summary>
  public static bool ValidateSurfaces(NurbsSurface[] surfaces, out string failure)
  {
    int u = surfaces[0].Points.CountU;
    int v = surfaces[0].Points.CountV;
    int uDeg = surfaces[0].Degree(0);
    int vDeg = surfaces[0].Degree(1);
    bool uPer = surfaces[0].IsPeriodic(0);
    bool vPer = surfaces[0].IsPeriodic(1);

    for (int i = 1; i < surfaces.Length; i++)
    {
      if (surfaces[i].Points.CountU != u || surfaces[i].Points.CountV != v)
      {
        failure = "Surfaces must have an identical control-point layout.";
        return false;
      }

      if (surfaces[i].Degree(0) != uDeg || surfaces[i].Degree(1) != vDeg)
      {
        failure = "Surfaces must have the same degree in both directions.";
        return false;
      }

      if (surfaces[i].IsPeriodic(0) != uPer || surfaces[i].IsPeriodic(1) != vPer)
      {
        failure = "Surfaces must have the same periodicity in both directions.";
        return false;
      }
    }

    failure = null;
    return true;
  }

  public static double InterpolateDoubles(double[] numbers, double[] weights)
  {
    double res = 0;

    for (int i = 0; i < numbers.Length; i++)
      res += weights[i] * numbers[i];

    return res;
  }

  public static double InterpolateIntegers(int[] numbers, double[] weights)
  {
    double res = 0;

    for (int i = 0; i < numbers.Length; i++)
      res += weights[i] * numbers[i];

    return res;
  }

  /// <summary>
  /// Ticks are summed as a BigInteger, so weighted sums of large dates cannot overflow a long.
  /// Results outside the DateTime range clamp to MinValue or MaxValue. The result has an
  /// unspecified Kind.
  /// </summary>
  public static DateTime InterpolateDates(DateTime[] dates, double[] weights)
  {
    var ticks = System.Numerics.BigInteger.Zero;

    for (int i = 0; i < dates.Length; i++)
      ticks += Arithmetic.MulFloatInteger(weights[i], dates[i].Ticks);

    if (ticks <= DateTime.MinValue.Ticks)
      return DateTime.MinValue;

    if (ticks >= DateTime.MaxValue.Ticks)
      return DateTime.MaxValue;

    return new((long)ticks);
  }

  /// <summary>
  /// Uses the same BigInteger summing and clamping as InterpolateDates, applied to the TimeSpan
  /// range.
  /// </summary>
  public static TimeSpan InterpolateTimes(TimeSpan[] times, double[] weights)
  {
    var ticks = System.Numerics.BigInteger.Zero;

    for (int i = 0; i < times.Length; i++)
      ticks += Arithmetic.MulFloatInteger(weights[i], times[i].Ticks);

    if (ticks <= TimeSpan.MinValue.Ticks)
      return TimeSpan.MinValue;

    if (ticks >= TimeSpan.MaxValue.Ticks)
      return TimeSpan.MaxValue;

    return new((long)ticks);
  }

  public static Interval InterpolateIntervals(Interval[] intervals, double[] weights)
  {
    double t0 = 0;
    double t1 = 0;

    for (int i = 0; i < intervals.Length; i++)
    {
      var interval = intervals[i];
      double w = weights[i];
      t0 += w * interval.T0;
      t1 += w * interval.T1;
    }

    return new(t0, t1);
  }

  /// <summary>
  /// Blends start points and end points separately, so the direction of each line matters.
  /// </summary>
  public static Line InterpolateLines(Line[] lines, double[] weights)
  {
    var from = Point3d.Origin;
    var to = Point3d.Origin;

    for (int i = 0; i < lines.Length; i++)
    {
      var line = lines[i];
      double w = weights[i];
      from += w * line.From;
      to += w * line.To;
    }

    return new(from, to);
  }

  public static Triangle InterpolateTriangles(Triangle[] triangles, double[] weights)
  {
    var a = Point3d.Origin;
    var b = Point3d.Origin;
    var c = Point3d.Origin;

    for (int i = 0; i < triangles.Length; i++)
    {
      var tri = triangles[i];
      double w = weights[i];
      a += w * tri.A;
      b += w * tri.B;
      c += w * tri.C;
    }

    return new(a, b, c);
  }

  /// <summary>
  /// The X and Y extents blend as plain numbers, while the frame blends through InterpolatePlanes.
  /// </summary>
  public static Rectangle3d InterpolateRectangles(Rectangle3d[] rectangles, double[] weights)
  {
    var x = new Interval(0, 0);
    var y = new Interval(0, 0);

    for (int i = 0; i < rectangles.Length; i++)
    {
      var rectangle = rectangles[i];
      double w = weights[i];
      x.T0 += w * rectangle.X.T0;
      x.T1 += w * rectangle.X.T1;
      y.T0 += w * rectangle.Y.T0;
      y.T1 += w * rectangle.Y.T1;
    }

    return new(InterpolatePlanes(rectangles, b => b.Plane, weights), x, y);
  }

  /// <summary>
  /// The output has as many points as the first polyline. A count mismatch throws, and the
  /// exception is not caught in TryInterpolate.
  /// </summary>
  public static Polyline InterpolatePolylines(Polyline[] polylines, double[] weights)
  {
    var res = new Point3d[polylines[0].Count];

    for (int i = 0; i < polylines.Length; i++)
    {
      if (polylines[i].Count != res.Length)
        throw new ArgumentException("Incompatible Polylines", "Only polylines with identical number of points can be interpolated.");

      for (int j = 0; j < polylines[i].Count; j++)
        res[j] += weights[i] * polylines[i][j];
    }

    return new(res);
  }

  /// <summary>
  /// Converts every curve to NURBS. If degrees or control-point counts differ, the curves are
  /// rebuilt as a compatible set with the highest point count. Control points, weights and knots
  /// are then blended by index.
  /// </summary>
  public static NurbsCurve InterpolateCurves(Curve[] curves, double[] weights, CancellationToken token)
  {
    var cs = new NurbsCurve[curves.Length];
    var deg = int.MaxValue;
    var deg2 = int.MinValue;
    var cnt = int.MaxValue;
    var cnt2 = int.MinValue;

    for (int i = 0; i < curves.Length; i++)
    {
      token.ThrowIfCancellationRequested();

      // Periodic and open curves cannot share one knot layout, so mixing them throws.
      if (curves[0].IsPeriodic != curves[i].IsPeriodic)
        throw new ArgumentException("Interpolation is not possible between periodic and non-periodic curves.");

      if (curves[i] is NurbsCurve n) cs[i] = n;
      else cs[i] = curves[i].ToNurbsCurve();

      deg = Math.Min(deg, cs[i].Degree);
      deg2 = Math.Max(deg2, cs[i].Degree);
      cnt = Math.Min(cnt, cs[i].Points.Count);
      cnt2 = Math.Max(cnt2, cs[i].Points.Count);
    }

    if (deg != deg2 || cnt != cnt2)
      cs = NurbsCurve.MakeCompatible(cs, Point3d.Unset, Point3d.Unset, 1, cnt2, 0.01, 0.01);

    var pnts = new Point3d[cs[0].Points.Count];
    var weights2 = new double[cs[0].Points.Count];
    var knts = new double[cs[0].Knots.Count];

    for (int i = 0; i < cs.Length; i++)
    {
      for (int j = 0; j < pnts.Length; j++)
      {
        pnts[j] += weights[i] * cs[i].Points[j].Location;
        weights2[j] += weights[i] * cs[i].Points[j].Weight;
      }
    }

    for (int i = 0; i < cs.Length; i++)
    {
      for (int j = 0; j < knts.Length; j++)
        knts[j] += weights[i] * cs[i].Knots[j];
    }

    // The new curve takes the degree and point count from the compatible set, and its points and
    // knots are filled in from the blended arrays.
    var res = new NurbsCurve(cs[0].Degree, pnts.Length);

    for (int i = 0; i < res.Points.Count; i++)
      res.Points[i] = new(pnts[i], weights2[i]);

    for (int i = 0; i < res.Knots.Count; i++)
      res.Knots[i] = knts[i];

    return res;
  }

  public static Plane InterpolatePlanes(Plane[] planes, double[] weights) => InterpolatePlanes(planes, p => p, weights);

  /// <summary>
  /// Blends frames by summing origins and summing the rotation quaternions from WorldXY, then
  /// normalising. The selector lets boxes, circles, arcs, rectangles and tubes share this path.
  /// </summary>
  public static Plane InterpolatePlanes<T>(T[] values, Func<T, Plane> convert, double[] weights)
  {
    var finalOrigin = Point3d.Origin;
    var finalRotation = Quaternion.Zero;
    double maxWeight = double.NegativeInfinity;

    for (int i = 0; i < values.Length; i++)
    {
      double weight = weights[i];
      var plane = convert(values[i]);

      // q and -q describe the same rotation, so signs must agree before summing. Otherwise two
      // equal frames with opposite signs at weights 0.5 and 0.5 would cancel to zero.
      var rot = Quaternion.Rotation(Plane.WorldXY, plane);

      if (i > 0)
      {
        double thresh = finalRotation.A * rot.A
          + finalRotation.B * rot.B
          + finalRotation.C * rot.C
          + finalRotation.D * rot.D;

        if (thresh < 0)
        {
          // Whichever side carries the heavier weight keeps its sign: a current weight above every
          // earlier weight flips the running sum, and otherwise the current rotation is flipped.
          if (weight > maxWeight) finalRotation *= -1;
          else rot *= -1;
        }
      }

      finalOrigin += plane.Origin * weight;
      finalRotation += rot * weight;
      maxWeight = Math.Max(maxWeight, weight);
    }

    finalRotation.Unitize();
    finalRotation.GetRotation(out var res);
    res.Origin = finalOrigin;
    return res;
  }

  public static Box InterpolateBoxes(Box[] boxes, double[] weights)
  {
    var x = new Interval(0, 0);
    var y = new Interval(0, 0);
    var z = new Interval(0, 0);

    for (int i = 0; i < boxes.Length; i++)
    {
      var box = boxes[i];
      double w = weights[i];
      x.T0 += w * box.X.T0;
      x.T1 += w * box.X.T1;
      y.T0 += w * box.Y.T0;
      y.T1 += w * box.Y.T1;
      z.T0 += w * box.Z.T0;
      z.T1 += w * box.Z.T1;
    }

    // The box extents blend as numbers and are made increasing afterwards, since negative weights
    // can invert an interval.
    return new Box(InterpolatePlanes(boxes, b => b.Plane, weights), x, y, z).MakeIncreasing();
  }

  public static Circle InterpolateCircles(Circle[] circles, double[] weights)
  {
    double r = 0;

    for (int i = 0; i < circles.Length; i++)
      r += weights[i] * circles[i].Radius;

    return new(InterpolatePlanes(circles, b => b.Plane, weights), r);
  }

  /// <summary>
  /// The radius and the angle domain blend as numbers on the blended frame.
  /// </summary>
  public static Arc InterpolateArcs(Arc[] arcs, double[] weights)
  {
    double r = 0;
    var d = new Interval(0, 0);

    for (int i = 0; i < arcs.Length; i++)
    {
      var arc = arcs[i];
      double w = weights[i];
      r += w * arc.Radius;
      d.T0 += w * arc.AngleDomain.T0;
      d.T1 += w * arc.AngleDomain.T1;
    }

    return new(new Circle(InterpolatePlanes(arcs, b => b.Plane, weights), r), d);
  }

  public static Tube InterpolateTubes(Tube[] tubes, double[] weights)
  {
    double r0 = 0;
    double r1 = 0;
    double h = 0;
    double w = 0;

    for (int i = 0; i < tubes.Length; i++)
    {
      var tube = tubes[i];
      double weight = weights[i];
      r0 += weight * tube.Radius1;
      r1 += weight * tube.Radius2;
      h += weight * tube.Height;
      // Each tube's wall is limited to its larger radius before blending.
      double tempWall = Maths.Min(tube.Wall, Maths.Max(tube.Radius1, tube.Radius2));
      w += weight * tempWall;
    }

    return new(InterpolatePlanes(tubes, b => b.Plane, weights), h, r0, r1, w);
  }
}
