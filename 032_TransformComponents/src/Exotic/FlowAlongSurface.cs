/*
 * Builds a surface flow deformation that maps a rectilinear source box onto the UVW space of a
 * target surface, and applies it to an optional shape. Process reads the inputs by index and
 * converts the target into a Rhino surface. It then fills any missing U or V domain from that
 * surface and constructs the deformation. The deformation goes to output 1 before its validity is
 * checked, so an invalid deformation is still emitted, together with a warning. The deformed shape
 * goes to output 0 only when a shape was supplied.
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
  /// <summary>
  /// Process reads inputs by position, so the order of the AddInputs calls must stay in step with
  /// the indices 0 to 5 used there, and the outputs with indices 0 and 1.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-0add-43b5-a2be-dcbd91864f40")]
  public sealed class FlowAlongSurface : Component, IPinCushion
  {
    /// <summary>
    /// Public constructor.
    /// </summary>
    public FlowAlongSurface()
      : base(new Nomen("Flow Along Surface", "Create a flow deformation which maps onto a surface UVW space. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 11, Rank.Obscure))
    {
    }


    /// <summary>
    /// Deserialization constructor called by Grasshopper's IO system. Do not use.
    /// </summary>
    public FlowAlongSurface(IReader reader)
      : base(reader)
    {
    }


    /// <summary>
    /// Add input parameters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to deform.", Access.Item, Requirement.MayBeMissing);
      // The default source is the world XY box spanning -1 to 1 in X and Y and 0 to 2 in Z.
      inputs.AddBox("Source", "Sr", "Source space in the form of a rectilinear box.", Access.Item, Requirement.MustExist).Set(new Box[] { new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(0, 2)) });
      inputs.AddSurface("Target", "Tr", "Target surface for flow deformation.", Access.Item, Requirement.MustExist);
      inputs.AddInterval("U Domain", "Du", "Optional U domain for target space. If omitted, the entire domain will be used.", Access.Item, Requirement.MayBeMissing);
      inputs.AddInterval("V Domain", "Dv", "Optional V domain for target space. If omitted, the entire domain will be used.", Access.Item, Requirement.MayBeMissing);
      // The default factor of 1 leaves the normal direction unscaled.
      inputs.AddNumber("W Factor", "Fw", "Scaling factor in the surface normal direction.", Access.Item, Requirement.MustExist).Set(new double[] { 1 });
    }


    /// <summary>
    /// Add output parameters.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Sporphed Shape", "Sh", "Shape with applied deformation.", Access.Item);
      outputs.AddDeform("Deformation", "Df", "Flow deformation.", Access.Item);
    }

    /// <summary>
    /// This explicit interface implementation is an iterator that yields a single pin id, the
    /// absolute tolerance pin.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    { get { yield return AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      var usePear = access.GetIPear(0, out IPear pear);
      access.GetItem(1, out Box source);
      access.GetItem(2, out object target);
      access.GetItem(5, out double factorW);

      // On failure the surface is null and failReason carries the message reported as the error.
      // Returning here leaves both outputs unset.
      var surface = SurfaceBroker.ToSurface(target, out string failReason);
      if (surface is null)
      {
        access.AddError("Invalid Surface", failReason);
        return;
      }

      // Duplicate surface to guard against weird, non-compliant shapes that may be deforming.
      if (ReferenceEquals(target, surface))
        surface = surface.Duplicate() as Rhino.Geometry.Surface;

      // Convert to a flow deformation
      if (!access.GetItem(3, out Interval domU))
        domU = surface.Domain(0);
      // Each domain falls back on its own, so supplying only a U domain still uses the full V
      // domain of the surface.
      if (!access.GetItem(4, out Interval domV))
        domV = surface.Domain(1);
      var deform = new SurfaceFlowDeform(source, surface, domU, domV, factorW);

      // Output.
      access.SetItem(1, deform);
      if (!deform.IsValid(out string invalidReason))
        access.AddWarning("Invalid Deform", invalidReason);
      // usePear is the flag returned by GetIPear for input 0. Without a shape, only the
      // deformation output is set.
      if (usePear)
        access.SetPear(0, access.TryTransform(pear, deform));
    }
  }
}
