/*
 * Exposes the flat triangle solver as a component. It reads six optional inputs (three corner
 * angles and three edge lengths) into a G2::Maths.FlatTriangleTrigonometry, using NaN to mark each
 * missing value. Process validates the inputs first and stops with errors if any are reported. It
 * then solves, and warns when fewer than six values are known afterwards. Outputs follow the input
 * order: supplied angles are returned as given, while solved angles and all known edges come from
 * the solver.
 */
using GrasshopperIO;


using G2 = Grasshopper2;
using numeric = System.Double;

namespace MathsComponents.Trigonometry
{
    /// <summary>
    /// This component provides a wrapper around Grasshopper2's flat triangle solver class.
    /// </summary>
    [IoId("00000000-da89-4da0-9a1e-6c5c87a6f5bf")]
    [G2.Author("ObleDor")]
    public sealed class TriangleTrig : G2::Components.Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TriangleTrig"/> class.
        /// </summary>
        public TriangleTrig() : base(new G2::UI.Nomen("Triangle Trig",
            "Solve the missing properties of a triangle based on the known properties.",
            "Maths", "Trig",
            30, (G2::UI.Rank)10, null))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TriangleTrig"/> class.
        /// </summary>
        /// <param name="reader">An object with archive import capabilities.</param>
        public TriangleTrig(IReader reader) : base(reader) { }

        /// <inheritdoc/>
        protected override G2::Doc.IAttributes CreateAttributes()
            => new TriangleTrigAttributes(this);

        /// <inheritdoc/>
        protected override void AddInputs(G2::Components.InputAdder inputs)
        {
            // Process reads inputs 0–5 by position, so this order (angles A, B, C, then edges AB,
            // BC, CA) must stay in step with the GetItem calls and with the outputs.
            inputs.AddAngle("Angle A", "A", "Optional angle of the triangle A corner.", G2::Parameters.Access.Item, G2::Parameters.Requirement.MayBeMissing);
            inputs.AddAngle("Angle B", "B", "Optional angle of the triangle B corner.", G2::Parameters.Access.Item, G2::Parameters.Requirement.MayBeMissing);
            inputs.AddAngle("Angle C", "C", "Optional angle of the triangle C corner.", G2::Parameters.Access.Item, G2::Parameters.Requirement.MayBeMissing);
            inputs.AddNumber("Edge AB", "ab", "Optional length of the triangle AB edge.", G2::Parameters.Access.Item, G2::Parameters.Requirement.MayBeMissing);
            inputs.AddNumber("Edge BC", "bc", "Optional length of the triangle BC edge.", G2::Parameters.Access.Item, G2::Parameters.Requirement.MayBeMissing);
            inputs.AddNumber("Edge CA", "ca", "Optional length of the triangle CA edge.", G2::Parameters.Access.Item, G2::Parameters.Requirement.MayBeMissing);
        }

        /// <inheritdoc/>
        protected override void AddOutputs(G2::Components.OutputAdder outputs)
        {
            // Output indices match the input indices, so a value read from input n is written back
            // to output n.
            outputs.AddAngle("Angle A", "A", "Solved angle of the triangle A corner.", G2::Parameters.Access.Item);
            outputs.AddAngle("Angle B", "B", "Solved angle of the triangle B corner.", G2::Parameters.Access.Item);
            outputs.AddAngle("Angle C", "C", "Solved angle of the triangle C corner.", G2::Parameters.Access.Item);
            outputs.AddNumber("Edge AB", "ab", "Solved length of the triangle AB edge.", G2::Parameters.Access.Item);
            outputs.AddNumber("Edge BC", "bc", "Solved length of the triangle BC edge.", G2::Parameters.Access.Item);
            outputs.AddNumber("Edge CA", "ca", "Solved length of the triangle CA edge.", G2::Parameters.Access.Item);
        }

        /// <inheritdoc/>
        protected override void Process(G2::Components.IDataAccess access)
        {
            // Each flag records whether its input carried a value; when an item is missing the
            // flag is false and the out value is not used.
            bool hasA = access.GetItem(0, out G2::Types.Numeric.Angle gotA);
            bool hasB = access.GetItem(1, out G2::Types.Numeric.Angle gotB);
            bool hasC = access.GetItem(2, out G2::Types.Numeric.Angle gotC);
            bool hasAB = access.GetItem(3, out numeric gotAB);
            bool hasBC = access.GetItem(4, out numeric gotBC);
            bool hasCA = access.GetItem(5, out numeric gotCA);

            var tri = new G2::Maths.FlatTriangleTrigonometry
            {
                // NaN stands for an unknown property. Angles are passed to the solver in radians,
                // whatever unit the input angle used.
                A = hasA ? gotA.Radians : double.NaN,
                B = hasB ? gotB.Radians : double.NaN,
                C = hasC ? gotC.Radians : double.NaN,
                AB = hasAB ? gotAB : double.NaN,
                BC = hasBC ? gotBC : double.NaN,
                CA = hasCA ? gotCA : double.NaN,
            };

            // Stays true only while Validate yields no messages; each message becomes its own
            // error before the early return.
            bool craziness = true;
            foreach (var err in tri.Validate())
            {
                access.AddError("Invalid Input", err);
                craziness = false;
            }
            if (!craziness) return;

            // Solve runs only on validated inputs, and its return value is read as the number of
            // properties it deduced.
            int changes = tri.Solve();
            // Fewer than six known values after solving means the triangle is not fully
            // determined. For example, a return of 0 with three known values gives the Unsolveable
            // warning, while a return of 2 that leaves five known gives the Underconstrained one.
            // Outputs are still set for whatever is known.
            if (tri.KnownValues < 6)
            {
                if (changes == 0)
                    access.AddWarning("Unsolveable Inputs", "No unknown properties could be deduced from the given inputs.");
                else
                    access.AddWarning("Underconstrained Inputs", "Not all triangle properties could be deduced from the given inputs.");
            }

            // A supplied angle is echoed unchanged and keeps its own unit; only a deduced angle is
            // rebuilt from radians and expressed in degrees.
            if (hasA)
                access.SetItem(0, gotA);
            else if (tri.HasA)
                access.SetItem(0, G2::Types.Numeric.Angle.MatchUnit(G2::Types.Numeric.Angle.FromRadians(tri.A), G2::Types.Numeric.AngleKind.Degree));

            if (hasB)
                access.SetItem(1, gotB);
            else if (tri.HasB)
                access.SetItem(1, G2::Types.Numeric.Angle.MatchUnit(G2::Types.Numeric.Angle.FromRadians(tri.B), G2::Types.Numeric.AngleKind.Degree));

            if (hasC)
                access.SetItem(2, gotC);
            else if (tri.HasC)
                access.SetItem(2, G2::Types.Numeric.Angle.MatchUnit(G2::Types.Numeric.Angle.FromRadians(tri.C), G2::Types.Numeric.AngleKind.Degree));

            // Edges are always taken from the solver, whether supplied or not, and an edge output
            // stays empty while that edge is still unknown.
            if (tri.HasAB)
                access.SetItem(3, tri.AB);

            if (tri.HasBC)
                access.SetItem(4, tri.BC);

            if (tri.HasCA)
                access.SetItem(5, tri.CA);
        }
    }
}
