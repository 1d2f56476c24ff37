/*
 * Unions every solid in one list input. Process converts the non-null items to Breps and keeps
 * only the ones that convert. It writes nothing for an empty list and passes a single Brep
 * through. Otherwise it runs RhinoCommon's Boolean union at the document tolerance and reports an
 * error when the union comes back empty.
 */
namespace IntersectComponents.Regional;

using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

[IoId("00000000-8230-48da-99e4-642c8db832b0")]
[Author("ObleDor")]
public sealed class SolidUnionList : Component
{
    public SolidUnionList()
      : base(new Nomen("Solid Union List",
                       "Compute the solid union of a list of surfaces.",
                       "Intersect", "Operators", rank: Rank.Normal))
    { }

    public SolidUnionList(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Seed 2 fixes the default boxes. b1 stays on world XY, b2 carries one random rotation, and
      // b3 carries two, since the plane is rotated in place each time.
      var random = new Random(2);
      var plane = Plane.WorldXY;
      var x = new Interval(-3.0, 6.0);
      var y = new Interval(-2.0, 2.0);
      var z = new Interval(0.0, 1.0);
      var b1 = new Box(plane, x, y, z);
      plane.Rotate(random.NextDouble(0.0, Math.PI), random.NextUnitVector3D());
      var b2 = new Box(plane, x, y, z);
      plane.Rotate(random.NextDouble(0.0, Math.PI), random.NextUnitVector3D());
      var b3 = new Box(plane, x, y, z);

      inputs.AddSurface("Surfaces", "Sf", "Surfaces to combine.", Access.Twig, Requirement.MustExist)
            .Set(b1, b2, b3);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Union", "Un", "Combined surfaces.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetITwig(0, out var surfaceTwig);
      _ = access.GetTolerance(out double tol);

      var acceptedBreps = new List<Brep>();
      foreach (var item in surfaceTwig.NonNullItems)
      {
        var brep = SurfaceBroker.ToBrep(item);
        if (brep != null)
        {
          acceptedBreps.Add(brep);
        }
      }

      // With no convertible surfaces the solve simply ends with no output and no error.
      if (acceptedBreps.Count == 0)
      {
        return;
      }

      if (acceptedBreps.Count == 1)
      {
        // Only the converted Brep is emitted, not the input pear it came from.
        access.SetTwig(0, Garden.TwigFromOneValue(acceptedBreps[0]));
        return;
      }

      var result = Brep.CreateBooleanUnion(acceptedBreps, tol);
      // A null or empty union is reported as an error, and no output is written.
      if (result.IsNullOrEmpty())
      {
        access.AddError("Union Failure", "Solid union yielded an empty result.");
        return;
      }
      access.SetTwig<Brep>(0, result);
    }
}
