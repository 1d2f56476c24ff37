/*
 * Tests one point against a twig of planes, each seen as the boundary of a half space whose inside
 * has negative signed distance. The document's absolute tolerance widens the test, or, when Strict
 * is set, narrows it. It reports whether any plane contains the point, plus the indices of all
 * that do, each carrying the metadata of its plane.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional
{
  [IoId("00000000-b89f-418b-9615-8678c9405516")]
  [Author("ObleDor")]
  public sealed class HalfSpaceContainment : Component, IPinCushion
  {
    public HalfSpaceContainment() : base(new Nomen("Half-Space Containment", "Determine whether a point is contained inside one or more half spaces delineated by planes. Containment is taken to mean a negative signed distance. I.e. the plane normal points towards the outside.", "Intersect", "Relation", 3, Rank.Normal)) { }
    public HalfSpaceContainment(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Spaces", "Bn", "Half space boundaries.", Access.Twig).Set(Plane.WorldXY);
      inputs.AddPoint("Point", "Pt", "Point for inclusion test.", Access.Item).Set(new Point3d(0, 0, 1));
      inputs.AddBoolean("Strict", "St", "If true, the inclusion is strict.", Access.Item).Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Inside", "In", "True if the point is on the inside of at least one of the spaces.", Access.Item);
      outputs.AddInteger("Indices", "Ix", "Indices of all spaces which contain the point.", Access.Twig);
    }

    /// <summary>
    /// Declaring the absolute tolerance pin lets GetTolerance read a user-set tolerance.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return Grasshopper2.Parameters.Standard.AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Plane> spaces);
      access.GetItem(1, out Point3d point);
      access.GetItem(2, out bool strict);
      access.GetTolerance(out double tol);

      bool isIn = false;
      var indices = new List<Pear<int>>();
      // Negating the tolerance turns the bound from "inside or within tol outside" into "at least
      // tol inside". With tol 0.01, a distance of 0.005 passes the non-strict test but fails the
      // strict one, while -0.02 passes both.
      if (strict) tol *= -1;
      for (int i = 0; i < spaces.LeafCount; i++)
      {
        // Null slots are skipped but still take up an index, so the reported indices match
        // positions in the input twig.
        if (!spaces.NullAt(i))
        {
          if (spaces.ItemAt(i).DistanceTo(point) < tol)
          {
            isIn = true;
            // The index is paired with the plane's metadata, so the output twig keeps it.
            indices.Add(Garden.Pear<int>(i, spaces.MetaAt(i)));
          }
        }
      }

      access.SetItem(0, isIn);
      access.SetTwig(1, Garden.TwigFromPears(indices));
    }
  }
}
