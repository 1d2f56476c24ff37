/*
 * Creates an expansion deformation measured from a seed and optionally applies it to a shape. The
 * generic seed is tried in order as a point, a plane, a line, any type with a curve assistant, and
 * finally anything convertible to a point. The first match picks the ExpandDeform constructor. The
 * Factor function maps distance from the seed to a scaling factor. If nothing matches, an error
 * naming the seed type is added and neither output is set.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [Author("ObleDor")]
    [IoId("00000000-bc72-4bd0-a0f6-841de0b9973d")]
    public sealed class ExpandDeform : Component, IPinCushion
    {
        public ExpandDeform()
          : base(new Nomen("Expand Deform", "Create an expansion deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10))
        { }

        public ExpandDeform(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddGeneric("Shape", "Sh", "Optional shape to expand.", Access.Item, Requirement.MayBeMissing);
          inputs.AddGeneric("Seed", "Sd", "Seed from which expansion is measured. May be a point, a plane, an infinite line, or a curve.").Set(Point3d.Origin);
          inputs.AddFunction("Factor", "Fc", "Function encoding the scaling factor based on the distance to the seed. Ideally this function is strictly increasing.").Set(new LogarithmFunction(10, -1, 0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddGeneric("Expanded Shape", "Sh", "Shape with applied deformation.");
          outputs.AddDeform("Deformation", "Df", "Expansion deformation.");
        }

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
          get
          {
            yield return AbsoluteTolerancePin.Id;
          }
        }

        protected override void Process(IDataAccess access)
        {
          bool hasShape = access.GetIPear(0, out var shape);
          access.GetItem(1, out object seed);
          access.GetItem(2, out Function factor);

          Grasshopper2.Types.Shapes.ExpandDeform deform = null;

          // Declared before the branches because the final conversion writes into it through an
          // out parameter.
          Point3d point = default;
          if (seed is Point3d p0)
          {
            point = p0;
            deform = new Grasshopper2.Types.Shapes.ExpandDeform(p0, factor);
          }
          else if (seed is Plane pl)
          {
            deform = new Grasshopper2.Types.Shapes.ExpandDeform(pl, factor);
          }
          else if (seed is Line ln)
          {
            deform = new Grasshopper2.Types.Shapes.ExpandDeform(ln, factor);
          }
          else
          {
            // Curve assistants are looked up by runtime type before general conversion, so
            // curve-like seeds are treated as curves and not collapsed to a point.
            TypeAssistantServer.FindCurveAssistant(seed.GetType(), out var curveAssistant);
            // When an assistant exists but its conversion returns null, the point conversion in
            // the else-if is never tried. Deform then stays null and the error below is raised.
            if (curveAssistant != null)
            {
              var curve = curveAssistant.ConvertToRhinoCurve(seed);
              if (curve != null)
                deform = new Grasshopper2.Types.Shapes.ExpandDeform(curve, factor);
            }
            else if (ConversionServer.Convert(seed, out point))
            {
              // This is the last resort, reached only for seeds that have no curve assistant.
              deform = new Grasshopper2.Types.Shapes.ExpandDeform(point, factor);
            }
          }

          // This branch is reached, for example, by a seed type with no curve assistant that
          // ConversionServer cannot turn into a point.
          if (deform is null)
          {
            // The seed's runtime type is formatted into the error message so the user can see what
            // was rejected.
            string nom = Naming.Format(seed.GetType());
            access.AddError("Invalid Seed", $"Data of type '{nom}' cannot be used as a deformation seed.");
            return;
          }

          // Reached only with a non-null deform, so output 1 always carries a usable deformation.
          access.SetItem(1, deform);

          if (hasShape)
            access.SetPear(0, access.TryTransform(shape, deform));
        }
    }
}
