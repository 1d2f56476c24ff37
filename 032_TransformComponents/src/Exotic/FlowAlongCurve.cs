/*
 * Builds a flow deformation that carries geometry from a source curve onto a target curve, scaled
 * radially by R Factor, and optionally applies it to a shape. The target is converted first
 * because a missing source is built from it. Both curves pass through CurveBroker, and a failed
 * conversion stops the iteration before any output is set. An invalid deformation is still output,
 * and its validity log is shown as a warning.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [Author("ObleDor")]
    [IoId("00000000-d04f-409a-813d-925e4e2e2be3")]
    public sealed class FlowAlongCurve : Component, IPinCushion
    {
        public FlowAlongCurve()
          : base(new Nomen("Flow Along Curve", "Create a deformation from one axial curve to another. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 11))
        { }

        public FlowAlongCurve(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddGeneric("Shape", "Sh", "Optional shape to deform.", Access.Item, Requirement.MayBeMissing);
          inputs.AddCurve("Source", "Sr", "Optional source curve. If omitted, a line tangent with the start of the target curve is used.", Access.Item, Requirement.MayBeMissing);
          inputs.AddCurve("Target", "Tr", "Target curve for flow deformation.");
          inputs.AddNumber("R Factor", "Fr", "Scaling factor radial to the target curve.").Set(1);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddGeneric("Sporphed Shape", "Sh", "Shape with applied deformation.");
          outputs.AddDeform("Deformation", "Df", "Flow deformation.");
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
          // The return value tells whether the optional source was supplied.
          bool hasSource = access.GetItem(1, out object source);
          access.GetItem(2, out object target);
          access.GetItem(3, out double rfactor);

          var tc0 = CurveBroker.ToRhinoCurve(target);
          if (tc0 == null)
          {
            access.AddError("Invalid Curve", "The target value could not be converted into a valid curve.");
            return;
          }

          if (!hasSource)
            source = new Line(tc0.PointAtStart, tc0.TangentAtStart * tc0.GetLength());

          // The generated line goes through the same conversion as a supplied source.
          var sc0 = CurveBroker.ToRhinoCurve(source);
          if (sc0 == null)
          {
            access.AddError("Invalid Curve", "The source value could not be converted into a valid curve.");
            return;
          }

          // With the default R Factor of 1, no radial scaling is applied.
          var deform = new CurveFlowDeform(sc0, tc0, rfactor);
          access.SetItem(1, deform);

          // This is a warning and not an error, so the deformation stays on output 1 and the shape
          // below is still transformed.
          if (!deform.IsValid(out string log))
            access.AddWarning("Invalid Deform", log);

          if (hasShape)
            access.SetPear(0, access.TryTransform(shape, deform));
        }
    }
}
