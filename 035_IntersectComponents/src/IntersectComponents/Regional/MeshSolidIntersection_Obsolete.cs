/*
 * Intersects two twigs of meshes with Rhino's boolean intersection and outputs the pieces, each
 * with metadata merged from the inputs that produced it. Both inputs are always read as twigs,
 * with nulls removed, and open meshes trigger warnings before the boolean runs. Metadata is
 * resolved inline for each piece from the index map the boolean returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace IntersectComponents.Regional;
[Obsolete]
[IoId("00000000-5B0B-4437-BFE1-9270BCE29118")]
[Author("TorlaVio")]
public sealed class MeshSolidIntersection_Obsolete : Component, IPinCushion
{
  public MeshSolidIntersection_Obsolete()
    : base(new Nomen("Mesh Intersection", "Compute the solid intersection between two closed meshes.", "Intersect", "Operators", 10, Rank.Normal)) { }

  public MeshSolidIntersection_Obsolete(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    Mesh inputBoxMesh = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-12, 1), new Interval(-6, 6), new Interval(-6, 6)), 10, 10, 10);
    Mesh inputSphereMesh = Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 5), 10, 10);

    inputs.AddMesh("First Mesh", "Ma", "First mesh for intersection.", Access.Twig).Set(inputBoxMesh);
    inputs.AddMesh("Second Mesh", "Mb", "Second mesh for intersection.", Access.Twig).Set(inputSphereMesh);
  }

  protected override void AddOutputs(OutputAdder outputs) => outputs.AddMesh("Result", "Ms", "Solid intersection mesh result.");

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Mesh> input_A);
    access.GetTwig(1, out Twig<Mesh> input_B);
    access.GetTolerance(out double tolerance);

    Pear<Mesh>[] input_A_pears = input_A.NonNullPears.ToArray();
    Pear<Mesh>[] input_B_pears = input_B.NonNullPears.ToArray();

    for (int i = 0; i < input_A_pears.Length; i++)
    {
      if (!input_A_pears[i].Item.IsClosed)
        access.AddWarning("Open Mesh", "Boolean results on open meshes may not be reliable.");
    }

    for (int i = 0; i < input_B_pears.Length; i++)
    {
      if (!input_B_pears[i].Item.IsClosed)
        access.AddWarning("Open Mesh", "Boolean results on open meshes may not be reliable.");
    }

    MeshBooleanOptions options = new()
    {
      Tolerance = tolerance,
      CancellationToken = access.Solution.Token
    };
    Mesh[] result = Mesh.CreateBooleanIntersection(input_A_pears.Convert(p => p.Item), input_B_pears.Convert(p => p.Item), options, out Rhino.Commands.Result cancel, out int[][] map);
    // A null result reports an error and leaves the output unset.
    if (result == null)
    {
      access.AddError("The mesh intersection failed.", "Something went wrong in the computation of the mesh intersection.");
      return;
    }

    // A's pears come first and B's follow, because map holds positions in this combined order.
    Pear<Mesh>[] pears = new Pear<Mesh>[input_A_pears.Length + input_B_pears.Length];
    input_A_pears.CopyTo(pears, 0);
    input_B_pears.CopyTo(pears, input_A_pears.Length);

    Pear<Mesh>[] output = new Pear<Mesh>[result.Length];
    for (int i = 0; i < result.Length; i++)
    {
      var existingData = new List<MetaData>();
      // map[i] lists positions in pears of the inputs that formed piece i; only those carrying
      // metadata are collected.
      foreach (int j in map[i])
      {
        if (pears[j].HasMeta())
          existingData.Add(pears[j].Meta);
      }

      MetaData data = null;
      // With one contributor, its metadata is reused directly; with several, FindCommonData
      // reduces them over the indices in map[i]; with none, data stays null. For example, a piece
      // formed from A[0] (with metadata) and B[1] (without) gets A[0]'s metadata.
      if (existingData.Count == 1)
        data = existingData[0];
      else if (existingData.Count > 1)
        data = MetaData.FindCommonData(pears, map[i], out _);

      output[i] = Garden.Pear(result[i], data);
    }
    access.SetTwig(0, Garden.TwigFromPears(output));
  }
}
