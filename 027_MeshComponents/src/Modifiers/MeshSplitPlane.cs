/*
 * Cuts a mesh with an infinite plane into the parts above and below it, plus the section polylines
 * along the cut. It checks the plane and reads the absolute tolerance, and the split itself runs
 * in Maths.SplitMeshByPlane. The two resulting meshes are then broken into disjoint pieces, one
 * output item each.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
  [IoId("00000000-f07d-4e9b-8262-6df41ec65630")]
  [Author("RobinM")]
  public sealed class MeshSplitPlane : Component, IPinCushion
  {
    public MeshSplitPlane() : base(new Nomen("Mesh Split Plane", "Split a mesh with an infinite plane.", "Intersect", "Operators", 10))
    { }

    public MeshSplitPlane(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is a box tilted off the world axes and divided 4 × 3 × 1, so the default world
      // XY plane cuts through it.
      var mesh = Mesh.CreateFromBox(new Box(new Plane(Point3d.Origin, new Vector3d(-1, -0.5, 3)), new Interval(-4, 4), new Interval(-3, 3), new Interval(-1, 1)), 4, 3, 1);
      inputs.AddMesh("Mesh", "Ms", "Mesh to split.").Set(mesh);
      inputs.AddPlane("Plane", "Pl", "Splitting plane.").Set(Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Above", "Ab", "Mesh fragments on the positive side of the plane.", Access.Twig);
      outputs.AddMesh("Below", "Be", "Mesh fragments on the negative side of the plane.", Access.Twig);
      outputs.AddPolyline("Sections", "Sc", "Cut polylines where the plane intersects the mesh.", Access.Twig);
    }

    /// <summary>
    /// Declaring AbsoluteTolerancePin here is what lets the component accept a tolerance pin, which
    /// GetTolerance then reads in Process.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }


    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Mesh ms);
      access.GetItem(1, out Plane plane);

      // An invalid plane raises an error and returns before any output is set.
      if (!plane.IsValid)
      {
        access.AddError("Invalid Plane", "Meshes cannot be split with invalid planes.");
        return;
      }
      
      access.GetTolerance(out double tolerance);
      var token = access.Solution.Token;

      var result = Maths.SplitMeshByPlane(ms, plane, tolerance, token);

      var above = result.Item1;
      var below = result.Item2;
      var cuts = result.Item3;

      // If the solution is cancelled during the split, the method returns before setting outputs,
      // so partial results are never sent out.
      if (token.IsCancellationRequested)
        return;

      // A side with no faces gives an empty twig instead of being split into pieces.
      var aboveMs = above.Faces.Count == 0 ? Array.Empty<Mesh>() : above.SplitDisjointPieces();
      var belowMs = below.Faces.Count == 0 ? Array.Empty<Mesh>() : below.SplitDisjointPieces();

      access.SetTwig(0, aboveMs);
      access.SetTwig(1, belowMs);
      access.SetTwig(2, cuts);
    }
  }
}
