/*
 * Holds the preview appearance palette: colours, stroke widths, point symbols and dash styles,
 * with sizes multiplied by the primary screen's logical pixel size. These values are combined into
 * standard and selected Semblance objects, and pairs of those become the named Semblances presets.
 * UserDefault loads a stored preset from the settings folder on first read and falls back to
 * GrasshopperDefault when none exists. Setting UserDefault writes or deletes that file, unless
 * sandboxed, and redraws the active Rhino document. Helpers near the end move numbers and colours
 * in and out of toolbar push buttons, and define the unset convention: NaN, a near-opaque pink, or
 * None enum values.
 */
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Toolbar;
using GrasshopperIO;
using Rhino;


namespace Grasshopper.Preview
{
  public static class Defaults
  {
    #region Defaults
      public static Color WireColour { get; } = Color.FromArgb(120, 120, 120, 255);

      public static Color FaceColour { get; } = Color.FromArgb(200, 200, 200, 255);

      public static Color FlawColour { get; } = OpenColor.Pink8;

      public static Color XColour { get; } = OpenColor.Red8;

      public static Color YColour { get; } = OpenColor.Green8;

      public static Color UColour { get; } = OpenColor.Lime8;

      public static Color VColour { get; } = OpenColor.Teal8;


      public static Symbol PointSymbol { get; } = Symbol.Cross;

      public static Dashes WireDashes { get; } = Dashes.Solid;

      public static Dashes FlawDashes { get; } = Dashes.Short;


      /// <summary>
      /// Read once, when the type initialises, so later display-scale changes are not picked up.
      /// Static initialisers run in textual order, so this must stay above every field that
      /// multiplies by it, or those fields would read 0. At a logical pixel size of 1.5,
      /// PointRadius is 15 and WireStroke is 3.
      /// </summary>
      internal static readonly float Scale = Screen.PrimaryScreen.LogicalPixelSize;

      public static float PointRadius { get; } = 10f * Scale;

      public static float EdgeStroke { get; } = 1f * Scale;

      public static float WireStroke { get; } = 2f * Scale;

      public static float FlawStroke { get; } = 2f * Scale;


      /// <summary>
      /// The glow values are expression-bodied constants and, unlike the stroke and radius values,
      /// are not multiplied by Scale.
      /// </summary>
      public static float Glow => 25f;

      public static float GlowSelected => 40f;

      public static Color WireColourSelected { get; } = OpenColor.Yellow8;

      public static Color GridColourSelected { get; } = OpenColor.Yellow6;

      public static Color FaceColourSelected { get; } = Color.FromArgb(220, 185, 85, 255);


      public static float PointRadiusSelected { get; } = 12f * Scale;

      public static float WireStrokeSelected { get; } = 3f * Scale;
    #endregion


    #region Semblances
      /// <summary>
      /// These instances come from each constructor's defaults. Selected and several presets pass
      /// them for slots that the standard appearance fills explicitly.
      /// </summary>
      private static readonly PointSemblance EmptyPoints = new PointSemblance();

      private static readonly CurveSemblance EmptyCurves = new CurveSemblance();

      private static readonly PlaneSemblance EmptyPlanes = new PlaneSemblance();

      private static readonly FaceSemblance EmptyFaces = new FaceSemblance();


      /// <summary>
      /// These initialisers read the properties from the region above, which works only because
      /// those properties come earlier in the text and are already initialised.
      /// </summary>
      internal static readonly PointSemblance StandardPoints =
        new PointSemblance(WireColour, PointRadius, PointSymbol);

      internal static readonly PlaneSemblance StandardPlanes =
        new PlaneSemblance(XColour, YColour, null, WireStroke, EdgeStroke);

      internal static readonly CurveSemblance StandardCurves =
        new CurveSemblance(null, WireStroke, WireDashes);

      internal static readonly CurveSemblance StandardEdges =
        new CurveSemblance(null, EdgeStroke);

      internal static readonly CurveSemblance StandardFlaws =
        new CurveSemblance(FlawColour, FlawStroke, FlawDashes);

      internal static readonly FaceSemblance StandardFaces =
        new FaceSemblance(FaceColour, Glow, FaceHatching.Flat);


      internal static readonly PointSemblance SelectedPoints =
        new PointSemblance(WireColourSelected, null, null);

      internal static readonly FaceSemblance SelectedFaces =
        new FaceSemblance(FaceColourSelected, GlowSelected);


      /// <summary>
      /// The ten arguments are positional, and the nulls are passed straight to the Semblance
      /// constructor. GrasshopperDefault, GrasshopperDark and several presets share this single
      /// instance as their unselected appearance.
      /// </summary>
      internal static readonly Semblance Standard = new Semblance(
        StandardPoints, StandardPlanes, StandardCurves,
        null, StandardEdges, null, null, null,
        StandardFlaws, StandardFaces);


      /// <summary>
      /// Used as the selected half of GrasshopperDefault, GrasshopperDark, GrasshopperMatisse and
      /// GrasshopperBolyai, and as the base that GrasshopperOne extends.
      /// </summary>
      internal static readonly Semblance Selected = new Semblance(
        SelectedPoints, null, EmptyCurves, null,
        EmptyCurves, null, null, null, null, SelectedFaces);
    #endregion


    #region Defaults
      private static Semblances _grasshopperDefault;

      private static Semblances _userDefault;

      /// <summary>
      /// Built on first read and then reused. GrasshopperDark passes the same two arguments but
      /// creates a new Semblances on every access.
      /// </summary>
      public static Semblances GrasshopperDefault
      {
        get
        {
          if (_grasshopperDefault == null)
          {
            _grasshopperDefault = new Semblances(Standard, Selected);
          }

          return _grasshopperDefault;
        }
      }


      /// <summary>
      /// Each read creates a new object. The selected appearance here is made entirely from the
      /// empty per-type semblances, plus nulls.
      /// </summary>
      public static Semblances GrasshopperDemo => new Semblances(Standard,
        new Semblance(EmptyPoints, EmptyPlanes, EmptyCurves, null, null, null, null, null, null, EmptyFaces));

      public static Semblances GrasshopperDark => new Semblances(
        Standard,
        Selected);

      /// <summary>
      /// Chains With calls on Standard and Selected to override points, curves and planar natural
      /// faces. The radius 20 and stroke 3 are used as given, with no Scale factor. Each colour
      /// takes red, green, blue and then alpha, so the face colours with alpha 100 are translucent.
      /// </summary>
      public static Semblances GrasshopperOne => new Semblances(
        Standard.WithPoints(new PointSemblance(
          Color.FromArgb(150, 0, 0, 255),
          20, Symbol.Cross)).WithCurves(new CurveSemblance(
          Color.FromArgb(150, 0, 0, 255),
          3, Dashes.Solid)).WithPlanarNatural(new FaceSemblance(
          Color.FromArgb(150, 0, 0, 100),
          0.3f, FaceHatching.Flat)),
        Selected.WithPoints(new PointSemblance(
          Color.FromArgb(0, 150, 0, 255),
          20, Symbol.Cross)).WithPlanarNatural(new FaceSemblance(
          Color.FromArgb(0, 150, 0, 100),
          0.3f, FaceHatching.Flat)));


      /// <summary>
      /// Uses a point radius of 2 × Scale with circle symbols, 1-unit plane and curve strokes, and
      /// short dashes. Both face colours are lightened by 0.5.
      /// </summary>
      public static Semblances GrasshopperMonet => new Semblances(
        new Semblance(new PointSemblance(
            WireColour,
            2 * Scale, Symbol.Circle), new PlaneSemblance(
            null, null, null,
            1, 1),
          new CurveSemblance(
            null, 1, Dashes.Short), null, null, null,
          null, null, null,
          new FaceSemblance(
            FaceColour.Lighten(0.5f), Glow)),
        new Semblance(new PointSemblance(
            WireColourSelected), EmptyPlanes, EmptyCurves,
          null, null, null, null, null, null,
          new FaceSemblance(
            FaceColourSelected.Lighten(0.5f))));

      /// <summary>
      /// Keeps Standard and replaces only the naked trim, inner trim, planar trimmed and curved
      /// trimmed appearances with red dashed curves and orange hatched faces.
      /// </summary>
      public static Semblances GrasshopperMatisse => new Semblances(
        Standard.WithNakedTrims(new CurveSemblance(
          OpenColor.Red9, WireStroke, Dashes.Medium)).WithInnerTrims(new CurveSemblance(
          OpenColor.Red7, WireStroke, Dashes.Short)).WithPlanarTrimmed(new FaceSemblance(
          OpenColor.Orange6, 50, FaceHatching.ThinBold)).WithCurvedTrimmed(new FaceSemblance(
          OpenColor.Orange8, 50, FaceHatching.ThinBold)),
        Selected);

      /// <summary>
      /// Keeps Standard and overrides only the curved natural and curved trimmed faces, using two
      /// cyan shades and two hatch patterns.
      /// </summary>
      public static Semblances GrasshopperBolyai => new Semblances(
        Standard.WithCurvedNatural(new FaceSemblance(
          OpenColor.Cyan7, 50, FaceHatching.ThinBold)).WithCurvedTrimmed(new FaceSemblance(
          OpenColor.Cyan4, 50, FaceHatching.WideBold)),
        Selected);

      /// <summary>
      /// The only preset that passes all thirteen slots explicitly: a point, a plane, seven curve
      /// and four face semblances. Its plane uses the overload that pairs each value with a
      /// boolean.
      /// </summary>
      public static Semblances GrasshopperShannon => new Semblances(
        new Semblance(new PointSemblance(
            WireColour,
            PointRadius, Symbol.Cross),
          new PlaneSemblance(
            XColour, YColour, true, WireColour, true, WireStroke, true, EdgeStroke, true), new CurveSemblance(
            WireColour,
            WireStroke, Dashes.Solid),
          new CurveSemblance(
            OpenColor.Gray8, EdgeStroke, Dashes.Long),
          new CurveSemblance(
            OpenColor.Blue5, EdgeStroke, Dashes.Solid),
          new CurveSemblance(
            OpenColor.Blue9, EdgeStroke, Dashes.Short),
          new CurveSemblance(
            OpenColor.Grape6, EdgeStroke, Dashes.Solid),
          new CurveSemblance(
            OpenColor.Grape9, EdgeStroke, Dashes.Medium),
          new CurveSemblance(
            OpenColor.Red8, EdgeStroke, Dashes.Varying),
          new FaceSemblance(
            OpenColor.Lime3, Glow, FaceHatching.Flat),
          new FaceSemblance(
            OpenColor.Lime5, Glow, FaceHatching.WideWeak),
          new FaceSemblance(
            OpenColor.Cyan2, Glow, FaceHatching.Flat),
          new FaceSemblance(
            OpenColor.Cyan4, Glow, FaceHatching.ThinWeak)),
        new Semblance(new PointSemblance(
          WireColourSelected), EmptyPlanes, EmptyCurves, null, null, null, null, null, null,
          new FaceSemblance(
            OpenColor.Yellow4)));

      /// <summary>
      /// Point radii are offset by one Scale step from PointRadius. At Scale 1 that is 9 for
      /// standard points and 11 for selected ones.
      /// </summary>
      public static Semblances GrasshopperCold => new Semblances(
        new Semblance(
          new PointSemblance(OpenColor.Cyan4, PointRadius - Scale, Symbol.Diamond),
          new PlaneSemblance(
            OpenColor.Teal5, OpenColor.Blue5, null,
            Scale, 1),
          new CurveSemblance(null, Scale, Dashes.Solid), null, null, null,
          null, null, null,
          new FaceSemblance(OpenColor.Cyan2, 50)),
        new Semblance(
          new PointSemblance(OpenColor.Cyan8, PointRadius + Scale),
          new PlaneSemblance(
            OpenColor.Teal8, OpenColor.Blue8, null,
            WireStroke), new CurveSemblance(null, 2 * Scale), null, null, null,
          null, null, null,
          new FaceSemblance(OpenColor.Cyan4)));

      /// <summary>
      /// This PlaneSemblance overload pairs each value with a flag. Wherever UnsetColour or
      /// UnsetNumber is passed, its flag is false.
      /// </summary>
      public static Semblances GrasshopperCool => new Semblances(
        new Semblance(
          new PointSemblance(OpenColor.Indigo4, PointRadius - Scale, Symbol.Square),
          new PlaneSemblance(
            OpenColor.Indigo5, OpenColor.Indigo5, true, UnsetColour, false, Scale, true, 1f, true),
          new CurveSemblance(null, Scale, Dashes.Solid), null, null, null,
          null, null, null,
          new FaceSemblance(OpenColor.Indigo2, 50)),
        new Semblance(
          new PointSemblance(OpenColor.Indigo8, PointRadius + Scale),
          new PlaneSemblance(
            OpenColor.Indigo8, OpenColor.Indigo8, true, UnsetColour, false, WireStroke, true, UnsetNumber, false), new CurveSemblance(null, 2 * Scale), null, null, null,
          null, null, null,
          new FaceSemblance(OpenColor.Indigo4)));

      /// <summary>
      /// The standard point radius is PointRadius − 3 × Scale, so 7 at Scale 1. The plane colours
      /// are all unset with false flags, leaving only stroke widths flagged.
      /// </summary>
      public static Semblances GrasshopperCalm => new Semblances(
        new Semblance(
          new PointSemblance(OpenColor.Lime7, PointRadius - 3 * Scale, Symbol.Circle),
          new PlaneSemblance(
            UnsetColour, UnsetColour, false, UnsetColour, false, Scale, true, 1f, true),
          new CurveSemblance(null, Scale, Dashes.Solid), null, null, null,
          null, null, null,
          new FaceSemblance(OpenColor.Lime4, Glow)),
        new Semblance(
          new PointSemblance(OpenColor.Green8, PointRadius - Scale),
          new PlaneSemblance(
            UnsetColour, UnsetColour, false, UnsetColour, false, WireStroke, true, UnsetNumber, false), new CurveSemblance(null, 2 * Scale), null, null, null,
          null, null, null,
          new FaceSemblance(OpenColor.Green5)));

      /// <summary>
      /// Same plane layout as GrasshopperCalm. Selected curves are 3 × Scale wide here instead of 2
      /// × Scale.
      /// </summary>
      public static Semblances GrasshopperCozy => new Semblances(
        new Semblance(new PointSemblance(
            OpenColor.Orange6,
            PointRadius - Scale, Symbol.Plus),
          new PlaneSemblance(
            UnsetColour, UnsetColour, false, UnsetColour, false, Scale, true, 1f, true), new CurveSemblance(null, Scale, Dashes.Solid), null, null, null,
          null, null, null,
          new FaceSemblance(OpenColor.Orange4, Glow)),
        new Semblance(new PointSemblance(OpenColor.Pink7, PointRadius + Scale),
        new PlaneSemblance(
            UnsetColour, UnsetColour, false, UnsetColour, false, WireStroke, true, UnsetNumber, false), new CurveSemblance(null, 3 * Scale), null, null, null,
          null, null, null,
          new FaceSemblance(OpenColor.Pink5)));
    #endregion


    #region User Default
      /// <summary>
      /// The file name is joined by plain concatenation, so the settings folder string must end
      /// with a separator for the file to land inside it.
      /// </summary>
      private static string UserDefaultFile => Folders.SettingsFolder + "UserPreview.ghs";

      /// <summary>
      /// Kept apart from the null check, because a null _userDefault after loading is a valid state
      /// meaning no user preset exists.
      /// </summary>
      private static bool _userDefaultLoaded = false;

      public static Semblances UserDefault
      {
        get
        {
          // Loads at most once. If reading throws, the flag stays false and the next read tries
          // again. A missing file leaves _userDefault null, so the GrasshopperDefault fallback
          // applies.
          if (!_userDefaultLoaded)
          {
            if (File.Exists(UserDefaultFile))
            {
              _userDefault = IO.ReadStorableFromFile<Semblances>(UserDefaultFile);
            }

            _userDefaultLoaded = true;
          }
          return _userDefault ?? GrasshopperDefault;
        }
        set
        {

          // Skips the write and redraw only after a load, when the exact same instance is assigned
          // again. Before the first load, any assignment goes through.
          if (_userDefaultLoaded && ReferenceEquals(_userDefault, value))
          {
            return;
          }
          // In sandbox mode the value changes only in memory, and the settings file is left
          // untouched.
          if (!Settings.SandBox)
          {
            if (value == null)
            {
              // Assigning null removes the stored preset; File.Delete does not throw when the file
              // is already absent. Later reads then return GrasshopperDefault.
              File.Delete(UserDefaultFile);
              _userDefault = null;
            }
            else
            {
              IO.WriteStorableToFile(value, UserDefaultFile);
            }
          }
          _userDefault = value;
          _userDefaultLoaded = true;

          // Forces a redraw so the new preview appearance appears straight away.
          RhinoDoc.ActiveDoc.Redraw(true, true, true, false);
        }
      }
    #endregion


    #region UI
      /// <summary>
      /// With no format given, the default composite format shows the value as a whole number
      /// followed by px.
      /// </summary>
      internal static UI.Icon.IIcon NumberIcon(float value, string format = null)
      {
        if (format == null) format = "{0:0}px";

        return new ValueIcon(format, value, null);
      }


      internal static float GetNumber(PushButton button)
      {
        // Unboxes the icon's "Value" state to float. This matches SetNumber, which stores a float
        // under the same key.
        return (float)button.Icon.FindState("Value").Value;
      }

      internal static void SetNumber(PushButton button, float number)
      {
        button.Icon.SetState(number, "Value");
      }


      internal static Color GetColour(PushButton button)
      {
        // A button with no off colour reports UnsetColour, so callers can test it with IsSet.
        return button.OffColour ?? UnsetColour;
      }


      internal static void SetColour(PushButton button, Color colour)
      {
        button.Colour = colour;
      }

      /// <summary>
      /// Leaves the button unchanged when the stored number is NaN. The colour overload below does
      /// the same for UnsetColour.
      /// </summary>
      internal static void Reinstate(PushButton button, float number)
      {
        if (IsSet(number))
        {
          SetNumber(button, number);
        }
      }

      internal static void Reinstate(PushButton button, Color colour)
      {
        if (IsSet(colour))
        {
          button.Colour = colour;
        }
      }
    #endregion


    #region Unset
      /// <summary>
      /// NaN never equals itself, so every number test below uses float.IsNaN instead of ==.
      /// </summary>
      public static float UnsetNumber { get; } = float.NaN;

      /// <summary>
      /// Pink7 with alpha 254, so it differs from an opaque Pink7. The test is exact equality, so a
      /// real colour with these exact components also counts as unset.
      /// </summary>
      public static Color UnsetColour { get; } =
        Color.FromArgb(OpenColor.Pink7.Rb, OpenColor.Pink7.Gb, OpenColor.Pink7.Bb, 254);


      public static bool IsSet(float number)
      {
        return !float.IsNaN(number);
      }

      public static bool IsSet(Color colour)
      {
        return colour != UnsetColour;
      }

      public static bool IsSet(Symbol symbol)
      {
        return symbol != Symbol.None;
      }

      public static bool IsSet(Dashes dashes)
      {
        return dashes != Dashes.None;
      }

      public static bool IsSet(FaceHatching style)
      {
        return style != FaceHatching.None;
      }


      public static bool IsUnset(float number)
      {
        return float.IsNaN(number);
      }

      public static bool IsUnset(Color colour)
      {
        return colour == UnsetColour;
      }

      public static bool IsUnset(Symbol symbol)
      {
        return symbol == Symbol.None;
      }

      public static bool IsUnset(Dashes dashes)
      {
        return dashes == Dashes.None;
      }

      public static bool IsUnset(FaceHatching style)
      {
        return style == FaceHatching.None;
      }


      /// <summary>
      /// If use is already true, the current value is kept. With softResolve, the fallback and its
      /// flag are always copied, even when that flag is false. Otherwise the fallback is taken only
      /// when useFallback is true. For example, use=false, softResolve=false and useFallback=false
      /// leaves both value and use unchanged.
      /// </summary>
      internal static void Resolve<T>(ref T value, ref bool use, T fallback, bool useFallback, bool softResolve)
      {
        if (use) return;

        if (softResolve)
        {
          value = fallback;
          use = useFallback;
          return;
        }

        if (useFallback)
        {
          value = fallback;
          use = true;
        }
      }
    #endregion


    #region Extensions
      /// <summary>
      /// Produces the diffuse colour by lightening the input by 0.35.
      /// </summary>
      public static Color AutoDiffuseColour(Color colour)
      {
        colour = colour.Lighten(0.35f);

        return colour;
      }
    #endregion
  }
}
