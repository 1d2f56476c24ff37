/*
 * Classifies an input shape as above, on, or below a reference plane and writes the answer both as
 * a boolean and as an integer. A point is tested directly with Aboveness. Any other shape goes
 * through its type assistant, which returns the shape's bounding box in the plane's own
 * coordinates, and both box corners are then classified against world XY. The flags from these
 * tests are merged into one result, so a box that touches the plane or has corners on opposite
 * sides counts as coincident.
 */
using System;
using System.Linq;

using Grasshopper.Components;
using Grasshopper.Elements;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;

namespace IntersectComponents.Region
{
  [IoId("00000000-3a74-44da-aa66-f2c7e1c14672")]
  public sealed class AbovePlane : Component
  {
    public AbovePlane() : base(new Nomen(
        "Above Plane",
        "Test whether a shape is above or below a plane.",
        "Intersect",
        "Relation"
    ))
    { }
    public AbovePlane(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default shape is a point one unit above the origin, so with the default WorldXY plane
      // the component reports true and 1 on its own.
      inputs.AddGeneric(
          "Shape",
          "Sh",
          "Shape for plane relation test."
      ).Set(new Rhino.Geometry.Point3d(0, 0, 1));
      inputs.AddPlane(
          "Plane",
          "Pl",
          "Reference plane."
      ).Set(Rhino.Geometry.Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean(
          "Boolean Relation",
          "Rb",
          "Boolean relation (above or coincident = true, below = false)."
      );
      var intOutput = outputs.AddInteger(
          "Integer Relation",
          "Ri",
          "Integer relation (above = 1, coincident = 0, below = -1)."
      );
      // These presets label the three integer values that Process can write.
      intOutput.Presets.Add("-1 (below)", -1);
      intOutput.Presets.Add(" 0 (coincident)", 0);
      intOutput.Presets.Add("+1 (above)", 1);
    }

    protected override void Process(IDataAccess access)
    {
      // Input data
      access.GetItem(0, out object shape);
      access.GetItem(1, out Rhino.Geometry.Plane plane);

      // These flags collect one test for a point or two for box corners, and they are resolved
      // together after the branch.
      var above   = false;
      var below   = false;
      var coincid = false;

      if (shape is Rhino.Geometry.Point3d point)
      {
        var relationship = Aboveness(point, plane);

        if      (relationship == 0) coincid = true;
        else if (relationship <  0) below   = true;
        else                        above   = true;
      }
      else
      {
        access.VerifyAssistant(shape, out ITypeAssistant assistant);

        // Without box transform support the shape cannot be placed relative to the plane, so the
        // component stops with an error and writes no outputs.
        if (!assistant.ZupportsTransformBox)
        {
          access.AddError("Invalid Data", "Only data with a defined bounding box metric can be used in this component.");
          return;
        }

        // Mapping the plane onto world XY turns the box's Z values into signed heights above the
        // input plane. For example, with a plane at z=2 and normal +Z, a shape spanning z=1..3
        // gives Min.Z=-1 and Max.Z=1.
        var box = assistant.TransformBox(shape, Rhino.Geometry.Transform.PlaneToPlane(plane, Rhino.Geometry.Plane.WorldXY));

        // In the plane-aligned box, Min and Max carry the lowest and highest heights, so these two
        // corners bound the whole shape.
        var rmin = Aboveness(box.Min, Rhino.Geometry.Plane.WorldXY);

        switch (rmin)
        {
          case 0:  coincid = true; break;
          case -1: below   = true; break;
          case 1:  above   = true; break;
        }

        var rmax = Aboveness(box.Max, Rhino.Geometry.Plane.WorldXY);

        switch (rmax)
        {
          case 0:  coincid = true; break;
          case -1: below   = true; break;
          case 1:  above   = true; break;
        }
      }

      // A straddling shape is treated like one touching the plane: with the example box above,
      // rmin is -1 and rmax is 1, so the outputs are true and 0.
      if (coincid || (above && below))
      {
        // Line or surface in/on plane
        access.SetItem(0, true);
        access.SetItem(1,  0);
      }
      else if (above)
      {
        access.SetItem(0, true);
        access.SetItem(1, 1);
      }
      else if (below)
      {
        access.SetItem(0, false);
        access.SetItem(1, -1);
      }
      else
      {
        access.AddError("Undefined Relation.", "No valid above/below relationship could be determined.");
      }
    }

    /// <summary>
    /// Returns the sign of the point's signed distance to the plane, with distances inside Rhino's
    /// zero tolerance giving 0. A positive result means the point is on the side the plane's Z axis
    /// points to.
    /// </summary>
    private static int Aboveness(Rhino.Geometry.Point3d point, Rhino.Geometry.Plane plane)
    {
      var distance = plane.DistanceTo(point);

      if (Math.Abs(distance) < Rhino.RhinoMath.ZeroTolerance) return 0;
      else if (distance < 0.0) return -1;
      else return 1;
    }
    }
  }
