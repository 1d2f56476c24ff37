/*
 * Base for shaders that return a colour for each ray, given the stack of objects beneath that ray.
 * Colours and strings convert implicitly into shaders. Strings go through a text parser that
 * splits 'name{key: value, ...}' into a name and keyword arguments. The helper methods wrap the
 * current shader in transform or transparency shaders, or return it unchanged when the operation
 * does nothing, so chained calls build nested wrappers around the original.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging.Raycasting.Shaders;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Imaging.Raycasting
{
  public abstract class ColourShader
  {
    /// <summary>
    /// Implementations receive the stack so that semi-transparent results can sample what lies
    /// behind them, as ResolveColour does.
    /// </summary>
    public abstract global::Eto.Drawing.Color ColourAt(Ray ray, IObjectStack stack);

    public static implicit operator ColourShader(global::Eto.Drawing.Color colour)
    {
      return new Shaders.ConstantColourShader(colour);
    }

    /// <summary>
    /// A description that fails to parse still yields a shader, dim grey and gold stripes at 45°,
    /// so a bad string never converts to null.
    /// </summary>
    public static implicit operator ColourShader(string description)
    {
      if (TryParse(description, out string _, out ColourShader shader))
        return shader;

      return new Stripes(global::Eto.Drawing.Colors.DimGray, global::Eto.Drawing.Colors.Gold, Angle.FromDegrees(45.0), 5);
    }

    /// <summary>
    /// Removes tabs and drops blank lines, then rejoins the remaining lines with '\n' for the
    /// private overload. Success depends on whether a shader came back, and message holds the text
    /// that the parser returned.
    /// </summary>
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
      string[] lines = description.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      message = TryParse(string.Join("\n", lines), constants, out shader);
      return shader != null;
    }

    /// <summary>
    /// Reports problems by returning a message instead of throwing. The shader stays null on every
    /// error path.
    /// </summary>
    private static string TryParse(String description, Dictionary<string, object> constants, out ColourShader shader)
    {
      shader = null;


      // Strip everything...
      description = description.Strip('\n', '\r', '\t');

      if (string.IsNullOrWhiteSpace(description))
        return "Shader description is empty.";

      // Look for the function descriptors...
      int leftBrace = description.IndexOf('{');
      // Taking the last '}' keeps nested braces inside the argument text. A missing '}' gives -1,
      // which also fails the check below.
      int rightBrace = description.LastIndexOf('}');

      if (leftBrace < 0)
        return "Description does not contain an opening brace '{'.";

      if (rightBrace < leftBrace)
        return "Description does not contain a closing brace '}'.";

      string name = description.Substring(0, leftBrace);
      if (string.IsNullOrWhiteSpace(name))
        return "Description does not contain a shader name 'name{…}'.";

      // Now we have a name, but what about arguments.
      Dictionary<string, string> kwargs = new Dictionary<string, string>();

      string inside = description.Substring(leftBrace + 1, rightBrace - leftBrace - 1);
      if (!string.IsNullOrWhiteSpace(inside))
      {
        // There's something inside... 
        var mask = Prose.MaskString(inside, Prose.MaskPattern.CurlyBraces,
          Prose.MaskPattern.Parentheses,
          Prose.MaskPattern.SquareBrackets,
          Prose.MaskPattern.CsLineComment,
          Prose.MaskPattern.CsBlockComment);

        // The search finds commas only where the mask leaves text visible, so commas inside nested
        // braces, brackets, parentheses or comments do not split arguments. 'a: 1, b: (2, 3)'
        // gives the parts 'a: 1' and ' b: (2, 3)'.
        var indices = inside.FindAll(mask, ',');
        string[] parts = inside.SplitAtIndex(indices, SplitOptions.SegmentsBetweenIndices);

        foreach (string part in parts)
        {
          if (string.IsNullOrWhiteSpace(part))
            continue;

          mask = Prose.MaskString(part, Prose.MaskPattern.CurlyBraces,
            Prose.MaskPattern.Parentheses,
            Prose.MaskPattern.SquareBrackets,
            Prose.MaskPattern.CsLineComment,
            Prose.MaskPattern.CsBlockComment);

          // The same masking applies to ':', so colons nested inside a value do not count as extra
          // assignments.
          indices = part.FindAll(mask, ':');
          string key;
          string val;

          if (indices.Length == 0)
          {
            // No ':', so the whole string is the name.
            key = part.Trim();
            val = string.Empty;
          }
          else if (indices.Length == 1)
          {
            // One colon, it's a 'name : value' pair.
            key = part.Substring(0, indices[0]).Trim();
            val = part.Substring(indices[0] + 1).Trim();
          }
          else
          {
            return string.Format("Key contains more than one ':' assignment '{0}'", part);
          }

          if (string.IsNullOrWhiteSpace(key))
          {
            return string.Format("Description contains an empty key: '{0}'.", part);
          }

          // The default dictionary compares keys case-sensitively, so 'A' and 'a' are distinct
          // keys.
          if (kwargs.ContainsKey(key))
          {
            return string.Format("Description contains more than key of type: '{0}'.", key);
          }

          kwargs.Add(key, val);
        }
      }

      switch (name.ToLowerInvariant())
      {
        // Constant/Basic colour shaders
        case "blur":
          break;
        case "solid":
          break;
        case "noise":
          break;

        // Linear/Angular colour shades...
        case "polar":
          break;
        case "linear":
          break;
        case "radial":
          break;
        case "stripe":
          break;
        case "conical":
          break;
        case "hatch":
          break;

        // Grid-like shaders
        case "hexagon":
          break;
        case "checker":
          break;
        case "chequer":
          break;
        case "simplex":
          break;
        case "stripes":
          break;
        case "triangle":
          break;
        case "hexagons":
          break;
        case "polka":
          break;
        case "polkadot":
          break;
        case "pixelate":
          break;
        case "grid":
          break;
        case "rectangle":
          break;
        case "rectangles":
          break;
      }

      return "Unknown shader name '" + name + "'.";
    }

    /// <summary>
    /// Colours with alpha of 0.999 or more are returned as they are. Any colour more transparent
    /// than that is composited over the colour the stack samples by continuing the ray.
    /// </summary>
    protected global::Eto.Drawing.Color ResolveColour(global::Eto.Drawing.Color colour, Ray ray, IObjectStack stack)
    {
      if (colour.A < 0.999f)
        return stack.ContinueAndSample(ray).Composite(colour);

      return colour;
    }

    /// <summary>
    /// Zero offsets return this shader itself, so a no-op move never adds a wrapper layer.
    /// </summary>
    public ColourShader Translate(double dx, double dy)
    {
      if (dx.Equals(0.0) && dy.Equals(0.0))
        return this;

      return new ColourShaderTransform(this, Transform2D.Move(dx, dy));
    }

    public ColourShader Dilate(double sx, double sy)
    {
      if (sx.Equals(1.0) && sy.Equals(1.0))
        return this;

      return new ColourShaderTransform(this, Transform2D.Scale(sx, sy));
    }

    public ColourShader Rotate(Angle angle)
    {
      if (angle.Radians.Equals(0.0))
        return this;

      return new ColourShaderTransform(this, Transform2D.Rotate(angle));
    }

    /// <summary>
    /// Identity is detected through IsIdentity, which mirrors the zero checks in Translate, Dilate
    /// and Rotate.
    /// </summary>
    public ColourShader Transform(Transform2D transform)
    {
      if (transform.IsIdentity)
        return this;

      return new ColourShaderTransform(this, transform);
    }

    public ColourShader Fade(ValueShader transparency)
    {
      return Fade(transparency, true);
    }

    /// <summary>
    /// A null transparency is rejected here, not later when the shader is sampled. The
    /// single-argument overload passes combine as true.
    /// </summary>
    public ColourShader Fade(ValueShader transparency, bool combine)
    {
      if (transparency == null)
        throw new ArgumentNullException("transparency");

      return new Transparency(this, transparency, combine);
    }
  }
}
