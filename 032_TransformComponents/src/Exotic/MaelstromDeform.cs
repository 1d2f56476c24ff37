/*
 * Builds a spiral deformation on a base plane from a start radius, an end radius and a sweep
 * angle, and optionally applies it to a supplied shape. The radius inputs are fields, but Process
 * samples each one once at the plane origin, so only each field's value at that point matters. The
 * deformation always goes to output 1, and the deformed shape goes to output 0 only when a shape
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
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;
using Grasshopper2.Components;

namespace TransformComponents.Exotic
{
  /// <summary>
  /// Process reads inputs by the indices 0 to 4, which depend on the order of the AddInputs calls
  /// below.
  /// </summary>
  [Author("TorlaVio")]
  [IoId("00000000-CB57-447F-87FE-051C5DCE70BE")]
  public sealed class MaelstromDeform : Component, IPinCushion
  {
    /// <summary>
    /// Public constructor.
    /// </summary>
    public MaelstromDeform()
      : base(new Nomen("Maelstrom Deform", "Create a spiral deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10, Rank.Obscure))
    {
    }


    /// <summary>
    /// Deserialization constructor called by Grasshopper's IO system. Do not use.
    /// </summary>
    public MaelstromDeform(IReader reader)
      : base(reader)
    {
    }


    /// <summary>
    /// Add input parameters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to maelstrom.", Access.Item, Requirement.MayBeMissing);
      // The default plane is a new copy of world XY.
      inputs.AddPlane("Plane", "Pl", "Spiral base plane.", Access.Item, Requirement.MustExist).Set(new Plane[] { new Plane(Plane.WorldXY) });
      inputs.AddField("Start Radius", "R1", "First radius.", new UiNumber(2, new decimal(1), new decimal(0.1), new decimal(100)), Access.Item, Requirement.MustExist);
      inputs.AddField("End Radius", "R2", "Second radius.", new UiNumber(2, new decimal(10), new decimal(0.1), new decimal(100)), Access.Item, Requirement.MustExist);
      // The default of 90 degrees reaches the deformation constructor as about 1.5708 radians.
      inputs.AddAngle("Angle", "A", "Spiral angle.", Access.Item, Requirement.MustExist).Set(new Angle[] { Angle.FromDegrees(90) });
    }


    /// <summary>
    /// Add output parameters.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Maelstromed Shape", "Sh", "Shape with applied deformation.", Access.Item);
      outputs.AddDeform("Deformation", "Df", "Maelstrom deformation.", Access.Item);
    }

    /// <summary>
    /// This iterator yields exactly one supported pin, the absolute tolerance pin.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    { get { yield return AbsoluteTolerancePin.Id; } }
    protected override void Process(IDataAccess access)
    {
      var usePear = access.GetIPear(0, out IPear pear);
      access.GetItem(1, out Plane plane);
      access.GetItem(2, out Field r1);
      access.GetItem(3, out Field r2);
      access.GetItem(4, out Angle angle);

      // ScalarAt(plane.Origin) collapses each field to a single number, so a field that varies in
      // space contributes only its value at the origin. The angle is passed in radians, so 180
      // degrees becomes about 3.1416.
      var deform = new Grasshopper2.Types.Shapes.MaelstromDeform(plane, r1.ScalarAt(plane.Origin), r2.ScalarAt(plane.Origin), angle.Radians);

      access.SetItem(1, deform);
      // Without a shape on input 0, only the deformation output is written.
      if (usePear)
        access.SetPear(0, access.TryTransform(pear, deform));
    }
  }
}
