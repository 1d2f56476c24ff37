/*
 * Fills a circle with Count random chords, each built by RandomChord. All chords draw from one
 * System.Random created from the input engine, so a given seed reproduces the same cloud.
 * RandomChord is public and static; the rectangle and triangle components reuse it to draw chords
 * in an enclosing circle, which they then clip to their own edges.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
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
    [IoId("00000000-cbae-4c2b-a751-39e9074199b2")]
    [Author("SamT")]
    public sealed class RandomChordsInCircle : Component
    {
        public RandomChordsInCircle() : base(new Nomen("Random Chords In Circle",
                                                       "Generate a cloud of random chords inside a circle.",
                                                       "Maths", "Random", 5, rank: Rank.Normal))
        { }

        public RandomChordsInCircle(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Count", "N", "Number of chords to generate.", new UiInteger(100, 1, 1000));
            inputs.AddCircle("Circle", "Ci", "Circle to cover with random chords.").Set(new Circle(Plane.WorldXY, 1.0d));
            inputs.AddRandom();
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
            => outputs.AddLine("Random Chords", "Rc", "Pseudo-random chord cloud.", Access.Twig);

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out int n);
            access.GetItem(1, out Circle circle);
            access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

            access.RectifyNonNegative(ref n, "n");

            if (n <= 0) { access.SetTwig(0, Garden.TwigEmpty<Point3d>()); return; }

            // One instance serves all chords, so each chord consumes the next two draws rather
            // than restarting the stream.
            System.Random rand = random.CreateInstance();

            Line[] segments = new Line[n];
            for (int i = 0; i < n; i++) { segments[i] = RandomChord(circle, rand); }

            access.SetTwig(0, segments);
        }

        /// <summary>
        /// Create a random chord contained inside a circle.
        /// </summary>
        /// <param name="circle">Circle inside which chord will be constrained.</param>
        /// <param name="random">The random number generator.</param>
        /// <returns>A new chord inside the circle.</returns>
        public static Line RandomChord(Circle circle, System.Random random)
        {
            // Picks the chord's midpoint in polar form: an angle around the centre and a distance
            // from it, scaled by the radius. The distance is uniform rather than square-rooted, so
            // midpoints cluster towards the centre compared with a uniform spread over the area.
            // The lower bound 1e-64 keeps the midpoint off the centre, where cp minus Center would
            // be a zero normal.
            double angle = random.NextDouble(0.0d, Math.Tau);
            double dist = random.NextDouble(1e-64, 1.0d) * circle.Radius;
            double x = dist * Maths.Cos(angle);
            double y = dist * Maths.Sin(angle);

            Point3d cp = circle.Plane.PointAt(x, y);
            // The plane through cp, with its normal along the radius, cuts the circle at the two
            // points whose chord is perpendicular to that radius, so cp is the chord's midpoint.
            // For example, on the unit circle with cp at (0.6, 0), the chord joins (0.6, -0.8) and
            // (0.6, 0.8).
            Intersection.PlaneCircle(new Plane(cp, cp - circle.Center), circle, out double t0, out double t1);

            return new Line(circle.PointAt(t0), circle.PointAt(t1));
        }
    }
}
