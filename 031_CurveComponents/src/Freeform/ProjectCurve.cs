/*
 * Projects one curve along a direction onto a single surface or mesh, or onto a twig of them, and
 * outputs all resulting fragments as one twig. Meshes go through mesh projection, and everything
 * else is first converted to a Brep. Every fragment is wrapped in a ShadowCurve that records the
 * direction and the index of the surface it landed on. When occlusion is on, the fragments are
 * split and each one is trimmed against all the others. Each surviving fragment then receives
 * metadata merged from the input curve and from its surface.
 */
namespace CurveComponents.Freeform;

using Grasshopper2.Extensions;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters.Standard;

/// <summary>
/// A component which allows for projecting a curve linearly onto one or more
/// surfaces.
/// </summary>
[IoId("00000000-79e3-4d70-8bc1-b4bd1078fa8e")]
[Author("ObleDor")]
public sealed class ProjectCurve : Component, IPinCushion
{
  /// <summary>
  /// Initializes a new instance of the <see cref="ProjectCurve" /> class.
  /// </summary>
  public ProjectCurve()
    : base(new Nomen("Project Curve",
                     "Project a curve in a given direction onto one or more surfaces.",
                     "Curve",
                     "Freeform",
                     30,
                     Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="ProjectCurve" /> class.
  /// </summary>
  /// <param name="reader">Reader with which to read archived data.</param>
  public ProjectCurve(IReader reader)
    : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to project.", Access.Item, Requirement.MustExist)
          .Set(new Rectangle3d(Plane.WorldXY,
                               new Interval(-3.0, 3.0),
                               new Interval(-3.0, 3.0)));

    inputs.AddSurface("Surface", "Sf", "Surface or mesh to project onto.", Access.Item, Requirement.MustExist)
          .Set(new Sphere(new Point3d(0.0, 0.0, -5.0), 5.0));
    // Lets the surface input take either a single item or a whole twig, so Process checks which
    // access it received before reading.
    inputs[1].AccessVariability = AccessVariability.ItemsAndTwigs;
    ((SurfaceParameter)inputs[1]).AcceptMeshes = true;

    inputs.AddVector("Direction", "Dr", "Projection direction.", Access.Item, Requirement.MustExist)
          .Set(-Vector3d.ZAxis);

    inputs.AddBoolean("Occluded", "Oc",
            "If true, projected curve segments are trimmed when they are occluded "
            + "by earlier projected curves.",
            Access.Item,
            Requirement.MustExist)
          .Set(false);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Curves", "Cr", "Projected curve fragments.", Access.Twig);
  }

  /// <inheritdoc />
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get { yield return AbsoluteTolerancePin.Id; }
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // We do not need the curve assistant as we require Rhino.Geometry types.
    access.GetIPear(0, out var crvPear);
    // The raw pear is read instead of the bare item so that the curve's metadata is still
    // available for merging at the end.
    var curve = CurveBroker.ToRhinoCurve(crvPear.Item);
    if (curve is null)
    {
      access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant type.");
      return;
    }

    access.GetItem<Vector3d>(2, out var dir);
    access.GetItem<bool>(3, out var occluded);
    access.GetTolerance(out double tol);

    // Iterate over surfaces in order. We need this to measure occlusion.
    var surfYs = new List<IPear>();
    // Both branches fill surfYs, and a position in that list becomes the SurfaceIndex stored on
    // each fragment. A twig contributes only its non-null pears, so indexes count those alone.
    if (access.AccessIn(1) == Access.Item)
    {
      access.GetIPear(1, out var surfY);
      surfYs.Add(surfY);
    }
    else
    {
      access.GetITwig(1, out var srfsY);
      surfYs.AddRange(srfsY.NonNullPears);
    }

    var measCrvs = new List<ShadowCurve>(surfYs.Count * 4);
    // Runs from the last surface to the first, so fragments of higher surface indexes come earlier
    // in measCrvs. For surfaces 0, 1 and 2, the order is the fragments of 2, then 1, then 0.
    for (var i = surfYs.Count - 1; i >= 0; i--)
    {
      Curve[]? crvs;
      if (surfYs[i].Item is Mesh msh)
      {
        crvs = Curve.ProjectToMesh(curve, msh, dir, tol);
      }
      else
      {
        var y = SurfaceBroker.ToBrep(surfYs[i].Item);
        if (y is null)
        {
          access.AddWarning("Invalid Surface", "Surface could not be converted into Rhino compliant geometry.");
          // A surface that cannot be converted is skipped with a warning, but its slot in surfYs
          // remains, so the indexes of later surfaces still match.
          continue;
        }

        crvs = Curve.ProjectToBrep(curve, y, dir, tol);
      }

      if (!crvs.IsNullOrEmpty())
      {
        for (var j = 0; j < crvs.Length; j++)
          measCrvs.Add(new ShadowCurve(crvs[j], dir, i, j));
      }
    }

    // When no fragments are produced at all, the output is an empty twig rather than an error.
    if (measCrvs.Count == 0)
    {
      access.SetTwig(0, Garden.ITwigEmpty());
      return;
    }

    if (occluded)
    {
      // Walking backwards lets a fragment be replaced by its split pieces without shifting the
      // entries still to be visited.
      for (var i = measCrvs.Count - 1; i >= 0; i--)
      {
        var split = measCrvs[i].Split();
        if (split is not null)
        {
          measCrvs.RemoveAt(i);
          measCrvs.InsertRange(i, split);
        }
      }

      var result = new List<ShadowCurve>(measCrvs.Count);
      for (var i = 0; i < measCrvs.Count; i++)
      {
        var cur = new List<ShadowCurve> { measCrvs[i] };
        // Each candidate is trimmed against every other entry of measCrvs, which holds the split
        // but untrimmed fragments. As a result, the work grows with the square of the fragment
        // count.
        for (var j = 0; j < measCrvs.Count; j++)
        {
          if (i == j)
            continue;

          for (var k = cur.Count - 1; k >= 0; k--)
          {
            // A trim may return several pieces or none. Those pieces replace cur[k] in place, and
            // the backward walk keeps the unvisited pieces at stable positions.
            var trimmed = cur[k].TrimFromOcclusion(measCrvs[j], tol);
            cur.RemoveAt(k);
            cur.InsertRange(k, trimmed);
          }
        }

        result.AddRange(cur);
      }

      measCrvs = result;
    }

    var pears = new List<Pear<Curve>>();
    foreach (var measCrv in measCrvs)
    {
      // Uses the metadata of the input curve's pear together with that of the surface the fragment
      // was projected onto, found through the fragment's stored SurfaceIndex.
      var meta = MetaData.Merge(MergeBehaviour.Overwrite,
                                crvPear.Meta,
                                surfYs[measCrv.SurfaceIndex].Meta);
      pears.Add(Garden.Pear(measCrv.Curve, meta));
    }

    access.SetTwig(0, Garden.TwigFromPears(pears));
  }
}
