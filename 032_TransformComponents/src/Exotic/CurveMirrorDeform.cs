/*
 * Builds a deformation that mirrors space in a curve and applies it to an optional shape. The
 * curve input is read as a plain object and converted through CurveBroker. A failed conversion
 * adds an error and stops before either output is set. The Infinite flag goes straight to the
 * deform; the deformation is written to output 1, and the mirrored shape to output 0 only when a
 * shape was given.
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
    [IoId("00000000-c44b-4ae7-beec-38a9be46fdcd")]
    public sealed class CurveMirrorDeform : Component, IPinCushion
    {
        public CurveMirrorDeform()
          : base(new Nomen("Mirror In Curve", "Create a curve mirror deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 11))
        { }

        public CurveMirrorDeform(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddGeneric("Shape", "Sh", "Optional shape to mirror in the curve.", Access.Item, Requirement.MayBeMissing);
          // The default is a 10-unit line along world X, so the component yields a deformation
          // with nothing wired in.
          inputs.AddCurve("Curve", "Cr", "Mirroring curve.").Set(new Line(0, 0, 0, 10, 0, 0));
          inputs.AddBoolean("Infinite", "In", "If true, open mirror curves are extended linearly at both ends.").Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddGeneric("Mirrored Shape", "Sh", "Shape with applied deformation.");
          outputs.AddDeform("Deformation", "Df", "Mirror deformation.");
        }

        /// <summary>
        /// The absolute tolerance pin is the only extra pin this component offers.
        /// </summary>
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
          access.GetItem(1, out object source);
          access.GetItem(2, out bool infinite);

          // Reading the curve as an object leaves type handling to CurveBroker. The null check
          // below treats a null result as unconvertible data.
          var curve = CurveBroker.ToRhinoCurve(source);
          if (curve == null)
          {
            access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant type.");
            return;
          }

          // Per the input description, Infinite affects only open curves, whose ends are extended
          // linearly.
          var deform = new Grasshopper2.Types.Shapes.CurveMirrorDeform(curve, infinite);
          access.SetItem(1, deform);

          if (hasShape)
            access.SetPear(0, access.TryTransform(shape, deform));
        }
    }
}
