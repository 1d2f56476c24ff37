using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Linq;

namespace CurveComponents.Circles
{
    /// <summary>
    /// This class describes a component.
    /// An instance of this class will be created for every component on the sketch surface.
    /// </summary>
    [IoId("00000000-db71-44f4-b7dc-136076d3306d")]
    [Author("ObleDor")]
    public sealed class CircleNPoints : Component
    {
        /// <summary>
        /// Initializes a new instance of the CircleNPoints class.
        /// </summary>
        public CircleNPoints()
          : base(new Nomen("Circle N Points", "Fit a circle to a collection of points.", "Curve", "Conic", 10, Rank.Obscure))
        {
        }

        /// <summary>
        /// Reading constructor.
        /// </summary>
        public CircleNPoints(IReader reader) : base(reader) { }

        /// <summary>
        /// Registers all input parameters.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Points to fit.", Access.Twig);
        }

        /// <summary>
        /// Registers all output parameters.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Circle defined by the three points.", Access.Item);
            outputs.AddNumber("Deviation", "Dv", "Average of the squared deviation between the points and the fitted circle.", Access.Item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            _ = access.GetTwig<Point3d>(0, out Twig<Point3d> points);
            // Fewer than three items triggers the count message. Execution still continues with
            // whatever points are present.
            access.VerifyTwigItemCount(points, 3, int.MaxValue, "Points", "At least three points are required for a circle fit.");
            // Null entries are dropped here, so the array can end up shorter than the count that
            // was checked above.
            Point3d[] array = points.NonNullItems.ToArray();

            // Exactly three points define one circle passing through all of them, so the deviation
            // is zero by construction.
            if (array.Length == 3)
            {
                access.SetItem(0, new Circle(array[0], array[1], array[2]));
                access.SetItem(1, 0.0);
            }
            else
            {
                if (!Circle.TryFitCircleToPoints(array, out Circle circle))
                {
                    access.AddError("Unfittable inputs.", "Unable to fit a circle to these points.");
                    return;
                }

                // This is the mean of the squared distances. For example, three points off by 0,
                // 0.1 and 0.2 with a fourth on the circle give (0 + 0.01 + 0.04 + 0) / 4 = 0.0125.
                double dev = 0.0;
                for (int i = 0; i < array.Length; i++)
                {
                    Point3d pt = circle.ClosestPoint(array[i]);
                    double d = pt.DistanceToSquared(array[i]);
                    dev += d / array.Length;
                }

                access.SetItem(0, circle);
                access.SetItem(1, dev);
            }
        }
    }
}
