/*
 * Lets the user choose an icon symbol and places a text dot whose text names that symbol and its
 * parameters, styled as a RhinoIconObject with fill and edge colours. Run offers the symbol kinds
 * through a GetOption prompt and hands off to one Run* method. Most of these loop on a GetPoint
 * prompt whose options are rebuilt on every pass from stored settings. Each option is stored in
 * Settings under the name of a private enum type: AppendEnum and AppendInteger show the current
 * value, and HandleEnum and HandleInteger edit it. AddDotObject then applies the shared Palette
 * setting before an optional per-symbol override.
 */
using System;
using System.Runtime.InteropServices;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace GrasshopperPlugin.IconTools;
  /// <summary>
  /// Holds no fields, so any choice kept between runs lives in Settings under enum type names.
  /// </summary>
  [Guid("87923D8C-EDAA-4CF5-A301-27286B7FB3B5")]
  public class IconDotCommand : Grasshopper2AbstractCommand {
    public override string EnglishName {
      get {
        return "GH2IconSymbol";
      }
    }

    protected override Result Run(RhinoDoc doc, RunMode mode) {
      // The choice is sent on by the option's EnglishName, so each name added here has to match a
      // case label below exactly.
      var getter = new GetOption();
      getter.SetCommandPrompt("Icon symbol");
      getter.AddOption("Dot");
      getter.AddOption("Hex");
      getter.AddOption("Quad");
      getter.AddOption("Plane");
      getter.AddOption("Grid");
      getter.AddOption("Box");
      getter.AddOption("Sphere");
      getter.AddOption("Cone");
      getter.AddOption("Tube");
      getter.AddOption("Arrow");
      getter.AddOption("Text");

      // Escape, Enter or any other non-option result skips the switch and reports Cancel.
      if (getter.Get() == GetResult.Option) {
        switch (getter.Option().EnglishName) {
          case "Dot":
            return RunDot(doc);
          case "Hex":
            return RunHex(doc);
          case "Quad":
            return RunQuad(doc);
          case "Grid":
            return RunGrid(doc);
          case "Plane":
            return RunPlane(doc);
          case "Box":
            return RunBox(doc);
          case "Cone":
            return RunCone(doc);
          case "Tube":
            return RunTube(doc);
          case "Sphere":
            return RunSphere(doc);
          case "Arrow":
            return RunArrow(doc);
          case "Hand":
            return Result.Nothing;
          case "Text":
            return RunText(doc);
        }
      }
      return Result.Cancel;
    }

    private Result RunDot(RhinoDoc doc) {
      // A new getter is built on each pass so that the option labels show values just changed by a
      // sub-prompt. Choosing any option loops back to ask for the point again, and only a picked
      // point ends the command with Success.
      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Dot Location");
        AppendEnum(getter, DotStyle.Medium);
        AppendEnum(getter, Palette.Input);

        var state = getter.Get();
        if (state == GetResult.Point) {
          // The stored DotStyle becomes a one-character text, for example Large gives "O" and
          // Cross gives "x".
          AddDotObject(doc, getter.Point(), EnumToString(GetState(DotStyle.Medium)));
          return Result.Success;
        } else if (state == GetResult.Option) {
          // Each Handle* call returns true only when the picked option carries its own type name,
          // so at most one sub-prompt runs per pass.
          if (HandleEnum<Palette>(getter, "Dot colour palette")) {
            continue;
          }

          if (HandleEnum<DotStyle>(getter, "Dot symbol style")) {
            continue;
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    private Result RunHex(RhinoDoc doc) {
      var getter = new GetPoint();
      getter.SetCommandPrompt("Parameter hexagon location (doesn't really matter)");

      if (getter.Get() == GetResult.Point) {
        var p0 = getter.Point();
        // Gives a whole number strictly below the lowest visible Z, because ceil(m - 0.01) - 1 <
        // m. For example a minimum Z of 0 gives ceil(-0.01) - 1 = -1, and 2.5 gives ceil(2.49) - 1
        // = 2. The bounds are read from RhinoDoc.ActiveDoc, not from the doc argument.
        var doctop = Math.Ceiling(RhinoDoc.ActiveDoc.Objects.BoundingBoxVisible.Min.Z - 0.01) - 1.0;
        p0.Z = Math.Min(p0.Z, doctop);
        // The override runs after the palette colours are set, so a hex dot always gets a
        // foreground fill and no edge, whatever the stored Palette is.
        AddDotObject(doc, p0, "hex", obj => {
          obj.FillType = RhinoIconObject.RhinoFillType.Pattern;
          obj.DrawFill = true;
          obj.DrawEdge = false;
          obj.EdgeColour = SpecialColour.Foreground.ToEto();
          obj.FillColour1 = SpecialColour.Foreground.ToEto();
          obj.FillColour2 = SpecialColour.Foreground.ToEto();
        });

        return Result.Success;
      }

      return Result.Cancel;
    }

    private Result RunQuad(RhinoDoc doc) {
      var getter = new GetPoint();
      getter.SetCommandPrompt("Pin quadrangle location (doesn't really matter)");

      if (getter.Get() == GetResult.Point) {
        var p0 = getter.Point();
        // Uses the same Z clamp as RunHex, so the dot lands at or below a whole number beneath the
        // visible geometry.
        var doctop = Math.Ceiling(RhinoDoc.ActiveDoc.Objects.BoundingBoxVisible.Min.Z - 0.01) - 1.0;
        p0.Z = Math.Min(p0.Z, doctop);
        AddDotObject(doc, p0, "quad", obj => {
          obj.FillType = RhinoIconObject.RhinoFillType.Pattern;
          obj.DrawFill = true;
          obj.DrawEdge = false;
          obj.EdgeColour = SpecialColour.Foreground.ToEto();
          obj.FillColour1 = SpecialColour.Foreground.ToEto();
          obj.FillColour2 = SpecialColour.Foreground.ToEto();
        });

        return Result.Success;
      }

      return Result.Cancel;
    }

    private Result RunGrid(RhinoDoc doc) {
      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Grid upper left corner");
        AppendInteger(getter, GridSize.Default);
        AppendInteger(getter, GridSpacing.Default);
        AppendInteger(getter, GridOffset.Default);

        var state = getter.Get();
        if (state == GetResult.Point) {
          // Width and height both come from the single GridSize setting. With the defaults the
          // text is "Grid w:24 h:24 spacing:5 offset:-1".
          AddDotObject(doc, getter.Point(), $"Grid w:{GetInteger(GridSize.Default)} h:{GetInteger(GridSize.Default)} spacing:{GetInteger(GridSpacing.Default)} offset:{GetInteger(GridOffset.Default)}");
          return Result.Success;
        } else if (state == GetResult.Option) {
          if (HandleInteger<GridSize>(getter, "Grid width and height")) {
            continue;
          }

          if (HandleInteger<GridSpacing>(getter, "Grid line spacing")) {
            continue;
          }

          if (HandleInteger<GridOffset>(getter, "Grid line offset")) {
            continue;
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    private Result RunPlane(RhinoDoc doc) {
      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Plane origin location");
        AppendEnum(getter, PlaneStyle.Square);
        AppendInteger(getter, PlaneSize.Default);
        AppendInteger(getter, Angle.Default);
        AppendEnum(getter, Palette.Input);

        var state = getter.Get();
        if (state == GetResult.Point) {
          // With the defaults this gives "Plane s:4 a:0", and choosing Taper gives "T-Plane s:4
          // a:0".
          AddDotObject(doc, getter.Point(), $"{EnumToString(GetState(PlaneStyle.Square))} s:{GetInteger(PlaneSize.Default)} a:{GetInteger(Angle.Default)}");
          return Result.Success;
        } else if (state == GetResult.Option) {
          if (HandleEnum<Palette>(getter, "Plane colour palette")) {
            continue;
          }

          if (HandleEnum<PlaneStyle>(getter, "Plane symbol style")) {
            continue;
          }

          if (HandleInteger<PlaneSize>(getter, "Plane size, in pixels from the origin to the boundary")) {
            continue;
          }

          // Angle is keyed by its type name alone, so the Plane, Box, Cone, Tube and Sphere
          // prompts all read and change one shared stored angle.
          if (HandleInteger<Angle>(getter, "Plane angle in degrees")) {
            continue;
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    private Result RunBox(RhinoDoc doc) {
      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Box lower left corner");
        AppendInteger(getter, BoxWidth.Default);
        AppendInteger(getter, BoxHeight.Default);
        AppendInteger(getter, BoxDepth.Default);
        AppendInteger(getter, Angle.Default);
        AppendEnum(getter, Palette.Input);

        var state = getter.Get();
        if (state == GetResult.Point) {
          // With the defaults the text is "Box w:8 h:8 d:2 a:0".
          AddDotObject(doc, getter.Point(), $"Box w:{GetInteger(BoxWidth.Default)} h:{GetInteger(BoxHeight.Default)} d:{GetInteger(BoxDepth.Default)} a:{GetInteger(Angle.Default)}");
          return Result.Success;
        } else if (state == GetResult.Option) {
          if (HandleEnum<Palette>(getter, "Box colour palette")) {
            continue;
          }

          if (HandleInteger<BoxWidth>(getter, "Width of box front face in pixels")) {
            continue;
          }

          if (HandleInteger<BoxHeight>(getter, "Height of box front face in pixels")) {
            continue;
          }

          if (HandleInteger<BoxDepth>(getter, "Depth of box side faces in pixels")) {
            continue;
          }

          if (HandleInteger<Angle>(getter, "Box angle in degrees")) {
            continue;
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    private Result RunCone(RhinoDoc doc) {
      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Cone tip location");
        AppendInteger(getter, ConeWidth.Default);
        AppendInteger(getter, ConeHeight.Default);
        AppendInteger(getter, Angle.Default);
        AppendEnum(getter, Palette.Input);

        var state = getter.Get();
        if (state == GetResult.Point) {
          // With the defaults the text is "Cone w:14 h:10 a:0 shine:yes shade:yes", and the shine
          // and shade parts never change.
          AddDotObject(doc, getter.Point(), $"Cone w:{GetInteger(ConeWidth.Default)} h:{GetInteger(ConeHeight.Default)} a:{GetInteger(Angle.Default)} shine:yes shade:yes");
          return Result.Success;
        } else if (state == GetResult.Option) {
          if (HandleEnum<Palette>(getter, "Cone colour palette")) {
            continue;
          }

          if (HandleInteger<Angle>(getter, "Rotation of cone in degrees")) {
            continue;
          }

          if (HandleInteger<ConeWidth>(getter, "Width of cone capping ellipse")) {
            continue;
          }

          if (HandleInteger<ConeHeight>(getter, "Height of cone shape")) {
            continue;
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    private Result RunTube(RhinoDoc doc) {
      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Tube top cap location");
        AppendInteger(getter, TubeRadius1.Default);
        AppendInteger(getter, TubeRadius2.Default);
        AppendInteger(getter, TubeHeight.Default);
        AppendInteger(getter, Angle.Default);
        AppendEnum(getter, Palette.Input);

        GetResult state = getter.Get();
        if (state == GetResult.Point) {
          // With the defaults the text is "Tube r1:6 r2:6 h:10 a:0 shine:yes shade:yes".
          AddDotObject(doc, getter.Point(), $"Tube r1:{GetInteger(TubeRadius1.Default)} r2:{GetInteger(TubeRadius2.Default)} h:{GetInteger(TubeHeight.Default)} a:{GetInteger(Angle.Default)} shine:yes shade:yes");
          return Result.Success;
        } else if (state == GetResult.Option) {
          if (HandleEnum<Palette>(getter, "Tube colour palette")) {
            continue;
          }

          if (HandleInteger<Angle>(getter, "Rotation of tube in degrees")) {
            continue;
          }

          if (HandleInteger<TubeRadius1>(getter, "Radius of tube top cap")) {
            continue;
          }

          if (HandleInteger<TubeRadius2>(getter, "Radius of tube bottom cap")) {
            continue;
          }

          if (HandleInteger<TubeHeight>(getter, "Height of tube shape")) {
            continue;
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    private Result RunSphere(RhinoDoc doc) {
      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Sphere centre location");
        AppendInteger(getter, SphereRadius.Default);
        AppendInteger(getter, Angle.Default);
        AppendEnum(getter, Palette.Input);

        var state = getter.Get();
        if (state == GetResult.Point) {
          // With the defaults the text is "Sphere r:10 a:0 shine:yes shade:yes".
          AddDotObject(doc, getter.Point(), $"Sphere r:{GetInteger(SphereRadius.Default)} a:{GetInteger(Angle.Default)} shine:yes shade:yes");
          return Result.Success;
        } else if (state == GetResult.Option) {
          if (HandleEnum<Palette>(getter, "Sphere colour palette")) {
            continue;
          }

          if (HandleInteger<SphereRadius>(getter, "Radius of sphere")) {
            continue;
          }

          if (HandleInteger<Angle>(getter, "Rotation of sphere in degrees")) {
            continue;
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    private Result RunArrow(RhinoDoc doc) {
      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Arrow tip location");
        AppendEnum(getter, ArrowDirection.North);
        AppendEnum(getter, Palette.Input);

        var state = getter.Get();
        if (state == GetResult.Point) {
          // The enum value is written through its own ToString, so the default gives "Arrow
          // North".
          AddDotObject(doc, getter.Point(), $"Arrow {GetState(ArrowDirection.North)}");
          return Result.Success;
        } else if (state == GetResult.Option) {
          if (HandleEnum<Palette>(getter, "Arrow colour palette")) {
            continue;
          }

          if (HandleEnum<ArrowDirection>(getter, "Arrow direction")) {
            continue;
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    private Result RunText(RhinoDoc doc) {
      // Starts from the stored "Text" setting, or "Abc" when none exists. Later edits only change
      // this local variable.
      var text = Settings.GetString("Text", "Abc");

      for (;;) {
        var getter = new GetPoint();
        getter.SetCommandPrompt("Text Location");
        // This option is added with its value by hand rather than through AppendEnum, so it is
        // handled below by comparing its name directly.
        getter.AddOption("Text", text);
        AppendEnum(getter, Palette.Input);

        var state = getter.Get();
        if (state == GetResult.Point) {
          // The text is wrapped in double quotes, so Abc becomes "Abc" with the quote marks as
          // part of the dot text.
          AddDotObject(doc, getter.Point(), $"\"{text}\"");
          return Result.Success;
        } else if (state == GetResult.Option) {
          if (HandleEnum<Palette>(getter, "Text colour palette")) {
            continue;
          }

          if (getter.Option().EnglishName == "Text") {
            var str = new GetString();
            str.SetCommandPrompt("Text literal. Only very common characters are supported.");
            str.SetDefaultString(text);
            // Only a confirmed string replaces the text. A cancel keeps the old value, and the
            // loop prompts for the location again.
            if (str.GetLiteralString() == GetResult.String) {
              text = str.StringResult();
            }
          }
        } else {
          break;
        }
      }

      return Result.Cancel;
    }

    /// <summary>
    /// Turns the stored style into one character. A value outside the named members, such as a
    /// stored "7", falls back to "o".
    /// </summary>
    private string EnumToString(DotStyle style) {
      switch (style) {
        case DotStyle.Small:
          return "*";
        case DotStyle.Medium:
          return "o";
        case DotStyle.Large:
          return "O";
        case DotStyle.Cross:
          return "x";
        case DotStyle.X:
          return "X";
        default:
          return "o";
      }
    }

    /// <summary>
    /// Unlike the other mappings this has no fallback, so a stored number with no matching member,
    /// such as "2", throws here.
    /// </summary>
    private string EnumToString(PlaneStyle style) {
      switch (style) {
        case PlaneStyle.Square:
          return "Plane";
        case PlaneStyle.Taper:
          return "T-Plane";
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Gives compass abbreviations, for example SouthWest gives "SW", and any undefined value gives
    /// "N".
    /// </summary>
    private string EnumToString(ArrowDirection dir) {
      switch (dir) {
        case ArrowDirection.North:
          return "N";
        case ArrowDirection.NorthEast:
          return "NE";
        case ArrowDirection.East:
          return "E";
        case ArrowDirection.SouthEast:
          return "SE";
        case ArrowDirection.South:
          return "S";
        case ArrowDirection.SouthWest:
          return "SW";
        case ArrowDirection.West:
          return "W";
        case ArrowDirection.NorthWest:
          return "NW";
        default:
          return "N";
      }
    }


    // Settings handling for options

    private T GetState<T>(T fallback) where T : Enum {
      // The key is the enum's type name, for example "Palette". With nothing stored, the
      // fallback's name is parsed back, and a stored string that is neither a member name nor a
      // number makes Enum.Parse throw.
      var str = Settings.GetString(typeof(T).Name, fallback.ToString());
      return (T)Enum.Parse(typeof(T), str);
    }

    private int GetInteger<T>(T fallback) where T : Enum {
      // A stored integer wins. Otherwise the enum fallback is unboxed to its number, so
      // GridSize.Default gives 24.
      if (Settings.TryGetInteger(key: typeof(T).Name, out var i)) {
        return i;
      }

      return (int)(object)fallback;
    }

    private void AppendEnum<T>(GetBaseClass getter, T fallback) where T : Enum {
      var value = GetState(fallback);
      // The option takes the type name as its EnglishName, and HandleEnum relies on that name to
      // recognise it. The current value is shown beside it.
      getter.AddOption(typeof(T).Name, value.ToString());
    }

    private bool HandleEnum<T>(GetBaseClass getter, string prompt) where T : Enum {
      if (getter.Result() != GetResult.Option) {
        return false;
      }

      // This returns false so the caller can try the next handler when the picked option belongs
      // to another type.
      if (getter.Option().EnglishName != typeof(T).Name) {
        return false;
      }

      var opt = new GetOption();
      // Enter accepts nothing and leaves the stored value as it was.
      opt.AcceptNothing(true);
      opt.SetCommandPrompt(prompt);

      // Every member name becomes a choice, so adding a member to one of these enums adds it to
      // the prompt.
      foreach (var name in Enum.GetNames(typeof(T))) {
        opt.AddOption(name);
      }

      if (opt.Get() == GetResult.Option) {
        Settings.SetString(typeof(T).Name, opt.Option().EnglishName);
      }

      // Returns true even when the sub-prompt is cancelled, which sends the caller back around its
      // loop rather than on to the next handler.
      return true;
    }

    private void AppendInteger<T>(GetBaseClass getter, T fallback) where T : Enum {
      var value = GetInteger(fallback);
      getter.AddOption(typeof(T).Name, value.ToString());
    }

    private bool HandleInteger<T>(GetBaseClass getter, string prompt) where T : Enum {
      if (getter.Result() != GetResult.Option) {
        return false;
      }

      if (getter.Option().EnglishName != typeof(T).Name) {
        return false;
      }

      // Every enum passed here must define members named Minimum, Maximum and Default, or
      // Enum.Parse throws.
      var min = (int)Enum.Parse(typeof(T), "Minimum");
      var max = (int)Enum.Parse(typeof(T), "Maximum");
      var def = (int)Enum.Parse(typeof(T), "Default");

      var num = new GetInteger();
      num.AcceptNothing(true);
      // The default shown is the stored value when one exists, and otherwise the enum's own
      // Default.
      num.SetDefaultInteger(GetInteger((T)(object)def));
      num.SetCommandPrompt(prompt);
      // With false the limits are inclusive, so Angle accepts -360 through 360 and the Box sizes
      // accept 0.
      num.SetLowerLimit(min, false);
      num.SetUpperLimit(max, false);

      if (num.Get() == GetResult.Number) {
        // A number is saved only when one was entered. Enter or cancel keeps the old setting.
        Settings.SetInteger(typeof(T).Name, num.Number());
      }

      return true;
    }


    // Generic Dot object generation

    private void AddDotObject(RhinoDoc doc, Point3d location, string text, Action<RhinoIconObject>? propertiesOverride = null) {
      // The dot text is the only place the symbol and its parameters are recorded on the object.
      // Every Run* method builds it before calling here.
      var txt = new TextDot(text, location);

      // The new object's id wraps it as a RhinoIconObject. These initialisers set the base style,
      // and the palette below replaces the colours.
      var obj = new RhinoIconObject(doc.Objects.AddTextDot(txt, doc.CreateDefaultAttributes())) {
        HasData = true,
        FillType = RhinoIconObject.RhinoFillType.Pattern,
        DrawFill = true,
        DrawFillFirst = true,
        DrawEdge = true,
        EdgeCap = PenLineCap.Round,
        EdgeWidth = 1m,
      };

      // Palette is one setting shared by every symbol. Each case sets FillColour2 equal to
      // FillColour1, which gives a single flat fill.
      switch (GetState(Palette.Input)) {
        case Palette.Input:
          obj.EdgeColour = SpecialColour.InputEdge.ToEto();
          obj.FillColour1 = SpecialColour.Input.ToEto();
          obj.FillColour2 = obj.FillColour1;
          break;
        case Palette.Output:
          obj.EdgeColour = SpecialColour.OutputEdge.ToEto();
          obj.FillColour1 = SpecialColour.Output.ToEto();
          obj.FillColour2 = obj.FillColour1;
          break;
        case Palette.Analysis:
          obj.EdgeColour = SpecialColour.AnalysisEdge.ToEto();
          obj.FillColour1 = SpecialColour.Analysis.ToEto();
          obj.FillColour2 = obj.FillColour1;
          break;
        // The Foreground palette fills with the background colour and draws the edge in the
        // foreground colour.
        case Palette.Foreground:
          obj.EdgeColour = SpecialColour.Foreground.ToEto();
          obj.FillColour1 = SpecialColour.Background.ToEto();
          obj.FillColour2 = obj.FillColour1;
          break;
      }

      // This runs after the palette, so the caller's settings override anything chosen above.
      propertiesOverride?.Invoke(obj);

      // Saves the configured properties back onto the document object; without this call the
      // styling set above is not written to it.
      obj.SaveToObject();
    }


    // Icon settings

    private enum DotStyle {
      /// <summary>
      /// Member names show up as prompt choices and as stored strings, so renaming one breaks any
      /// setting already saved under the old name.
      /// </summary>
      Small,
      Medium,
      Large,
      Cross,
      X,
    }

    private enum PlaneStyle {
      Square,
      Taper,
    }

    private enum ArrowDirection {
      /// <summary>
      /// The values start at 1, so the default value 0 of this type falls to the "N" fallback in
      /// EnumToString.
      /// </summary>
      North = 1,
      NorthEast = 2,
      East = 3,
      SouthEast = 4,
      South = 5,
      SouthWest = 6,
      West = 7,
      NorthWest = 8,
    }

    private enum Palette {
      Input,
      Output,
      Analysis,
      Foreground,
    }

    /// <summary>
    /// The members of each integer enum are range data rather than choices: Minimum and Maximum
    /// bound the GetInteger prompt, and Default is used when nothing is stored.
    /// </summary>
    private enum GridOffset {
      Minimum = -100,
      Default = -1,
      Maximum = +100,
    }

    private enum Angle {
      Minimum = -360,
      Default = 0,
      Maximum = +360,
    }

    /// <summary>
    /// A Maximum of int.MaxValue leaves these sizes without a practical upper limit.
    /// </summary>
    private enum GridSize {
      Minimum = 2,
      Default = 24,
      Maximum = int.MaxValue,
    }

    private enum GridSpacing {
      Minimum = 2,
      Default = 5,
      Maximum = int.MaxValue,
    }

    private enum PlaneSize {
      Minimum = 1,
      Default = 4,
      Maximum = int.MaxValue,
    }

    private enum TubeHeight {
      Minimum = 1,
      Default = 10,
      Maximum = int.MaxValue,
    }

    private enum TubeRadius1 {
      Minimum = 1,
      Default = 6,
      Maximum = int.MaxValue,
    }

    private enum TubeRadius2 {
      Minimum = 1,
      Default = 6,
      Maximum = int.MaxValue,
    }

    private enum ConeHeight {
      Minimum = 1,
      Default = 10,
      Maximum = int.MaxValue,
    }

    private enum ConeWidth {
      Minimum = 1,
      Default = 14,
      Maximum = int.MaxValue,
    }

    private enum SphereRadius {
      Minimum = 1,
      Default = 10,
      Maximum = int.MaxValue,
    }

    private enum BoxHeight {
      /// <summary>
      /// A Minimum of 0 lets box dimensions be zero, while the other shape sizes start at 1.
      /// </summary>
      Minimum = 0,
      Default = 8,
      Maximum = int.MaxValue,
    }

    private enum BoxWidth {
      Minimum = 0,
      Default = 8,
      Maximum = int.MaxValue,
    }

    private enum BoxDepth {
      Minimum = 0,
      Default = 2,
      Maximum = int.MaxValue,
    }

  }
