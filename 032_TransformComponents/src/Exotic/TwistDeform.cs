/*
 * Builds a twist deformation from an axis, a start angle, an end angle and a profile enum, and
 * applies it to the shape input if one arrives. Process reads the inputs in the index order that
 * AddInputs registers them. The deformation is always written to output 1. The transformed shape
 * goes to output 0 only when a shape was supplied.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

using TwistDeformStruct = Grasshopper2.Types.Shapes.TwistDeform;

namespace TransformComponents.Exotic
{
    [IoId("00000000-df52-4074-99f4-bb57336756d4")]
    [Author("ObleDor")]
    public sealed class TwistDeform : Component, IPinCushion
    {
        public TwistDeform() : base(new Nomen("Twist Deform", "Create a twisting deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic"))
        { }

        public TwistDeform(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to twist.", Access.Item, Requirement.MayBeMissing);
            inputs.AddLine("Axis", "Ax", "Twisting axis.").Set(new Line(0, 0, 0, 0, 0, 10));
            inputs.AddAngle("Angle 1", "A1", "Rotational angle at the start of the axis.").Set(Angle.FromDegrees(0));
            inputs.AddAngle("Angle 2", "A2", "Rotational angle at the end of the axis.").Set(Angle.FromDegrees(90));
            // The profile replaces a plain infinite/finite switch and chooses how the rotation
            // progresses along the axis. It defaults to Infinite.
            inputs.AddEnum("Profile", "Pr", "Progression of the twist along the axis.", TwistProfile.Infinite);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Twisted Shape", "Sh", "Shape with applied deformation.");
            outputs.AddDeform("Deformation", "Df", "Twisting deformation.");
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
            // The result of GetIPear decides whether output 0 is produced at all.
            bool hasShape = access.GetIPear(0, out IPear pear);
            _ = access.GetItem(1, out Line axis);
            _ = access.GetItem(2, out Angle angle1);
            _ = access.GetItem(3, out Angle angle2);
            _ = access.GetItem(4, out TwistProfile profile);

            // Angles are handed to the struct in radians. For example, the default 90° becomes
            // about 1.5708 and 0° stays 0.
            var deform = new TwistDeformStruct(axis, angle1.Radians, angle2.Radians, profile);
            access.SetItem(1, deform);

            if (hasShape)
            {
                // TryTransform applies the deform to the shape, and its result is written to
                // output 0.
                access.SetPear(0, access.TryTransform(pear, deform));
            }
        }
    }
}
