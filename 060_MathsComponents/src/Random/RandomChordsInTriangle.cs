/*
 * Covers a triangle with Count random chords, using the same scheme as the rectangle component.
 * Process builds one circle that encloses the triangle. RandomChord draws chords of that circle
 * until one crosses the triangle's edges at two accepted points, and those points become the
 * returned line. Chords that fail are discarded and redrawn, so the number of draws per chord
 * varies.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MathsComponents.Random
{
    /// <summary>
    /// This class implements the random chord generation component.
    /// It inherits from a base class of type Grasshopper2.Components.Component.
    /// </summary>
    [IoId("00000000-8135-4611-9784-2ddabb1cf86d")]
    [Author("SamT")]
    public sealed class RandomChordsInTriangle : Component
    {
        public RandomChordsInTriangle() : base(new Nomen("Random Chords In Triangle",
                                                         "Generate a cloud of random chords inside a triangle.",
                                                         "Maths", "Random", 5, rank: Rank.Normal))
        { }

        public RandomChordsInTriangle(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Count", "N", "Number of chords to generate.", new UiInteger(100, 1, 1000));
            inputs.AddTriangle("Triangle", "Tr", "Triangle to cover with random chords.").Set(new Triangle(new(-1, -1, 0), new(1, -1, 0), new(0, 1, 0)));
            inputs.AddRandom();
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
            => outputs.AddLine("Random Chords", "Rc", "Pseudo-random chord cloud.", Access.Twig);

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out int n);
            access.GetItem(1, out Triangle tri);
            access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

            access.RectifyNonNegative(ref n, "n");

            if (n <= 0) { access.SetTwig(0, Garden.TwigEmpty<Point3d>()); return; }

            // The plane is centred on the area centroid and spanned by the AB and CA directions,
            // so it lies in the triangle's own plane, where the edge intersections are taken.
            Plane baseplane = new Plane(tri.AreaCentre, tri.AB.Direction, tri.CA.Direction);
            // Using the farthest vertex makes the circle contain all three vertices, and so the
            // whole triangle. For the default triangle the centroid is (0, −1/3) and the three
            // distances are about 1.202, 1.202 and 1.333, so the radius is 1.333 and the circle
            // reaches C only.
            double radius = Maths.Max(baseplane.Origin.DistanceTo(tri.A),
                                      baseplane.Origin.DistanceTo(tri.B),
                                      baseplane.Origin.DistanceTo(tri.C));

            Circle spanningCircle = new Circle(baseplane, radius);
            System.Random rand = random.CreateInstance();

            Line[] segments = new Line[n];
            for (int i = 0; i < n; i++) { segments[i] = RandomChord(spanningCircle, tri, rand); }

            access.SetTwig(0, segments);
        }

        /// <summary>
        /// Create a random chord contained inside a triangle.
        /// </summary>
        /// <param name="spanningCircle">Circle passing through the three triangle corners.</param>
        /// <param name="triangle">Triangle inside which chord will be constrained.</param>
        /// <param name="random">The random number generator.</param>
        /// <returns>A new random chord inside the triangle.</returns>
        public static Line RandomChord(Circle spanningCircle, Triangle triangle, System.Random random)
        {
            // The edges AB, BC and CA are expected to run head to tail, so each vertex ends one
            // edge and starts the next.
            var edges = new[] { triangle.AB, triangle.BC, triangle.CA };

            Point3d p1 = default;
            Point3d p2 = default;
            int count = 0;

            // Accepts an edge parameter of at least 1e-64 and at most 1. The first accepted hit
            // goes to p1 and returns false so testing continues; the second goes to p2 and returns
            // true. Excluding 0 but keeping 1 stops a chord through a vertex from counting that
            // vertex twice.
            bool TryAssign(Line edge, double parameter)
            {
                if (parameter < 1e-64 || parameter > 1.0d)
                    return false;
                if (count == 0) { p1 = edge.PointAt(parameter); count = 1; }
                else if (count == 1) { p2 = edge.PointAt(parameter); count = 2; return true; }
                return false;
            }

            Line randomLine;
            double t0, t1;

            do
            {
                // Cleared for each new chord, because a chord rejected after one hit leaves count
                // at 1.
                count = 0;
                randomLine = RandomChordsInCircle.RandomChord(spanningCircle, random);
                // Only the edge parameter t1 is checked. The chord's own parameter needs no range
                // test, because the triangle lies inside the circle and every edge hit falls
                // between the chord's ends. Two edges are tried here and the third in the loop
                // condition; a chord is redrawn unless the three together give two accepted hits.
                if
                (
                    (Intersection.LineLine(randomLine, edges[0], out t0, out t1) && TryAssign(edges[0], t1))
                 || (Intersection.LineLine(randomLine, edges[1], out t0, out t1) && TryAssign(edges[1], t1))
                )
                   break;
            }
            while (!(Intersection.LineLine(randomLine, edges[2], out t0, out t1) && TryAssign(edges[2], t1)));

            // The endpoints come out in edge order, not along the direction of the drawn chord.
            return new Line(p1, p2);
        }
    }
}
