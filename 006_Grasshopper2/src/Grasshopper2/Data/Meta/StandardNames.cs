using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Eto.Forms;
using Grasshopper2.Display;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino;
using Rhino.Display;
using ArrowStyle = Grasshopper2.Display.ArrowStyle;

namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Collection of standard meta data names.
  /// Plugins should use the "Create" factory method to provide their own meta data names,
  /// optionally namespaced. Adhering to the established naming standards will improve the meaningfullness
  /// of plugin names.
  /// </summary>
  [UiInfo("Insert name used for adding human-centric meta data.")]
  public static class StandardNames
  {
    #region interaction

    /// <summary>
    /// Builds one submenu each for the Record, Display and Rhino name groups; Annotation, Data and
    /// Physics are never offered here. Submenus appear in the order of these calls.
    /// </summary>
    public static void AppendToMenu(MenuItemCollection menu, Action<MetaName> pickedHandler)
    {
      AppendToMenu(menu, typeof(Record), pickedHandler);
      AppendToMenu(menu, typeof(Display), pickedHandler);
      AppendToMenu(menu, typeof(Rhino), pickedHandler);
    }

    /// <summary>
    /// Reflects over the public static fields of a name group and adds one menu item per MetaName
    /// field, so any new MetaName field appears in the menu without further registration.
    /// </summary>
    static void AppendToMenu(MenuItemCollection menu, Type type, Action<MetaName> pickedHandler)
    {
      string description = UiInfoAttribute.GetInfo(type);
      // The submenu header has no click handler; only its items pick a name.
      var submenu = new ButtonMenuItem(Cmd.Create(type.Name, description, (EventHandler<EventArgs>) null));
      menu.Add(submenu);

      // Reflection does not guarantee any field order, so the menu order follows whatever order
      // the runtime returns.
      var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
      for (int i = 0; i < fields.Length; i++)
      {
        var field = fields[i];
        // Public static fields of other types, such as any future constants, are skipped so the
        // cast in the click handler cannot fail.
        if (field.FieldType != typeof(MetaName))
          continue;
        // Each item is inserted at index 0 rather than appended, so the items end up in the
        // reverse of the order returned by reflection.
        submenu.Items.Add(Cmd.Create(field.Name, UiInfoAttribute.GetInfo(field), (_, _) =>
        {
          // The field value is read when the item is clicked, not when the menu is built; the
          // lambda captures the field declared in the loop body.
          pickedHandler((MetaName) field.GetValue(null));
        }), 0);
      }
    }

    /// <summary>
    /// Checks that a value stored under a standard name has the expected meta type, and flags the
    /// value as invalid otherwise. Names not listed here, including every plugin name, pass without
    /// any check. Each branch returns once its name has matched, so a name is only ever checked
    /// against one rule.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void MetaDataValidationHandler(object sender, MetaData.MetaDataValidationEventArgs args)
    {
      // Comment is exempt from type checks because its values are never read back by the program.
      if (args.Name == Record.Comment)
        return; // Can be any type of value.

      if (args.Name == Display.Hide)
      {
        if (args.Value.Type != MetaType.Boolean)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a boolean value.");
        return;
      }
      if (args.Name == Display.Colour || args.Name == Display.Color)
      {
        if (args.Value.Type != MetaType.Colour)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a colour value.");
        return;
      }
      // Stroke and Size accept both integers and floating point numbers, so a value of 3 is as
      // valid as 3.0.
      if (args.Name == Display.Stroke || args.Name == Display.Size)
      {
        if (args.Value.Type != MetaType.Integer && args.Value.Type != MetaType.Number)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a numeric value.");
        return;
      }
      if (args.Name == Display.XAxis || args.Name == Display.YAxis || args.Name == Display.ZAxis)
      {
        if (args.Value.Type != MetaType.Colour)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a colour value.");
        return;
      }
      if (args.Name == Display.GridLines)
      {
        if (args.Value.Type != MetaType.Integer)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with an integer value.");
        return;
      }
      if (args.Name == Display.Anchor)
      {
        if (args.Value.Type != MetaType.Point)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a 3D point value.");
        return;
      }
      if (args.Name == Display.Density)
      {
        if (args.Value.Type != MetaType.Integer)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with an integer value.");
        return;
      }
      // A symbol may be given either as an enum ordinal or as a style name. Both forms are run
      // through the same parser used for display, so anything accepted here will also render.
      if (args.Name == Display.Symbol)
      {
        if (args.Value.Type == MetaType.Integer)
        {
          if (!Display.ParsePointSymbolMetaValue(args.Value.InternalData, out _, out _))
            args.FlagAsInvalid($"The integer {args.Value.InternalData} is not a valid value for the '{args.Name}' meta name.");
        }
        else if (args.Value.Type == MetaType.Text)
        {
          if (!Display.ParsePointSymbolMetaValue(args.Value.InternalData, out _, out _))
            args.FlagAsInvalid($"The text '{args.Value.InternalData}' is not a valid value for the '{args.Name}' meta name.");
        }
        else
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a text or integer value.");
        return;
      }
      // Numbers and integers are read as degrees by ParsePointAngleMetaValue, while Angle values
      // carry their own radians. Text is rejected here.
      if (args.Name == Display.SymbolAngle)
      {
        if (args.Value.Type == MetaType.Number)
          return;
        if (args.Value.Type == MetaType.Integer)
          return;
        if (args.Value.Type == MetaType.Angle)
          return;

        args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a numeric or angular value.");
        return;
      }
      // Only the names listed from here on are checked in the Rhino group. Index, Density, the
      // plotting names and the section names are not type checked at all.
      if (args.Name == Rhino.Id)
      {
        if (args.Value.Type != MetaType.Guid)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a GUID value.");
        return;
      }
      if (args.Name == Rhino.Layer || args.Name == Rhino.Name)
      {
        if (args.Value.Type != MetaType.Text)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a text value.");
        return;
      }
      if (args.Name == Rhino.Colour || args.Name == Rhino.Color)
      {
        if (args.Value.Type != MetaType.Colour)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a colour value.");
        return;
      }
      if (args.Name == Rhino.State)
      {
        if (args.Value.Type != MetaType.Text)
          args.FlagAsInvalid($"The '{args.Name}' meta name should be associated with a text value.");
        return;
      }
    }
    #endregion

    #region objects

    // Names of the standard parameters and of their undo records.
    public const string Circle = "Circle";
    public const string Colour = "Colour";
    public const string Complex = "Complex";
    public const string Connection = "Connection";

    public static class Verbs
    {
      public const string Set = "Set";
    }

    public static class Nouns
    {
      public const string Integer = "Integer";
    }
    #endregion

    #region annotation

    /// <summary>
    /// Collection of standard meta data names associated with annotation and dimensioning.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with annotation and dimensioning.")]
    public static class Annotation
    {
      /// <summary>Name for specifying the symbol of a value.</summary>
      [UiInfo("Name for specifying the symbol of a value.")]
      public static readonly MetaName Symbol = MetaName.Create("Annotation", nameof(Symbol));

      /// <summary>Name for specifying the units associated with a value.</summary>
      [UiInfo("Name for specifying the units associated with a value.")]
      public static readonly MetaName Units = MetaName.Create("Annotation", nameof(Units));

      /// <summary>Name for specifying the category to which a value belongs.</summary>
      [UiInfo("Name for specifying the category to which a value belongs.")]
      public static readonly MetaName Category = MetaName.Create("Annotation", nameof(Category));

    }
    #endregion

    #region data

    /// <summary>
    /// Collection of standard meta data names associated with data organisation.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with data organisation.")]
    public static class Data
    {
      /// <summary>Name for specifying the index of a value.</summary>
      [UiInfo("Name for specifying the index of a value.")]
      public static readonly MetaName Index = MetaName.Create(nameof(Index));

      /// <summary>Name for specifying the path identifier of a tree-structured value.</summary>
      [UiInfo("Name for specifying the path identifier within a data tree.")]
      public static readonly MetaName Path = MetaName.Create(nameof(Path));

    }
    #endregion

    #region display

    /// <summary>
    /// Collection of standard meta data names associated with display overrides.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with display overrides.")]
    public static class Display
    {
      /// <summary>Name for hiding objects from the display.</summary>
      [UiInfo("Name for hiding objects from the display.")]
      public static readonly MetaName Hide = MetaName.Create("Display", nameof(Hide));

      /// <summary>Name for overriding the unselected display colour.</summary>
      [UiInfo("Name for overriding the unselected display colour.")]
      public static readonly MetaName Colour = MetaName.Create("Display", nameof(Colour));

      /// <summary>Fine, spell it without the 'u'. See if I care.</summary>
      [UiInfo("Fine, spell it without the 'u'. See if I care.")]
      // ReSharper disable once ConvertToConstant.Global
      public static readonly MetaName Color = MetaName.Create("Display", nameof(Color));

      /// <summary>Name for overriding the colour of function graphs.</summary>
      [UiInfo("Name for overriding the colour of function graphs.")]
      public static readonly MetaName GraphTint = MetaName.Create("Display", nameof(GraphTint));

      /// <summary>Name for overriding the display width of curve-like shapes.</summary>
      [UiInfo("Name for overriding the display width of curve-like shapes.")]
      public static readonly MetaName Stroke = MetaName.Create("Display", nameof(Stroke));

      /// <summary>Name for overriding the dash pattern of curve-like shapes.</summary>
      [UiInfo("Name for overriding the dash pattern of curve-like shapes.")]
      public static readonly MetaName Dashes = MetaName.Create("Display", nameof(Dashes));

      /// <summary>Name for overriding the display density of regions like pie charts.</summary>
      [UiInfo("Name for overriding the display density of region interiors.")]
      public static readonly MetaName Density = MetaName.Create("Display", nameof(Density));

      /// <summary>Name for overriding the display size of point symbols.</summary>
      [UiInfo("Name for overriding the display size of point symbols.")]
      public static readonly MetaName Size = MetaName.Create("Display", nameof(Size));

      /// <summary>Name for overriding the secondary or alternative display size of point symbols.</summary>
      [UiInfo("Name for overriding the alternate or secondary size of point symbols.")]
      public static readonly MetaName AltSize = MetaName.Create("Display", nameof(AltSize));

      /// <summary>Name for overriding the typeface in text display.</summary>
      [UiInfo("Name for overriding the typeface used in text display.")]
      public static readonly MetaName Font = MetaName.Create("Display", nameof(Font));

      /// <summary>Name for overriding the font size in text display.</summary>
      [UiInfo("Name for overriding the font size used in text display.")]
      public static readonly MetaName FontSize = MetaName.Create("Display", nameof(FontSize));

      /// <summary>Name for overriding the display symbol of points.</summary>
      [UiInfo("Name for overriding the display symbol of points.")]
      public static readonly MetaName Symbol = MetaName.Create("Display", nameof(Symbol));

      /// <summary>Name for overriding the interior colour of symbols with two shades like empty circles.</summary>
      [UiInfo("Name for overriding the interior colour of point symbols or other elements with two shades.")]
      public static readonly MetaName SymbolInterior = MetaName.Create("Display", nameof(SymbolInterior));

      /// <summary>Name for overriding the angle of symbols.</summary>
      [UiInfo("Name for overriding the rotational angle of point symbols.")]
      public static readonly MetaName SymbolAngle = MetaName.Create("Display", nameof(SymbolAngle));

      /// <summary>Name for specifying the anchor point of vectors in the display.</summary>
      [UiInfo("Name for specifying the anchor point of vectors in the display.")]
      public static readonly MetaName Anchor = MetaName.Create(true, "Display", nameof(Anchor));

      /// <summary>Name for specifying the display style of vectors in the display.</summary>
      [UiInfo("Name for specifying the display style of vectors in the display.")]
      public static readonly MetaName Arrow = MetaName.Create("Display", nameof(Arrow));

      /// <summary>Name for overriding the colour of an X-axis.</summary>
      [UiInfo("Name for overriding the colour of a drawn X-axis.")]
      public static readonly MetaName XAxis = MetaName.Create("Display", nameof(XAxis));

      /// <summary>Name for overriding the colour of a Y-axis.</summary>
      [UiInfo("Name for overriding the colour of a drawn Y-axis.")]
      public static readonly MetaName YAxis = MetaName.Create("Display", nameof(YAxis));

      /// <summary>Name for overriding the colour of a Z-axis.</summary>
      [UiInfo("Name for overriding the colour of a drawn Z-axis.")]
      public static readonly MetaName ZAxis = MetaName.Create("Display", nameof(ZAxis));

      /// <summary>Name for overriding the number of grid lines in a plane display.</summary>
      [UiInfo("Name for overriding the number of grid lines in a plane display.")]
      public static readonly MetaName GridLines = MetaName.Create("Display", nameof(GridLines));

      /// <summary>Name for overriding the diffuse colour of surfaces in the display.</summary>
      [UiInfo("Name for overriding the surface diffuse colour.")]
      public static readonly MetaName Diffuse = MetaName.Create("Display", nameof(Diffuse));

      /// <summary>Name for overriding the emission colour of surfaces in the display.</summary>
      [UiInfo("Name for overriding the surface diffuse colour.")]
      public static readonly MetaName Emission = MetaName.Create("Display", nameof(Emission));

      /// <summary>Name for overriding the glow strength of surfaces in the display.</summary>
      [UiInfo("Name for overriding the surface glow strength.")]
      public static readonly MetaName Glow = MetaName.Create("Display", nameof(Glow));

      /// <summary>Name for overriding the illumination strength of surfaces in the display.</summary>
      [UiInfo("Name for overriding the surface display vigour strength.")]
      public static readonly MetaName Vigour = MetaName.Create("Display", nameof(Vigour));

      /// <summary>Name for overriding the reflection S-heen of surfaces in the display.</summary>
      [UiInfo("Name for overriding the surface display gloss strength.")]
      public static readonly MetaName Gloss = MetaName.Create("Display", nameof(Gloss));

      /// <summary>Name for overriding how surfaces are styled.</summary>
      [UiInfo("Name for overriding the surface styling.")]
      public static readonly MetaName Style = MetaName.Create("Display", nameof(Style));

      /// <summary>Name for drawing meshes as a wireframe of their edges.</summary>
      [UiInfo("Name for drawing meshes as a wireframe of their edges instead of shaded faces.")]
      public static readonly MetaName Wireframe = MetaName.Create("Display", nameof(Wireframe));

      /// <summary>Name for the pixel width of welded mesh edges.</summary>
      [UiInfo("Name for the pixel width of welded mesh edges (shared by two faces). Zero hides them.")]
      public static readonly MetaName WeldedThickness = MetaName.Create("Display", nameof(WeldedThickness));

      /// <summary>Name for the pixel width of unwelded mesh edges.</summary>
      [UiInfo("Name for the pixel width of unwelded mesh edges (the two sides of a seam). Zero hides them.")]
      public static readonly MetaName UnweldedThickness = MetaName.Create("Display", nameof(UnweldedThickness));

      /// <summary>Name for the pixel width of naked mesh edges.</summary>
      [UiInfo("Name for the pixel width of naked mesh edges (true boundaries). Zero hides them; defaults to the welded width.")]
      public static readonly MetaName NakedThickness = MetaName.Create("Display", nameof(NakedThickness));

      /// <summary>Name for the pixel width of non-manifold mesh edges.</summary>
      [UiInfo("Name for the pixel width of non-manifold mesh edges (three or more faces). Zero hides them; defaults to the welded width.")]
      public static readonly MetaName NonManifoldThickness = MetaName.Create("Display", nameof(NonManifoldThickness));

      /// <summary>Name for overlaying diagonal stripes on shaded meshes.</summary>
      [UiInfo("Name for overlaying diagonal stripes on shaded meshes.")]
      public static readonly MetaName Striping = MetaName.Create("Display", nameof(Striping));

      /// <summary>Name for the width of the stripe bands.</summary>
      [UiInfo("Name for the width of the stripe bands in pixels (striping only).")]
      public static readonly MetaName StripeWidth = MetaName.Create("Display", nameof(StripeWidth));

      /// <summary>Name for the contrast of the stripe bands.</summary>
      [UiInfo("Name for the contrast of the stripe bands, 0 to 0.9 (striping only).")]
      public static readonly MetaName StripeContrast = MetaName.Create("Display", nameof(StripeContrast));

      /// <summary>Name for stippling shaded meshes with a dot pattern.</summary>
      [UiInfo("Name for stippling shaded meshes with a screen-space dot pattern.")]
      public static readonly MetaName Stippling = MetaName.Create("Display", nameof(Stippling));

      /// <summary>Name for the percentage of the stipple pattern left out.</summary>
      [UiInfo("Name for the percentage of the stipple pattern left out, 0 to 99 (stippling only).")]
      public static readonly MetaName StipplingAmount = MetaName.Create("Display", nameof(StipplingAmount));

      /// <summary>Name for how strongly the dark parts of a shaded mesh lose their colour.</summary>
      [UiInfo("Name for how strongly the dark parts of a shaded mesh lose their colour, 0 to 1.")]
      public static readonly MetaName Desaturation = MetaName.Create("Display", nameof(Desaturation));

      /// <summary>Name for lighting meshes that carry per-vertex colours.</summary>
      [UiInfo("Name for lighting meshes that carry per-vertex colours instead of showing them flat.")]
      public static readonly MetaName ShadeFalseColour = MetaName.Create("Display", nameof(ShadeFalseColour));

      #region parsing
      /// <summary>
      /// Tries to interpret a meta data value as an object's line stipple dash pattern.
      /// </summary>
      /// <param name="value">The meta data value to parse.</param>
      /// <param name="pattern">A dash pattern.</param>
      /// <returns>If true, the value is usable. If false, <see langword="out"/> usage defaults to <see cref="Dash8.NoPattern"/>.</returns>
      public static bool ParseDashPattern(object value, out Dash8 pattern)
      {
        // The parse error message returned by Dash8.TryConstruct is discarded; only success and
        // the resulting pattern are passed back.
        return Dash8.TryConstruct(value, out pattern, out _);
      }
      /// <summary>
      /// Tries to interpret a meta data value as a point symbol type.
      /// </summary>
      /// <param name="value">The meta data value to parse.</param>
      /// <param name="style">A point symbol type.</param>
      /// <param name="angle">An additional rotation angle necessary to represent the requested symbol.</param>
      /// <returns>If true, the value is usable. If false, <see langword="out"/> usage defaults to <see cref="PointStyle.X"/>.</returns>
      public static bool ParsePointSymbolMetaValue(object value, out PointStyle style, out double angle)
      {
        // The defaults are set before any test, so every failing path leaves the style as X with
        // no extra rotation.
        style = PointStyle.X;
        angle = 0;

        // An integer is accepted only if it is a defined PointStyle value; out of range integers
        // fail instead of being clamped.
        if (value is int i)
        {
          if (Enum.IsDefined(typeof(PointStyle), i))
          {
            style = (PointStyle) i;
            return true;
          }
          return false;
        }

        if (value is string text)
        {
          // Matching ignores case, but surrounding spaces are not trimmed, unlike the arrow style
          // parser.
          switch (text.ToLowerInvariant())
          {
            case "cross":
            case "x":
              style = PointStyle.X;
              return true;
            case "plus":
            case "+":
              // A plus sign is drawn as the X symbol turned by a quarter pi, which is 45 degrees.
              style = PointStyle.X;
              angle = 0.7853981633974483;
              return true;
            case "round":
            case "disc":
            case "dot":
            case "circle":
            case "o":
              style = PointStyle.RoundSimple;
              return true;
            case "square":
              // A diamond is the square symbol with the same 45 degree turn applied.
              style = PointStyle.Simple;
              return true;
            case "diamond": 
            case "lozenge": 
              style = PointStyle.Simple;
              angle =  0.7853981633974483;
              return true;
            case "star":
            case "asterisk":
            case "*":
              style = PointStyle.Asterisk;
              return true;
            default:
              // Any other text falls back to a case-sensitive parse of the PointStyle member
              // names. Because Enum.TryParse also accepts numeric text, a string such as "3" is
              // converted too, even when it is not a defined value.
              if (Enum.TryParse(text, out style))
                return true;
              break;
          }
        }

        return false;
      }

      /// <summary>
      /// Converts a SymbolAngle value to radians. An int or a double is treated as degrees, so 90
      /// becomes about 1.5708, while an Angle is already stored in radians. Any other type fails
      /// and leaves the result at 0.
      /// </summary>
      public static bool ParsePointAngleMetaValue(object value, out double radians)
      {
        radians = 0;

        if (value is int i)
        {
          radians = RhinoMath.ToRadians(i);
          return true;
        }
        if (value is double d)
        {
          radians = RhinoMath.ToRadians(d);
          return true;
        }
        if (value is Angle a)
        {
          radians = a.Radians;
          return true;
        }

        return false;
      }
      /// <summary>
      /// Tries to interpret a meta data value as a vector arrow style.
      /// </summary>
      /// <param name="value">The meta data value to parse.</param>
      /// <param name="style">A directional arrow style.</param>
      /// <returns>If true, the value is usable. If false, <see langword="out"/> usage defaults to <see cref="ArrowStyle.World"/></returns>
      public static bool ParseArrowStyleMetaValue(object value, out ArrowStyle style)
      {
        // On failure the style is left as World.
        style = ArrowStyle.World;

        if (value is int i)
        {
          // Integers never fail here; they are clamped into the range 0 to 4, so -2 gives World
          // and 9 gives Marker. This relies on ArrowStyle values 0 to 4 running World, Camera,
          // Screen, Pointer, Marker.
          style = (ArrowStyle) i.Clip(0, 4);
          return true;
        }
        if (value is string text)
        {
          // The text is trimmed and lower-cased before matching. The digits "0" to "4" mirror the
          // integer mapping above so that numeric text works too.
          switch (text.Trim().ToLowerInvariant())
          {
            case "arrow":
            case "world":
            case "normal":
            case "0":
              style = ArrowStyle.World;
              return true;
            case "camera":
            case "1":
              style = ArrowStyle.Camera;
              return true;
            case "screen":
            case "2":
              style = ArrowStyle.Screen;
              return true;
            // The "perp" spellings map to Pointer, not to an enum member of that name.
            case "perp":
            case "perpendicular":
            case "3":
              style = ArrowStyle.Pointer;
              return true;
            case "marker":
            case "mark":
            case "mid":
            case "4":
              style = ArrowStyle.Marker;
              return true;
          }
        }
        return false;
      }
      /// <summary>
      /// Tries to interpret a meta data value as an object's face striping style.
      /// </summary>
      /// <param name="value">The meta data value to parse.</param>
      /// <param name="style">A striping style.</param>
      /// <returns>If true, the value is usable. If false, <see langword="out"/> usage defaults to <see cref="Stripe.Flat"/>.</returns>
      public static bool ParseFaceStyle(object value, out Stripe style)
      {
        // Unlike the arrow style parser, integers outside the defined Stripe values fail rather
        // than being clamped.
        style = Stripe.Flat;

        if (value is int i)
        {
          if (Enum.IsDefined(typeof(Stripe), i))
          {
            style = (Stripe) i;
            return true;
          }
          return false;
        }
        if (value is string text)
        {
          // All spaces are removed, not only the leading and trailing ones, so " wi de " still
          // matches "wide".
          switch (text.ToLowerInvariant().Replace(" ", string.Empty))
          {
            case "flat":
            case "none":
            case "default":
              style = Stripe.Flat;
              return true;
            case "thin":
            case "narrow":
              style = Stripe.Thin;
              return true;
            case "wide":
            case "thick":
              style = Stripe.Wide;
              return true;
          }
        }

        return false;
      }
      #endregion
    }
    #endregion

    #region physics

    /// <summary>
    /// Collection of standard meta data keys associated with physical properties of objects.
    /// </summary>
    [UiInfo("Collection of standard meta data keys associated with physical properties of objects.")]
    public static class Physics
    {
      /// <summary>
      /// Tries to interpret a meta data as a description of a mass density.
      /// </summary>
      /// <param name="meta">The meta data to parse.</param>
      /// <param name="density">Density in kg/m^3.</param>
      /// <returns>If true, the value is usable. If false, <see langword="out"/> usage defaults to <see cref="double.NaN"/>.</returns>
      public static bool ParseDensity(MetaData meta, out double density)
      {
        // An explicit Density value takes priority over a Material value. Null or empty metadata
        // fails at once with NaN.
        density = double.NaN;
        if (meta.IsNullOrEmpty())
          return false;

        if (meta.ContainsName(Density))
        {
          // The double form is tried before the int form, so a value that is stored as an integer
          // is still accepted through the second check.
          if (meta.TryGet(Density, out double d))
          {
            density = d;
            return true;
          }
          if (meta.TryGet(Density, out int i))
          {
            density = i;
            return true;
          }
        }

        // This is reached only when Density is absent or holds neither a double nor an int.
        if (meta.ContainsName(Material))
        {
          // Material text is matched case-sensitively against the enum member names. If the stored
          // value is text but unknown, the integer form is not tried.
          if (meta.TryGet(Material, out string text))
          {
            if (Enum.TryParse(text, out Material material))
            {
              density = material.Density();
              return true;
            }
          }
          else if (meta.TryGet(Material, out int i) && Enum.IsDefined(typeof(Material), i))
          {
            density = ((Material) i).Density();
            return true;
          }
        }


        return false;
      }

      /// <summary>Name for specifying the Density of a material.</summary>
      [UiInfo("Name for specifying the Density of a material.")]
      public static readonly MetaName Density = MetaName.Create("Physics", nameof(Density));

      /// <summary>Name for specifying a material type.</summary>
      [UiInfo("Name for specifying a material type.")]
      public static readonly MetaName Material = MetaName.Create("Physics", nameof(Material));

    }
    #endregion

    #region record

    /// <summary>
    /// Collection of standard meta data names associated with record and bookkeeping data.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with record and bookkeeping data.")]
    public static class Record
    {
      /// <summary>Inert name used for adding human-centric meta data. Grasshopper will not attempt to automatically read any meta data associated with this name.</summary>
      [UiInfo("Inert name used for adding human-centric meta data. Grasshopper will not try to interpret values stored as comments.")]
      public static readonly MetaName Comment = MetaName.Create("Record", nameof(Comment));

      /// <summary>Name for storing author identifiers.</summary>
      [UiInfo("Name for storing author identifiers.")]
      public static readonly MetaName Author = MetaName.Create("Record", nameof(Author));

      /// <summary>Name for storing company identifiers.</summary>
      [UiInfo("Name for storing company identifiers.")]
      public static readonly MetaName Company = MetaName.Create("Record", nameof(Company));

      /// <summary>Name for storing company identifiers.</summary>
      [UiInfo("Name for storing company identifiers.")]
      public static readonly MetaName Client = MetaName.Create("Record", nameof(Client));

      /// <summary>Name for storing versions or revisions.</summary>
      [UiInfo("Name for storing versions or revisions.")]
      public static readonly MetaName Version = MetaName.Create("Record", nameof(Version));

      /// <summary>Name for storing user edit text.</summary>
      [UiInfo("Name for storing user edit text.")]
      public static readonly MetaName UserText = MetaName.Create("Record", nameof(UserText));
    }
    #endregion

    #region rhino

    /// <summary>
    /// Collection of standard meta data names associated with Rhino interaction.
    /// </summary>
    [UiInfo("Collection of standard meta data names associated with Rhino interaction.")]
    public static class Rhino
    {
      /// <summary>
      /// Name for specifying Rhino object IDs.
      /// Grasshopper will automatically infer object IDs assigned to objects of type <see cref="Brep"/>
      /// and <see cref="Mesh"/>, and place them as values of type <see cref="Guid"/> under this name
      /// if doing so does not override existing data.
      /// </summary>
      [UiInfo("Name for specifying Rhino object IDs.")]
      public static readonly MetaName Id = MetaName.Create("Rhino", nameof(Id));

      /// <summary>Name for specifying historic object reference IDs.</summary>
      [UiInfo("Name for specifying historic object reference IDs.")]
      public static readonly MetaName IdOrigin = MetaName.Create("Rhino", nameof(IdOrigin));

      /// <summary>
      /// Name for specifying Rhino object indices.
      /// Grasshopper will automatically infer and store type-specific object indices
      /// for objects of type <see cref="Brep"/> and <see cref="Mesh"/> upon baking,
      /// assuming doing so does not override existing data.
      /// </summary>
      [UiInfo("Name for specifying Rhino object indices.")]
      public static readonly MetaName Index = MetaName.Create("Rhino", nameof(Index));

      /// <summary>Name for specifying the layer into which an object should be placed upon baking.</summary>
      [UiInfo("Name for specifying the layer into which an object should be placed upon baking.")]
      public static readonly MetaName Layer = MetaName.Create("Rhino", nameof(Layer));

      /// <summary>Name for specifying the colour of an object upon baking. Alpha transparency values are not respected.</summary>
      [UiInfo("Name for specifying the colour of an object upon baking.")]
      public static readonly MetaName Colour = MetaName.Create("Rhino", nameof(Colour));
      /// <summary>Fine, spell it without the 'u'. See if I care.</summary>
      // ReSharper disable once ConvertToConstant.Global
      public static readonly MetaName Color = MetaName.Create("Rhino", nameof(Color));

      /// <summary>Name for specifying the wireframe density of a curve upon baking.</summary>
      [UiInfo("Name for specifying the wireframe density of baked objects.")]
      public static readonly MetaName Density = MetaName.Create("Rhino", "WireDensity");

      /// <summary>Name for specifying the name of an object upon baking.</summary>
      [UiInfo("Name for specifying the name of an object upon baking.")]
      public static readonly MetaName Name = MetaName.Create("Rhino", nameof(Name));

      /// <summary>Name for specifying the locked or hidden state of an object upon baking.</summary>
      [UiInfo("Name for specifying the locked or hidden state of an object upon baking.")]
      public static readonly MetaName State = MetaName.Create("Rhino", nameof(State));

      /// <summary>Name for specifying the line-type of an object when plotting.</summary>
      [UiInfo("Name for specifying the plotting line-type of an object.")]
      public static readonly MetaName LineType = MetaName.Create("Rhino", nameof(LineType));
      /// <summary>Name for specifying the line-type scale of an object when plotting.</summary>
      [UiInfo("Name for specifying the plotting line-type scale of an object.")]
      public static readonly MetaName LineTypeScale = MetaName.Create("Rhino", nameof(LineTypeScale));
      /// <summary>Name for specifying the line colour of an object when plotting.</summary>
      [UiInfo("Name for specifying the plotting line colour of an object.")]
      public static readonly MetaName PlotColour = MetaName.Create("Rhino", nameof(PlotColour));
      /// <summary>Alternate spelling of the <see cref="PlotColour"/> key.</summary>
      [UiInfo("Alternate spelling of the PlotColour key.")]
      public static readonly MetaName PlotColor = MetaName.Create("Rhino", nameof(PlotColor));
      /// <summary>Name for specifying the line weight of an object when plotting.</summary>
      [UiInfo("Name for specifying the plotting line weight of an object.")]
      public static readonly MetaName PlotWeight = MetaName.Create("Rhino", nameof(PlotWeight));
      /// <summary>Name for specifying the line pattern of an object when plotting.</summary>
      [UiInfo("Name for specifying the plotting line pattern of an object.")]
      public static readonly MetaName PlotDashes = MetaName.Create("Rhino", nameof(PlotDashes));
      /// <summary>Name for specifying the line pattern scale of an object when plotting.</summary>
      [UiInfo("Name for specifying the plotting line pattern scale of an object.")]
      public static readonly MetaName PlotScale = MetaName.Create("Rhino", nameof(PlotScale));

      /// <summary>Name for specifying the hatch pattern to be used filling section cuts.</summary>
      [UiInfo("Name for specifying the hatch pattern to be used on section cuts.")]
      public static readonly MetaName SectionHatch = MetaName.Create("Rhino", nameof(SectionHatch));
      /// <summary>Name for specifying the scale factor for section cut hatch pattern display.</summary>
      [UiInfo("Name for specifying the scale factor for section cut hatch patterns.")]
      public static readonly MetaName SectionScale = MetaName.Create("Rhino", nameof(SectionScale));
      /// <summary>Name for specifying the angle for section cut hatch pattern display.</summary>
      [UiInfo("Name for specifying the rotational angle for section cut hatch patterns.")]
      public static readonly MetaName SectionAngle = MetaName.Create("Rhino", nameof(SectionAngle));

    }
    #endregion
  }
}
