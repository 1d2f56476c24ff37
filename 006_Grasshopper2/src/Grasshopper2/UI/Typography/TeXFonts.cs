using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// Collection of fonts and colours to use when typesetting. Mathematics, body text and verbatim text all use separate fonts.
  /// </summary>
  public sealed class TeXFonts
  {
    /// <summary>
    /// Creates a default font collection of a specific glyph height.
    /// </summary>
    public static TeXFonts Default(float size, Color colour = default) {
      // All three fonts start at the same size; math and code are then rescaled so their x-heights
      // match the body font.
      Font body = StandardFonts.Sans().Resize(size);
      Font math = StandardFonts.Serif(style: FontStyle.Italic).Resize(size);
      Font code = StandardFonts.Mono(style: FontStyle.Italic).Resize(size);

      math = TeX.FontMatchXHeight(math, body.XHeight);
      code = TeX.FontMatchXHeight(code, body.XHeight);

      // A default Color stands for "not given", so an explicitly requested default colour also
      // becomes black.
      if (colour == default) {
        colour = Colors.Black;
      }

      return new TeXFonts(math, colour, body, colour, code, colour);
    }

    /// <summary>
    /// Constructor where all parameters are specified.
    /// </summary>
    public TeXFonts(Font math, Color mathTint, Font body, Color bodyTint, Font code, Color codeTint) {
      MathFont = math ?? throw new System.ArgumentNullException("math");
      BodyFont = body ?? throw new System.ArgumentNullException("body");
      CodeFont = code ?? throw new System.ArgumentNullException("code");
      MathTint = mathTint;
      BodyTint = bodyTint;
      CodeTint = codeTint;
    }

    /// <summary>
    /// Null arguments keep the current value, so a null font can never be set through these
    /// helpers.
    /// </summary>
    private TeXFonts Modify(Font math = null, Color? mathTint = null,
      Font body = null, Color? bodyTint = null,
      Font code = null, Color? codeTint = null) {
      return new TeXFonts(
        math ?? this.MathFont,
        mathTint ?? this.MathTint,
        body ?? this.BodyFont,
        bodyTint ?? this.BodyTint,
        code ?? this.CodeFont,
        codeTint ?? this.CodeTint);
    }

    /// <summary>
    /// The main font to use for Mathematics.
    /// </summary>
    public Font MathFont { get; }

    /// <summary>
    /// The main colour to use for math rendering.
    /// </summary>
    public Color MathTint { get; }

    /// <summary>
    /// The main font to use for body text.
    /// </summary>
    public Font BodyFont { get; }

    /// <summary>
    /// The main colour to use for body rendering.
    /// </summary>
    public Color BodyTint { get; }

    /// <summary>
    /// The main font to use for verbatim/code text.
    /// </summary>
    public Font CodeFont { get; }

    /// <summary>
    /// The main colour to use for verbatim rendering.
    /// </summary>
    public Color CodeTint { get; }

    /// <summary>
    /// Provides a new copy of the font set with the specified math parameters overridden.
    /// </summary>
    public TeXFonts WithMathFont(Font font = null, Color? tint = null) {
      return Modify(math: font, mathTint: tint);
    }

    /// <summary>
    /// Provides a new copy of the font set with the specified body parameters overridden.
    /// </summary>
    public TeXFonts WithBodyFont(Font font = null, Color? tint = null) {
      return Modify(body: font, bodyTint: tint);
    }

    /// <summary>
    /// Provides a new copy of the font set with the specified verbatim text parameters overridden.
    /// </summary>
    public TeXFonts WithCodeFont(Font font = null, Color? tint = null) {
      return Modify(code: font, codeTint: tint);
    }

    /// <summary>
    /// Provides a new copy of the font set, with all the fonts having their sizes multiplied by the given factor.
    /// </summary>
    public TeXFonts Scale(float factor) {
      // An exact factor of 1 returns this same instance rather than a copy.
      if (factor.Equals(1.0f)) {
        return this;
      }

      // Size, typeface and decoration are rebuilt; WithStyleOf carries over the style of the
      // source font.
      var math = new Font(MathFont.Typeface, MathFont.Size * factor, MathFont.FontDecoration).WithStyleOf(MathFont);
      var body = new Font(BodyFont.Typeface, BodyFont.Size * factor, BodyFont.FontDecoration).WithStyleOf(BodyFont);
      var code = new Font(CodeFont.Typeface, CodeFont.Size * factor, CodeFont.FontDecoration).WithStyleOf(CodeFont);
      return Modify(math: math, body: body, code: code);
    }

    /// <summary>
    /// Provides a new copy of the font set, with the math and code fonts scaled to have the same x-height as the body font.
    /// </summary>
    public TeXFonts Unify() {
      // Reads the body font's x-height, so the body font itself is left unchanged.
      Font math = TeX.FontMatchXHeight(MathFont, BodyFont.XHeight);
      Font code = TeX.FontMatchXHeight(CodeFont, BodyFont.XHeight);

      return Modify(math: math, code: code);
    }
  }
}
