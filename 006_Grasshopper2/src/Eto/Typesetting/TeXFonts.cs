using Grasshopper2.Extensions;
using System;
using Grasshopper2;
using Eto.Drawing;

namespace Eto.Typesetting
{
    /// <summary>
    /// Fonts for use in TeX typesetting. 
    /// </summary>
    public sealed class TeXFonts
    {
        /// <summary>
        /// Body text is sans, math is italic serif, and code is italic mono. The math and code
        /// fonts are resized so their x-height matches the body font, which keeps mixed runs
        /// visually level.
        /// </summary>
        public static TeXFonts Default(float size, Color colour = default)
        {
            var bodyFont = StandardFonts.Sans(Eto.Drawing.FontSize.Normal, Eto.Drawing.FontStyle.None).Resize(size);
            var mathFont = StandardFonts.Serif(Eto.Drawing.FontSize.Normal, Eto.Drawing.FontStyle.Italic).Resize(size);
            var codeFont = StandardFonts.Mono(Eto.Drawing.FontSize.Normal, Eto.Drawing.FontStyle.Italic).Resize(size);

            //Make sure X Height matches between all fonts. 
            mathFont = TeX.FontMatchXHeight(mathFont, bodyFont.XHeight);
            codeFont = TeX.FontMatchXHeight(codeFont, bodyFont.XHeight);

            // The default Color has alpha 0, which would draw invisible text. So it is read as
            // "not given" and replaced with black.
            if(colour == default)
                colour = Colors.Black;

            return new TeXFonts(mathFont, colour, bodyFont, colour, codeFont, colour);
        }

        public TeXFonts(Font math, Color mathTint, Font body, Color bodyTint, Font code, Color codeTint)
        {
            MathFont = math ?? throw new ArgumentNullException(nameof(math));
            BodyFont = body ?? throw new ArgumentNullException(nameof(body));
            CodeFont = code ?? throw new ArgumentNullException(nameof(code));

            MathTint = mathTint;
            BodyTint = bodyTint;
            CodeTint = codeTint;
        }

        /// <summary>
        /// A null argument keeps the current value. This means a font or tint cannot be set to null
        /// through this method.
        /// </summary>
        private TeXFonts Modify(Font math = null, Color? mathTint = null, Font body = null, Color? bodyTint = null, Font code = null, Color? codeTint = null)
        {
            return new TeXFonts(
                math ?? MathFont,
                mathTint ?? MathTint,
                body ?? BodyFont,
                bodyTint ?? BodyTint,
                code ?? CodeFont,
                codeTint ?? CodeTint
            );
        }

        /// <summary>
        /// The font used to render any math. 
        /// </summary>
        public Font MathFont { get; }

        /// <summary>
        /// A tint that is applied to all text in the math font. 
        /// </summary>
        public Color MathTint { get; }

        /// <summary>
        /// The font used to render regular body text. 
        /// </summary>
        public Font BodyFont { get; }

        /// <summary>
        /// A tint that is applied to all text in the body font. 
        /// </summary>
        public Color BodyTint { get; }

        /// <summary>
        /// The font used to render escaped text. 
        /// </summary>
        public Font CodeFont { get; }

        /// <summary>
        /// A tint that is applied to all text in the code font. 
        /// </summary>
        public Color CodeTint { get; }

        /// <summary>
        /// Replaces the math font. If no fontis provided only the tint changes. If no tint is provided the original one is kept. 
        /// </summary>
        /// <param name="font"></param>
        /// <param name="tint"></param>
        /// <returns></returns>
        public TeXFonts WithMathFont(Font font = null, Color? tint = null)
        {
            return Modify(math: font, mathTint: tint);
        }

        /// <summary>
        /// Replaces the body font. If no fontis provided only the tint changes. If no tint is provided the original one is kept. 
        /// </summary>
        /// <param name="font"></param>
        /// <param name="tint"></param>
        /// <returns></returns>
        public TeXFonts WithBodyFont(Font font = null, Color? tint = null)
        {
            return Modify(body: font, bodyTint: tint);
        }

        /// <summary>
        /// Replaces the code font. If no fontis provided only the tint changes. If no tint is provided the original one is kept. 
        /// </summary>
        /// <param name="font"></param>
        /// <param name="tint"></param>
        /// <returns></returns>
        public TeXFonts WithCodeFont(Font font = null, Color? tint = null)
        {
            return Modify(code: font, codeTint: tint);
        }

        /// <summary>
        /// Scale all fonts by same factor. 
        /// </summary>
        /// <param name="factor"></param>
        /// <returns></returns>
        public TeXFonts Scale(float factor)
        {
            // Returns this same instance for a factor of 1, without copying.
            if(factor.Equals(1f))
                return this;

            // Scaling does not keep the x-height matching. Call Unify afterwards if that matters.
            var math = new Font(MathFont.Typeface, MathFont.Size * factor, MathFont.FontDecoration);
            var body = new Font(BodyFont.Typeface, BodyFont.Size * factor, BodyFont.FontDecoration);
            var code = new Font(CodeFont.Typeface, CodeFont.Size * factor, CodeFont.FontDecoration);

            return Modify(math: math, body: body, code: code);
        }

        /// <summary>
        /// Resize the math and code fonts so their X height matches the body font. 
        /// </summary>
        /// <returns></returns>
        public TeXFonts Unify()
        {
            var math = TeX.FontMatchXHeight(MathFont, BodyFont.XHeight);
            var code = TeX.FontMatchXHeight(CodeFont, BodyFont.XHeight);
            return Modify(math: math, code: code);
        }
    }
}
