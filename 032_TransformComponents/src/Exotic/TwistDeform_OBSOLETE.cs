/*
 * Legacy twist component whose fifth input is a boolean instead of a profile enum. Its class name
 * is different, but its display name matches the current TwistDeform. Process reads the axis, the
 * two angles and the flag in the order they are registered. It converts the flag to a TwistProfile
 * and builds the same twist struct as the newer component. The deformation is always written to
 * output 1. The transformed shape goes to output 0 only when a shape input is present.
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
    /// <summary>
    /// This identifier differs from the one on TwistDeform, so the two classes are kept apart even
    /// though they share the display name "Twist Deform".
    /// </summary>
    [IoId("00000000-96bf-416e-9cf4-53607805c3b2")]
    [Author("ObleDor")]
    [Obsolete]
    public sealed class TwistDeform_OBSOLETE : Component, IPinCushion
    {
        public TwistDeform_OBSOLETE() : base(new Nomen("Twist Deform", "Create a twisting deformation. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic"))
        { }

        public TwistDeform_OBSOLETE(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to twist.", Access.Item, Requirement.MayBeMissing);
            inputs.AddLine("Axis", "Ax", "Twisting axis.").Set(new Line(0, 0, 0, 0, 0, 10));
            inputs.AddAngle("Angle 1", "A1", "Rotational angle at the start of the axis.").Set(Angle.FromDegrees(0));
            inputs.AddAngle("Angle 2", "A2", "Rotational angle at the end of the axis.").Set(Angle.FromDegrees(90));
            // The two named states label the true and false values of the boolean input. True
            // ("Infinite") is the default.
            inputs.AddBoolean("Infinite", "In", "Infinite twist.", ("Infinite", "Extend the twist axis infinitely in both directions."), ("Finite", "Limit the twisting to the finite interior of the axis.")).Set(true);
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
            bool hasShape = access.GetIPear(0, out IPear pear);
            _ = access.GetItem(1, out Line axis);
            _ = access.GetItem(2, out Angle angle1);
            _ = access.GetItem(3, out Angle angle2);
            // Reading this as bool matches the boolean input at index 4. The conversion that
            // follows turns it into a profile.
            _ = access.GetItem(4, out bool infinite);

            // Maps the old boolean onto the newer profile enum: true gives Infinite, false gives
            // Smooth (the eased finite twist) rather than a plain linear finite twist.
            var profile = infinite ? TwistProfile.Infinite : TwistProfile.Smooth;
            // From this point on, the behaviour matches TwistDeform. Both angles are converted to
            // radians before the struct is built.
            var deform = new TwistDeformStruct(axis, angle1.Radians, angle2.Radians, profile);
            access.SetItem(1, deform);

            if (hasShape)
            {
                access.SetPear(0, access.TryTransform(pear, deform));
            }
        }
    }
}
