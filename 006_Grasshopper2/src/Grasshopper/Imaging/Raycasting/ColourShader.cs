using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Imaging.Raycasting.Shaders;
using Grasshopper.Types.Numeric;
using System;
using System.Collections.Generic;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// ColourShader is a 2D map to map coordinates onto a colour field.
  /// </summary>
  public abstract class ColourShader
  {
    /// <summary>
    /// Evaluates the color field mapped to the specified ray coordinates. Input rays are
    /// evaluated after transformations are applied.
    /// </summary>
    /// <param name="ray">The ray to evaluate.</param>
    /// <param name="stack">The object stack for the evaluated input ray.</param>
    /// <returns>A color sample at the evaluation coordinates.</returns>
    public abstract Color ColourAt(Ray ray, IObjectStack stack);


    /// <summary>
    /// Implicitly convert Color values to ColourShader instances.
    /// </summary>
    public static implicit operator ColourShader(Color colour)
    {
      return new ConstantColourShader(colour);
    }

    /// <summary>
    /// Implicitly convert a string into a ColourShader. This method may fail, yielding a
    /// debug diagnostics image.
    /// </summary>
    public static implicit operator ColourShader(string description)
    {
      if (TryParse(description, out string message, out ColourShader shader))
      {
        return shader;
      }

      // A description that fails to parse still yields a usable shader: diagonal grey and gold
      // stripes as a visible diagnostic. The parse message is discarded.
      return new Stripes(Colors.DimGray, Colors.Gold, Angle.FromDegrees(45), 5);
    }

    /// <summary>
    /// Attempts to parse a string as an instruction set for an image Shader. This
    /// implementation is not optimized for performance.
    /// </summary>
    /// <param name="description">Instruction set.</param>
    /// <param name="message">Error message in case of failure.</param>
    /// <param name="shader">Shader instance or null.</param>
    /// <returns>True on success, false on failure.</returns>
    /// <remarks>
    /// Shader descriptions have to adhear to the following structure:
    /// 
    /// name{ key : value, … }
    /// 
    /// Properties are declared within curly brackets. If more than one property is required, 
    /// you can supply it using the comma delimiter, like so: name{ cells: 10, phase: 0 }.
    /// Whitespace around keys and values is ignored.
    /// </remarks>
    public static bool TryParse(string description, out string message, out ColourShader shader)
    {
      message = null;
      shader = null;
      if (string.IsNullOrWhiteSpace(description))
      {
        message = "None description.";
        return false;
      }

      description = description.Strip("\t");
      var constants = new Dictionary<string, object>();

      // Blank lines are removed and line endings are normalised to '\n' before the inner parser
      // strips them altogether.
      var tokens = description.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      string joined = string.Join("\n", tokens);
      message = TryParse(joined, constants, out shader);

      return (shader != null);
    }

    private static string TryParse(string description, Dictionary<string, object> constants, out ColourShader shader)
    {
      shader = null;

      description = description.Strip('\n', '\r', '\t');
      if (string.IsNullOrWhiteSpace(description))
      {
        return ("Shader description is empty.");
      }

      int iCurlyOpen = description.IndexOf('{');
      // The last closing brace is used, so nested braces inside property values stay in the body.
      int iCurlyClosed = description.LastIndexOf('}');

      if (iCurlyOpen < 0)
      {
        return ("Description does not contain an opening brace '{'.");
      }

      if (iCurlyClosed < iCurlyOpen)
      {
        return ("Description does not contain a closing brace '}'.");
      }

      string name = description.Substring(0, iCurlyOpen);
      if (string.IsNullOrWhiteSpace(name))
      {
        return ("Description does not contain a shader name 'name{…}'.");
      }

      var instructions = new Dictionary<string, string>();

      string between = description.Substring(iCurlyOpen + 1, iCurlyClosed - iCurlyOpen - 1);
      if (!string.IsNullOrWhiteSpace(between))
      {
        // Masking patterns.
        Prose.Mask mask = Prose.MaskString(between, new Prose.MaskPattern[] { Prose.MaskPattern.CurlyBraces, Prose.MaskPattern.Parentheses, Prose.MaskPattern.SquareBrackets, Prose.MaskPattern.CsLineComment, Prose.MaskPattern.CsBlockComment });
        // Commas inside brackets, parentheses, braces or comments are masked out, so only
        // top-level commas split properties.
        int[] iComas = between.FindAll(mask, ',');

        foreach (string instruction in between.Split((IEnumerable<int>)iComas, SplitOptions.SegmentsBetweenIndices))
        {
          if (!string.IsNullOrWhiteSpace(instruction))
          {
            Prose.Mask instructionMask = Prose.MaskString(instruction, new Prose.MaskPattern[] { Prose.MaskPattern.CurlyBraces, Prose.MaskPattern.Parentheses, Prose.MaskPattern.SquareBrackets, Prose.MaskPattern.CsLineComment, Prose.MaskPattern.CsBlockComment });
            int[] iDots = instruction.FindAll(instructionMask, ':');
            string key, value;

            // A property without a colon is kept as a key with an empty value, so flag-style
            // entries are allowed.
            if (iDots.Length == 0)
            {
              key = instruction.Trim();
              value = string.Empty;
            }
            else if (iDots.Length == 1)
            {
              key = instruction.Substring(0, iDots[0]).Trim();
              value = instruction.Substring(iDots[0] + 1).Trim();
            }
            else
            {
              return ($"Key contains more than one ':' assignment '{instruction}'");
            }

            if (string.IsNullOrWhiteSpace(key))
            {
              return ($"Description contains an empty key: '{instruction}'.");
            }
            // Keys are case-sensitive because the dictionary uses the default comparer.
            if (instructions.ContainsKey(key))
            {
              return ($"Description contains more than key of type: '{key}'.");
            }

            instructions.Add(key, value);
          }
        }
      }

      // Every name that passes syntax checking ends here, so this parser never sets shader and
      // parsing always reports failure.
      return ("Unknown shader name '" + name + "'.");
    }

    /// <summary>
    /// In case the input colour is semi-transparent (e.g. any alpha other than 1), the input
    /// colour is composited with the colour sampled further down the input object stack. If the
    /// evaluated color is already opaque, it is passed through without changes.
    /// </summary>
    /// <param name="colour">The colour to compositing check.</param>
    /// <param name="ray">The projected ray.</param>
    /// <param name="stack">The object stack.</param>
    /// <returns>The resolved colour.</returns>
    protected Color ResolveColour(Color colour, Ray ray, IObjectStack stack)
    {
      // Alpha within 0.001 of 1 counts as opaque, which skips the deeper stack sample for nearly
      // opaque colours.
      if (colour.A < (1 - 0.001f))
      {
        return stack.ContinueAndSample(ray).Composite(colour);
      }

      return colour;
    }

    /// <summary>
    /// Constructs a translated instance of this ColourShader.
    /// </summary>
    /// <param name="dx">The horizontal offset.</param>
    /// <param name="dy">The vertical offset.</param>
    /// <returns>An offset ColourShader.</returns>
    public ColourShader Translate(double dx, double dy)
    {
      // Identity transforms return this same instance instead of a wrapper, so callers may get
      // reference-equal shaders back.
      if (dx.Equals(0.0) && dy.Equals(0.0))
      {
        return this;
      }

      return new ColourShaderTransform(this, Transform2D.Move(dx, dy));
    }

    /// <summary>
    /// Constructs a scaled, or dilated instance of this ColourShader.
    /// </summary>
    /// <param name="sx">The horizontal scale factor.</param>
    /// <param name="sy">The vertical scale factor.</param>
    /// <returns>An scaled, or dilated ColourShader.</returns>
    public ColourShader Dilate(double sx, double sy)
    {
      if (sx.Equals(1.0) && sy.Equals(1.0))
      {
        return this;
      }

      return new ColourShaderTransform(this, Transform2D.Scale(sx, sy));
    }

    /// <summary>
    /// Constructs a rotated instance of the ColourShader.
    /// </summary>
    /// <param name="angle">The angle.</param>
    /// <returns>A rotated ColourShader.</returns>
    public ColourShader Rotate(Angle angle)
    {
      if (angle.Radians.Equals(0.0))
      {
        return this;
      }

      return new ColourShaderTransform(this, Transform2D.Rotate(angle));
    }

    /// <summary>
    /// Constructs a transformed version of this shader.
    /// </summary>
    /// <param name="transform">The transformation.</param>
    /// <returns>A transformed shader.</returns>
    public ColourShader Transform(Transform2D transform)
    {
      if (transform.IsIdentity)
      {
        return this;
      }

      return new ColourShaderTransform(this, transform);
    }

    /// <summary>
    /// Creates a hybrid shader that composites this shader with the alpha channel of
    /// the input value shader.
    /// </summary>
    /// <param name="transparency">
    /// The evaluated value for this shader is used to combine the alpha of the evaluated shader sample.
    /// </param>
    public ColourShader Fade(ValueShader transparency)
    {
      return Fade(transparency, true);
    }

    /// <summary>
    /// Creates a shader which uses the input ValueShader internally to determine the transparency
    /// of the current instance. If combine is true, the opacity bleeds through objects.
    /// </summary>
    /// <param name="transparency">The transparency shader.</param>
    /// <param name="combine">True to bleed through, false to overwrite opacity.</param>
    public ColourShader Fade(ValueShader transparency, bool combine)
    {
      // Fade builds a Transparency wrapper around this shader, using the value shader as the
      // transparency source.
      if (transparency == null) throw new ArgumentNullException(nameof(transparency));
      return new Transparency(this, transparency, combine);
    }
  }
}
