/*
 * Builds a deformation that reflects geometry in a surface and optionally applies it to a shape.
 * The Infinite flag switches to reflection in the tangent plane at the closest point on the
 * surface. Process converts the surface input to a brep and stops with an error if that fails.
 * Otherwise the deformation goes to output 1, and the mirrored shape goes to output 0 when a shape
 * was supplied.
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
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;
using Grasshopper2.Components;

namespace TransformComponents.Exotic
{
  [Author("ObleDor")]
  [IoId("00000000-34c0-41ad-88b1-fa9d2348b1fc")]
  public sealed class SurfaceMirrorDeform : Component, IPinCushion
  {
    /// <summary>
    /// Public constructor.
    /// </summary>
    public SurfaceMirrorDeform()
      : base(new Nomen("Mirror In Surface", "Create a surface mirror deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 11, Rank.Obscure))
    {
    }


    /// <summary>
    /// Deserialization constructor called by Grasshopper's IO system. Do not use.
    /// </summary>
    public SurfaceMirrorDeform(IReader reader)
      : base(reader)
    {
    }


    /// <summary>
    /// Add input parameters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      // The default mirror is a wavy wall. A degree 3 control-point curve runs through eleven
      // points at z -4, from x -5 to 5, with y alternating between 0 and 0.1. It is extruded by 8
      // along Z, so it spans z -4 to 4, and then turned into a brep. This brep is rebuilt every
      // time the inputs are added.
      var srf = Rhino.Geometry.Surface.CreateExtrusion(Rhino.Geometry.Curve.CreateControlPointCurve(new[] { new Point3d(-5, 0, -4), new Point3d(-4, 0.1, -4), new Point3d(-3, 0, -4), new Point3d(-2, 0.1, -4), new Point3d(-1, 0, -4), new Point3d(0, 0.1, -4), new Point3d(1, 0, -4), new Point3d(2, 0.1, -4), new Point3d(3, 0, -4), new Point3d(4, 0.1, -4), new Point3d(5, 0, -4) }, 3), new Vector3d(0, 0, 8)).ToBrep();
      inputs.AddGeneric("Shape", "Sh", "Optional shape to mirror in the surface.", Access.Item, Requirement.MayBeMissing);
      inputs.AddSurface("Surface", "Sf", "Mirroring surface.", Access.Item, Requirement.MustExist).Set(new object[] {srf});
      // The default is true, so the tangent-plane reflection is used unless it is switched off.
      inputs.AddBoolean("Infinite","In", "If true, the reflection occurs in the tangent plane at the closest point on the surface.", Access.Item, Requirement.MustExist).Set(new bool[]{true});
    }


    /// <summary>
    /// Add output parameters.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Mirrored Shape", "Sh", "Shape with applied deformation.", Access.Item);
      outputs.AddDeform("Deformation", "Df", "Mirror deformation.", Access.Item);
    }

    /// <summary>
    /// This iterator yields exactly one pin id, the absolute tolerance pin.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    { get { yield return AbsoluteTolerancePin.Id; } }
    protected override void Process(IDataAccess access)
    {
      var usePear = access.GetIPear(0, out IPear pear);
      access.GetItem(1, out object srf);
      access.GetItem(2, out bool infinite);

      // A null brep means the conversion failed, and the error return leaves both outputs unset.
      var brep = SurfaceBroker.ToBrep(srf);
      if (brep is null)
      {
        access.AddError("Invalid Surface", "Surface could not be converted into a Rhino compliant type.");
        return;
      }

      // The brep and the flag are passed unchanged, so the deformation alone decides how the two
      // reflection modes behave.
      var deform = new Grasshopper2.Types.Shapes.SurfaceMirrorDeform(brep, infinite);

      access.SetItem(1, deform);
      if (usePear)
        access.SetPear(0, access.TryTransform(pear, deform));
    }
  }
}
