using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Types.Numeric;

namespace CurveComponents.Circles
{
    /// <summary>
    /// This class describes a component.
    /// An instance of this class will be created for every component on the sketch surface.
    /// </summary>
    [IoId("00000000-ca08-4d19-8b1e-6a28a01e1e03")]
    [Author("ObleDor")]
    public sealed class CircleOnSphere : Component
    {
        /// <summary>
        /// Initializes a new instance of the CircleOnSphere class.
        /// </summary>
        public CircleOnSphere()
          : base(new Nomen("Circle On Sphere", "Create a circle whose radius lies within the curved space of a sphere's outer surface.", "Curve", "Conic", 10, Rank.Obscure))
        {
        }

        /// <summary>
        /// Reading constructor.
        /// </summary>
        public CircleOnSphere(IReader reader) : base(reader) { }

        /// <summary>
        /// Registers all input parameters.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSphere("Sphere", "Sp", "Constraining sphere.", Access.Item).Set(new Sphere(Plane.WorldXY, 2.0));
            inputs.AddAngle("XY Angle", "XY", "Circle centre as a longitude angle in spherical coordinates.", Access.Item).Set(Angle.FromDegrees(30.0));
            inputs.AddAngle("Z Angle", "Z", "Circle centre as a latitude angle in spherical coordinates.", Access.Item).Set(Angle.FromDegrees(60.0));
            inputs.AddNumber("Radius", "Rd", "Radius of circle as measured within the sphere outer surface.", Access.Item).Set(1.0);
        }

        /// <summary>
        /// Registers all output parameters.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Circle coincident with the sphere surface.", Access.Item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Sphere sphere);
            _ = access.GetItem(1, out Angle xy);
            _ = access.GetItem(2, out Angle z);
            _ = access.GetItem(3, out double radius);

            // The radius is an arc length on the sphere, so dividing by the sphere radius gives
            // the angular radius in radians. For example, an arc of 1 on a sphere of radius 2
            // gives 0.5.
            double cr = radius / sphere.Radius;
            // This is the distance from the sphere centre to the circle plane. With the numbers
            // above, h = 2·cos 0.5 ≈ 1.755 and vr = 2·sin 0.5 ≈ 0.959.
            double h = sphere.Radius * Math.Cos(cr);
            // Abs keeps the radius positive when the angular radius goes past π.
            double vr = sphere.Radius * Math.Abs(Math.Sin(cr));

            Plane p = sphere.EquatorialPlane;
            Vector3d v = sphere.PointAt(xy.Radians, z.Radians) - sphere.Center;
            // Rotates the equatorial plane about the sphere centre so its normal points toward the
            // surface point given by the two angles.
            Transform r = Transform.Rotation(p.ZAxis, v, p.Origin);
            p.Transform(r);
            // Slides the origin along the new normal, so the plane cuts the sphere in the wanted
            // circle.
            p.Origin = p.PointAt(0.0, 0.0, h);
            access.SetItem(0, new Circle(p, vr));
        }
    }
}
