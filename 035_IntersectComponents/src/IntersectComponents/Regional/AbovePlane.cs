/*
 * Classifies a shape as above, below, or coincident with or straddling a plane, and outputs both a
 * boolean and an integer result. A point is tested directly by its signed distance. Any other data
 * needs an assistant that can transform a bounding box, and only that box's minimum and maximum
 * corners are tested, measured in the plane's frame. Each test sets one of three flags, and the
 * flags combine so that coincidence or a mix of above and below gives 0, only above gives 1 and
 * only below gives -1.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace IntersectComponents.Regional
{
  [IoId("00000000-3a74-44da-aa66-f2c7e1c14672")]
  [Author("DevAlpha")]
  public sealed class AbovePlane : Component
  {
    public AbovePlane()
      : base(new Nomen("Above Plane", "Test whether a shape is above or below a plane.", "Intersect", "Relation", 1, Rank.Normal, null)) { }
    public AbovePlane(GrasshopperIO.IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var input_shape = inputs.AddGeneric("Shape", "Sh", "Shape for plane relation test.", Grasshopper2.Parameters.Access.Item);
      // The default point (0,0,1) lies one unit above world XY, so the default results are true
      // and 1.
      input_shape.Set(new Point3d(0, 0, 1));

      var input_plane = inputs.AddPlane("Plane", "Pl", "Reference plane.", Grasshopper2.Parameters.Access.Item);
      input_plane.Set(Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Boolean Relation", "Rb", "Boolean relation between shape and plane:¶true = above or coincident¶false = below", Grasshopper2.Parameters.Access.Item);
      var int_param = outputs.AddInteger("Integer Relation", "Ri", "Integer relation between shape and plane:¶1 = above¶0 = coincident¶-1 = below", Grasshopper2.Parameters.Access.Item);
      // The presets name the three integer values that Process can write.
      int_param.Presets.Add("Below", "Shape is fully below the plane.", -1);
      int_param.Presets.Add("Coincident", "Shape is both above and below the plane.", 0);
      int_param.Presets.Add("Above", "Shape is fully above the plane.", 1);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object shape);
      access.GetItem(1, out Plane plane);

      // The flags accumulate over every tested point, and more than one of them can end up set.
      bool belowish = false;
      bool aboveish = false;
      bool coincident = false;

      if (shape is Point3d point)
      {
        int b = Aboveness(point, plane);
        if (b == 0)
          coincident = true;
        else if (b < 0)
          belowish = true;
        else
          aboveish = true;
      }
      else
      {
        // Grab the type assistant for the input data so we can play around with it
        access.VerifyAssistant(shape, out var assistant);
        if (!assistant.ZupportsTransformBox)
        {
          access.AddError("Invalid Data", "Only data with a defined bounding box metric can be used in this component.");
          return;
        }

        // Currently we use the bounding box corners to determine the relationship.
        // This isn't generally valid, but it is valid for boxy objects for which
        // there would also be a generic bounding box concept. We can make this test
        // more sophisticated in a future version of the plugin.
        var box = assistant.TransformBox(shape, Transform.PlaneToPlane(plane, Plane.WorldXY));

        // In this frame Min holds the lowest Z and Max the highest; a box spanning z=-1 to z=2
        // sets both belowish and aboveish and is reported as coincident.
        var a = Aboveness(box.Min, Plane.WorldXY);
        if (a == 0)
          coincident = true;
        else if (a < 0)
          belowish = true;
        else
          aboveish = true;

        a = Aboveness(box.Max, Plane.WorldXY);
        if (a == 0)
          coincident = true;
        else if (a < 0)
          belowish = true;
        else
          aboveish = true;
      }

      // && binds tighter than ||, so this reads coincident || (aboveish && belowish); true is
      // reported for both coincident and above.
      if (coincident || aboveish && belowish) // coincident
      {
        access.SetItem(0, true);
        access.SetItem(1, 0);
        return;
      }
      if (aboveish) // above
      {
        access.SetItem(0, true);
        access.SetItem(1, 1);
        return;
      }
      if (belowish) // below
      {
        access.SetItem(0, false);
        access.SetItem(1, -1);
        return;
      }

      // Reached only when none of the three flags is set.
      access.AddError("Undefined Relation.", "No valid above/below relationship could be determined.");
    }

    // -1 is below
    // 0 is coincident
    // 1 is above
    // https://math.stackexchange.com/a/3763307/537902
    static int Aboveness(Point3d point, Plane plane)
    {
      // Plane.DistanceTo is signed, positive on the side the normal points to. A magnitude under
      // 1e-12 counts as on the plane; for example, (0,0,-0.5) against world XY gives -0.5 and
      // returns -1.
      double value = plane.DistanceTo(point);
      if (Math.Abs(value) < 1e-12)
        return 0;

      if (value < 0)
        return -1;

      return 1;
    }
  }
}
