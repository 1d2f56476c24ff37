/*
 * Finds where a curve crosses parallel planes spaced a fixed offset apart along the base plane's
 * normal, and outputs the crossing points, tangents and curve loci. Process sizes the stack of
 * planes from the curve's bounding box. ComputeContours turns the planes into curve parameters.
 * Process then sorts those parameters, removes exact repeats and evaluates the curve at each one.
 * Outputs are flat twigs ordered by curve parameter, not by plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Components;
using Rhino.Geometry;
using Rhino.UI;
using static Grasshopper2.Maths;
using Grasshopper2.Extensions;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Type definition for the CurveContour Grasshopper2 component.
    /// </summary>
    [IoId("00000000-82FD-4EDC-A59F-6C0F9D060D7B")]
    [Author("SamuelK")]
    public sealed class CurveContour : Component
    {
        /// <summary>
        /// Create a <see cref="CurveContour"/> component to slice a curve with multiple planes.
        /// </summary>
        public CurveContour()
          : base(new Nomen("Curve Striation", "Find the points of a curve intersected by a series of parallel planes." +
                                              " This component outputs all points as a flat list.",
                           "Curve", "Fragment", 3, (Rank)21))
        {
        }

        /// <summary>
        /// Constructor used by IoC to instantiate this component from a <see cref="IReader"/> deserialization constructor.
        /// </summary>
        public CurveContour(IReader reader) : base(reader) { }

        #region IO ------------------------------------------------------------

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curve", "Cr", "Curve to divide.")
                .Set(new Circle(Plane.WorldZX, 2.0));
            inputs.AddPlane("Plane", "Pl", "Contour base plane.")
                .Set(Plane.WorldXY);
            inputs.AddNumber("Offset", "Of", "Spacing between contouring planes.")
                .Set(0.25);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Points grouped according to their contour planes.", Access.Twig);
            outputs.AddVector("Tangents", "Tn", "Tangent vectors at contour points.", Access.Twig);
            outputs.AddCurveLocus("Loci", "Lc", "Curve loci at contour points.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Collect inputs
            access.GetCurve(0, out var curve);
            access.GetItem(1, out Plane plane);
            access.GetItem(2, out double offset);
            // Offset must be positive: at zero the step line below has no length, and the span
            // derived from it is meaningless.
            access.VerifyDomain(offset, (1e-12, double.PositiveInfinity), "offset");

            // Find curve bounding box
            var assistant = TypeAssistantServer.FindByValue(curve.Curve);
            // Without a bounding box the plane stack cannot be sized, so the component reports an
            // error and outputs nothing.
            if (assistant is null || !assistant.ZupportsBoundingBox)
            {
                access.AddError("Unknown data type.", $"Data of type '{(curve.GetType()).Format()}' does not have an accessible bounding box.");
                return;
            }
            var bbox = assistant.BoundingBox(curve.Curve);
            if (!bbox.IsValid)
            {
                access.AddError("Invalid curve.", $"Curve has an invalid bounding box.");
                return;
            }

            // Create a set of contouring planes
            var planes = new List<Plane>();
            // Parameter t on this line lies t times offset along the plane's Z axis, so
            // whole-number parameters fall exactly on the contour spacing.
            var lineOrigin = new Line(plane.Origin, plane.PointAt(0, 0, offset));
            var lineSpan = lineOrigin.LineSpan(bbox);
            // Ceiling and Floor keep only whole steps inside the span, e.g. a span of -1.3 to 2.7
            // gives i from -1 to 2, which is four planes. A span holding no integer gives no
            // planes and empty outputs.
            var spanMin = (int)Math.Ceiling(lineSpan.Min);
            var spanMax = (int)Math.Floor(lineSpan.Max);
            for (var i = spanMin; i <= spanMax; i++)
            {
                // Plane is a struct, so each Add stores a copy with its own origin and the input
                // plane's orientation.
                plane.Origin = lineOrigin.PointAt(i);
                planes.Add(plane);
            }

            // Compute curve intersections
            var parameters = ComputeContours(curve, planes);
            Array.Sort(parameters);
            // Sorting put equal values side by side, and walking backwards means a removal never
            // shifts entries still to be compared. Only exactly equal values are removed.
            for (int i = parameters.Length - 1; i > 0; i--)
            {
                if (parameters[i] == parameters[i - 1])
                {
                    parameters = parameters.RemoveAt(i);
                }
            }

            // Evaluate the curve at these intersections
            var points = new Point3d[parameters.Length];
            var tangents = new Vector3d[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                points[i] = curve.PointAt(parameters[i]);
                tangents[i] = curve.TangentAt(parameters[i]);
            }

            // Output results
            access.SetTwig(0, points);
            // Metadata built from the points in the same order anchors each tangent at its own
            // point.
            access.SetTwig(1, tangents, points.Convert(p => MetaData.Empty.Add(StandardNames.Display.Anchor, p)));
            access.SetTwig(2, parameters.Convert(t => CurveLocus.FromParameter(t)));
        }

        /// <summary>
        /// Intersects the curve with each plane in turn and concatenates the parameters in plane
        /// order, skipping null or empty results. The returned array is unsorted and may repeat
        /// values.
        /// </summary>
        public static double[] ComputeContours(ICurve curve, IEnumerable<Plane> planes)
        {
            var list = new List<double>();
            foreach (var plane in planes)
            {
                var points = curve.Assistant.IntersectWith(curve.Curve, plane);
                if (points.IsNullOrEmpty())
                    continue;

                list.AddRange(points);
            }
            return list.ToArray();
        }

        #endregion
    }
}
