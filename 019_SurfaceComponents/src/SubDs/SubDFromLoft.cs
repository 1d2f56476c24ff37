/*
 * Lofts a SubD through an ordered set of section curves. Null items are dropped and the rest
 * converted to Rhino curves. At least two curves are needed, then each is turned into NURBS and
 * passed with the closed, corners, creases and divisions settings to SubD.CreateFromLoft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-30b1-4f45-91f4-d195b5fa9ed0")]
  [Author("Contributor2")]
  public sealed class SubDFromLoft : Component
  {
    public SubDFromLoft () : base(new Nomen("SubD From Loft", "Create a SubD surface from a set of lofting curves.", "Surface", "SubD", 1, Rank.Hidden))
    {
    }


    public SubDFromLoft (IReader reader) : base(reader)
    {
    }


    protected override void AddInputs (InputAdder inputs)
    {
      // Default sections: three arcs spanning x 0 to 2, placed at y = 0, 2 and 4.
      var a = new Arc(new Point3d(0, 0, 0), new Point3d(1, 0, .5), new Point3d(2, 0, 0));
      var b = new Arc(new Point3d(0, 2, 0), new Point3d(1, 2, -.25), new Point3d(2, 2, 0));
      var c = new Arc(new Point3d(0, 4, .25), new Point3d(1, 4, 0), new Point3d(2, 4, .3));

      inputs.AddCurve("Sections", "Sc", "Sequence of loft section curves.", Access.Twig).Set(new object[] { a, b, c });
      inputs.AddBoolean("Closed", "Cl", "Close the SubD surface.").Set(new[] { false });
      inputs.AddBoolean("Corners", "Cn", "Add sharp corners to the SubD surface.").Set(new[] { false });
      inputs.AddBoolean("Creases", "Cr", "Add sharp creases to the SubD surface.").Set(new[] { true });
      inputs.AddInteger("Divisions", "Dv", "Number of SubD divisions between sections.", new UiInteger(1, 1, 25));
    }


    protected override void AddOutputs (OutputAdder outputs)
    {
      outputs.AddSurface("SubD Surface", "Sd", "Subdivision surface based on loft.");
    }


    protected override void Process (IDataAccess access)
    {
      access.GetITwig(index: 0, out var o);
      access.GetItem(index: 1, out bool closed);
      access.GetItem(index: 2, out bool corners);
      access.GetItem(index: 3, out bool creases);
      access.GetItem(index: 4, out int divisions);
      // Divisions below 1 are raised to 1, and values above 100000 are lowered to it.
      access.RectifyDomain(ref divisions, (1, 100000), "divisions");

      var v = CurveBroker.ToRhinoCurves(o.NonNullItems).ToArray();
      
      // The check counts curves left after conversion, not raw items, so nulls and failed
      // conversions do not count toward the two needed.
      if (v.Length < 2)
      {
        access.AddError("Insufficient loft sections.", $"The '{access.NameIn(0)}' input must provide at least two valid loft curves.");
        return;
      }

      var c = v.Convert(curve => curve.ToNurbsCurve());
      
      access.SetItem(0, SubD.CreateFromLoft(c, closed, corners, creases, divisions));
    }
  }
}
