/*
 * Lists the factor pairs of a 32-bit integer (default 60), emitting the pair count plus two
 * parallel twigs holding the first and second member of each pair. The pairs come from
 * Grasshopper2.Maths.FindFactors. Both lists are filled in the same loop, so index i in the two
 * twigs always forms one pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using Rectangle = Rhino.Geometry.Rectangle3d;
using Line = Rhino.Geometry.Line;
using GeometryBase = Rhino.Geometry.GeometryBase;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Numerics;
using Grasshopper2.UI.Canvas;
using Grasshopper2.Data.Meta;

namespace MathsComponents.NumberTheory
{
    [IoId("00000000-2d52-41e0-9a7b-c23d08b0c15a")]
    [Author("ObleDor")]
    public sealed class IntegerFactors : Component
    {
        public IntegerFactors() : base(new Nomen("Integer Factors", "Factorise an integer.", "Maths", "Special", 2, Rank.Normal, "ccb"))
        { }
        public IntegerFactors(GrasshopperIO.IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Integer", "N", "Integer to factorise.")
                .Set(60);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Count", "C", "Number of factor pairs. Prime numbers have no factors.");
            outputs.AddInteger("A Factors", "A", "First operand in factor pairs. This operand inherits its sign from the input value.", Access.Twig);
            outputs.AddInteger("B Factors", "B", "Second operand in factor pairs. This operand is always positive.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            if (!access.GetItem(0, out int integer)) return;

            // Zero is rejected with a warning, but the outputs are still set to a count of 0 and
            // two empty twigs. Downstream parameters therefore receive empty data rather than
            // nothing.
            if (integer == 0)
            {
                access.AddWarning("Invalid input.", "Zero has no meaningful factors.");

                access.SetItem(0, 0);
                access.SetTwig<int>(1, new int[0], null, null);
                access.SetTwig<int>(2, new int[0], null, null);
                return;
            }

            List<int> as_ = [], bs = [];
            // Each tuple is split in order into its Item1 and Item2 members, which keeps the A and
            // B lists aligned by index.
            foreach (var factor in Grasshopper2.Maths.FindFactors(integer))
            {
                as_.Add(factor.Item1);
                bs.Add(factor.Item2);
            }

            // The count is the list length, so it equals the number of pairs returned and is zero
            // when FindFactors yields none.
            access.SetItem(0, as_.Count);
            access.SetTwig<int>(1, as_.ToArray(), null, null);
            access.SetTwig<int>(2, bs.ToArray(), null, null);
        }
    }
}
