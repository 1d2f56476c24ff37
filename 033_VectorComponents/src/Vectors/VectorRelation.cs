using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
namespace VectorComponents.Vectors
{
    /// <summary>
    /// A vector relation component.
    /// </summary>
    [IoId("00000000-fe2a-4d40-9629-a533ceb70d71")]
    [Author("JanetK")]
    public sealed class VectorRelation : Component
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="VectorRelation"/> class.
        /// </summary>
        public VectorRelation() : base(new Nomen("Vector Relation", "Classify the relationship between two vectors.", "Vector", "Vector", 5, Rank.Normal))
        {
        }
        /// <summary>
        /// Initialises a new instance of the <see cref="VectorRelation"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public VectorRelation(IReader reader) : base(reader)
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
            // Both default vectors carry an anchor at the world origin, so they are displayed
            // starting from there.
            MetaData meta = MetaData.Empty.Add(StandardNames.Display.Anchor, Point3d.Origin);
            Parameter<Vector3d> vectorA = inputs.AddVector("First Vector", "Va", "First vector for relationship.");
            vectorA.Set(Pear<Vector3d>.Create(Vector3d.XAxis, meta));
            Parameter<Vector3d> vectorB = inputs.AddVector("Second Vector", "Vb", "Second vector for relationship.");
            // The default second vector lies about 26.6 degrees off the X axis, inside the 45
            // degree default tolerance, so the defaults report parallel.
            vectorB.Set(Pear<Vector3d>.Create(new Vector3d(1, 0.5, 0), meta));
            Parameter<Angle> angle = inputs.AddAngle("Angle Threshold", "An", "Angle threshold for classification.");
            angle.Set(Angle.FromDegrees(45));
        }
        /// <summary>
        /// Lets the component specify its outputs.
        /// Use this if your component has exactly the outputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="outputs">The output adder.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Parallel", "P+", "True if the vectors are parallel within the angle tolerance. QQ");
            outputs.AddBoolean("Anti-Parallel", "P-", "True if the vectors are anti-parallel within the angle tolerance. QQ");
            outputs.AddBoolean("Perpendicular", "P0", "True if the vectors are  perpendicular within the angle tolerance. QQ");
        }

        /// <summary>
        /// This routine will be called whenever the solution expires.
        /// This is where all the magic must happen.
        /// </summary>
        /// <param name="access">The data access gateway.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Vector3d vectorA);
            access.GetItem(1, out Vector3d vectorB);
            access.GetItem(2, out Angle angle);

            // IsParallelTo returns 1 for parallel, -1 for anti-parallel and 0 otherwise, which
            // maps directly onto the first two outputs below. The same angle serves as the
            // tolerance for both this test and the perpendicular one.
            int checkParallel = vectorA.IsParallelTo(vectorB, angle.Radians);

            // Any other return value matches no case, so outputs 0 and 1 are then left unset.
            switch (checkParallel)
            {
                case -1:
                    // Anti-Parallel
                    access.SetItem(0, false);
                    access.SetItem(1, true);
                    break;
                case 0:
                    // Not Parallel
                    access.SetItem(0, false);
                    access.SetItem(1, false);
                    break;
                case 1:
                    // Parallel
                    access.SetItem(0, true);
                    access.SetItem(1, false);
                    break;
            }

            // This test is independent of the switch, so a pair can be reported as both
            // perpendicular and not parallel, or, with a wide tolerance such as 90 degrees, as
            // parallel and perpendicular at once.
            bool checkNormal = vectorA.IsPerpendicularTo(vectorB, angle.Radians);
            access.SetItem(2, checkNormal);
        }
    }
}
