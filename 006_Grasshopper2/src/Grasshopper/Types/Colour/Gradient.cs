using System;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.Types.Colour
{
  /// <summary>
  /// Base class for all gradients which assign colours to parameters within a domain.
  /// </summary>
  public abstract class Gradient : IStorable
  {
    #region partial class

    /// <summary>
    /// Cached strip of sampled colours, built lazily on first Draw and reused afterwards; nothing
    /// shown here clears it, so a gradient is expected not to change after it has been drawn.
    /// </summary>
    GradientTexture _texture;
    public abstract void Store(IWriter writer);

    #endregion partial class

    #region Properties

    /// <summary>
    /// Gets the maximum definition domain over which this gradient may have
    /// colours assigned. This is typically a bounded interval such as [0.0, 1.0].
    /// </summary>
    public abstract (double lower, double upper) Domain { get; }

    #endregion Properties

    #region Domain functions

    /// <summary>
    /// Maps the span s0..s1 of this gradient onto t0..t1, returning a new gradient rather than
    /// changing this one.
    /// </summary>
    public abstract Gradient Remap(double s0, double s1, double t0, double t1);

    #endregion Domain functions

    #region Colour access

    /// <summary>
    /// Retrieves the colour at the corresponding gradient parameter.
    /// </summary>
    /// <param name="parameter">Parameter used to index the gradient.</param>
    /// <param name="colour">The colour found inside the gradient.</param>
    /// <returns>True on success, false on failure.</returns>
    public abstract bool ColourAt(double parameter, out Colour colour);

    #endregion Colour access

    #region Static Parsers and converters

    public static Gradient FromColour(Colour colour)
    {
      // The grip sits at the colour's perceived luminance, clipped to 0.01..0.99 so it never lands
      // on the black grip at 0 or the white grip at 1; a mid-grey of luminance 0.5 ends up halfway
      // between them.
      var darkness = colour.ToEto().GetLuminance(LuminanceMetric.YCbCrPerceived).Clip(0.01F, 0.99F);
      return new GripGradient(Progression.Smooth, Space.RgbLinear,
        new GradientGrip(0.0, Eto.Drawing.Colors.Black),
        new GradientGrip(darkness, colour),
        new GradientGrip(1.0, Eto.Drawing.Colors.White));
    }

    public static Gradient FromSolidColour(Colour colour)
    {
      // A single grip yields the same colour at every parameter.
      return new GripGradient(Progression.Linear, Space.Rgb, new GradientGrip(0.0, colour));
    }

    /// <summary>
    /// Parses a string representation of a gradient into a full Gradient type.
    /// Special names and strings are taken into account through the <see cref="StandardGradients"/>
    /// class.
    /// </summary>
    /// <param name="text">String representation of a gradient.</param>
    /// <param name="gradient">Output gradient.</param>
    /// <returns>True on success, false on failure.</returns>
    public static bool TryParse(string text, out Gradient gradient)
    {
      // Order matters: standard names win over custom ones, and both win over grip text, so a
      // string matching several forms resolves to the first.
      gradient = StandardGradients.GetStandardGradient(text);
      if (gradient != null) return true;

      gradient = StandardGradients.GetCustomGradient(text);
      if (gradient != null) return true;

      if (GripGradient.TryParseGripGradient(text, out var g))
      {
        gradient = g;
        return true;
      }

      gradient = null;
      return false;
    }

    #endregion Static Parsers and converters

    #region Operators

    /// <summary>
    /// Applies an operator on a whole gradient.
    /// </summary>
    /// <param name="a">The gradient.</param>
    /// <returns>a gradient containing a colour which is the opposite of the operated gradient.</returns>
    public static Gradient operator -(Gradient a)
    {
      // Negation is white minus the gradient with alpha 1, so each colour channel x becomes 1 - x.
      var wtf = new ConstantGradient(Colour.FromRgb(1.0, 1.0, 1.0, 1));
      return new OperatorGradient(wtf, a, Arithmetic.Operation.Sub);
    }

    /// <summary>
    /// Combines two gradients into a single operator gradient.
    /// </summary>
    /// <param name="a">The first gradient.</param>
    /// <param name="b">The second gradient.</param>
    /// <returns>An operator gradient.</returns>
    public static Gradient operator +(Gradient a, Gradient b)
    {
      return new OperatorGradient(a, b, Arithmetic.Operation.Add);
    }

    public static Gradient operator -(Gradient a, Gradient b)
    {
      return new OperatorGradient(a, b, Arithmetic.Operation.Sub);
    }

    public static Gradient operator *(Gradient a, Gradient b)
    {
      return new OperatorGradient(a, b, Arithmetic.Operation.Mul);
    }

    public static Gradient operator /(Gradient a, Gradient b)
    {
      return new OperatorGradient(a, b, Arithmetic.Operation.Div);
    }

    public static Gradient operator +(Gradient a, double b)
    {
      // A scalar becomes an opaque grey constant with b in every colour channel, so the arithmetic
      // acts on each channel alike.
      var cgrad = new ConstantGradient(Colour.FromRgb(b, b, b, 1));
      return new OperatorGradient(a, cgrad, Arithmetic.Operation.Add);
    }
    public static Gradient operator -(Gradient a, double b)
    {
      var cgrad = new ConstantGradient(Colour.FromRgb(b, b, b, 1));
      return new OperatorGradient(a, cgrad, Arithmetic.Operation.Sub);
    }
    public static Gradient operator *(Gradient a, double b)
    {
      var cgrad = new ConstantGradient(Colour.FromRgb(b, b, b, 1));
      return new OperatorGradient(a, cgrad, Arithmetic.Operation.Mul);
    }

    public static Gradient operator /(Gradient a, double b)
    {
      var cgrad = new ConstantGradient(Colour.FromRgb(b, b, b, 1));
      return new OperatorGradient(a, cgrad, Arithmetic.Operation.Div);
    }

    public static Gradient operator +(double a, Gradient b)
    {
      // The scalar stays on the left here, which matters for subtraction and division: 1 - g is
      // not g - 1.
      var cgrad = new ConstantGradient(Colour.FromRgb(a, a, a, 1));
      return new OperatorGradient(cgrad, b, Arithmetic.Operation.Add);
    }
    public static Gradient operator -(double a, Gradient b)
    {
      var cgrad = new ConstantGradient(Colour.FromRgb(a, a, a, 1));
      return new OperatorGradient(cgrad, b, Arithmetic.Operation.Sub);
    }
    public static Gradient operator *(double a, Gradient b)
    {
      var cgrad = new ConstantGradient(Colour.FromRgb(a, a, a, 1));
      return new OperatorGradient(cgrad, b, Arithmetic.Operation.Mul);
    }

    public static Gradient operator /(double a, Gradient b)
    {
      var cgrad = new ConstantGradient(Colour.FromRgb(a, a, a, 1));
      return new OperatorGradient(cgrad, b, Arithmetic.Operation.Div);
    }

    #endregion Operators

    /// <summary>
    /// Gets the recommended rendering range of values. This is the gradient domain
    /// widened by 5% of its width on either side, where the width is taken to be
    /// at least 0.1 units.
    /// </summary>
    public virtual (double lower, double upper) DisplayDomain
    {
      get
      {
        var d = Domain;

        double n = d.upper - d.lower;
        // Absolute width with a floor of 0.1, so an empty or reversed domain still gets a visible
        // margin; domain 0..1 gives -0.05..1.05, domain 2..2 gives 1.995..2.005.
        n = Math.Max(0.1, Math.Abs(n));
        d.lower -= 0.05 * n;
        d.upper += 0.05 * n;

        return d;
      }
    }

    #region Remaps

    public Gradient Remap(double t0, double t1)
    {
      // Uses the full Domain as the source span.
      var (s0, s1) = Domain;
      return Remap(s0, s1, t0, t1);
    }

    #endregion Remaps

    #region Interactions

    /// <summary>
    /// Gets the user interaction responsible for editing this gradient if applicable.
    /// </summary>
    public virtual GripGradientInteraction Interaction => null;

    #endregion Interactions

    #region Colour access

    /// <summary>
    /// Retrieves the colour at the corresponding gradient parameter.
    /// If the colour is unobtainable, then the result is transparent.
    /// </summary>
    /// <param name="parameter">Parameter used to index the gradient.</param>
    /// <returns>A colour value.</returns>
    public virtual Eto.Drawing.Color ColourAt(double parameter)
    {
      return !ColourAt(parameter, out var c) ? Eto.Drawing.Colors.Transparent : c.ToEto();
    }

    /// <summary>
    /// Tests whether this gradient is constant or can vary over parameter-space.
    /// </summary>
    /// <param name="colour">Output colour.</param>
    /// <returns>True if the gradient has the same colour over its entire domain.</returns>
    public bool IsConstant(out Colour colour)
    {
      var (t0, t1) = Domain;
      // The colour is only compared when the domain has no extent, sampling just below and just
      // above t0; any domain with width returns false and a null colour.
      if (t0 >= t1)
      {
        ColourAt(t0.Prev(1024), out colour);
        ColourAt(t0.Next(1024), out var c2);

        return colour.Equals(c2);
      }

      colour = null;
      return false;
    }

    #endregion Colour access

    #region Drawing

    /// <summary>
    /// Draws the gradient into a rectangular area.
    /// This is a shortcut method which uses the gradient's domain.
    /// </summary>
    /// <param name="graphics">Graphics interface to paint onto.</param>
    /// <param name="rectangle">Rectangular area to complete.</param>
    public void Draw(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF rectangle)
    {
      var (lower, upper) = Domain;
      Draw(graphics, rectangle, lower, upper);
    }

    /// <summary>
    /// Draws the gradient into a rectangular area using a specific domain.
    /// </summary>
    /// <param name="graphics">Graphics interface to paint onto.</param>
    /// <param name="rectangle">Rectangular area to complete.</param>
    /// <param name="lower">Lower bound of domain.</param>
    /// <param name="upper">Upper bound of domain.</param>
    public virtual void Draw(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF rectangle, double lower, double upper)
    {
      var cache = _texture;

      if (cache == null)
      { 
        cache = CreateTextureCache();
        _texture = cache;
      }

      // Fractions of the cached texture's limits within lower..upper, then converted to x-pixels;
      // for lower 0, upper 2 and a 0..1 texture in a 100-wide rectangle at x 0, q0 = 0 and q1 =
      // 50.
      var q0 = (cache.LowerParameter - lower) / (upper - lower);
      var q1 = (cache.UpperParameter - lower) / (upper - lower);
      q0 = rectangle.X + q0 * rectangle.Width;
      q1 = rectangle.X + q1 * rectangle.Width;

      // Space left of the texture is filled with the lower end colour, overlapping the texture by
      // one pixel so no seam shows.
      if (q0 > rectangle.Left)
      {
        var rl = Eto.Drawing.RectangleF.FromSides(
          rectangle.Left,
          rectangle.Top,
          Math.Min(rectangle.Right, (float)(q0 + 1.0)),
          rectangle.Bottom);
        graphics.FillRectangle(cache.LowerColour, rl);
      }

      // The upper end colour is filled on the right, again with a one-pixel overlap.
      if (q1 < rectangle.Right)
      {
        var rr = Eto.Drawing.RectangleF.FromSides(
          Math.Max(rectangle.Left, (float)(q1 - 1.0)),
          rectangle.Top,
          rectangle.Right,
          rectangle.Bottom);
        graphics.FillRectangle(cache.UpperColour, rr);
      }

      // Make sure rendering is actually required, then punt it!
      if (q1 - q0 >= 1.0 && q0 < rectangle.Right && q1 > rectangle.Left)
      {
        //? if the entire gradient is defined, do the whole thing. Otherwise restrict
        //? the image drawing operation to the rectangle, which has a slightly higher
        //? overhead and shouldn't be performed frequently. This occurs when some of
        //? the gradient falls outside of the rectangle bounds which is not often the case
        //? in our application.
        var lowclip = q0 < rectangle.Left || q1 > rectangle.Right;
        if (lowclip)
          graphics.SetClip(rectangle);

        var iimode = graphics.ImageInterpolation;
        // Interpolation is dropped for the stretched 1000x1 texture and restored afterwards so the
        // caller's graphics state is unchanged.
        graphics.ImageInterpolation = Eto.Drawing.ImageInterpolation.Low;
        graphics.DrawImage(cache.Texture, Eto.Drawing.RectangleF.FromSides((float)q0, rectangle.Top, (float)q1, rectangle.Bottom));
        graphics.ImageInterpolation = iimode;

        if (lowclip)
          graphics.ResetClip();
      }
    }

    protected virtual GradientTexture CreateTextureCache()
    {
      var (lower, upper) = Domain;

      // End colours fill the area beyond the domain when Draw is given a wider range.
      var clower = ColourAt(lower);
      var cupper = ColourAt(upper);
      // One row of 1000 samples across the domain; Draw stretches it to any height and width.
      var bitmap = ToBitmap(1000, 1, lower, upper);

      return new GradientTexture(lower, upper, clower, cupper, bitmap);
    }

    #endregion Drawing

    #region Bitmaps

    public Eto.Drawing.Bitmap ToBitmap(int width, int height)
    {
      var (lower, upper) = Domain;
      return ToBitmap(width, height, lower, upper);
    }

    public Eto.Drawing.Bitmap ToBitmap(int width, int height, double lower, double upper)
    {
      // Zero or negative sizes throw instead of giving an empty bitmap.
      if (width <= 0 || height <= 0)
        throw new ArgumentException("Width and height must be larger than zero.");

      var bitmap = new Eto.Drawing.Bitmap(width, height, Eto.Drawing.PixelFormat.Format32bppRgba);
      // The lock is disposed before the bitmap is returned, so pixel writes end before any caller
      // uses it.
      using (var data = bitmap.Lock())
      {
        Blit(data, new Eto.Drawing.Rectangle(0, 0, width, height), lower, upper);
      }
      return bitmap;
    }

    #endregion Bitmaps

    #region Blit

    void Blit(Eto.Drawing.BitmapData data, Eto.Drawing.Rectangle boundary, double parameter0, double parameter1)
    {
      // This function is an orchestrator for a simple gradient blit which is performed in parallel.
      // The parallel process itself is contained inside a nested class definition.
      var xleft = Math.Max(0, boundary.Left);
      var ytop = Math.Max(0, boundary.Top);
      // Painted columns are clipped to the image, but cliprec keeps the unclipped left and right
      // so parameters are placed against the full boundary width.
      var xright = Math.Min(data.Image.Width, boundary.Right);
      var ybottom = Math.Min(data.Image.Height, boundary.Bottom);

      if (xleft >= xright || ytop >= ybottom)
        return; // Nothing to paint

      var cliprec = Eto.Drawing.Rectangle.FromSides(boundary.Left, ytop, boundary.Right, ybottom);
      var process = new BlitGradientProcess(this, data, cliprec, parameter0, parameter1);
      // One parallel work item per column; every pixel in a column shares one parameter, so the
      // colour is looked up once per column.
      process.Perform(xleft.ArrayTo(xright));
    }

    #endregion Blit

    #region Protected nested classes

    protected sealed class GradientTexture
    {
      public readonly Eto.Drawing.Bitmap Texture;
      public readonly double LowerParameter;
      public readonly double UpperParameter;
      public readonly Eto.Drawing.Color LowerColour;
      public readonly Eto.Drawing.Color UpperColour;

      public GradientTexture(double t0, double t1,
        Eto.Drawing.Color c0, Eto.Drawing.Color c1,
        Eto.Drawing.Bitmap texture)
      {
        // Only the texture may not be null; the limits are checked afterwards and non-finite
        // values throw.
        Texture = texture ?? throw new ArgumentNullException("texture");
        LowerParameter = t0;
        UpperParameter = t1;
        LowerColour = c0;
        UpperColour = c1;

        if (double.IsNaN(t0) || double.IsInfinity(t0) || double.IsNaN(t1) || double.IsInfinity(t1))
          throw new ArgumentException("Limits must be valid numbers.");
      }
    }

    class BlitGradientProcess : Parallel.ParallelProcess<bool, int>
    {
      readonly Gradient _gradient;
      readonly Eto.Drawing.BitmapData _data;
      readonly Eto.Drawing.Rectangle _rec;
      readonly double _t0;
      readonly double _t1;

      public BlitGradientProcess(Gradient gradient, Eto.Drawing.BitmapData data, Eto.Drawing.Rectangle rec, double t0, double t1)
      {
        _gradient = gradient;
        _data = data;
        _rec = rec;
        _t0 = t0;
        _t1 = t1;
      }

      protected override bool Process(int x, System.Threading.CancellationToken token)
      {
        // A column's place across the rectangle, from 0 at the left edge, mapped linearly onto
        // t0..t1; for width 1000 and t0..t1 of 0..1, column 250 samples 0.25.
        var q = (x - _rec.Left) / (double)_rec.Width;
        var t = _t0 + q * (_t1 - _t0);
        var colour = _gradient.ColourAt(t);

        for (var y = _rec.Top; y < _rec.Bottom; y++)
        {
          _data.SetPixel(x, y, colour);
        }

        return true;
      }
    }

    #endregion Protected nested classes
  }
}
