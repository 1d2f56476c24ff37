/*
 * Splits the meshes of the first input with the meshes of the second in one call to
 * Mesh.CreateBooleanSplit. The call uses the tolerance from the tolerance pin and the solution's
 * cancellation token. Both twigs are read as flat arrays, so their branch structure plays no part,
 * and the pieces are output as one twig.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;

namespace IntersectComponents.Regional
{
  [IoId("00000000-0146-41B5-8957-A2D34E3B1C77")]
  [Author("TorlaVio")]
  public sealed class MeshSplit : Component, IPinCushion
  {
    public MeshSplit() : base(new Nomen("Mesh Split", "Split one set of meshes with another set of meshes.", "Intersect", "Operators", 10, Rank.Obscure)) { }
    public MeshSplit(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default box runs from -12 to 1 in X, and the radius 5 sphere at the origin reaches x =
      // 5. The sphere therefore passes through the box's x = 1 face, and the default split has
      // something to cut.
      inputs.AddMesh("Mesh", "Ms", "Meshes to split.", Access.Twig).Set(
        Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-12, 1), new Interval(-6, 6), new Interval(-6, 6)), 10, 10, 10));
      inputs.AddMesh("Splitter", "Sp", "Meshes to split with.", Access.Twig).Set(
        Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 5), 10, 10));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Result", "Ms", "Result of mesh split.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      var meshes = default(Mesh[]);
      access.GetItemArray(0, out meshes);
      var splitter = default(Mesh[]);
      access.GetItemArray(1, out splitter);
      double tolerance;
      access.GetTolerance(out tolerance);

      var options = new MeshBooleanOptions { Tolerance = tolerance, CancellationToken = access.Solution.Token };
      var result = Mesh.CreateBooleanSplit(meshes, splitter, options, out Result fail);
      // A null result leaves the output unset.
      if (!(result is null))
      {
        access.SetTwig(0, result);
      }
    }
  }
}
