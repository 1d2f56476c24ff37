/*
 * Computes five figurate numbers for one non-negative index using BigInteger arithmetic, and draws
 * an icon in place of each output's text name. AddOutputs gives every output an empty nickname and
 * the shared Placeholder as its fallback name. FigurateAttributes then paints the icon with the
 * same index over the name box of each output displaying that placeholder.
 */
using System;
using GrasshopperIO;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Doc.Attributes;
using MathsComponents.NumberTheory;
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
using System.Runtime.Intrinsics.X86;
using Grasshopper2.Types.Numeric;
using static System.Math;
using Grasshopper2.Types.Colour;
using Grasshopper2.Eto.Drawing;
using Rhino.Runtime;

namespace MathsComponents.NumberTheory
{
    [IoId("00000000-5392-4381-a0da-7be5e58be142")]
    [Author("ObleDor")]
    public sealed class FigurateNumbers : Component
    {
        public FigurateNumbers() : base(new Nomen("Figurate Numbers", "Create the most common figurate numbers.", "Maths", "Special", 2, Rank.Normal, "cca"))
        { }
        public FigurateNumbers(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Index", "N", "Figurate number index.", new UiInteger(1, 1, 1000));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            foreach (var output in new[]
            {
                outputs.AddNumeric("Triangular", string.Empty, "The Nth triangular number."),
                outputs.AddNumeric("Pentagonal", string.Empty, "The Nth pentagonal number."),
                outputs.AddNumeric("Hexagonal", string.Empty, "The Nth hexagonal number."),
                outputs.AddNumeric("Tetrahedal", string.Empty, "The Nth tetrahedal number."),
                outputs.AddNumeric("Pyramidal", string.Empty, "The Nth square pyramidal number.")
            })
            {
                // The Placeholder fallback name is the marker that DrawOutputs checks when
                // deciding which outputs get an icon.
                output.FallbackName = FigurateAttributes.Placeholder;
                output.ExoticFilter = NumericFilter.BigInteger;
            }
        }
        protected override Grasshopper2.Doc.IAttributes CreateAttributes() => new FigurateAttributes(this);

        protected override void Process(IDataAccess access)
        {
            if (!access.GetItem(0, out int index)) return;
            access.RectifyNonNegative(ref index, nameof(index));
            // Indices 0 and 1 are written straight to every output, because each of the five
            // formulas gives 0 at n = 0 and 1 at n = 1.
            if (index <= 1)
            {
                access.SetItem(0, index);
                access.SetItem(1, index);
                access.SetItem(2, index);
                access.SetItem(3, index);
                access.SetItem(4, index);
                return;
            }

            // BigInteger keeps the cubic terms exact for large indices. Each division below is
            // exact because its numerator is always a multiple of the divisor.
            BigInteger n = new(index);
            var n1 = n + 1;
            var n2 = n + 2;

            // For n = 4 the five outputs are 10, 22, 28, 20 and 30.
            access.SetItem(0, (n * n1) / 2);
            access.SetItem(1, ((3 * n * n) - n) / 2);
            // The factor 2 and the division by 2 cancel, leaving n(2n − 1).
            access.SetItem(2, (2 * n * ((2 * n) - 1)) / 2);
            access.SetItem(3, (n * n1 * n2) / 6);
            access.SetItem(4, (n * n1 * ((2 * n) + 1)) / 6);
        }
    }

    public sealed class FigurateAttributes : ComponentAttributes
    {
        public const string Placeholder = "__";

        public FigurateAttributes(FigurateNumbers component) : base(component)
        { }

        /// <summary>
        /// Icons are looked up by output index in DrawOutputs, so this order must stay in step with
        /// the outputs created in FigurateNumbers.AddOutputs.
        /// </summary>
        private readonly IIcon[] _icons = new[]
        {
            AbstractIcon.FromResource("Triangular", typeof(FigurateAttributes)),
            AbstractIcon.FromResource("Pentagonal", typeof(FigurateAttributes)),
            AbstractIcon.FromResource("Hexagonal", typeof(FigurateAttributes)),
            AbstractIcon.FromResource("Tetrahedal", typeof(FigurateAttributes)),
            AbstractIcon.FromResource("Pyramidal", typeof(FigurateAttributes))
        };
        protected override void DrawOutputs(Context context, Grasshopper2.UI.Skinning.Skin skin)
        {
            var fades = skin.Fades;
            // This copies the fades with the third value set to 0f, keeping the Wire, Grip, Icon,
            // Form and Zuis values. The resulting skin is used only for placeholder outputs.
            fades = new Grasshopper2.UI.Skinning.Fades(fades.Wire, fades.Grip, 0f, fades.Icon, fades.Form, fades.Zuis);
            var tintedSkin = skin.WithFades(fades);

            // A 10 by 10 icon context coloured with the owner's Apex shade. Each icon is drawn
            // through a copy of it modified to the output's name box.
            var whiteText = new IconContext(context, new(0, 0, 10, 10), skin.Shades[Owner].Apex);

            for (int i = 0; i < Owner.Parameters.OutputCount; i++)
            {
                var output = Owner.Parameters.Output(i);
                // Placeholder outputs are drawn with the altered skin and then get their icon over
                // the name box. Every other output is drawn with the unmodified skin.
                if (string.Equals(output.DisplayName, Placeholder))
                {
                    output.Attributes.Draw(context, tintedSkin);
                    if (output.Attributes is OutputParameterAttributes nomenAttr)
                    {
                        _icons[i].Draw(whiteText.Modify(nomenAttr.NameBox));
                    }
                    continue;
                }

                output.Attributes.Draw(context, skin);
            }
        }
    }
}
