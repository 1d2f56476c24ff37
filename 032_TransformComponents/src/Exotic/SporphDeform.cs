/*
 * Builds a sporph deformation that maps geometry from the UVW space of a source surface into that
 * of a target surface, and optionally applies it to a shape. Each input is converted with
 * SurfaceBroker.ToSurface. When the broker returns the input object itself, that surface is
 * duplicated, so the deformation does not hold the upstream instance. The source is checked before
 * the target, so when both fail only the source error is reported and nothing is output.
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
  [IoId("00000000-0e88-409e-825f-ee7b84112527")]
  public sealed class SporphDeform : Component, IPinCushion
  {
    /// <summary>
    /// Public constructor.
    /// </summary>
    public SporphDeform()
      : base(new Nomen("Sporph Deform", "Create a sporph deformation which maps between surface UVW spaces. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10, Rank.Obscure))
    {
    }


    /// <summary>
    /// Deserialization constructor called by Grasshopper's IO system. Do not use.
    /// </summary>
    public SporphDeform(IReader reader)
      : base(reader)
    {
    }


    /// <summary>
    /// Add input parameters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to deform.", Access.Item, Requirement.MayBeMissing);
      inputs.AddSurface("Source", "Sr", "Reference source surface for sporph deformation.", Access.Item, Requirement.MustExist);
      inputs.AddSurface("Target", "Tr", "Target surface for sporph deformation.", Access.Item, Requirement.MustExist);
    }


    /// <summary>
    /// Add output parameters.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Sporphed Shape", "Sh", "Shape with applied deformation.", Access.Item);
      outputs.AddDeform("Deformation", "Df", "Sporph deformation.", Access.Item);
    }

    /// <summary>
    /// This iterator yields one pin id, the absolute tolerance pin.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    { get { yield return AbsoluteTolerancePin.Id; } }
    protected override void Process(IDataAccess access)
    {
      var usePear = access.GetIPear(0, out IPear pear);
      // Both surfaces are read as plain objects so that SurfaceBroker can decide which input types
      // are accepted.
      access.GetItem(1, out object source);
      access.GetItem(2, out object target);

      var sourceSurface = SurfaceBroker.ToSurface(source, out string failReason);
      if (sourceSurface is null)
      {
        access.AddError("Invalid Source", failReason);
        return;
      }
      
      // Duplicate source surface to guard against weird, non-compliant shapes that may be deforming.
      if (ReferenceEquals(source, sourceSurface)) 
        sourceSurface = sourceSurface.Duplicate() as Rhino.Geometry.Surface;

      // failReason is reused as the out variable, and this second call overwrites the message from
      // the source conversion.
      var targetSurface = SurfaceBroker.ToSurface(target, out failReason);
      if (targetSurface is null)
      {
        access.AddError("Invalid Target", failReason);
        return;
      }
      
      // Duplicate target surface to guard against weird, non-compliant shapes that may be deforming.
      if (ReferenceEquals(target, targetSurface)) 
        targetSurface = targetSurface.Duplicate() as Rhino.Geometry.Surface;
      

      // The argument order defines the direction of the mapping: the source surface comes first
      // and the target second.
      var deform = new Grasshopper2.Types.Shapes.SporphDeform(sourceSurface, targetSurface);

      access.SetItem(1, deform);
      // Without a shape on input 0, only the deformation reaches output 1.
      if (usePear)
        access.SetPear(0, access.TryTransform(pear, deform));
    }
  }
}
