/*
 * Builds a taper deformation from an axis line and two radius fields, outputs it, and applies it
 * to the shape input if one arrives. Process reads the inputs by index, so those indices must
 * match the order in which AddInputs registers them. Each radius field is sampled at one end of
 * the axis to give a plain number. The deformation is always written to output 1. Output 0 is
 * written only when a shape was supplied.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

using TaperDeformStruct = Grasshopper2.Types.Shapes.TaperDeform;

namespace TransformComponents.Exotic
{
    [IoId("00000000-58E3-481F-ACD9-31CC5AE1EC81")]
    [Author("TorlaVio")]
    public sealed class TaperDeform : Component, IPinCushion
    {
        public TaperDeform() : base(new Nomen("Taper Deform", "Create a tapering deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic"))
        { }

        /// <summary>
        /// Constructor for restoring a saved component; it adds no state of its own and passes the
        /// reader to the base class.
        /// </summary>
        public TaperDeform(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // MayBeMissing lets Process run without a shape, so the component can be used only to
            // produce the deformation.
            inputs.AddGeneric("Shape", "Sh", "Optional shape to taper.", Access.Item, Requirement.MayBeMissing);
            inputs.AddLine("Axis", "Ax", "Tapering axis.").Set(new Line(0, 0, 0, 0, 0, 10));
            // Although this is a field, Process samples it only at the start point of the axis, so
            // its values elsewhere have no effect.
            inputs.AddField("Start Radius", "R1", "Radius at the start of the taper axis.", new UiNumber(2, 5, 0.1m, 100));
            inputs.AddField("End Radius", "R2", "Radius at the end of the taper axis.", new UiNumber(2, 3, 0.1m, 100));
            inputs.AddBoolean("Infinite", "In", "If true, the taper deformation extends infinitely beyond the limits of the axis.").Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Tapered Shape", "Sh", "Shape with applied deformation.");
            outputs.AddDeform("Deformation", "Df", "Tapering deformation.");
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
            // GetIPear returns false when no shape is connected, and that flag controls whether
            // output 0 is written.
            bool hasShape = access.GetIPear(0, out IPear pear);
            // The success flags are discarded; these inputs rely on the defaults set in AddInputs.
            _ = access.GetItem(1, out Line axis);
            _ = access.GetItem(2, out Field r1);
            _ = access.GetItem(3, out Field r2);
            _ = access.GetItem(4, out bool infinite);

            // With the default axis, R1 is sampled at (0,0,0) and R2 at (0,0,10), giving two
            // scalars for the taper struct.
            var deform = new TaperDeformStruct(axis, r1.ScalarAt(axis.From), r2.ScalarAt(axis.To), infinite);
            access.SetItem(1, deform);

            if (hasShape)
            {
                access.SetPear(0, access.TryTransform(pear, deform));
            }
        }
    }
}
