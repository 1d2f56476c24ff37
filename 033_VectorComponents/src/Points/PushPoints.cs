/*
 * Moves every point in a list by the sum of pairwise pushes, where a function of each pair's
 * separation gives the strength along their connecting axis. Motions are gathered from the
 * original positions first and applied afterwards, so the result does not depend on the pair
 * order. A second twig carries each point's motion vector, anchored at its starting position.
 */
#region Using Directives

using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

#endregion

namespace VectorComponents.Points
{
    [IoId("00000000-f576-47c5-b2ac-c4c23f9ebc04")]
    [Author("LeeT")]
    public sealed class PushPoints : Component
    {
        public PushPoints()
          : base(new Nomen("Push Points", "Push all points in a list towards or away from each other according to a function.", "Vector", "Point", 4, Rank.Normal)) { }

        public PushPoints(IReader reader)
            : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // 30 evenly distributed points
            PseudoRandom.VanDerCorputUnitSquare(30, out var x, out var y);
            var pts = new Point3d[x.Length];
            for (int i = 0; i < x.Length; ++i)
            {
                pts[i] = new Point3d(3.0 * x[i], 3.0 * y[i], 0.0);
            }
            inputs.AddPoint(nameof(Points), "Pt", "Point to push.", Access.Twig).Set(pts);
            inputs.AddFunction(nameof(Function), "Fn", "Function controlling the pushing force between points along their axis. Positive values indicate points are pushed apart", Access.Item).Set(0.1);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint(nameof(Points), "Pt", "Pushed points.", Access.Twig);
            outputs.AddVector("Motion", "Mt", "Pushing motion per point.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> twg);
            access.GetItem(1, out Function fct);

            var raw = twg.ToPearArray(ToArrayMethod.Always);
            var motion = new Vector3d[raw.Length];
            // Visits each unordered pair once, with j > i. Null entries are skipped but keep their
            // slots, so indices still match the input.
            for (int i = 0; i < raw.Length - 1; ++i)
            {
                if (raw[i] is null)
                    continue;

                for (int j = i + 1; j < raw.Length; ++j)
                {
                    if (raw[j] is null)
                        continue;

                    var axial = raw[j].Item - raw[i].Item;
                    if (axial.IsZero)
                        continue; // don't evaluate the function for zero vectors

                    // The function gets the pair's distance. A positive result pushes the pair
                    // apart and a negative one pulls it together.
                    var move = fct.Y(axial.Length);
                    if (move == 0.0)
                        continue; // don't bother moving things

                    axial.Unitize();
                    axial *= move;

                    // The two points move equally and oppositely. For i at (0,0,0), j at (2,0,0)
                    // and a value of 0.1, i gets (-0.1,0,0) and j gets (0.1,0,0).
                    motion[i] -= axial;
                    motion[j] += axial;
                }
            }

            // Create a matching tree of motion vectors
            var mov = new Pear<Vector3d>[raw.Length];
            for (int i = 0; i < raw.Length; ++i)
            {
                if (raw[i] is null)
                {
                    mov[i] = null;
                    continue;
                }

                // Each motion vector stores its point's original position as its display anchor.
                mov[i] = Pear<Vector3d>.Create(motion[i], MetaData.Empty.Add(StandardNames.Display.Anchor, raw[i].Item));

                // Points are moved only after all pairs are summed, and a null slot stays null in
                // both output twigs.
                raw[i] = raw[i].WithItem(raw[i].Item + motion[i]);
            }

            access.SetTwig(0, Garden.TwigFromPears(raw));
            access.SetTwig(1, Garden.TwigFromPears(mov));
        }
    }
}
