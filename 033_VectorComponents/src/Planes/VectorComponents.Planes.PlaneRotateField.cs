/*
 * Turns a plane so that it follows a vector field sampled at the plane's origin. In 3D mode the
 * x-axis is swung directly onto the field vector. Otherwise the plane only spins about its normal,
 * toward the vector's in-plane direction. Each case with no usable direction raises a warning and
 * passes the input plane through unchanged.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Planes
{
  [IoId("00000000-a976-401e-84cd-b9a4e7194ccd")]
  [Author("ObleDor")]
  public sealed class PlaneRotateField : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public PlaneRotateField() : base(new Nomen("Rotate Plane Field", "Rotate a plane to align with a field.", "Vector", "Plane", 2, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public PlaneRotateField(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Plane", "Pl", "Plane to rotate.", Access.Item, Requirement.MustExist).
        Set(Rhino.Geometry.Plane.WorldXY);
      inputs.AddField("Field", "Fl", "Rotation field.", Access.Item, Requirement.MustExist).
        Set(new Rhino.Geometry.Vector3d(1, 1, 0));
      inputs.AddBoolean("Rotate 3D", "3D", "Allow the plane to rotate freely. If false, the plane z-axis is used as the rotation axis.", Access.Item, Requirement.MustExist).
        Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Rotated plane.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Rhino.Geometry.Plane plane);
      access.GetItem(1, out Field field);
      access.GetItem(2, out bool is3d);
      
      Rhino.Geometry.Transform rot;
      Rhino.Geometry.Vector3d v = field.VectorAt(plane.Origin);

      if (v.IsTiny(1e-32))
      {
        access.AddWarning("Invalid Vector", "A plane cannot be oriented along a zero length vector.");
        access.SetItem(0, plane);
        return;
      }

      if (is3d)
      {
        // This builds the rotation that carries the x-axis onto v about the origin. The y-axis and
        // normal follow wherever that rotation takes them.
        rot = Rhino.Geometry.Transform.Rotation(plane.XAxis, v, plane.Origin);
      }
      else
      {
        // Because origin + v is measured from the origin, u and w are the components of v along
        // the plane's x- and y-axes.
        var flat = plane.ClosestParameter(plane.Origin + v, out double u, out double w);

        if (!flat)
        {
          access.AddWarning("Invalid Vector", "Orientation vector could not be projected onto the plane.");
          access.SetItem(0, plane);
          return;
        }

        // When both components are zero, v lies along the normal and has no in-plane direction to
        // turn toward.
        if (System.Math.Abs(u) < 1e-32 && System.Math.Abs(w) < 1e-32)
        {
          access.AddWarning("Invalid Vector", "A plane cannot be 2d-oriented along a perpendicular vector.");
          access.SetItem(0, plane);
          return;
        }
        else
        {
          // Atan2 gives the angle of v measured from the x-axis. With World XY and the default
          // field (1,1,0), u and w are both 1, so the plane turns 45° about its normal.
          rot = Rhino.Geometry.Transform.Rotation(System.Math.Atan2(w, u), plane.ZAxis, plane.Origin);
        }        
      }

      plane.Transform(rot);
      access.SetItem(0, plane);
    }
  }
}
