/*
 * Builds a splop deformation that carries geometry from around a reference plane onto a surface at
 * a chosen locus, with a rotation angle and a scale, and optionally applies it to a shape. Process
 * converts the target to a brep and resolves the locus to uv parameters and a face index. It then
 * takes a copy of that face's surface and constructs the deformation. An unresolved locus or face
 * returns with an error before any output is set.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Fields;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;
using Grasshopper2.Components;

namespace TransformComponents.Exotic
{
  [Author("ObleDor")]
  [IoId("00000000-0a5a-4a5b-85fc-89b7acad9c3a")]
  public sealed class SplopDeform : Component, IPinCushion
  {
    /// <summary>
    /// Public constructor.
    /// </summary>
    public SplopDeform()
      : base(new Nomen("Splop Deform", "Create a splop deformation which maps from flat space into surface UVW space. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10, Rank.Obscure))
    {
    }


    /// <summary>
    /// Deserialization constructor called by Grasshopper's IO system. Do not use.
    /// </summary>
    public SplopDeform(IReader reader)
      : base(reader)
    {
    }


    /// <summary>
    /// Add input parameters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to deform.", Access.Item, Requirement.MayBeMissing);
      inputs.AddPlane("Plane", "Pl", "Reference plane for splop deformation.", Access.Item, Requirement.MustExist).Set(new Plane[] { Plane.WorldXY });
      // The default target is a sphere of radius 5 centred on the world origin.
      inputs.AddSurface("Surface", "Sf", "Target surface.", Access.Item, Requirement.MustExist).Set(new object[] { new Sphere(Plane.WorldXY, 5) });
      // The default locus is the normalised midpoint (0.5, 0.5).
      inputs.AddSurfaceLocus("Locus", "Lc", "Surface locus where the deformation origin is anchored.", Access.Item, Requirement.MustExist).Set(new SurfaceLocus[] { SurfaceLocus.FromNormalised(new Point2d(0.5, 0.5)) });
      inputs.AddAngle("Angle", "An", "Rotation angle around surface locus.", Access.Item, Requirement.MustExist).Set(new Angle[] { Angle.FromDegrees(0) });
      // A default scale of 1 leaves sizes unchanged.
      inputs.AddNumber("Scale", "Sc", "Scale factor.", Access.Item, Requirement.MustExist).Set(new double[] { 1 });
    }


    /// <summary>
    /// Add output parameters.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Splopped Shape", "Sh", "Shape with applied deformation.", Access.Item);
      outputs.AddDeform("Deformation", "Df", "Splop deformation.", Access.Item);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    { get { yield return AbsoluteTolerancePin.Id; } }
    /// <summary>
    /// Inputs are read by the indices 1 to 5, which follow the order of the AddInputs calls.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      var usePear = access.GetIPear(0, out IPear pear);
      access.GetItem(1, out Plane plane);
      access.GetItem(2, out object target);
      access.GetItem(3, out SurfaceLocus locus);
      access.GetItem(4, out Angle angle);
      access.GetItem(5, out double scale);
      // Converting to a brep lets the locus resolve against multi-face inputs, where faces are
      // addressed by index.
      var brep = SurfaceBroker.ToBrep(target);
      
      // Resolve the uv parameters & face
      if (!locus.ResolveToParameter(brep, out double u, out double v, out int faceI))
      {
        access.AddError("Invalid Locus", "Surface locus could not be resolved.");
        return;
      }

      // If no face was resolved but there is only one, pick that one.
      if (faceI < 0  && brep.Faces.Count == 1) faceI = 0;

      // For example, on a single-face brep a faceI of -1 has just become 0 and passes. On a
      // two-face brep, a faceI of -1, or any faceI of 2 or more, fails here.
      if (faceI < 0 || faceI >= brep.Faces.Count)
      {
        access.AddError("Invalid Locus", "Surface locus could not be resolved to a specific face.");
        return;
      }
      
      // Resolve the face surface (duplicate to guard against odd, non-compliant components).
      var surface = brep.Faces[faceI].DuplicateSurface();
      // u and v are the parameters resolved for this face. The angle is passed as an Angle value
      // rather than converted to radians.
      var deform = new Grasshopper2.Types.Shapes.SplopDeform(plane, surface, new Point2d(u, v), scale, angle);

      access.SetItem(1, deform);
      // Only when a shape was supplied is output 0 filled with the deformed result.
      if (usePear)
        access.SetPear(0, access.TryTransform(pear, deform));
    }
  }
}
