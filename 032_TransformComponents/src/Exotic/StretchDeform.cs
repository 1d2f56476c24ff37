/*
 * Builds a stretching deformation along a line and optionally applies it to a shape. Process
 * passes the line and the target length straight to the deformation constructor without checking
 * them. The deformation goes to output 1, and the deformed shape goes to output 0 only when a
 * shape was supplied.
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
  [IoId("00000000-3922-41e6-88bb-3bb91d89c181")]
  public sealed class StretchDeform : Component, IPinCushion
  {
    /// <summary>
    /// Public constructor.
    /// </summary>
    public StretchDeform()
      : base(new Nomen("Stretch Deform", "Create a stretching deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10, Rank.Obscure))
    {
    }


    /// <summary>
    /// Deserialization constructor called by Grasshopper's IO system. Do not use.
    /// </summary>
    public StretchDeform(IReader reader)
      : base(reader)
    {
    }


    /// <summary>
    /// Add input parameters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to stretch.", Access.Item, Requirement.MayBeMissing);
      // The default line runs from the origin to (0,0,1), so its length is 1.
      inputs.AddLine("Line", "Ln", "Line covering the region to be stretched.", Access.Item, Requirement.MustExist).Set(new Line[] { new Line(0, 0, 0, 0, 0, 1) });
      // With the default line, a length of 3 means the stretched line measures 3 from its fixed
      // start at the origin, against the original 1.
      inputs.AddNumber("Length", "Ln", "Length of stretched line, as measured from the fixed start.", Access.Item, Requirement.MustExist).Set(new double[] { 3 });
    }


    /// <summary>
    /// Add output parameters.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Stretched Shape", "Sh", "Shape with applied deformation.", Access.Item);
      outputs.AddDeform("Deformation", "Df", "Stretching deformation.", Access.Item);
    }

    /// <summary>
    /// This iterator yields a single pin id, the absolute tolerance pin.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    { get { yield return AbsoluteTolerancePin.Id; } }
    protected override void Process(IDataAccess access)
    {
      var usePear = access.GetIPear(0, out IPear pear);
      access.GetItem(1, out Line line);
      access.GetItem(2, out double length);

      // length is used as read, so zero or negative values reach the constructor unchanged.
      var deform = new Grasshopper2.Types.Shapes.StretchDeform(line, length);

      access.SetItem(1, deform);
      if (usePear)
        access.SetPear(0, access.TryTransform(pear, deform));
    }
  }
}
