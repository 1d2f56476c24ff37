using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Reflection;

using Grasshopper;
using Grasshopper.UI;

using Rhino;
using Rhino.Geometry;
using Rhino.Display;

using Eto.Forms;

namespace Grasshopper.Data.Meta
{
  /// <summary>
  /// Collection of well-known Grasshopper meta data names.
  /// </summary>
  [UiInfo("Insert name used for adding human-centric meta data.")]
  public static class StandardNames
  {
    /// <summary>
    /// Only the Record, Display and Rhino groups are offered in the menu; Annotation and Data names
    /// are not listed.
    /// </summary>
    public static void AppendToMenu(MenuItemCollection menu, Action<MetaName> pickedHandler)
    {
      AppendToMenu(menu, typeof(Record), pickedHandler);
      AppendToMenu(menu, typeof(Display), pickedHandler);
      AppendToMenu(menu, typeof(Rhino), pickedHandler);
    }
    /// <summary>
    /// Adds one submenu for the given nested class with an entry for each of its public static
    /// MetaName fields. Fields of any other type are skipped.
    /// </summary>
    static void AppendToMenu(MenuItemCollection menu, Type type, Action<MetaName> pickedHandler)
    {
      var d = UiInfoAttribute.GetInfo(type);
      var n = Cmd.Create(type.Name, d, null);
      var p = new ButtonMenuItem(n);
      menu.Add(p);

      var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
      for (int i = 0; i < fields.Length; i++)
      {
        var field = fields[i];
        if (field.FieldType == typeof(MetaName))
        {
          var dd = UiInfoAttribute.GetInfo(field);
          var nn = Cmd.Create(field.Name, dd, (s, e) =>
          {
            // The field is read again at click time rather than captured as a value; each loop
            // iteration has its own field variable, so every entry picks its own name.
            pickedHandler((MetaName)field.GetValue(null));
          });

          // Each entry is inserted at index 0, so the submenu lists fields in the reverse of the
          // order reflection returns them.
          p.Items.Add(nn, 0);
        }
      }
      
    }

    /// <summary>
    /// Checks that values under known names have the type their consumers expect. Names not listed
    /// here, including every Annotation and Data name, pass without a check.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void MetaDataValidationHandler(object sender, MetaData.MetaDataValidationEventArgs args)
    {
      // Comments are never checked, whatever their value type.
      if (args.Name == Record.Comment)
        return;

      #region Display
      if (args.Name == Display.Hide)
      {
        // Must be boolean.
        if (args.Value.Type != MetaType.Boolean)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a boolean value.");
          return;
        }
      }
      else if (args.Name == Display.Colour || args.Name == Display.Color)
      {
        // Must be colour.
        if (args.Value.Type != MetaType.Colour)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a colour value.");
          return;
        }
      }
      else if (args.Name == Display.Width || args.Name == Display.Radius)
      {
        // Must be a number
        if (args.Value.Type != MetaType.Integer && args.Value.Type != MetaType.Number)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a numeric value.");
          return;
        }
      }
      else if (args.Name == Display.XAxis || args.Name == Display.YAxis || args.Name == Display.ZAxis)
      {
        // Must be colour.
        if (args.Value.Type != MetaType.Colour)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a colour value.");
          return;
        }
      }
      else if (args.Name == Display.PlaneSize)
      {
        // Must be integer.
        if (args.Value.Type != MetaType.Integer)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with an integer value.");
          return;
        }
      }
      else if (args.Name == Display.Anchor)
      {
        // Must be point value.
        if (args.Value.Type != MetaType.Point)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a 3D point value.");
          return;
        }
      }
      else if (args.Name == Display.Density)
      {
        // Must be integer.
        if (args.Value.Type != MetaType.Integer)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with an integer value.");
          return;
        }
      }
      else if (args.Name == Display.Symbol)
      {
        // Can be an integer style.
        if (args.Value.Type == MetaType.Integer)
        {
          // Integer symbols are accepted only when they name a defined point style, so the parser
          // is reused here with its results discarded.
          if (!Display.ParsePointSymbolMetaValue(args.Value.InternalData, out _, out _))
          {
            args.FlagAsInvalid($"The integer {args.Value} is not a valid value for the '{args.Name}' meta name.");
            return;
          }
        }
        else if (args.Value.Type == MetaType.Text)
        {
          // Must be a supported text value.
          if (!Display.ParsePointSymbolMetaValue(args.Value.InternalData, out _, out _))
          {
            args.FlagAsInvalid($"The text '{args.Value}' is not a valid value for the '{args.Name}' meta name.");
            return;
          }
        }
        else
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a text or integer value.");
          return;
        }
      }
      else if (args.Name == Display.SymbolAngle)
      {
        // Can be z-axis angle.
        if (args.Value.Type == MetaType.Number)
          return;
        if (args.Value.Type == MetaType.Integer)
          return;
        if (args.Value.Type == MetaType.Angle)
          return;

        args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a numeric or angular value.");
        return;
      }
      #endregion

      #region Rhino
      else if (args.Name == Rhino.Id)
      {
        // Must be GUID value.
        if (args.Value.Type != MetaType.Guid)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a GUID value.");
          return;
        }
      }
      else if (args.Name == Rhino.Layer || args.Name == Rhino.Name)
      {
        // Must be text value of some sort.
        if (args.Value.Type != MetaType.Text)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a text value.");
          return;
        }
      }
      else if (args.Name == Rhino.Colour || args.Name == Rhino.Color)
      {
        // Must be Colour value.
        if (args.Value.Type != MetaType.Colour)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a colour value.");
          return;
        }
      }
      else if (args.Name == Rhino.State)
      {
        // Must be text value.
        if (args.Value.Type != MetaType.Text)
        {
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a text value.");
          return;
        }
      }
      #endregion
    }

    /// <summary>
    /// Collection of standard meta data names associated with annotation and dimensioning.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with annotation and dimensioning.")]
    public static class Annotation
    {
      /// <summary>
      /// Name for specifying the symbol of a value.
      /// </summary>
      [UiInfo("Name for specifying the symbol of a value.")]
      public static readonly MetaName Symbol = "Annotation.Symbol";
      /// <summary>
      /// Name for specifying the units associated with a value.
      /// </summary>
      [UiInfo("Name for specifying the units associated with a value.")]
      public static readonly MetaName Units = "Annotation.Units";
      /// <summary>
      /// Name for specifying the category to which a value belongs.
      /// </summary>
      [UiInfo("Name for specifying the category to which a value belongs.")]
      public static readonly MetaName Category = "Annotation.Category";
    }
    /// <summary>
    /// Collection of standard meta data names associated with data organisation.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with data organisation.")]
    public static class Data
    {
      /// <summary>
      /// Name for specifying the index of a value.
      /// </summary>
      [UiInfo("Name for specifying the index of a value.")]
      public static readonly MetaName Index = "Index";
      /// <summary>
      /// Name for specifying the path identifier within a data tree.
      /// </summary>
      [UiInfo("Name for specifying the path identifier within a data tree.")]
      public static readonly MetaName Path = "Path";
    }
    /// <summary>
    /// Collection of standard meta data names associated with display overrides.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with display overrides.")]
    public static class Display
    {
      /// <summary>
      /// Parses a dash pattern from an int, double or text value. A null pattern with a true result
      /// means a solid line, so callers must check the return value rather than the pattern to tell
      /// success from failure.
      /// </summary>
      public static bool ParseDashPattern(object value, out float[] pattern)
      {
        // Any type other than int, double or string falls through and returns false with a null
        // pattern.
        pattern = null;

        if (value is int i)
        {
          // A bare number gives equal dash and gap lengths, so 3 becomes {3, 3}.
          pattern = new float[] { i, i };
          return true;
        }
        if (value is double d)
        {
          pattern = new float[] { (float)d, (float)d };
          return true;
        }

        if (value is string s)
        {
          // The text is lowercased only to match the named patterns; the numeric fallback still
          // splits the untouched string. For example "Short" gives the short standard pattern.
          var splitted = s.ToLowerInvariant();
          switch (splitted)
          {
            case "solid":
              pattern = null;
              return true;
            case "short":
              pattern = Preview.CurveSemblance.StandardDashPattern(Preview.Dashes.Short);
              return true;
            case "medium":
              pattern = Preview.CurveSemblance.StandardDashPattern(Preview.Dashes.Medium);
              return true;
            case "long":
              pattern = Preview.CurveSemblance.StandardDashPattern(Preview.Dashes.Long);
              return true;
            case "varying":
              pattern = Preview.CurveSemblance.StandardDashPattern(Preview.Dashes.Varying);
              return true;
            default:
              // Any mix of spaces, commas, dashes and slashes separates numbers, so "4-2" and "4,
              // 2" both give {4, 2}. Parts that fail to parse are dropped silently rather than
              // rejecting the whole value.
              var parts = s.Split(new[] { ' ', ',', '-', '/' }, StringSplitOptions.RemoveEmptyEntries);
              var floq = new List<float>();
              foreach (var part in parts)
              {
                // Negative lengths are clamped to zero, so "-3" does not survive as a negative
                // dash. Because '-' is also a separator, "-3" is split to "3" before parsing
                // anyway.
                if (float.TryParse(part, out var flo))
                  floq.Add(Math.Max(0, flo));
              }

              // A single number means equal dash and gap, so "5" gives {5, 5}, the same as the
              // integer case above.
              if (floq.Count == 1)
                floq.Add(floq[0]);

              pattern = floq.ToArray();
              // Text with no parsable number, such as "abc" or an empty string, yields an empty
              // array and returns false, but the empty array is still left in the out parameter.
              return pattern.Length > 0;
          }
        }
        
        return false;
      }

      /// <summary>
      /// Parse a meta data value associated with the point symbol meta data name.
      /// </summary>
      /// <param name="value">Variant value.</param>
      /// <param name="style">The point style that was parsed.</param>
      /// <param name="angle">The additional rotational angle in radians.</param>
      /// <returns>True if the value was accepted.</returns>
      public static bool ParsePointSymbolMetaValue(object value, out PointStyle style, out double angle)
      {
        // These defaults stay in the out parameters whenever parsing fails, so callers must check
        // the return value before using them.
        style = PointStyle.X;
        angle = 0.0;

        if (value is int i)
        {
          // Only integers that map to a defined PointStyle member are accepted; any other integer
          // returns false with the defaults left in place.
          if (Enum.IsDefined(typeof(PointStyle), i))
          {
            style = (PointStyle)i;
            return true;
          }
          return false;
        }
        if (value is string s)
        {
          switch (s.ToLowerInvariant())
          {
            case "cross":
            case "x":
              style = PointStyle.X;
              return true;

            // Plus is the X symbol turned by a quarter turn of pi, so both share one style and
            // differ only in the returned angle.
            case "plus":
            case "+":
              style = PointStyle.X;
              angle = Math.PI * 0.25;
              return true;

            case "round":
            case "disc":
            case "dot":
            case "circle":
            case "o":
              style = PointStyle.RoundSimple;
              return true;

            case "square":
              style = PointStyle.Simple;
              return true;

            // Diamond is the square symbol turned by pi/4 (45 degrees), the same trick as plus
            // versus cross.
            case "diamond":
            case "lozenge":
              style = PointStyle.Simple;
              angle = Math.PI * 0.25;
              return true;

            case "star":
            case "asterisk":
            case "*":
              style = PointStyle.Asterisk;
              return true;
          }

          // Any other text falls back to the enum member names. Enum.TryParse here is
          // case-sensitive, so only the exact member spelling matches, while the aliases above
          // ignore case.
          if (Enum.TryParse(s, out style))
            return true;
        }

        return false;
      }
      /// <summary>
      /// Parse a meta data value associated with the point symbol angle meta data name.
      /// </summary>
      /// <param name="value">Variant value.</param>
      /// <param name="radians">The point rotational angle in radians.</param>
      /// <returns>True if the value was accepted.</returns>
      public static bool ParsePointAngleMetaValue(object value, out double radians)
      {
        radians = 0.0;

        if (value is int i)
        {
          // Plain numbers are read as degrees and converted, so 90 becomes pi/2 (about 1.5708)
          // radians. Only Angle values are taken as already being in radians.
          radians = Math.PI / 180 * i;
          return true;
        }
        if (value is double d)
        {
          radians = Math.PI / 180 * d;
          return true;
        }
        if (value is Grasshopper.Types.Numeric.Angle g)
        {
          radians = g.Radians;
          return true;
        }

        return false;
      }

      /// <summary>
      /// Parse a meta data value associated with the face style meta data name.
      /// </summary>
      /// <param name="value">Variant value.</param>
      /// <param name="style">The face style that was parsed.</param>
      /// <returns>True if the value was accepted.</returns>
      public static bool ParseFaceStyle(object value, out Preview.FaceHatching style)
      {
        // Flat is also what is left in the out parameter when parsing fails.
        style = Preview.FaceHatching.Flat;

        if (value is int i)
        {
          // Integers are accepted only when they name a defined FaceHatching member.
          if (Enum.IsDefined(typeof(Preview.FaceHatching), i))
          {
            style = (Preview.FaceHatching)i;
            return true;
          }
          return false;
        }
        if (value is string s)
        {
          // Spaces are removed as well as case, so "Thin Strong" and "thinstrong" both match.
          switch (s.ToLowerInvariant().Replace(" ", string.Empty))
          {
            case "flat":
            case "none":
            case "default":
              style = Preview.FaceHatching.Flat;
              return true;

            case "thin":
            case "narrow":
            case "narrowweak":
            case "thinfaint":
              style = Preview.FaceHatching.ThinWeak;
              return true;
            case "narrowbold":
            case "thinstrong":
              style = Preview.FaceHatching.ThinBold;
              return true;
            case "wide":
            case "thickfaint":
            case "wideweak":
            case "thick":
              style = Preview.FaceHatching.WideWeak;
              return true;
            case "widebold":
            case "thickstrong":
              style = Preview.FaceHatching.WideBold;
              return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Name for hiding objects from the preview.
      /// </summary>
      [UiInfo("Name for hiding objects from the preview.")]
      public static readonly MetaName Hide = "Display.Hide";
      /// <summary>
      /// Name for overriding the unselected preview colour.
      /// </summary>
      [UiInfo("Name for overriding the unselected preview colour.")]
      public static readonly MetaName Colour = "Display.Colour";
      /// <summary>
      /// Fine, spell it without the 'u'. See if I care.
      /// </summary>
      [UiInfo("Fine, spell it without the 'u'. See if I care.")]
      public static readonly MetaName Color = "Display.Color";
      /// <summary>
      /// Name for overriding the preview width of curve-like shapes.
      /// </summary>
      [UiInfo("Name for overriding the preview width of curve-like shapes.")]
      public static readonly MetaName Width = "Display.Width";
      /// <summary>
      /// Name for overriding the preview density of region interiors.
      /// </summary>
      [UiInfo("Name for overriding the preview density of region interiors.")]
      public static readonly MetaName Density = "Display.Density";
      /// <summary>
      /// Name for overriding the dash pattern of curve-like shapes.
      /// </summary>
      [UiInfo("Name for overriding the dash pattern of curve-like shapes.")]
      public static readonly MetaName Dashes = "Display.Dashes";
      /// <summary>
      /// Name for overriding the preview radius of point symbols.
      /// </summary>
      [UiInfo("Name for overriding the preview radius of point symbols.")]
      public static readonly MetaName Radius = "Display.Radius";
      /// <summary>
      /// Name for overriding the secondary radius of point symbols.
      /// </summary>
      [UiInfo("Name for overriding the secondary radius of point symbols.")]
      public static readonly MetaName RadiusSecondary = "Display.RadiusSecondary";
      /// <summary>
      /// Name for overriding the typeface used in text display.
      /// </summary>
      [UiInfo("Name for overriding the typeface used in text display.")]
      public static readonly MetaName Font = "Display.Font";
      /// <summary>
      /// Name for overriding the font size used in text display.
      /// </summary>
      [UiInfo("Name for overriding the font size used in text display.")]
      public static readonly MetaName FontSize = "Display.FontSize";
      /// <summary>
      /// Name for overriding the preview symbol of points.
      /// </summary>
      [UiInfo("Name for overriding the preview symbol of points.")]
      public static readonly MetaName Symbol = "Display.Symbol";
      /// <summary>
      /// Name for overriding the interior colour of point symbols or other elements with two shades.
      /// </summary>
      [UiInfo("Name for overriding the interior colour of point symbols or other elements with two shades.")]
      public static readonly MetaName SymbolInterior = "Display.SymbolInterior";
      /// <summary>
      /// Name for overriding the rotational angle of point symbols.
      /// </summary>
      [UiInfo("Name for overriding the rotational angle of point symbols.")]
      public static readonly MetaName SymbolAngle = "Display.SymbolAngle";
      /// <summary>
      /// Name for specifying the anchor point of vectors in the preview.
      /// </summary>
      [UiInfo("Name for specifying the anchor point of vectors in the preview.")]
      public static readonly MetaName Anchor = "Display.Anchor#";
      /// <summary>
      /// Name for specifying the display style of vectors in the preview.
      /// </summary>
      [UiInfo("Name for specifying the display style of vectors in the preview.")]
      public static readonly MetaName ArrowStyle = "Display.ArrowStyle";
      /// <summary>
      /// Name for overriding the colour of a drawn X-axis.
      /// </summary>
      [UiInfo("Name for overriding the colour of a drawn X-axis.")]
      public static readonly MetaName XAxis = "Display.XAxis";
      /// <summary>
      /// Name for overriding the colour of a drawn Y-axis.
      /// </summary>
      [UiInfo("Name for overriding the colour of a drawn Y-axis.")]
      public static readonly MetaName YAxis = "Display.YAxis";
      /// <summary>
      /// Name for overriding the colour of a drawn Z-axis.
      /// </summary>
      [UiInfo("Name for overriding the colour of a drawn Z-axis.")]
      public static readonly MetaName ZAxis = "Display.ZAxis";
      /// <summary>
      /// Name for overriding the number of grid lines in a plane preview.
      /// </summary>
      [UiInfo("Name for overriding the number of grid lines in a plane preview.")]
      public static readonly MetaName PlaneSize = "Display.PlaneSize";
      /// <summary>
      /// Name for overriding the colour of lines in a plane grid preview.
      /// </summary>
      [UiInfo("Name for overriding the colour of lines in a plane grid preview.")]
      public static readonly MetaName PlaneLines = "Display.PlaneLines";
      /// <summary>
      /// Name for overriding the surface diffuse colour.
      /// </summary>
      [UiInfo("Name for overriding the surface diffuse colour.")]
      public static readonly MetaName Diffuse = "Display.Diffuse";
      /// <summary>
      /// Name for overriding the surface glow strength.
      /// </summary>
      [UiInfo("Name for overriding the surface glow strength.")]
      public static readonly MetaName Glow = "Display.Glow";
      /// <summary>
      /// Name for overriding the surface styling.
      /// </summary>
      [UiInfo("Name for overriding the surface styling.")]
      public static readonly MetaName Style = "Display.Style";
    }
    /// <summary>
    /// Collection of standard meta data names associated with record and bookkeeping data.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with record and bookkeeping data.")]
    public static class Record
    {
      /// <summary>
      /// Inert name used for adding human-centric meta data. Grasshopper will not try to interpret values stored as comments.
      /// </summary>
      [UiInfo("Inert name used for adding human-centric meta data. Grasshopper will not try to interpret values stored as comments.")]
      public static readonly MetaName Comment = "Record.Comment";
      /// <summary>
      /// Name for storing author identifiers.
      /// </summary>
      [UiInfo("Name for storing author identifiers.")]
      public static readonly MetaName Author = "Record.Author";
      /// <summary>
      /// Name for storing company identifiers.
      /// </summary>
      [UiInfo("Name for storing company identifiers.")]
      public static readonly MetaName Company = "Record.Company";
      /// <summary>
      /// Name for storing company identifiers.
      /// </summary>
      [UiInfo("Name for storing company identifiers.")]
      public static readonly MetaName Client = "Record.Client";
      /// <summary>
      /// Name for storing versions or revisions.
      /// </summary>
      [UiInfo("Name for storing versions or revisions.")]
      public static readonly MetaName Version = "Record.Version";
    }
    /// <summary>
    /// Collection of standard meta data names associated with Rhino interaction.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with Rhino interaction.")]
    public static class Rhino
    {
      /// <summary>
      /// Name for specifying Rhino object IDs.
      /// </summary>
      [UiInfo("Name for specifying Rhino object IDs.")]
      public static readonly MetaName Id = "Rhino.Id";
      /// <summary>
      /// Name for specifying Rhino object indices.
      /// </summary>
      [UiInfo("Name for specifying Rhino object indices.")]
      public static readonly MetaName Index = "Rhino.Index";
      /// <summary>
      /// Name for specifying the layer into which an object should be placed upon baking.
      /// </summary>
      [UiInfo("Name for specifying the layer into which an object should be placed upon baking.")]
      public static readonly MetaName Layer = "Rhino.Layer";
      /// <summary>
      /// Name for specifying the colour of an object upon baking.
      /// </summary>
      [UiInfo("Name for specifying the colour of an object upon baking.")]
      public static readonly MetaName Colour = "Rhino.Colour";
      /// <summary>
      /// This alternate spelling has no UiInfo attribute, so its menu entry gets whatever
      /// description GetInfo returns for an unannotated field.
      /// </summary>
      public static readonly MetaName Color = "Rhino.Color";
      /// <summary>
      /// Name for specifying the wireframe density of baked objects.
      /// </summary>
      [UiInfo("Name for specifying the wireframe density of baked objects.")]
      public static readonly MetaName Density = "Rhino.WireDensity";
      /// <summary>
      /// Name for specifying the name of an object upon baking.
      /// </summary>
      [UiInfo("Name for specifying the name of an object upon baking.")]
      public static readonly MetaName Name = "Rhino.Name";
      /// <summary>
      /// Name for specifying the locked or hidden state of an object upon baking.
      /// </summary>
      [UiInfo("Name for specifying the locked or hidden state of an object upon baking.")]
      public static readonly MetaName State = "Rhino.State";
      /// <summary>
      /// Name for specifying the plotting line-type of an object.
      /// </summary>
      [UiInfo("Name for specifying the plotting line-type of an object.")]
      public static readonly MetaName LineType = "Rhino.LineType";
      /// <summary>
      /// Name for specifying the plotting line-type scale of an object.
      /// </summary>
      [UiInfo("Name for specifying the plotting line-type scale of an object.")]
      public static readonly MetaName LineTypeScale = "Rhino.LineTypeScale";
      /// <summary>
      /// Name for specifying the plotting line colour of an object.
      /// </summary>
      [UiInfo("Name for specifying the plotting line colour of an object.")]
      public static readonly MetaName PlotColour = "Rhino.PlotColour";
      /// <summary>
      /// Alternate spelling of the PlotColour key.
      /// </summary>
      [UiInfo("Alternate spelling of the PlotColour key.")]
      public static readonly MetaName PlotColor = "Rhino.PlotColor";
      /// <summary>
      /// Name for specifying the plotting line weight of an object.
      /// </summary>
      [UiInfo("Name for specifying the plotting line weight of an object.")]
      public static readonly MetaName PlotWeight = "Rhino.PlotWeight";
      /// <summary>
      /// Name for specifying the plotting line pattern of an object.
      /// </summary>
      [UiInfo("Name for specifying the plotting line pattern of an object.")]
      public static readonly MetaName PlotDashes = "Rhino.PlotDashes";
      /// <summary>
      /// Name for specifying the plotting line pattern scale of an object.
      /// </summary>
      [UiInfo("Name for specifying the plotting line pattern scale of an object.")]
      public static readonly MetaName PlotScale = "Rhino.PlotScale";
      /// <summary>
      /// Name for specifying the hatch pattern to be used on section cuts.
      /// </summary>
      [UiInfo("Name for specifying the hatch pattern to be used on section cuts.")]
      public static readonly MetaName SectionHatch = "Rhino.SectionHatch";
      /// <summary>
      /// Name for specifying the scale factor for section cut hatch patterns.
      /// </summary>
      [UiInfo("Name for specifying the scale factor for section cut hatch patterns.")]
      public static readonly MetaName SectionScale = "Rhino.SectionScale";
      /// <summary>
      /// Name for specifying the rotational angle for section cut hatch patterns.
      /// </summary>
      [UiInfo("Name for specifying the rotational angle for section cut hatch patterns.")]
      public static readonly MetaName SectionAngle = "Rhino.SectionAngle";
    }
  }
}
