/*
 * Supplies the stock display styles for preview geometry: fixed colours, sizes and stroke widths,
 * two lazily cached base guises for standard and selected drawing, a set of named presets, and a
 * user style persisted to a settings file. Missing values are marked by sentinels: NaN for
 * numbers, one specific colour, and an Unset member of each enum. The IsSet, IsUnset, Resolve and
 * Reinstate helpers all test against those same sentinels, so they must stay in step with
 * UnsetNumber and UnsetColour. Toolbar buttons keep their numeric values in an icon state named
 * "Value", read and written through GetNumber and SetNumber.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;
using Rhino;

namespace Grasshopper2.Display
{
  public static class Defaults
  {
    /// <summary>
    /// These parts hold the unset sentinel in every field. They are assigned in the static
    /// constructor, which runs after the field initializers of UnsetNumber and UnsetColour, so they
    /// see the real sentinel values.
    /// </summary>
    internal static readonly GuisePoint EmptyPoints;
    internal static readonly GuiseCurve EmptyCurves;
    internal static readonly GuisePlane EmptyPlanes;
    internal static readonly GuiseFacet EmptyFacets;
    internal static readonly GuiseMeshEdges EmptyMeshEdges;

    /// <summary>
    /// Caches for Standard, Selected and GrasshopperDefault; each stays null until its property is
    /// first read.
    /// </summary>
    private static Guise _defaultStandard;
    private static Guise _defaultSelected;
    private static Guises _default;
    /// <summary>
    /// The loaded flag is kept apart from _userDefault because a null _userDefault can mean either
    /// that no file existed or that null was assigned, and neither case should trigger another file
    /// check.
    /// </summary>
    private static bool _userDefaultLoaded;
    private static Guises _userDefault;

    public static Color WireColour => OpenColor.Gray7;
    public static Color FacetColour => OpenColor.Flat5;
    public static Color FlawColour => OpenColor.Pink8;
    public static Color XColour => OpenColor.Red8;
    public static Color YColour => OpenColor.Green8;
    public static Color UColour => OpenColor.Lime8;
    public static Color VColour => OpenColor.Teal8;

    public static Symbol PointSymbol => Symbol.Circle;
    public static Dashes FlawDashes => Dashes.Short;

    /// <summary>
    /// Selected sizes are one unit larger than standard ones: 6 against 5 for points, 3 against 2
    /// for wires.
    /// </summary>
    public static float PointSizeStandard => 5f;
    public static float PointSizeSelected => 6f;
    public static float WireStrokeStandard => 2f;
    public static float WireStrokeSelected => 3f;
    public static float EdgeStrokeStandard => 1f;

    /// <summary>
    /// A dark grey made half transparent through WithA(0.5f).
    /// </summary>
    public static Color EdgeColour => OpenColor.Gray9.WithA(0.5f);
    public static float Glow => 40f;
    public static float GlowSelected => 50f;

    public static Color WireColourSelected => OpenColor.Yellow9;
    public static Color GridColourSelected => OpenColor.Yellow6;
    public static Color FacetColourSelected => OpenColor.Yellow6;

    /// <summary>
    /// Built on first read and cached. Because of that cache, GrasshopperDefault and the presets
    /// that start from Standard all derive from one shared instance.
    /// </summary>
    internal static Guise Standard
    {
      get
      {
        if (_defaultStandard == null)
        {
          // Null slots supply no part at all. The wire curve leaves its colour unset and the flaw
          // curve leaves its width unset. WithMeshEdges then attaches mesh edge settings 0, 1, 2,
          // 2.
          _defaultStandard = new Guise(new GuisePoint(WireColour, PointSizeStandard, PointSymbol),
                                       new GuisePlane(XColour, YColour, UnsetColour, WireStrokeStandard, EdgeStrokeStandard),
                                       new GuiseCurve(UnsetColour, WireStrokeStandard, Dashes.Solid),
                                       null,
                                       new GuiseCurve(EdgeColour, EdgeStrokeStandard, Dashes.Unset),
                                       null, null, null,
                                       new GuiseCurve(FlawColour, UnsetNumber, FlawDashes),
                                       new GuiseFacet(FacetColour, Glow, Stripe.Flat),
                                       null, null, null).WithMeshEdges(new GuiseMeshEdges(0, 1, 2, 2));
        }

        return _defaultStandard;
      }
    }

    /// <summary>
    /// Cached like Standard. It fills only the point, one curve and one facet slot, and leaves the
    /// point symbol, dash style and stripe unset.
    /// </summary>
    internal static Guise Selected
    {
      get
      {
        if (_defaultSelected == null)
        {
          _defaultSelected = new Guise(new GuisePoint(WireColourSelected, PointSizeSelected, Symbol.Unset),
                                       null,
                                       new GuiseCurve(UnsetColour, WireStrokeSelected, Dashes.Unset),
                                       null, null, null, null, null, null,
                                       new GuiseFacet(FacetColourSelected, GlowSelected, Stripe.Unset),
                                       null, null, null);
        }

        return _defaultSelected;
      }
    }

    /// <summary>
    /// NaN is never equal to itself, including to UnsetNumber, so every number check uses
    /// float.IsNaN instead of ==. The colour sentinel is compared by value, so any real colour with
    /// exactly these channels also counts as unset.
    /// </summary>
    internal static readonly float UnsetNumber = float.NaN;
    internal static readonly Color UnsetColour = Color.FromArgb(0xAD, 0, 0, 0xDE);

    /// <summary>
    /// Created once from Standard and Selected. It also serves as the fallback of UserDefault.
    /// </summary>
    public static Guises GrasshopperDefault => _default ?? (_default = new Guises(Standard, Selected));

    static Defaults()
    {
      // Every field of each empty part is its sentinel, so IsSet returns false for all of them.
      EmptyPoints = new GuisePoint(UnsetColour, UnsetNumber, Symbol.Unset);
      EmptyPlanes = new GuisePlane(UnsetColour, UnsetColour, UnsetColour, UnsetNumber, UnsetNumber);
      EmptyCurves = new GuiseCurve(UnsetColour, UnsetNumber, Dashes.Unset);
      EmptyFacets = new GuiseFacet(UnsetColour, UnsetNumber, Stripe.Unset);
      EmptyMeshEdges = new GuiseMeshEdges(UnsetNumber, UnsetNumber, UnsetNumber, UnsetNumber);
    }

    /// <summary>
    /// Rebuilt on every read. Starting from Standard, points become size 8 crosses and curves
    /// become width 3 solid lines, both in fixed colours.
    /// </summary>
    public static Guises GrasshopperOne
    {
      get
      {
        Guise standard = Standard.WithPoints(new GuisePoint(Color.FromArgb(150, 0, 0, 255), 8, Symbol.Cross))
                                 .WithCurves(new GuiseCurve(Color.FromArgb(150, 0, 0, 255), 3, Dashes.Solid));
        // NakedEdges is read after the point and curve overrides, so it is the naked edge curve
        // inherited from Standard, with its colour removed. A planar natural facet with glow 0 is
        // added.
        Guise standardOne = standard.WithNakedEdges(standard.NakedEdges.WithoutColour())
                                    .WithPlanarNatural(new GuiseFacet(Color.FromArgb(150, 0, 0, 100), 0, Stripe.Flat));

        // Selected is extended with size 9 crosses and its own planar natural facet.
        Guise selected = Selected.WithPoints(new GuisePoint(Color.FromArgb(0, 150, 0, 255), 9, Symbol.Cross))
                                 .WithPlanarNatural(new GuiseFacet(Color.FromArgb(0, 150, 0, 100), 0, Stripe.Flat));

        return new Guises(standardOne, selected);
      }
    }

    /// <summary>
    /// Built from scratch rather than from Standard: size 4 circles, width 1 short dashed curves,
    /// and facets lightened by half. The lightening uses the same Lighten call as
    /// AutoDiffuseColour.
    /// </summary>
    public static Guises GrasshopperMonet
    {
      get
      {
        Guise standardMonet = new Guise(new GuisePoint(WireColour, 4, Symbol.Circle),
                                        new GuisePlane(UnsetColour, UnsetColour, UnsetColour, 1f, 1f),
                                        new GuiseCurve(UnsetColour, 1, Dashes.Short),
                                        null, null, null, null, null, null,
                                        new GuiseFacet(FacetColour.Lighten(0.5f), Glow, Stripe.Unset),
                                        null, null, null);

        // Only the point colour and the facet are given. Point size and symbol stay unset.
        Guise selectedBlue = new Guise(new GuisePoint(WireColourSelected, UnsetNumber, Symbol.Unset),
                                       null,
                                       null, null, null, null, null, null, null,
                                       new GuiseFacet(FacetColourSelected.Lighten(0.5f), 50, Stripe.Unset),
                                       null, null, null);

        return new Guises(standardMonet, selectedBlue);
      }
    }

    /// <summary>
    /// Standard gains square points, red dashed naked and inner trims, a non-manifold curve with
    /// varying dashes and striped trimmed facets. Mesh edges 0, 1, 2, 3 replace Standard's 0, 1, 2,
    /// 2. Selected is reused unchanged.
    /// </summary>
    public static Guises GrasshopperMatisse
    {
      get
      {
        Guise standard = Standard;
        return new Guises(standard.WithPoints(standard.Points.WithSymbol(Symbol.Square))
                                  .WithNakedTrims(new GuiseCurve(OpenColor.Red9, WireStrokeStandard, Dashes.Medium))
                                  .WithInnerTrims(new GuiseCurve(OpenColor.Red9, WireStrokeStandard, Dashes.Short))
                                  .WithNonManifold(new GuiseCurve(OpenColor.Grape7, UnsetNumber, Dashes.Varying))
                                  .WithPlanarTrimmed(new GuiseFacet(OpenColor.Orange5, 40, Stripe.Thin))
                                  .WithCurvedTrimmed(new GuiseFacet(OpenColor.Orange7, 50, Stripe.Wide))
                                  .WithMeshEdges(new GuiseMeshEdges(0, 1, 2, 3)),
                          Selected);
      }
    }

    /// <summary>
    /// Only the curved natural and curved trimmed facets change, to cyan with thin and wide
    /// stripes.
    /// </summary>
    public static Guises GrasshopperBolyai
    {
      get
      {
        return new Guises(Standard.WithCurvedNatural(new GuiseFacet(OpenColor.Cyan7, 50, Stripe.Thin))
                                  .WithCurvedTrimmed(new GuiseFacet(OpenColor.Cyan4, 50, Stripe.Wide)),
                          Selected);
      }
    }

    /// <summary>
    /// The only preset here that fills all thirteen slots: one point, one plane, seven curves and
    /// four facets, with no nulls.
    /// </summary>
    public static Guises GrasshopperShannon
    {
      get
      {
        Guise standardShannon = new Guise(new GuisePoint(WireColour, PointSizeStandard, Symbol.Plus),
                                          new GuisePlane(XColour, YColour, UnsetColour, WireStrokeStandard, EdgeStrokeStandard),
                                          new GuiseCurve(WireColour, WireStrokeStandard, Dashes.Solid),
                                          new GuiseCurve(OpenColor.Gray8, WireStrokeStandard, Dashes.Long),
                                          new GuiseCurve(OpenColor.Blue6, UnsetNumber, Dashes.Solid),
                                          new GuiseCurve(OpenColor.Blue9, UnsetNumber, Dashes.Short),
                                          new GuiseCurve(OpenColor.Grape6, UnsetNumber, Dashes.Solid),
                                          new GuiseCurve(OpenColor.Grape9, UnsetNumber, Dashes.Medium),
                                          new GuiseCurve(OpenColor.Red8, UnsetNumber, Dashes.Varying),
                                          new GuiseFacet(OpenColor.Lime2, Glow, Stripe.Flat),
                                          new GuiseFacet(OpenColor.Lime4, UnsetNumber, Stripe.Wide),
                                          new GuiseFacet(OpenColor.Cyan2, UnsetNumber, Stripe.Flat),
                                          new GuiseFacet(OpenColor.Cyan6, UnsetNumber, Stripe.Thin));

        Guise selected = new Guise(new GuisePoint(WireColourSelected, UnsetNumber, Symbol.Unset),
                                   null,
                                   null, null, null, null, null, null, null,
                                   new GuiseFacet(OpenColor.Yellow4, UnsetNumber, Stripe.Unset),
                                   null, null, null);

        return new Guises(standardShannon, selected);
      }
    }

    /// <summary>
    /// Cold, Cool, Calm and Cozy follow one pattern. The standard guise sets a point, a plane, a
    /// width 1 solid curve and a facet. The selected guise leaves the point symbol, the plane's
    /// second width and the dash style unset.
    /// </summary>
    public static Guises GrasshopperCold
    {
      get
      {
        return new Guises(new Guise(new GuisePoint(OpenColor.Cyan5, 5, Symbol.Diamond), new GuisePlane(OpenColor.Teal5, OpenColor.Blue5, UnsetColour, 1, 1), new GuiseCurve(UnsetColour, 1, Dashes.Solid), null, null, null, null, null, null, new GuiseFacet(OpenColor.Cyan2, 50, Stripe.Unset), null, null, null),
                          new Guise(new GuisePoint(OpenColor.Cyan8, 6, Symbol.Unset), new GuisePlane(OpenColor.Teal8, OpenColor.Blue8, UnsetColour, WireStrokeStandard, UnsetNumber), new GuiseCurve(UnsetColour, 2, Dashes.Unset), null, null, null, null, null, null, new GuiseFacet(OpenColor.Cyan4, UnsetNumber, Stripe.Unset), null, null, null));
      }
    }

    public static Guises GrasshopperCool
    {
      get
      {
        return new Guises(new Guise(new GuisePoint(OpenColor.Indigo5, 5, Symbol.Square), new GuisePlane(OpenColor.Indigo5, OpenColor.Indigo5, UnsetColour, 1, 1), new GuiseCurve(UnsetColour, 1, Dashes.Solid), null, null, null, null, null, null, new GuiseFacet(OpenColor.Indigo2, 50, Stripe.Unset), null, null, null),
                          new Guise(new GuisePoint(OpenColor.Indigo8, 6, Symbol.Unset), new GuisePlane(OpenColor.Indigo8, OpenColor.Indigo8, UnsetColour, WireStrokeStandard, UnsetNumber), new GuiseCurve(UnsetColour, 2, Dashes.Unset), null, null, null, null, null, null, new GuiseFacet(OpenColor.Indigo4, UnsetNumber, Stripe.Unset), null, null, null));
      }
    }

    public static Guises GrasshopperCalm
    {
      get
      {
        return new Guises(new Guise(new GuisePoint(OpenColor.Lime8, 6, Symbol.Circle), new GuisePlane(UnsetColour, UnsetColour, UnsetColour, 1, 1), new GuiseCurve(UnsetColour, 1, Dashes.Solid), null, null, null, null, null, null, new GuiseFacet(OpenColor.Lime4, 30, Stripe.Unset), null, null, null),
                          new Guise(new GuisePoint(OpenColor.Green8, 8, Symbol.Unset), new GuisePlane(UnsetColour, UnsetColour, UnsetColour, WireStrokeStandard, UnsetNumber), new GuiseCurve(UnsetColour, 2, Dashes.Unset), null, null, null, null, null, null, new GuiseFacet(OpenColor.Green6, 38, Stripe.Unset), null, null, null));
      }
    }

    public static Guises GrasshopperCozy
    {
      get
      {
        return new Guises(new Guise(new GuisePoint(OpenColor.Orange6, 6, Symbol.Plus), new GuisePlane(UnsetColour, UnsetColour, UnsetColour, 1, 1), new GuiseCurve(UnsetColour, 1, Dashes.Solid), null, null, null, null, null, null, new GuiseFacet(OpenColor.Orange4, 25, Stripe.Unset), null, null, null),
                          new Guise(new GuisePoint(OpenColor.Pink7, 8, Symbol.Unset), new GuisePlane(UnsetColour, UnsetColour, UnsetColour, WireStrokeStandard, UnsetNumber), new GuiseCurve(UnsetColour, 3, Dashes.Unset), null, null, null, null, null, null, new GuiseFacet(OpenColor.Pink6, 40, Stripe.Unset), null, null, null));
      }
    }

    /// <summary>
    /// The path is built by plain concatenation, so it relies on SettingsFolder ending with a
    /// directory separator.
    /// </summary>
    private static string UserDefaultFile => Folders.SettingsFolder + "UserDisplayStyle.ghs";

    public static Guises UserDefault
    {
      get
      {
        // The settings file is read at most once per session. After that, only the setter changes
        // the cached value.
        if (!_userDefaultLoaded)
        {
          if (System.IO.File.Exists(UserDefaultFile))
          {
            // If the read yields null, the fallback on the return line still applies.
            _userDefault = IO.ReadStorableFromFile<Guises>(UserDefaultFile);
          }

          // Set even when no file exists, so the file system is not queried on every read.
          _userDefaultLoaded = true;
        }

        // If the file is missing or empty, _userDefault is null and GrasshopperDefault is
        // returned.
        return _userDefault ?? GrasshopperDefault;
      }
      set
      {
        // Assigning the instance already in use after loading does nothing: no disk write and no
        // redraw. Before the first load, even the same reference goes through.
        if (_userDefaultLoaded && ReferenceEquals(_userDefault, value))
        {
          return;
        }

        // In sandbox mode the file is left untouched, but the in-memory value below still changes.
        // Because the loaded flag is then set, that value lasts until it is reassigned.
        if (!Settings.SandBox)
        {
          if (value == null)
          {
            // Deleting the file means later sessions find nothing and fall back to
            // GrasshopperDefault. File.Delete does not throw when the file is already absent.
            System.IO.File.Delete(UserDefaultFile);
            _userDefault = null;
          }
          else
          {
            IO.WriteStorableToFile(value, UserDefaultFile);
          }
        }

        _userDefault = value;
        _userDefaultLoaded = true;
        // Triggers a redraw of the active Rhino document so the viewports pick up the new style.
        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
      }
    }

    /// <summary>
    /// Each IsSet overload is the exact negation of the matching IsUnset overload below. For
    /// example, IsSet(float.NaN) is false and IsSet(0f) is true.
    /// </summary>
    public static bool IsSet(float number) => !float.IsNaN(number);
    public static bool IsSet(Color colour) => colour != UnsetColour;
    public static bool IsSet(Symbol symbol) => symbol != Symbol.Unset;
    public static bool IsSet(Dashes dashes) => dashes != Dashes.Unset;
    public static bool IsSet(Stripe style) => style != Stripe.Unset;

    public static bool IsUnset(float number) => float.IsNaN(number);
    public static bool IsUnset(Color colour) => colour == UnsetColour;
    public static bool IsUnset(Symbol symbol) => symbol == Symbol.Unset;
    public static bool IsUnset(Dashes dashes) => dashes == Dashes.Unset;
    public static bool IsUnset(Stripe style) => style == Stripe.Unset;

    /// <summary>
    /// The default composite format has no decimals and a px suffix. Under standard .NET
    /// formatting, a value of 5 reads as "5px".
    /// </summary>
    internal static IIcon NumberIcon(float value, string format = null)
    {
      if (format == null)
      {
        format = "{0:0}px";
      }

      return new ValueIcon(format, value, null);
    }

    /// <summary>
    /// The cast unboxes the stored state, so it requires the "Value" state to hold a float, as
    /// SetNumber stores.
    /// </summary>
    internal static float GetNumber(PushButton button) => (float)button.Icon.FindState("Value").Value;

    internal static void SetNumber(PushButton button, float number)
    {
      button.Icon.SetState(number, "Value");
    }

    /// <summary>
    /// An unset (NaN) number leaves the button's current value in place instead of overwriting it.
    /// </summary>
    internal static void Reinstate(PushButton button, float number)
    {
      if (IsSet(number))
      {
        SetNumber(button, number);
      }
    }

    /// <summary>
    /// An unset colour leaves the button's OnColour unchanged.
    /// </summary>
    internal static void Reinstate(PushButton button, Color colour)
    {
      if (IsSet(colour))
      {
        button.OnColour = colour;
      }
    }

    /// <summary>
    /// Replaces only unset values. For example, NaN with fallback 2 becomes 2, while 3 stays 3.
    /// </summary>
    internal static void Resolve(ref float value, float fallback)
    {
      if (float.IsNaN(value))
      {
        value = fallback;
      }
    }

    /// <summary>
    /// Uses the same sentinel equality as IsUnset(Color).
    /// </summary>
    internal static void Resolve(ref Color value, Color fallback)
    {
      if (value == UnsetColour)
      {
        value = fallback;
      }
    }

    internal static void Resolve(ref Symbol value, Symbol fallback)
    {
      if (value == Symbol.Unset)
      {
        value = fallback;
      }
    }

    internal static void Resolve(ref Dashes value, Dashes fallback)
    {
      if (value == Dashes.Unset)
      {
        value = fallback;
      }
    }

    internal static void Resolve(ref Stripe value, Stripe fallback)
    {
      if (value == Stripe.Unset)
      {
        value = fallback;
      }
    }

    /// <summary>
    /// Lightens the given colour by 0.35. For example, this applied to FacetColour gives the
    /// derived diffuse shade.
    /// </summary>
    public static Color AutoDiffuseColour(Color colour)
    {
      colour = colour.Lighten(0.35f);
      return colour;
    }
  }
}
