/*
 * Builds a wring deformation from an orientation plane, an angle function and a units flag, and
 * applies it to the shape input if one arrives. The function is passed into the deformation struct
 * unevaluated. According to its input description, it maps distance from the plane to a rotation
 * angle. The deformation is always written to output 1. The transformed shape goes to output 0
 * only when a shape input is present.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

using WringDeformStruct = Grasshopper2.Types.Shapes.WringDeform;

namespace TransformComponents.Exotic
{
    [IoId("00000000-79d6-403d-ae58-5dfd4296e1e1")]
    [Author("ObleDor")]
    public sealed class WringDeform : Component, IPinCushion
    {
        public WringDeform() : base(new Nomen("Wring Deform", "Create a wringing deformation. Wringing is similar to twisting, but with a variable angle progression. If an input shape is provided, it will be deformed accordingly.", "Transform", "Exotic", 10, Rank.Normal))
        { }

        public WringDeform(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to wring.", Access.Item, Requirement.MayBeMissing);
            inputs.AddPlane("Plane", "Pl", "Orientation plane. The wringing axis is coincident with the plane z-axis.").Set(Plane.WorldXY);
            // The default cubic blend passes through (-10, 90), (0, 0) and (10, 90). Read in
            // degrees, the rotation is 0 at the plane and reaches 90 at distance ±10 on either
            // side.
            inputs.AddFunction("Angle", "An", "Function describing the wringing angle based on distance to plane.").Set(new BlendFunction(BlendFunction.Kind.Cubic, new Point2d(-10, 90), new Point2d(0, 0), new Point2d(10, 90)));
            // This flag is forwarded to the struct, which tells the struct how to read the
            // function's values. It defaults to true, which suits the default function because its
            // values are in degrees.
            inputs.AddBoolean("Degrees", "Dg", "If true, the function values represent angles measured in degrees instead of radians.").Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Wrung Shape", "Sh", "Shape with applied deformation.");
            outputs.AddDeform("Deformation", "Df", "Wringing deformation.");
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
            _ = access.GetItem(1, out Plane plane);
            _ = access.GetItem(2, out Function angle);
            _ = access.GetItem(3, out bool degrees);

            // The plane, the function and the units flag are stored as given. The component itself
            // does no angle calculation.
            var deform = new WringDeformStruct(plane, angle, degrees);
            access.SetItem(1, deform);

            if (hasShape)
            {
                access.SetPear(0, access.TryTransform(pear, deform));
            }
        }
    }
}
