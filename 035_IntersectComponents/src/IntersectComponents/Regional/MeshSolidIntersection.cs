/*
 * Intersects two groups of meshes, each given as a single item or a twig, and outputs the shared
 * solid. Operand turns either access mode into a pear array without nulls. Process then warns
 * about open meshes and runs Rhino's boolean intersection with the solution tolerance and
 * cancellation token. It uses the returned map to attach to each piece metadata taken from the
 * inputs that formed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace IntersectComponents.Regional;
[IoId("00000000-50f6-4e22-b08e-9f6a35f22d1c")]
[Author("ObleDor")]
public sealed class MeshSolidIntersection : Component, IPinCushion
{
  public MeshSolidIntersection()
    : base(new Nomen("Mesh Intersection", "Compute the solid intersection between two sets of closed meshes.", "Intersect", "Operators", 10, Rank.Normal)) { }

  public MeshSolidIntersection(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // Default operands are a box spanning x -12..1 and a radius-5 sphere at the origin, so their
    // shared volume is the part of the sphere where x ≤ 1.
    Mesh inputBoxMesh = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-12, 1), new Interval(-6, 6), new Interval(-6, 6)), 10, 10, 10);
    Mesh inputSphereMesh = Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 5), 10, 10);

    Parameter<Mesh> meshA = inputs.AddMesh("First Mesh", "Ma", "First mesh for intersection.", Access.Item).Set(inputBoxMesh);
    Parameter<Mesh> meshB = inputs.AddMesh("Second Mesh", "Mb", "Second mesh for intersection.", Access.Item).Set(inputSphereMesh);
    meshA.AccessVariability = AccessVariability.ItemsAndTwigs;
    meshB.AccessVariability = AccessVariability.ItemsAndTwigs;
  }

  protected override void AddOutputs(OutputAdder outputs) => outputs.AddMesh("Result", "Ms", "Solid intersection mesh result.");

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  /// <summary>
  /// Returns an empty array, not null, for a null item or a twig of only nulls, and keeps pears
  /// rather than bare meshes so metadata survives to the output.
  /// </summary>
  private static Pear<Mesh>[] Operand(IDataAccess access, int index)
  {
    if (access.AccessIn(index) == Access.Item)
    {
      access.GetPear(index, out Pear<Mesh> pear);
      return pear == null || pear.Item == null ? [] : [pear];
    }

    access.GetTwig(index, out Twig<Mesh> twig);
    return twig.NonNullPears.ToArray();
  }

  protected override void Process(IDataAccess access)
  {
    Pear<Mesh>[] input_A = Operand(access, 0);
    Pear<Mesh>[] input_B = Operand(access, 1);
    access.GetTolerance(out double tolerance);

    for (int i = 0; i < input_A.Length; i++)
    {
      if (!input_A[i].Item.IsClosed)
        access.AddWarning("Open Mesh", "Boolean results on open meshes may yield unexpected results.");
    }
    for (int i = 0; i < input_B.Length; i++)
    {
      if (!input_B[i].Item.IsClosed)
        access.AddWarning("Open Mesh", "Boolean results on open meshes may yield unexpected results.");
    }

    // If either side is empty, nothing can be shared, so the output is an empty twig and the
    // boolean is skipped.
    if (input_A.IsNullOrEmpty() || input_B.IsNullOrEmpty())
    {
      access.SetTwig(0, Garden.ITwigEmpty());
      return;
    }

    MeshBooleanOptions options = new()
    {
      Tolerance = tolerance,
      CancellationToken = access.Solution.Token
    };
    Mesh[] result = Mesh.CreateBooleanIntersection(input_A.Convert(p => p.Item), input_B.Convert(p => p.Item), options, out Rhino.Commands.Result cancel, out int[][] map);
    if (cancel == Rhino.Commands.Result.Cancel)
      return;

    if (cancel == Rhino.Commands.Result.Failure)
    {
      access.AddError("Intersection Failure", "Something went wrong in the computation of the mesh intersection.");
      return;
    }

    if (result.IsNullOrEmpty())
    {
      access.SetTwig(0, Garden.ITwigEmpty());
      return;
    }

    // The map's indices are read against this combined array, so A's pears come first and B's
    // start at offset input_A.Length; with two A meshes, index 3 means input_B[1].
    Pear<Mesh>[] pears = new Pear<Mesh>[input_A.Length + input_B.Length];
    input_A.CopyTo(pears, 0);
    input_B.CopyTo(pears, input_A.Length);
    access.SetTwig(0, Garden.TwigFromPears(BooleanMeta.PearsFromInputMap(result, pears, map)));
  }
}
