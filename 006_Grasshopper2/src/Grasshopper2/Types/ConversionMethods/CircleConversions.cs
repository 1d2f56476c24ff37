/*
 * Builds Circle values from referenced document curves, full-turn arcs, general curves, spheres
 * and tubes. Each method either assigns the out circle or throws, using ConversionException or
 * CustomError from the base class.
 */
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper2.Types.ConversionMethods
{
    public class CircleConversions : ConversionRepository
    {
        /// <summary>
        /// Shared tolerance for reading curves as arcs or circles. The Guid overload uses a tighter
        /// 1.0e-6 instead.
        /// </summary>
        internal const double CircularTolerance = 1.0e-3;

        [Merit(Merit.Plausible)]
        [Explanation("Extracts the circle of the referenced Rhino curve object.")]
        public static void Convert(System.Guid from, out Circle to)
        {
            // Stops at the first open document that knows the ID. It throws there if that object's
            // geometry is not a circle within 1.0e-6.
            foreach (var doc in RhinoDoc.OpenDocuments())
            {
                var obj = doc.Objects.FindId(from);
                if (obj is not null)
                {
                    if (obj.Geometry is Curve curve && curve.TryGetCircle(out to, 1.0e-6))
                        return;

                    throw new ConversionException(typeof(System.Guid), typeof(Circle), "The object with the matching ID is not a circular curve object.");
                }
            }

            throw new ConversionException(typeof(System.Guid), typeof(Circle), "No object with a matching ID could be found in any of the open documents.");
        }

        [Merit(Merit.Direct)]
        [Explanation("Converts arcs which span a full turn into circles.")]
        public static void Convert(Arc from, out Circle to)
        {
            // IsCircle holds only when the arc spans a full turn, so any shorter sweep, such as a
            // half arc of angle π, ends in the error branch.
            if (from.IsCircle)
                to = new Circle(from.Plane, from.Radius);
            else
                throw CustomError(typeof(Arc), typeof(Circle), "Only arcs which span a full turn can be converted into circles.");
        }

        [Merit(Merit.Direct)]
        [Explanation("Convert circular curves to proper circles.")]
        public static void Convert(Curve from, out Circle to)
        {
            // An arc is tried first, so a curve that reads as a full arc yields a circle
            // through its plane and radius. A partial arc is not accepted here.
            if (from.TryGetArc(out Arc arc, CircularTolerance) && arc.IsCircle)
            {
                to = new Circle(arc.Plane, arc.Radius);
                return;
            }

            // Fallback for when the curve does not read as a full arc, using the same
            // CircularTolerance.
            if (from.TryGetCircle(out to, CircularTolerance))
                return;


            throw new ConversionException(typeof(Curve), typeof(Circle), "Curve is not circular.");
        }

        [Merit(Merit.Fair)]
        [Explanation("Extracts the equator of the sphere.")]
        public static void Convert(Sphere from, out Circle to)
        {
            // The circle lies in the sphere's equatorial plane and keeps the sphere's radius.
            to = new Circle(from.EquatorialPlane, from.Radius);
        }

        [Merit(Merit.Fair)]
        [Explanation("Extracts the circular cross-section from the tube base.")]
        public static void Convert(Tube from, out Circle to)
        {
            to = from.Edge(true, true);
        }
    }
}
