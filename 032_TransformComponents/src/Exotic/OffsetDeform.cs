/*
 * Builds an offset deformation whose amount is a function of the distance to a seed, and
 * optionally applies it to a shape. Process chooses a constructor by the seed's runtime type.
 * Points, planes and lines are used directly, other types become a curve through a curve
 * assistant, and as a last resort the seed is converted to a point. If none of these yields a
 * deformation, an error naming the seed's type is reported and no output is set.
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
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Rhino.Runtime;
using static Grasshopper2.Prose;
using Grasshopper2.Types.Conversion;

namespace TransformComponents.Exotic
{
  [Author("ObleDor")]
  [IoId("00000000-1866-4a8c-bf09-00a9b46de2ff")]
  public sealed class OffsetDeform : Component, IPinCushion
  {
    /// <summary>
    /// Public constructor.
    /// </summary>
    public OffsetDeform()
      : base(new Nomen("Offset Deform", "Create an offset deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10, Rank.Obscure))
    {
    }


    /// <summary>
    /// Deserialization constructor called by Grasshopper's IO system. Do not use.
    /// </summary>
    public OffsetDeform(IReader reader)
      : base(reader)
    {
    }


    /// <summary>
    /// Add input parameters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to offset.", Access.Item, Requirement.MayBeMissing);
      // The default seed is the world origin, which takes the Point3d branch in Process.
      inputs.AddGeneric("Seed", "Sd", "Seed from which the offset is measured. May be a point, a plane, an infinite line, or a curve.", Access.Item, Requirement.MustExist).Set(new object[] { Point3d.Origin });
      // The default factor is a cubic blend function built from the points (0,0) and (5,2).
      inputs.AddFunction("Factor", "Fc", "Function encoding the offset amount based on the distance to the seed. Ideally the function intersects $(0,0)$.", Access.Item, Requirement.MustExist).Set(new Function[] { new BlendFunction(BlendFunction.Kind.Cubic, new Point2d(0, 0),  new Point2d(5, 2)) });
    }


    /// <summary>
    /// Add output parameters.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Expanded Shape", "Sh", "Shape with applied deformation.", Access.Item);
      outputs.AddDeform("Deformation", "Df", "Expansion deformation.", Access.Item);
    }

    /// <summary>
    /// This iterator yields a single pin id, the absolute tolerance pin.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    { get { yield return AbsoluteTolerancePin.Id; } }
    protected override void Process(IDataAccess access)
    {
      var usePear = access.GetIPear(0, out IPear pear);
      access.GetItem(1, out object seed);
      access.GetItem(2, out Function factor);

      Grasshopper2.Types.Shapes.OffsetDeform deform = null;
      // pt is declared outside the branches so that the ConversionServer.Convert call in the last
      // branch can write into it.
      Point3d pt = default;

      // The order of the type tests matters. Exact Point3d, Plane and Line values match before any
      // assistant or conversion is tried, so a Line seed never goes through the curve assistant.
      if (seed is Point3d)
      {
        pt = (Point3d)seed;
        deform = new Grasshopper2.Types.Shapes.OffsetDeform(pt, factor);
      }
      else if (seed is Plane)
      {
        Plane plane = (Plane)seed;
        deform = new Grasshopper2.Types.Shapes.OffsetDeform(plane, factor);
      }
      else if (seed is Line)
      {
        Line line = (Line)seed;
        deform = new Grasshopper2.Types.Shapes.OffsetDeform(line, factor);
      }
      else
      {
        // When a curve assistant exists for the seed's type, the point conversion below is not
        // attempted, even if the curve conversion returns null. Such a seed ends in the Invalid
        // Seed error.
        TypeAssistantServer.FindCurveAssistant(seed.GetType(), out ICurveAssistant asstCurve);
        if (asstCurve is object)
        {
          Curve curve = asstCurve.ConvertToRhinoCurve(seed);
          if (curve is object)
            deform = new Grasshopper2.Types.Shapes.OffsetDeform(curve, factor);
        }
        else if (ConversionServer.Convert(seed, out pt))
          deform = new Grasshopper2.Types.Shapes.OffsetDeform(pt, factor);
      }

      // deform is still null here for unrecognised types and for assisted types whose curve
      // conversion failed.
      if (deform is null)
      {
        var name = Naming.Format(seed.GetType());
        access.AddError("Invalid Seed", $"Data of type '{name}' cannot be used as an offset seed.");
        return;
      }

      access.SetItem(1, deform);
      // The deformed shape is produced only when input 0 held a shape.
      if (usePear)
        access.SetPear(0, access.TryTransform(pear, deform));
    }
  }
}
