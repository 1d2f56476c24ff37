/*
 * Packs circles by repeated relaxation. Each round shrinks a step factor, pulls every circle
 * toward a target point, then pushes overlapping pairs apart until little overlap remains. Process
 * holds one array that Fall and Bump both change in place, and Deviation compares it with a copy
 * taken before the round to tell when movement has settled. Rounds stop once total centre movement
 * drops below 0.01, or after 1000 rounds, and the array in its final state is the output.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Data.Meta;

namespace CurveComponents.Circles
{
    /// <summary>
    /// This class describes a component.
    /// An instance of this class will be created for every component on the sketch surface.
    /// </summary>
    [IoId("00000000-865c-4d75-a6bb-89fa80bdef64")]
    [Author("ObleDor")]
    public sealed class CircleStacking : Component
    {
        /// <summary>
        /// Initializes a new instance of the CircleStacking class.
        /// </summary>
        public CircleStacking()
          : base(new Nomen("Circle Stacking", "Stack a collection of circles using various boundary conditions and forces.", "Curve", "Conic", 10, Rank.Normal))
        {
        }

        /// <summary>
        /// Reading constructor.
        /// </summary>
        public CircleStacking(IReader reader) : base(reader) { }

        /// <summary>
        /// Registers all input parameters.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCircle("Circles", "Ci", "Circles to stack.", Access.Twig);
            inputs.AddNumber("Weight", "Wg", "Optional weight of each circle. If omitted, the area will be used.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddGeneric("Boundary", "Bn", "Boundary condition. Points, planes, lines, and closed curves are all acceptable values.", Access.Item);
        }

        /// <summary>
        /// Registers all output parameters.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circles", "Ci", "Stacked circles.", Access.Twig);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            _ = access.GetTwig(0, out Twig<Circle> circles);
            _ = access.GetTwig(1, out Twig<double> weights);
            _ = access.GetItem(2, out object boundary);
            // Circles fall toward a boundary point, or toward the origin of a boundary plane.
            var target = boundary switch { Point3d point => point, Plane plane => plane.Origin, _ => Point3d.Origin };

            Circle[] cs = circles.ToItemArray(ToArrayMethod.Always);
            // The factor is scaled by 0.95 before each use. The first round therefore moves
            // circles by 0.475 of their radius, the second by about 0.451, and round 100 by about
            // 0.003.
            double factor = 0.5;
            const int maxIterations = 1000;

            for (int i = 0; i < maxIterations; i++)
            {
                factor *= 0.95;
                // This snapshot is taken before moving anything, so that Deviation can measure
                // this round's motion.
                Circle[] last = cs.Duplicate();
                Fall(cs, target, factor);
                Bump(cs);

                // The deviation is a sum over all circles, not an average. With ten circles, the
                // average movement per circle must fall below about 0.001 before the loop ends.
                double dev = Deviation(last, cs);

                if (dev < 0.01)
                    break;
            }

            access.SetTwig(0, cs);
        }

        static void Fall(Circle[] circles, Point3d origin, double factor)
        {
            for (int i = 0; i < circles.Length; i++)
            {
                Circle c = circles[i];
                Vector3d v = origin - c.Center;
                // When a centre already sits on the target, Unitize fails and that circle stays
                // where it is. The step is factor times radius whatever the distance, so larger
                // circles move further, and a circle closer to the target than its step passes
                // through it.
                if (v.Unitize())
                {
                    v *= factor * c.Radius;
                    c.Center += v;
                    circles[i] = c;
                }
            }
        }

        static void Bump(Circle[] circles)
        {
            Random rnd = new Random();

            double distPush;
            do
            {
                // Separating one pair can create overlap with another, so passes repeat until the
                // summed overlap found in one pass falls below 0.1.
                distPush = 0.0;
                for (int i = 1; i < circles.Length; i++)
                    for (int j = 0; j < i; j++)
                    {
                        Circle c1 = circles[i];
                        Circle c2 = circles[j];
                        // A negative d is the overlap depth. For example, centres 3 apart with
                        // radii 2 and 2 give d = -1.
                        double d = c1.Center.DistanceTo(c2.Center) - (c1.Radius + c2.Radius);
                        if (d < 0.0)
                        {
                            distPush -= d;
                            Vector3d v = c2.Center - c1.Center;
                            if (v.Unitize())
                            {
                                // Since d is negative, v now points from c2 back toward c1. Each
                                // circle moves half the overlap away from the other, so the pair
                                // ends exactly touching; the example above goes from 3 apart to 4.
                                v *= 0.5 * d;
                                c1.Center += v;
                                c2.Center -= v;
                            }
                            else
                            {
                                // Coincident centres give no push direction, so both get a random
                                // XY offset of up to 0.1 per axis, which lets a later pass
                                // separate them.
                                c1.Center += new Vector3d(rnd.NextDouble(-0.1, 0.1), rnd.NextDouble(-0.1, 0.1), 0.0);
                                c2.Center += new Vector3d(rnd.NextDouble(-0.1, 0.1), rnd.NextDouble(-0.1, 0.1), 0.0);
                            }
                            circles[i] = c1;
                            circles[j] = c2;
                        }
                    }
            } while (distPush >= 0.1);
        }

        static double Deviation(Circle[] a, Circle[] b)
        {
            double dev = 0.0;
            for (int i = 0; i < a.Length; i++)
                dev += a[i].Center.DistanceTo(b[i].Center);
            return dev;
        }
    }
}
