/*
 * Covers a rectangle with Count random chords. It draws chords of the circle through the
 * rectangle's corners and keeps the two points where each chord crosses the rectangle's edges.
 * Process builds that circle once, centred on the rectangle. RandomChord then redraws circle
 * chords until one yields two accepted edge hits, so it can need more draws when the rectangle
 * covers little of the circle.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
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
    [IoId("00000000-e5d4-4446-aab9-c34272452d97")]
    [Author("SamT")]
    public sealed class RandomChordsInRectangle : Component
    {
        public RandomChordsInRectangle() : base(new Nomen("Random Chords In Rectangle",
                                                          "Generate a cloud of random chords inside a rectangle.",
                                                          "Maths", "Random", 5, rank: Rank.Normal))
        { }

        public RandomChordsInRectangle(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Count", "N", "Number of chords to generate.", new UiInteger(100, 1, 1000));
            inputs.AddRectangle("Rectangle", "Rc", "Rectangle to cover with random chords.").Set(new Rectangle3d(Plane.WorldXY, 2.0d, 1.0d));
            inputs.AddRandom();
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
            => outputs.AddLine("Random Chords", "Rc", "Pseudo-random chord cloud.", Access.Twig);

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out int n);
            access.GetItem(1, out Rectangle3d rect);
            access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

            access.RectifyNonNegative(ref n, "n");

            if (n <= 0) { access.SetTwig(0, Garden.TwigEmpty<Point3d>()); return; }

            Plane baseplane = rect.Plane;
            // Moving the origin to the centre keeps the rectangle's axes. The radius is then half
            // the diagonal, so the circle passes through all four corners; a 2 by 1 rectangle
            // gives √1.25 ≈ 1.118.
            baseplane.Origin = rect.Center;
            Circle spanningCircle = new Circle(baseplane, baseplane.Origin.DistanceTo(rect.Corner(0)));
            System.Random rand = random.CreateInstance();

            Line[] segments = new Line[n];
            for (int i = 0; i < n; i++) { segments[i] = RandomChord(spanningCircle, rect, rand); }

            access.SetTwig(0, segments);
        }

        /// <summary>
        /// Create a random chord contained inside a rectangle.
        /// </summary>
        /// <param name="spanningCircle">Circle passing through the four rectangle corners.</param>
        /// <param name="rectangle">Rectangle inside which chord will be constrained.</param>
        /// <param name="random">The random number generator.</param>
        /// <returns>A new random chord inside the rectangle.</returns>
        public static Line RandomChord(Circle spanningCircle, Rectangle3d rectangle, System.Random random)
        {
            // The edges run head to tail, so corner k is the start of edge k and the end of edge
            // k−1.
            var edges = new Line[]
            {
                new Line(rectangle.Corner(0), rectangle.Corner(1)),
                new Line(rectangle.Corner(1), rectangle.Corner(2)),
                new Line(rectangle.Corner(2), rectangle.Corner(3)),
                new Line(rectangle.Corner(3), rectangle.Corner(0))
            };

            Point3d p1 = default;
            Point3d p2 = default;
            int count = 0;

            // This local function captures p1, p2 and count. It rejects edge parameters below
            // 1e-64 or above 1. The first accepted hit goes into p1 and returns false, so the
            // caller keeps testing edges; the second goes into p2 and returns true. Rejecting a
            // parameter of 0 but keeping 1 means a chord through a corner is counted once, on the
            // edge that ends there.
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

            // Each pass draws a new circle chord. Edges 0 to 2 are tested in the condition before
            // the break and edge 3 in the while condition. A chord is therefore redrawn whenever
            // the four edges together give fewer than two accepted hits, as with a chord that
            // misses the rectangle or only touches one corner.
            do
            {
                // Reset for each new chord, because a rejected chord can leave one stored hit.
                count = 0;
                randomLine = RandomChordsInCircle.RandomChord(spanningCircle, random);
                // LineLine works on the infinite lines, and t1 is the parameter on the edge. The
                // rectangle lies inside the circle, so any edge point on the chord's line falls
                // between the chord's ends and t0 needs no check. The || short-circuits, so once
                // an edge supplies the second point the remaining edges are skipped.
                if
                (
                    (Intersection.LineLine(randomLine, edges[0], out t0, out t1) && TryAssign(edges[0], t1))
                 || (Intersection.LineLine(randomLine, edges[1], out t0, out t1) && TryAssign(edges[1], t1))
                 || (Intersection.LineLine(randomLine, edges[2], out t0, out t1) && TryAssign(edges[2], t1))
                )
                   break;
            }
            while (!(Intersection.LineLine(randomLine, edges[3], out t0, out t1) && TryAssign(edges[3], t1)));

            // p1 and p2 follow edge order, not the direction of the drawn chord.
            return new Line(p1, p2);
        }
    }
}
