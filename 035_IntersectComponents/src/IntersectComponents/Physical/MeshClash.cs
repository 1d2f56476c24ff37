/*
 * Runs Rhino's mesh clash search between two sets of meshes. It returns the clash count and
 * matching lists of clash points, radii, and the index of the clashing mesh in each input set. The
 * tolerance comes from the optional input, or from the tolerance pin when that input is missing. A
 * missing or non-positive limit means no limit. An empty search still sets every output, so
 * downstream parameters receive empty twigs.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;

namespace IntersectComponents.Physical;

[IoId("00000000-c906-401c-8898-c0bab8f7ec41")]
[Author("EvvaLia")]
public sealed class MeshClash : Component, IPinCushion
{
    public MeshClash() : base(
      new Nomen("Mesh Clash",
        "Compute a clash analysis between two sets of meshes.",
        "Intersect", "Intersection", 10, (Rank)10))
    { }
    public MeshClash(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Create sample meshes for testing - 4 overlapping spherical meshes A and
      // 4 overlapping box shaped meshes B
      double[] r = { 2.0, 2.667, 3.333, 4.0 };

      Point3d[] c = {
        new Point3d(-6,  3, -2),
        new Point3d( 2, -5,  4),
        new Point3d( 5,  4, -5),
        new Point3d(-3, -3,  6)
      };

      Point3d[] c2 = {
        new Point3d( 8,  5, -4),
        new Point3d(-5,  1, -0.5),
        new Point3d( 3, -5,  7.5),
        new Point3d( 0.5, -4,  1.5)
      };

      var meshAs = new Mesh[4];
      var meshBs = new Mesh[4];

      for (int i = 0; i < 4; i++)
      {
        var sphere = new Sphere(c[i], r[i]);
        // Each sphere is meshed with 32 by 32 subdivisions.
        meshAs[i] = Mesh.CreateFromSphere(sphere, 32, 32);

        // Each box spans half the radius on every side of its centre, so its edge length equals
        // the radius; for r = 4 it is 4 units wide around c2[i].
        var halfExtent = r[i] / 2;
        var min = c2[i] - new Vector3d(halfExtent, halfExtent, halfExtent);
        var max = c2[i] + new Vector3d(halfExtent, halfExtent, halfExtent);
        var box = new BoundingBox(min, max);
        meshBs[i] = Mesh.CreateFromBox(box, 4, 4, 4);
      }

      inputs.AddMesh("Meshes A", "Ma",
          "First set of meshes.", Access.Twig)
        .Set(meshAs);

      inputs.AddMesh("Meshes B", "Mb",
          "Second set of meshes.", Access.Twig)
        .Set(meshBs);

      inputs.AddNumber("Tolerance", "Tl",
          "Optional distance tolerance for clash detection. If omitted, the Absolute Tolerance Pin is used as a fallback.", 
          new UiNumber(3, 0m, 0m, 1m), Access.Item, Requirement.MayBeMissing);

      inputs.AddInteger("Limit", "Li",
          "Maximum number of clashes to search for. If omitted, all clashes within the tolerance will be found.",
          new UiInteger(100, 1, 100), Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Count", "Nx",
        "Number of clashes found.",
        Access.Item);

      outputs.AddPoint("Points", "Pt",
        "Clash intersection points.",
        Access.Twig);

      outputs.AddNumber("Radii", "Rd",
        "Clash radii at each intersection point.",
        Access.Twig);

      outputs.AddInteger("Index A", "Ia",
        "Index of clashing mesh from the first set.",
        Access.Twig);

      outputs.AddInteger("Index B", "Ib",
        "Index of clashing mesh from the second set.",
        Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return AbsoluteTolerancePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Mesh> twigMeshesA);
      access.GetTwig(1, out Twig<Mesh> twigMeshesB);

      // Tolerance (fall back on the tolerance pin)
      if (!access.GetItem(2, out double tolerance))
      {
        // An explicit Tolerance input takes precedence over the pin; either value is then
        // rectified if negative.
        access.GetTolerance(out tolerance);
      }
      access.RectifyNonNegative(ref tolerance, "tolerance");

      // Optional clash count limit (no upper bound)
      if (!access.GetItem(3, out int count) || count <= 0)
      {
        count = int.MaxValue;
      }

      // ToArrayMethod.Always yields arrays for the search, and the index lookup below uses these
      // same arrays.
      var meshesA = twigMeshesA.ToItemArray(ToArrayMethod.Always);
      var meshesB = twigMeshesB.ToItemArray(ToArrayMethod.Always);

      // Search for clashes between the two sets of meshes.
      var clashes = Rhino.Geometry.Intersect.MeshClash.Search(meshesA, meshesB, tolerance, count);

      // Handle no clashes found
      if (clashes == null || clashes.Length == 0)
      {
        access.SetItem(0, 0);
        access.SetTwig(1, Garden.TwigEmpty<Point3d>());
        access.SetTwig(2, Garden.TwigEmpty<double>());
        access.SetTwig(3, Garden.TwigEmpty<int>());
        access.SetTwig(4, Garden.TwigEmpty<int>());
        return;
      }

      // Clashes found, so extract data
      var points = new Point3d[clashes.Length];
      var radii = new double[clashes.Length];
      var indicesA = new int[clashes.Length];
      var indicesB = new int[clashes.Length];

      for (int i = 0; i < clashes.Length; i++)
      {
        points[i] = clashes[i].ClashPoint;
        radii[i] = clashes[i].ClashRadius;

        // Find meshesA/B indicies
        indicesA[i] = meshesA.FirstIndexOf(clashes[i].MeshA);
        indicesB[i] = meshesB.FirstIndexOf(clashes[i].MeshB);
      }

      access.SetItem(0, clashes.Length);
      access.SetTwig(1, Garden.TwigFromList(points));
      access.SetTwig(2, Garden.TwigFromList(radii));
      access.SetTwig(3, Garden.TwigFromList(indicesA));
      access.SetTwig(4, Garden.TwigFromList(indicesB));
    }
  }
