using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Distribution
{
    /// <summary>
    /// A discrete packing component.
    /// </summary>
    [IoId("00000000-756a-4c44-b820-08314927381c")]
    [Author("JanetK")]
    public sealed class CirclesOnSphere : Component
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CirclesOnSphere"/> class.
        /// </summary>
        public CirclesOnSphere() : base(new Nomen("Circles On Sphere", "Generate a circle packing on a sphere based on a Fibonacci distribution.", "Vector", "Spread", 10, Rank.Normal, "YY"))
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CirclesOnSphere"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public CirclesOnSphere(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Lets the component specify its inputs.
        /// Use this if your component has exactly the inputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="inputs">The input adder.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Count", "N", "Sample count.", new UiInteger(100, 1, 1000));
            var sphereParam = inputs.AddSphere("Sphere", "S", "Spherical volume to cover.");
            sphereParam.Set(new Sphere(Plane.WorldXY,1.0));
        }
        /// <summary>
        /// Lets the component specify its outputs.
        /// Use this if your component has exactly the outputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="outputs">The output adder.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circles", "Ci", "Circle packing on sphere.", Access.Twig);
        }

        /// <summary>
        /// This routine will be called whenever the solution expires.
        /// This is where all the magic must happen.
        /// </summary>
        /// <param name="access">The data access gateway.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out int n);
            access.GetItem(1, out Sphere sphere);

            access.RectifyNonNegative(ref n, "n");

            if (n <= 0)
            {
                // Zero circles give an empty list.
                access.SetTwig(0, Garden.TwigEmpty<int>());
                return;
            }

            // The circles are generated on the unit sphere at the origin and then mapped onto the
            // input sphere.
            PseudoRandom.FibonacciUnitSphere(n, out double[] r, out double[] phi, out double[] cosPhi);
            Circle[] circles = PseudoRandom.CirclesOnSphericalPoints(r, phi, cosPhi, access.Solution.Token);

            Transform sc = Transform.Scale(Point3d.Origin, sphere.Radius);
            // The transform scales first and then moves the world XY plane to the sphere's
            // equatorial plane, since the product applies the right-hand transform first. For
            // example, radius 2 centred at (5,0,0) maps (0,0,1) to (5,0,2).
            Transform tr = Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane) * sc;
            // Circle is a struct, so each transformed copy has to be written back into the array.
            for (int i = 0; i < n; i++)
            {
                Circle c = circles[i];
                c.Transform(tr);
                circles[i] = c;
            }

            access.SetTwig(0, circles);
        }
    }
}
