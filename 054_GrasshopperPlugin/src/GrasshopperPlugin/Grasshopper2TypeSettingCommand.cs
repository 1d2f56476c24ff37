using Grasshopper2.Extensions;
using Grasshopper2.UI.Typography;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Runtime.InteropServices;

namespace GrasshopperPlugin
{
    [Guid("0962D7B1-9DBB-4232-B553-C5146E4AD5AA")]
    [CommandStyle(Style.Hidden)]
    public class Grasshopper2TypeSettingCommand : Grasshopper2AbstractCommand
    {
        #region Properties

        public override string EnglishName => "GH2Typesetting";

        #endregion

        #region RhinoCommand overrides

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            TeXFonts env = TeXFonts.Default(12.0f);
            TeXSpacing spc = TeXSpacing.CreateFromFont(env.BodyFont);

            // Each \- marks a spot where the word may be hyphenated if the line breaker needs to
            // split it there.
            string telegraph = "In olden times when wish\\-ing still helped one, there lived a king whose daugh\\-ters were all beau\\-ti\\-ful; and the young\\-est was so beau\\-ti\\-ful that the sun it\\-self, which has seen so much, was aston\\-ished when\\-ever it shone in her face. Close by the king's castle lay a great dark for\\-est, and un\\-der an old lime-tree in the for\\-est was a well, and when the day was very warm, the king's child went out into the for\\-est and sat down by the side of the cool foun\\-tain; and when she was bored she took a golden ball, and threw it up on high and caught it; and this ball was her favour\\-ite play\\-thing.\r\n" +
                "Now it so hap\\-pened that on one occa\\-sion the princess’s golden ball did not fall into the little hand that she was holding up for it, but on to the ground beyond, and it rolled straight into the water. The king’s daugh\\-ter fol\\-lowed it with her eyes, but it van\\-ished, and the well was deep, so deep that the bottom could not be seen. At this she began to cry, and cried louder and louder, and could not be com\\-fort\\-ed. And as she thus lamented some\\-one said to her, “What ails you, king’s daugh\\-ter? You weep so that even a stone would show pity.”";

            // These replacements wrap chosen words in emphasis, colour, subscript and superscript
            // commands. Replace changes every occurrence, so both instances of "golden" get the
            // emphasis and colour.
            telegraph = telegraph.Replace("aston\\-ished", "\\emph{aston\\-ished}");
            telegraph = telegraph.Replace("louder and louder", "\\emph{louder and louder}");
            telegraph = telegraph.Replace("lime-tree", "\\colour[100,200,0]{lime-tree}");
            telegraph = telegraph.Replace("golden", "\\emph{\\colour[255,155,0]{golden}}");
            telegraph = telegraph.Replace("water", "\\colour[0,80,180]{water}");
            telegraph = telegraph.Replace("lamented", "\\sub{lamented}");
            telegraph = telegraph.Replace("some\\-one", "\\super{some\\-one}");

            telegraph += Environment.NewLine;

            TeXBody body = new TeXBody();
            body.AddTeXContent(telegraph, env, spc);
            
            TeXDemerits dem = TeXDemerits.Default;
            TeXLayout lay = TeXLayout.Create(450);
            // BestBreak picks line breaks under the default demerits, and the resulting cache
            // pairs each box with an origin offset by (50, 50).
            TeXCache typ = body.BestBreak(lay, dem, System.Threading.CancellationToken.None).ToTeXCache(new Eto.Drawing.PointF(50, 50), lay);

            // Do the units for size.
            float factor = 0.0f;
            using (Eto.Drawing.Bitmap canvas = new Eto.Drawing.Bitmap(2, 2, Eto.Drawing.PixelFormat.Format24bppRgb))
            {
                using (var gfx = new Eto.Drawing.Graphics(canvas))
                {
                    factor = gfx.PointsPerPixel;
                }
            }

            for (int i = 0; i < typ.Count; i++)
            {
                (TeXBox box, Eto.Drawing.PointF origin) = typ[i];

                // Boxes with only whitespace and boxes without a font produce no geometry.
                if (string.IsNullOrWhiteSpace(box.Text))
                {
                    continue;
                }

                if (box.Font is null)
                {
                    continue;
                }

                // Y is negated because Eto drawing coordinates grow downward while Rhino's world Y
                // grows upward; this keeps lines stacked top to bottom in reading order.
                Point3d o = origin.To3d();
                o.Y *= -1;

                Plane p = Plane.WorldXY;
                p.Origin = o;

                // Text height is 1.25 times the converted font size; with a PointsPerPixel of 0.75
                // and a 12-point font, pixlen is 9 and the height 11.25.
                float pixlen = factor * box.Font.Size;

                var txt = new Text3d(box.Text, p, 1.25 * pixlen);
                txt.FontFace = box.Font.FamilyName;
                txt.Italic = box.Font.Italic;

                // The object colour comes from the box, so per-word colour markup carries over
                // into the Rhino objects.
                ObjectAttributes atts = doc.CreateDefaultAttributes();
                atts.ColorSource = ObjectColorSource.ColorFromObject;
                atts.ObjectColor = box.Colour.ToGdi();

                _ = doc.Objects.AddText(txt, atts);
            }

            // Redraws once after all boxes are added rather than after each object.
            doc.RedrawAndReturnImmediately();

            return Result.Success;
        }

        #endregion
    }
}
