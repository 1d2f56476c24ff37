/*
 * Holds a fixed palette of opaque RGB colours and the helpers that choose among them: ten shades,
 * numbered 0 to 9 and running from light to dark in the values given, for each of thirteen
 * families (Gray and twelve hues), plus a Flat series derived from the grays. Create is the single
 * lookup from a family and a shade index to a colour. Approximate, MatchFamily and PickShade all
 * go through Create, so only shades 0 to 9 of the enumerated families ever take part in their
 * searches. Every colour is a static property that builds a new value on each read, so nothing is
 * cached, no state is shared and no call order matters. The darker extra shades RedX, PinkX,
 * YellowX, YellowY and OrangeX can be reached only through their own properties.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// Provides a range of colours (and assisting methods)
  /// based on the Open Color Standard.
  /// </summary>
  public static class OpenColor
  {
    /// <summary>
    /// Colour families with 10 shades.
    /// </summary>
    public enum Family
    {
      /// <summary>
      /// Flat colors. Desaturated versions of the 'Gray' series colours.
      /// </summary>
      Flat = -1,

      /// <summary>
      /// Gray takes the value 0 because Flat is pinned to -1 and each later member counts up by
      /// one, so Red is 1 and Orange is 12. Any code that stores or casts these numbers depends on
      /// this order, so reordering or inserting members changes what those stored numbers mean.
      /// </summary>
      Gray,
      Red,
      Pink,
      Grape,
      Violet,
      Indigo,
      Blue,
      Cyan,
      Teal,
      Green,
      Lime,
      Yellow,
      /// <summary>
      /// Orange is the last member, at 12. An integer cast to Family above 12 or below -1 is not a
      /// named family, and Create answers it with the Gray shade of the same index.
      /// </summary>
      Orange
    }

    /// <summary>
    /// Gets the colour for a given family and index.
    /// </summary>
    public static Color Create(Family family, int index)
    {
      // index.Clip(0, 9) runs before the dispatch, but the inner switches still give an answer for
      // any index. In each hue family, an index with no case falls to default and gives shade 9.
      // Gray and Flat put default on shade 0 instead, so there an index with no case gives the
      // lightest shade.
      index = index.Clip(0, 9);

      // All fourteen named Family values have a case below, listed in an order unrelated to the
      // enum. Case order does not affect which branch runs, so new families can be added anywhere
      // in this switch as long as each gets a case.
      switch (family)
      {
        // Only Pink0 to Pink9 can be returned from here. PinkX, which is darker than Pink9, is
        // never produced for any index, and the same holds for the other families that have X or Y
        // extras.
        case Family.Pink:
          // Indexes 0 to 8 map one to one onto the numbered properties, and 9 arrives through
          // default. Every hue family below uses this same layout, so adding a shade would mean
          // editing each inner switch.
          switch (index)
          {
            case 0:
              return Pink0;

            case 1:
              return Pink1;

            case 2:
              return Pink2;

            case 3:
              return Pink3;

            case 4:
              return Pink4;

            case 5:
              return Pink5;

            case 6:
              return Pink6;

            case 7:
              return Pink7;

            case 8:
              return Pink8;

            default:
              return Pink9;
          }

        case Family.Grape:
          switch (index)
          {
            case 0:
              return Grape0;

            case 1:
              return Grape1;

            case 2:
              return Grape2;

            case 3:
              return Grape3;

            case 4:
              return Grape4;

            case 5:
              return Grape5;

            case 6:
              return Grape6;

            case 7:
              return Grape7;

            case 8:
              return Grape8;

            default:
              return Grape9;
          }

        case Family.Violet:
          switch (index)
          {
            case 0:
              return Violet0;

            case 1:
              return Violet1;

            case 2:
              return Violet2;

            case 3:
              return Violet3;

            case 4:
              return Violet4;

            case 5:
              return Violet5;

            case 6:
              return Violet6;

            case 7:
              return Violet7;

            case 8:
              return Violet8;

            default:
              return Violet9;
          }

        case Family.Indigo:
          switch (index)
          {
            case 0:
              return Indigo0;

            case 1:
              return Indigo1;

            case 2:
              return Indigo2;

            case 3:
              return Indigo3;

            case 4:
              return Indigo4;

            case 5:
              return Indigo5;

            case 6:
              return Indigo6;

            case 7:
              return Indigo7;

            case 8:
              return Indigo8;

            default:
              return Indigo9;
          }

        case Family.Blue:
          switch (index)
          {
            case 0:
              return Blue0;

            case 1:
              return Blue1;

            case 2:
              return Blue2;

            case 3:
              return Blue3;

            case 4:
              return Blue4;

            case 5:
              return Blue5;

            case 6:
              return Blue6;

            case 7:
              return Blue7;

            case 8:
              return Blue8;

            default:
              return Blue9;
          }

        case Family.Cyan:
          switch (index)
          {
            case 0:
              return Cyan0;

            case 1:
              return Cyan1;

            case 2:
              return Cyan2;

            case 3:
              return Cyan3;

            case 4:
              return Cyan4;

            case 5:
              return Cyan5;

            case 6:
              return Cyan6;

            case 7:
              return Cyan7;

            case 8:
              return Cyan8;

            default:
              return Cyan9;
          }

        case Family.Teal:
          switch (index)
          {
            case 0:
              return Teal0;

            case 1:
              return Teal1;

            case 2:
              return Teal2;

            case 3:
              return Teal3;

            case 4:
              return Teal4;

            case 5:
              return Teal5;

            case 6:
              return Teal6;

            case 7:
              return Teal7;

            case 8:
              return Teal8;

            default:
              return Teal9;
          }

        case Family.Green:
          switch (index)
          {
            case 0:
              return Green0;

            case 1:
              return Green1;

            case 2:
              return Green2;

            case 3:
              return Green3;

            case 4:
              return Green4;

            case 5:
              return Green5;

            case 6:
              return Green6;

            case 7:
              return Green7;

            case 8:
              return Green8;

            default:
              return Green9;
          }

        case Family.Lime:
          switch (index)
          {
            case 0:
              return Lime0;

            case 1:
              return Lime1;

            case 2:
              return Lime2;

            case 3:
              return Lime3;

            case 4:
              return Lime4;

            case 5:
              return Lime5;

            case 6:
              return Lime6;

            case 7:
              return Lime7;

            case 8:
              return Lime8;

            default:
              return Lime9;
          }

        // Yellow has two extra shades, YellowX and YellowY, but this switch stops at Yellow9. The
        // index range 0 to 9 leaves no number for them.
        case Family.Yellow:
          switch (index)
          {
            case 0:
              return Yellow0;

            case 1:
              return Yellow1;

            case 2:
              return Yellow2;

            case 3:
              return Yellow3;

            case 4:
              return Yellow4;

            case 5:
              return Yellow5;

            case 6:
              return Yellow6;

            case 7:
              return Yellow7;

            case 8:
              return Yellow8;

            default:
              return Yellow9;
          }

        // Orange likewise stops at Orange9 here, and OrangeX is not reachable through Create.
        case Family.Orange:
          switch (index)
          {
            case 0:
              return Orange0;

            case 1:
              return Orange1;

            case 2:
              return Orange2;

            case 3:
              return Orange3;

            case 4:
              return Orange4;

            case 5:
              return Orange5;

            case 6:
              return Orange6;

            case 7:
              return Orange7;

            case 8:
              return Orange8;

            default:
              return Orange9;
          }

        // Red is handled after Orange even though it is the first hue in the enum. Only Red0 to
        // Red9 come back, never RedX.
        case Family.Red:
          switch (index)
          {
            case 0:
              return Red0;

            case 1:
              return Red1;

            case 2:
              return Red2;

            case 3:
              return Red3;

            case 4:
              return Red4;

            case 5:
              return Red5;

            case 6:
              return Red6;

            case 7:
              return Red7;

            case 8:
              return Red8;

            default:
              return Red9;
          }

        // Here default comes first and stands for shade 0, while 9 is an explicit case. For
        // example, Create(Family.Gray, 0) matches no numbered case and returns Gray0, and so would
        // any other index with no case, which differs from the hue families, where default means
        // shade 9.
        case Family.Gray:
          switch (index)
          {
            default:
              return Gray0;

            case 1:
              return Gray1;

            case 2:
              return Gray2;

            case 3:
              return Gray3;

            case 4:
              return Gray4;

            case 5:
              return Gray5;

            case 6:
              return Gray6;

            case 7:
              return Gray7;

            case 8:
              return Gray8;

            case 9:
              return Gray9;
          }

        // This switch has the same layout as Gray. Each Flat property builds its Gray counterpart
        // and then desaturates it, so this branch does that work again on every call.
        case Family.Flat:
          switch (index)
          {
            default:
              return Flat0;

            case 1:
              return Flat1;

            case 2:
              return Flat2;

            case 3:
              return Flat3;

            case 4:
              return Flat4;

            case 5:
              return Flat5;

            case 6:
              return Flat6;

            case 7:
              return Flat7;

            case 8:
              return Flat8;

            case 9:
              return Flat9;
          }

        // This is reached only for a Family value outside the fourteen named members, such as
        // (Family)20. The recursive call passes Gray, which has its own case, so it ends after one
        // extra step, using the index already clipped above.
        default:
          return Create(Family.Gray, index);
      }
    }

    /// <summary>
    /// Approximates a colour within a family, attempting to match
    /// the luminance whilst remaining within the colour family.
    /// e.g. <see cref="Approximate(Family, Color)"/> will
    /// always give a red output from <see cref="Family.Red"/>,
    /// but it will match <paramref name="luminanceTarget"/> as closely as possible.
    /// </summary>
    public static Color Approximate(Family family, Color luminanceTarget)
    {
      // Only luminance is compared, so the hue of luminanceTarget is ignored. A red and a blue of
      // equal luminance give the same shade. The target's luminance is computed once here, and
      // each candidate's inside the loop, making ten Create calls and eleven GetLuminance calls in
      // all.
      var targetLum = luminanceTarget.GetLuminance();

      // found starts as default(Color) and smallestLumDiff as positive infinity, so the first
      // shade with a finite difference always replaces both. default(Color) is returned only if no
      // comparison ever succeeds, for example when the luminance values are NaN.
      var found = default(Color);
      var smallestLumDiff = float.PositiveInfinity;

      // Only the ten shades of the requested family are scanned. The result is therefore one of
      // them, or one of Gray's ten shades for an unnamed Family value, since Create maps those to
      // Gray.
      for (var i = 0; i <= 9; i++)
      {
        var col = Create(family, i);
        var lumDiff = Math.Abs(col.GetLuminance() - targetLum);
        // Strict less-than keeps the lower shade index on a tie. If shades 3 and 4 were equally
        // far from the target luminance, shade 3 would be returned.
        if (lumDiff < smallestLumDiff)
        {
          smallestLumDiff = lumDiff;
          found = col;
        }
      }

      // No tolerance applies: the nearest shade is returned even when every shade of the family is
      // far from the target luminance.
      return found;
    }

    /// <summary>
    /// Finds the closest match of <paramref name="target"/> in the
    /// collection of known colors in <see cref="OpenColor"/>.
    /// </summary>
    public static Family MatchFamily(Color target)
    {
      // This calls the two-argument overload and discards the shade index, so both versions always
      // agree on the family they return.
      return MatchFamily(target, out _);
    }

    /// <summary>
    /// Finds the closest match of <paramref name="target"/> in the
    /// collection of known colors in <see cref="OpenColor"/>.
    /// </summary>
    public static Family MatchFamily(Color target, out int shade)
    {
      // Flat and shade 5 are placeholders. The first candidate's finite distance is always smaller
      // than infinity, so both are overwritten on the first pass unless the distances are NaN, in
      // which case these starting values are what the caller receives.
      var bestFamily = Family.Flat;
      shade = 5;
      var smallestDistanceSoFar = float.PositiveInfinity;

      // Enum.GetValues yields every named Family, Flat included, so fourteen families of ten
      // shades give 140 candidates. Gray and Flat both compete, so a near-neutral target can
      // resolve to either one. The X and Y extras are never candidates because Create cannot
      // return them.
      foreach (var family in (Family[])Enum.GetValues(typeof(Family)))
      {
        for (var i = 0; i <= 9; i++)
        {
          var knownColor = Create(family, i);

          // We can use a distance metric for the similarity
          // of two colours. We don't need to take the sqrt, as smaller
          // distance^2 will give us the same relative matching as
          // smaller distance.
          var dr = knownColor.R - target.R;
          var dg = knownColor.G - target.G;
          var db = knownColor.B - target.B;

          // This is the squared Euclidean distance between the two colours in RGB. For example, a
          // target equal to Blue5 scores 0 against Blue5 itself, so Blue is returned with shade 5
          // unless a candidate enumerated earlier has exactly the same channels.
          var distance = (dr * dr) + (dg * dg) + (db * db);

          // Equal distances do not replace the current best, so on a tie the candidate enumerated
          // first is kept.
          if (distance < smallestDistanceSoFar)
          {
            smallestDistanceSoFar = distance;
            bestFamily = family;
            shade = i;
          }
        }
      }

      // The family returned and the shade written to the out parameter are always updated together
      // in the same branch, so they describe one palette entry.
      return bestFamily;
    }

    /// <summary>
    /// Returns a shade of <paramref name="family"/> on top of <paramref name="background"/>
    /// depending on the brightness of <paramref name="background"/>.
    /// </summary>
    public static Color PickShade(Family family, Color background)
    {
      // A single luminance reading of the background is the only input that decides which of two
      // fixed shades is returned.
      var bgLum = background.GetLuminance();
      // A luminance above 0.5 selects shade 8, near the dark end of each family in the values
      // given, and anything else, including exactly 0.5, selects shade 2, near the light end. No
      // other shade can come out of this method.
      var thresh = bgLum > 0.5f ? 8 : 2;
      // The family passes through Create unchanged, so an unnamed Family value yields Gray8 or
      // Gray2.
      return Create(family, thresh);
    }

    /// <summary>
    /// UiName and UiInfo attach the name and text given here to the property, and every colour
    /// property below follows the same pattern.
    /// </summary>
    [UiName("Flat 0")]
    [UiInfo("Desaturated version of Grey0.")]
    public static Color Flat0
    {
      get
      {
        // Each Flat shade is its Gray counterpart passed through SetSaturation with 0, computed
        // fresh on each read. The Gray values have slightly unequal channels (Gray0 is 0xf8, 0xf9,
        // 0xfa), and the Flat value is whatever SetSaturation makes of them.
        return Gray0.SetSaturation(0f);
      }
    }

    [UiName("Flat 1")]
    [UiInfo("Desaturated version of Grey1.")]
    public static Color Flat1
    {
      get
      {
        return Gray1.SetSaturation(0f);
      }
    }

    [UiName("Flat 2")]
    [UiInfo("Desaturated version of Grey2.")]
    public static Color Flat2
    {
      get
      {
        return Gray2.SetSaturation(0f);
      }
    }

    [UiName("Flat 3")]
    [UiInfo("Desaturated version of Grey3.")]
    public static Color Flat3
    {
      get
      {
        return Gray3.SetSaturation(0f);
      }
    }

    [UiName("Flat 4")]
    [UiInfo("Desaturated version of Grey4.")]
    public static Color Flat4
    {
      get
      {
        return Gray4.SetSaturation(0f);
      }
    }

    [UiName("Flat 5")]
    [UiInfo("Desaturated version of Grey5.")]
    public static Color Flat5
    {
      get
      {
        return Gray5.SetSaturation(0f);
      }
    }

    [UiName("Flat 6")]
    [UiInfo("Desaturated version of Grey6.")]
    public static Color Flat6
    {
      get
      {
        return Gray6.SetSaturation(0f);
      }
    }

    [UiName("Flat 7")]
    [UiInfo("Desaturated version of Grey7.")]
    public static Color Flat7
    {
      get
      {
        return Gray7.SetSaturation(0f);
      }
    }

    [UiName("Flat 8")]
    [UiInfo("Desaturated version of Grey8.")]
    public static Color Flat8
    {
      get
      {
        return Gray8.SetSaturation(0f);
      }
    }

    [UiName("Flat 9")]
    [UiInfo("Desaturated version of Grey9.")]
    public static Color Flat9
    {
      get
      {
        // Create(Family.Flat, 9) reaches this property through its explicit case 9, not through
        // default.
        return Gray9.SetSaturation(0f);
      }
    }

    [UiName("Gray 0")]
    [UiInfo("The lightest grey in the open-color standard. Recommended for bright backgrounds.")]
    public static Color Gray0
    {
      get
      {
        // The three arguments to Color.FromArgb are red, green and blue in that order, written in
        // hex. The grays keep blue slightly highest at every shade, for example 0xf8, 0xf9, 0xfa
        // here.
        return Color.FromArgb(0xf8, 0xf9, 0xfa);
      }
    }

    [UiName("Gray 1")]
    [UiInfo("The second lightest grey in the open-color standard. Recommended for bright backgrounds.")]
    public static Color Gray1
    {
      get
      {
        return Color.FromArgb(0xf1, 0xf3, 0xf5);
      }
    }

    [UiName("Gray 2")]
    [UiInfo("The third lightest grey in the open-color standard. Recommended for disabled elements.")]
    public static Color Gray2
    {
      get
      {
        return Color.FromArgb(0xe9, 0xec, 0xef);
      }
    }

    [UiName("Gray 3")]
    [UiInfo("The fourth lightest grey in the open-color standard. Recommended for layout elements.")]
    public static Color Gray3
    {
      get
      {
        return Color.FromArgb(0xde, 0xe2, 0xe6);
      }
    }

    [UiName("Gray 4")]
    [UiInfo("Mid-range grey in the open-color standard. Recommended for layout elements.")]
    public static Color Gray4
    {
      get
      {
        return Color.FromArgb(0xce, 0xd4, 0xda);
      }
    }

    [UiName("Gray 5")]
    [UiInfo("Mid-range grey in the open-color standard. Recommended for de-emphasised body text.")]
    public static Color Gray5
    {
      get
      {
        return Color.FromArgb(0xad, 0xb5, 0xbd);
      }
    }

    [UiName("Gray 6")]
    [UiInfo("Mid-range grey in the open-color standard. Recommended for de-emphasised body text.")]
    public static Color Gray6
    {
      get
      {
        return Color.FromArgb(0x86, 0x8e, 0x96);
      }
    }

    [UiName("Gray 7")]
    [UiInfo("The third darkest grey in the open-color standard. Recommended for normal body text.")]
    public static Color Gray7
    {
      get
      {
        return Color.FromArgb(0x49, 0x50, 0x57);
      }
    }

    [UiName("Gray 8")]
    [UiInfo("The second darkest grey in the open-color standard. Recommended for normal body text.")]
    public static Color Gray8
    {
      get
      {
        return Color.FromArgb(0x34, 0x3a, 0x40);
      }
    }

    [UiName("Gray 9")]
    [UiInfo("The darkest grey in the open-color standard. Not quite as dark as full black.")]
    public static Color Gray9
    {
      get
      {
        // Gray9 (0x21, 0x25, 0x29) is the darkest gray. Create reaches it only through the
        // explicit case 9, since default in the Gray switch means shade 0.
        return Color.FromArgb(0x21, 0x25, 0x29);
      }
    }

    [UiName("Red 0")]
    [UiInfo("The lightest red in the open-color standard.")]
    public static Color Red0
    {
      get
      {
        // In the Red family the red channel stays at 0xff from shade 0 to shade 5, while green and
        // blue fall together from 0xf5 to 0x6b. From shade 6 all three channels fall, reaching
        // 0xc9, 0x2a, 0x2a at shade 9.
        return Color.FromArgb(0xff, 0xf5, 0xf5);
      }
    }

    [UiName("Red 1")]
    [UiInfo("The second lightest red in the open-color standard.")]
    public static Color Red1
    {
      get
      {
        return Color.FromArgb(0xff, 0xe3, 0xe3);
      }
    }

    [UiName("Red 2")]
    [UiInfo("The third lightest red in the open-color standard.")]
    public static Color Red2
    {
      get
      {
        return Color.FromArgb(0xff, 0xc9, 0xc9);
      }
    }

    [UiName("Red 3")]
    [UiInfo("The fourth lightest red in the open-color standard.")]
    public static Color Red3
    {
      get
      {
        return Color.FromArgb(0xff, 0xa8, 0xa8);
      }
    }

    [UiName("Red 4")]
    [UiInfo("Mid-range red in the open-color standard.")]
    public static Color Red4
    {
      get
      {
        return Color.FromArgb(0xff, 0x87, 0x87);
      }
    }

    [UiName("Red 5")]
    [UiInfo("Mid-range red in the open-color standard.")]
    public static Color Red5
    {
      get
      {
        return Color.FromArgb(0xff, 0x6b, 0x6b);
      }
    }

    [UiName("Red 6")]
    [UiInfo("The fourth darkest red in the open-color standard.")]
    public static Color Red6
    {
      get
      {
        return Color.FromArgb(0xfa, 0x52, 0x52);
      }
    }

    [UiName("Red 7")]
    [UiInfo("The third darkest red in the open-color standard.")]
    public static Color Red7
    {
      get
      {
        return Color.FromArgb(0xf0, 0x3e, 0x3e);
      }
    }

    [UiName("Red 8")]
    [UiInfo("The second darkest red in the open-color standard.")]
    public static Color Red8
    {
      get
      {
        return Color.FromArgb(0xe0, 0x31, 0x31);
      }
    }

    [UiName("Red 9")]
    [UiInfo("The darkest red in the open-color standard.")]
    public static Color Red9
    {
      get
      {
        return Color.FromArgb(0xc9, 0x2a, 0x2a);
      }
    }

    [UiName("Red X")]
    [UiInfo("A non-standard addition to the open-color palette to provide a shade of red darker than 'Red 9'.")]
    public static Color RedX
    {
      get
      {
        // RedX (0xa5, 0x23, 0x23) continues darker than Red9 but has no index in 0 to 9. Create,
        // Approximate, MatchFamily and PickShade therefore never return it; it is reached only
        // through this property.
        return Color.FromArgb(0xa5, 0x23, 0x23);
      }
    }

    [UiName("Pink 0")]
    [UiInfo("The lightest pink in the open-color standard.")]
    public static Color Pink0
    {
      get
      {
        // Pink keeps red as its largest channel at every shade, from 0xff at shade 0 down to 0xa6
        // at shade 9, with green always the smallest.
        return Color.FromArgb(0xff, 0xf0, 0xf6);
      }
    }

    [UiName("Pink 1")]
    [UiInfo("The second lightest pink in the open-color standard.")]
    public static Color Pink1
    {
      get
      {
        return Color.FromArgb(0xff, 0xde, 0xeb);
      }
    }

    [UiName("Pink 2")]
    [UiInfo("The third lightest pink in the open-color standard.")]
    public static Color Pink2
    {
      get
      {
        return Color.FromArgb(0xfc, 0xc2, 0xd7);
      }
    }

    [UiName("Pink 3")]
    [UiInfo("The fourth lightest pink in the open-color standard.")]
    public static Color Pink3
    {
      get
      {
        return Color.FromArgb(0xfa, 0xa2, 0xc1);
      }
    }

    [UiName("Pink 4")]
    [UiInfo("Mid-range pink in the open-color standard.")]
    public static Color Pink4
    {
      get
      {
        return Color.FromArgb(0xf7, 0x83, 0xac);
      }
    }

    [UiName("Pink 5")]
    [UiInfo("Mid-range pink in the open-color standard.")]
    public static Color Pink5
    {
      get
      {
        return Color.FromArgb(0xf0, 0x65, 0x95);
      }
    }

    [UiName("Pink 6")]
    [UiInfo("The fourth darkest pink in the open-color standard.")]
    public static Color Pink6
    {
      get
      {
        return Color.FromArgb(0xe6, 0x49, 0x80);
      }
    }

    [UiName("Pink 7")]
    [UiInfo("The third darkest pink in the open-color standard.")]
    public static Color Pink7
    {
      get
      {
        return Color.FromArgb(0xd6, 0x33, 0x6c);
      }
    }

    [UiName("Pink 8")]
    [UiInfo("The second darkest pink in the open-color standard.")]
    public static Color Pink8
    {
      get
      {
        return Color.FromArgb(0xc2, 0x25, 0x5c);
      }
    }

    [UiName("Pink 9")]
    [UiInfo("The darkest pink in the open-color standard.")]
    public static Color Pink9
    {
      get
      {
        return Color.FromArgb(0xa6, 0x1e, 0x4d);
      }
    }

    [UiName("Pink X")]
    [UiInfo("A non-standard addition to the open-color palette to provide a shade of pink darker than 'Pink 9'.")]
    public static Color PinkX
    {
      get
      {
        // Like RedX, PinkX (0x88, 0x18, 0x3f) lies beyond Pink9 and can be reached only through
        // this property.
        return Color.FromArgb(0x88, 0x18, 0x3f);
      }
    }

    [UiName("Grape 0")]
    [UiInfo("The lightest grape in the open-color standard.")]
    public static Color Grape0
    {
      get
      {
        // Grape keeps blue as its largest channel at every shade, from 0xfc at shade 0 to 0x9c at
        // shade 9, and red stays close behind it.
        return Color.FromArgb(0xf8, 0xf0, 0xfc);
      }
    }

    [UiName("Grape 1")]
    [UiInfo("The second lightest grape in the open-color standard.")]
    public static Color Grape1
    {
      get
      {
        return Color.FromArgb(0xf3, 0xd9, 0xfa);
      }
    }

    [UiName("Grape 2")]
    [UiInfo("The third lightest grape in the open-color standard.")]
    public static Color Grape2
    {
      get
      {
        return Color.FromArgb(0xee, 0xbe, 0xfa);
      }
    }

    [UiName("Grape 3")]
    [UiInfo("The fourth lightest grape in the open-color standard.")]
    public static Color Grape3
    {
      get
      {
        return Color.FromArgb(0xe5, 0x99, 0xf7);
      }
    }

    [UiName("Grape 4")]
    [UiInfo("Mid-range grape in the open-color standard.")]
    public static Color Grape4
    {
      get
      {
        return Color.FromArgb(0xda, 0x77, 0xf2);
      }
    }

    [UiName("Grape 5")]
    [UiInfo("Mid-range grape in the open-color standard.")]
    public static Color Grape5
    {
      get
      {
        return Color.FromArgb(0xcc, 0x5d, 0xe8);
      }
    }

    [UiName("Grape 6")]
    [UiInfo("The fourth darkest grape in the open-color standard.")]
    public static Color Grape6
    {
      get
      {
        return Color.FromArgb(0xbe, 0x4b, 0xdb);
      }
    }

    [UiName("Grape 7")]
    [UiInfo("The third darkest grape in the open-color standard.")]
    public static Color Grape7
    {
      get
      {
        return Color.FromArgb(0xae, 0x3e, 0xc9);
      }
    }

    [UiName("Grape 8")]
    [UiInfo("The second darkest grape in the open-color standard.")]
    public static Color Grape8
    {
      get
      {
        return Color.FromArgb(0x9c, 0x36, 0xb5);
      }
    }

    [UiName("Grape 9")]
    [UiInfo("The darkest grape in the open-color standard.")]
    public static Color Grape9
    {
      get
      {
        return Color.FromArgb(0x86, 0x2e, 0x9c);
      }
    }

    [UiName("Violet 0")]
    [UiInfo("The lightest violet in the open-color standard.")]
    public static Color Violet0
    {
      get
      {
        // Violet and Indigo both hold blue at 0xff for shades 0 to 2. Near-white bluish targets in
        // MatchFamily are therefore told apart between them mainly by the red and green channels.
        return Color.FromArgb(0xf3, 0xf0, 0xff);
      }
    }

    [UiName("Violet 1")]
    [UiInfo("The second lightest violet in the open-color standard.")]
    public static Color Violet1
    {
      get
      {
        return Color.FromArgb(0xe5, 0xdb, 0xff);
      }
    }

    [UiName("Violet 2")]
    [UiInfo("The third lightest violet in the open-color standard.")]
    public static Color Violet2
    {
      get
      {
        return Color.FromArgb(0xd0, 0xbf, 0xff);
      }
    }

    [UiName("Violet 3")]
    [UiInfo("The fourth lightest violet in the open-color standard.")]
    public static Color Violet3
    {
      get
      {
        // 0xfC is the same value as 0xfc; the mixed case in the hex literal makes no difference.
        return Color.FromArgb(0xb1, 0x97, 0xfC);
      }
    }

    [UiName("Violet 4")]
    [UiInfo("Mid-range violet in the open-color standard.")]
    public static Color Violet4
    {
      get
      {
        return Color.FromArgb(0x97, 0x75, 0xfa);
      }
    }

    [UiName("Violet 5")]
    [UiInfo("Mid-range violet in the open-color standard.")]
    public static Color Violet5
    {
      get
      {
        return Color.FromArgb(0x84, 0x5e, 0xf7);
      }
    }

    [UiName("Violet 6")]
    [UiInfo("The fourth darkest violet in the open-color standard.")]
    public static Color Violet6
    {
      get
      {
        return Color.FromArgb(0x79, 0x50, 0xf2);
      }
    }

    [UiName("Violet 7")]
    [UiInfo("The third darkest violet in the open-color standard.")]
    public static Color Violet7
    {
      get
      {
        return Color.FromArgb(0x70, 0x48, 0xe8);
      }
    }

    [UiName("Violet 8")]
    [UiInfo("The second darkest violet in the open-color standard.")]
    public static Color Violet8
    {
      get
      {
        return Color.FromArgb(0x67, 0x41, 0xd9);
      }
    }

    [UiName("Violet 9")]
    [UiInfo("The darkest violet in the open-color standard.")]
    public static Color Violet9
    {
      get
      {
        return Color.FromArgb(0x5f, 0x3d, 0xc4);
      }
    }

    [UiName("Indigo 0")]
    [UiInfo("The lightest indigo in the open-color standard.")]
    public static Color Indigo0
    {
      get
      {
        // Indigo keeps blue at 0xff through shade 3 and then lowers it only to 0xc7 by shade 9,
        // while red drops from 0xed to 0x36.
        return Color.FromArgb(0xed, 0xf2, 0xff);
      }
    }

    [UiName("Indigo 1")]
    [UiInfo("The second lightest indigo in the open-color standard.")]
    public static Color Indigo1
    {
      get
      {
        return Color.FromArgb(0xdb, 0xe4, 0xff);
      }
    }

    [UiName("Indigo 2")]
    [UiInfo("The third lightest indigo in the open-color standard.")]
    public static Color Indigo2
    {
      get
      {
        return Color.FromArgb(0xba, 0xc8, 0xff);
      }
    }

    [UiName("Indigo 3")]
    [UiInfo("The fourth lightest indigo in the open-color standard.")]
    public static Color Indigo3
    {
      get
      {
        return Color.FromArgb(0x91, 0xa7, 0xff);
      }
    }

    [UiName("Indigo 4")]
    [UiInfo("Mid-range indigo in the open-color standard.")]
    public static Color Indigo4
    {
      get
      {
        return Color.FromArgb(0x74, 0x8f, 0xfC);
      }
    }

    [UiName("Indigo 5")]
    [UiInfo("Mid-range indigo in the open-color standard.")]
    public static Color Indigo5
    {
      get
      {
        return Color.FromArgb(0x5c, 0x7c, 0xfa);
      }
    }

    [UiName("Indigo 6")]
    [UiInfo("The fourth darkest indigo in the open-color standard.")]
    public static Color Indigo6
    {
      get
      {
        return Color.FromArgb(0x4c, 0x6e, 0xf5);
      }
    }

    [UiName("Indigo 7")]
    [UiInfo("The third darkest indigo in the open-color standard.")]
    public static Color Indigo7
    {
      get
      {
        return Color.FromArgb(0x42, 0x63, 0xeb);
      }
    }

    [UiName("Indigo 8")]
    [UiInfo("The second darkest indigo in the open-color standard.")]
    public static Color Indigo8
    {
      get
      {
        return Color.FromArgb(0x3b, 0x5b, 0xdb);
      }
    }

    [UiName("Indigo 9")]
    [UiInfo("The darkest indigo in the open-color standard.")]
    public static Color Indigo9
    {
      get
      {
        return Color.FromArgb(0x36, 0x4f, 0xc7);
      }
    }

    [UiName("Blue 0")]
    [UiInfo("The lightest blue in the open-color standard.")]
    public static Color Blue0
    {
      get
      {
        // Blue holds its blue channel at 0xff for shades 0 to 2 and lowers it to 0xab by shade 9,
        // while red falls much faster, from 0xe7 to 0x18.
        return Color.FromArgb(0xe7, 0xf5, 0xff);
      }
    }

    [UiName("Blue 1")]
    [UiInfo("The second lightest blue in the open-color standard.")]
    public static Color Blue1
    {
      get
      {
        return Color.FromArgb(0xd0, 0xeb, 0xff);
      }
    }

    [UiName("Blue 2")]
    [UiInfo("The third lightest blue in the open-color standard.")]
    public static Color Blue2
    {
      get
      {
        return Color.FromArgb(0xa5, 0xd8, 0xff);
      }
    }

    [UiName("Blue 3")]
    [UiInfo("The fourth lightest blue in the open-color standard.")]
    public static Color Blue3
    {
      get
      {
        return Color.FromArgb(0x74, 0xc0, 0xfc);
      }
    }

    [UiName("Blue 4")]
    [UiInfo("Mid-range blue in the open-color standard.")]
    public static Color Blue4
    {
      get
      {
        return Color.FromArgb(0x4d, 0xab, 0xf7);
      }
    }

    [UiName("Blue 5")]
    [UiInfo("Mid-range blue in the open-color standard.")]
    public static Color Blue5
    {
      get
      {
        return Color.FromArgb(0x33, 0x9a, 0xf0);
      }
    }

    [UiName("Blue 6")]
    [UiInfo("The fourth darkest blue in the open-color standard.")]
    public static Color Blue6
    {
      get
      {
        return Color.FromArgb(0x22, 0x8b, 0xe6);
      }
    }

    [UiName("Blue 7")]
    [UiInfo("The third darkest blue in the open-color standard.")]
    public static Color Blue7
    {
      get
      {
        return Color.FromArgb(0x1c, 0x7e, 0xd6);
      }
    }

    [UiName("Blue 8")]
    [UiInfo("The second darkest blue in the open-color standard.")]
    public static Color Blue8
    {
      get
      {
        return Color.FromArgb(0x19, 0x71, 0xc2);
      }
    }

    [UiName("Blue 9")]
    [UiInfo("The darkest blue in the open-color standard.")]
    public static Color Blue9
    {
      get
      {
        return Color.FromArgb(0x18, 0x64, 0xab);
      }
    }

    [UiName("Cyan 0")]
    [UiInfo("The lightest cyan in the open-color standard.")]
    public static Color Cyan0
    {
      get
      {
        // 0xFA is the same value as 0xfa. Cyan keeps green and blue close together at every shade,
        // ending at 0x72 and 0x85 in shade 9.
        return Color.FromArgb(0xe3, 0xFA, 0xfc);
      }
    }

    [UiName("Cyan 1")]
    [UiInfo("The second lightest cyan in the open-color standard.")]
    public static Color Cyan1
    {
      get
      {
        return Color.FromArgb(0xc5, 0xf6, 0xfa);
      }
    }

    [UiName("Cyan 2")]
    [UiInfo("The third lightest cyan in the open-color standard.")]
    public static Color Cyan2
    {
      get
      {
        return Color.FromArgb(0x99, 0xe9, 0xf2);
      }
    }

    [UiName("Cyan 3")]
    [UiInfo("The fourth lightest cyan in the open-color standard.")]
    public static Color Cyan3
    {
      get
      {
        return Color.FromArgb(0x66, 0xd9, 0xe8);
      }
    }

    [UiName("Cyan 4")]
    [UiInfo("Mid-range cyan in the open-color standard.")]
    public static Color Cyan4
    {
      get
      {
        return Color.FromArgb(0x3b, 0xc9, 0xdb);
      }
    }

    [UiName("Cyan 5")]
    [UiInfo("Mid-range cyan in the open-color standard.")]
    public static Color Cyan5
    {
      get
      {
        return Color.FromArgb(0x22, 0xb8, 0xcf);
      }
    }

    [UiName("Cyan 6")]
    [UiInfo("The fourth darkest cyan in the open-color standard.")]
    public static Color Cyan6
    {
      get
      {
        return Color.FromArgb(0x15, 0xaa, 0xbf);
      }
    }

    [UiName("Cyan 7")]
    [UiInfo("The third darkest cyan in the open-color standard.")]
    public static Color Cyan7
    {
      get
      {
        return Color.FromArgb(0x10, 0x98, 0xad);
      }
    }

    [UiName("Cyan 8")]
    [UiInfo("The second darkest cyan in the open-color standard.")]
    public static Color Cyan8
    {
      get
      {
        return Color.FromArgb(0x0c, 0x85, 0x99);
      }
    }

    [UiName("Cyan 9")]
    [UiInfo("The darkest cyan in the open-color standard.")]
    public static Color Cyan9
    {
      get
      {
        return Color.FromArgb(0x0b, 0x72, 0x85);
      }
    }

    [UiName("Teal 0")]
    [UiInfo("The lightest teal in the open-color standard.")]
    public static Color Teal0
    {
      get
      {
        // Teal keeps green as its largest channel at every shade, from 0xfc at shade 0 to 0x7f at
        // shade 9, with blue second.
        return Color.FromArgb(0xe6, 0xfc, 0xf5);
      }
    }

    [UiName("Teal 1")]
    [UiInfo("The second lightest teal in the open-color standard.")]
    public static Color Teal1
    {
      get
      {
        return Color.FromArgb(0xc3, 0xfa, 0xe8);
      }
    }

    [UiName("Teal 2")]
    [UiInfo("The third lightest teal in the open-color standard.")]
    public static Color Teal2
    {
      get
      {
        return Color.FromArgb(0x96, 0xf2, 0xd7);
      }
    }

    [UiName("Teal 3")]
    [UiInfo("The fourth lightest teal in the open-color standard.")]
    public static Color Teal3
    {
      get
      {
        return Color.FromArgb(0x63, 0xe6, 0xbe);
      }
    }

    [UiName("Teal 4")]
    [UiInfo("Mid-range teal in the open-color standard.")]
    public static Color Teal4
    {
      get
      {
        return Color.FromArgb(0x38, 0xd9, 0xa9);
      }
    }

    [UiName("Teal 5")]
    [UiInfo("Mid-range teal in the open-color standard.")]
    public static Color Teal5
    {
      get
      {
        return Color.FromArgb(0x20, 0xc9, 0x97);
      }
    }

    [UiName("Teal 6")]
    [UiInfo("The fourth darkest teal in the open-color standard.")]
    public static Color Teal6
    {
      get
      {
        return Color.FromArgb(0x12, 0xb8, 0x86);
      }
    }

    [UiName("Teal 7")]
    [UiInfo("The third darkest teal in the open-color standard.")]
    public static Color Teal7
    {
      get
      {
        return Color.FromArgb(0x0c, 0xa6, 0x78);
      }
    }

    [UiName("Teal 8")]
    [UiInfo("The second darkest teal in the open-color standard.")]
    public static Color Teal8
    {
      get
      {
        return Color.FromArgb(0x09, 0x92, 0x68);
      }
    }

    [UiName("Teal 9")]
    [UiInfo("The darkest teal in the open-color standard.")]
    public static Color Teal9
    {
      get
      {
        return Color.FromArgb(0x08, 0x7f, 0x5b);
      }
    }

    [UiName("Green 0")]
    [UiInfo("The lightest green in the open-color standard.")]
    public static Color Green0
    {
      get
      {
        // Green also keeps green largest at every shade, but with red and blue closer to each
        // other than in Teal, ending at 0x2b, 0x8a, 0x3e in shade 9.
        return Color.FromArgb(0xeb, 0xfb, 0xee);
      }
    }

    [UiName("Green 1")]
    [UiInfo("The second lightest green in the open-color standard.")]
    public static Color Green1
    {
      get
      {
        return Color.FromArgb(0xd3, 0xf9, 0xd8);
      }
    }

    [UiName("Green 2")]
    [UiInfo("The third lightest green in the open-color standard.")]
    public static Color Green2
    {
      get
      {
        return Color.FromArgb(0xb2, 0xf2, 0xbb);
      }
    }

    [UiName("Green 3")]
    [UiInfo("The fourth lightest green in the open-color standard.")]
    public static Color Green3
    {
      get
      {
        return Color.FromArgb(0x8c, 0xe9, 0x9a);
      }
    }

    [UiName("Green 4")]
    [UiInfo("Mid-range green in the open-color standard.")]
    public static Color Green4
    {
      get
      {
        return Color.FromArgb(0x69, 0xdb, 0x7c);
      }
    }

    [UiName("Green 5")]
    [UiInfo("Mid-range green in the open-color standard.")]
    public static Color Green5
    {
      get
      {
        return Color.FromArgb(0x51, 0xcf, 0x66);
      }
    }

    [UiName("Green 6")]
    [UiInfo("The fourth darkest green in the open-color standard.")]
    public static Color Green6
    {
      get
      {
        return Color.FromArgb(0x40, 0xc0, 0x57);
      }
    }

    [UiName("Green 7")]
    [UiInfo("The third darkest green in the open-color standard.")]
    public static Color Green7
    {
      get
      {
        return Color.FromArgb(0x37, 0xb2, 0x4d);
      }
    }

    [UiName("Green 8")]
    [UiInfo("The second darkest green in the open-color standard.")]
    public static Color Green8
    {
      get
      {
        return Color.FromArgb(0x2f, 0x9e, 0x44);
      }
    }

    [UiName("Green 9")]
    [UiInfo("The darkest green in the open-color standard.")]
    public static Color Green9
    {
      get
      {
        return Color.FromArgb(0x2b, 0x8a, 0x3e);
      }
    }

    [UiName("Lime 0")]
    [UiInfo("The lightest lime in the open-color standard.")]
    public static Color Lime0
    {
      get
      {
        // Lime keeps blue as its smallest channel, falling from 0xe3 at shade 0 to 0x0d at shade
        // 9, so its shades lean toward yellow.
        return Color.FromArgb(0xf4, 0xfc, 0xe3);
      }
    }

    [UiName("Lime 1")]
    [UiInfo("The second lightest lime in the open-color standard.")]
    public static Color Lime1
    {
      get
      {
        return Color.FromArgb(0xe9, 0xfa, 0xc8);
      }
    }

    [UiName("Lime 2")]
    [UiInfo("The third lightest lime in the open-color standard.")]
    public static Color Lime2
    {
      get
      {
        return Color.FromArgb(0xd8, 0xf5, 0xa2);
      }
    }

    [UiName("Lime 3")]
    [UiInfo("The fourth lightest lime in the open-color standard.")]
    public static Color Lime3
    {
      get
      {
        return Color.FromArgb(0xc0, 0xeb, 0x75);
      }
    }

    [UiName("Lime 4")]
    [UiInfo("Mid-range lime in the open-color standard.")]
    public static Color Lime4
    {
      get
      {
        return Color.FromArgb(0xa9, 0xe3, 0x4b);
      }
    }

    [UiName("Lime 5")]
    [UiInfo("Mid-range lime in the open-color standard.")]
    public static Color Lime5
    {
      get
      {
        return Color.FromArgb(0x94, 0xd8, 0x2d);
      }
    }

    [UiName("Lime 6")]
    [UiInfo("The fourth darkest lime in the open-color standard.")]
    public static Color Lime6
    {
      get
      {
        return Color.FromArgb(0x82, 0xc9, 0x1e);
      }
    }

    [UiName("Lime 7")]
    [UiInfo("The third darkest lime in the open-color standard.")]
    public static Color Lime7
    {
      get
      {
        return Color.FromArgb(0x74, 0xb8, 0x16);
      }
    }

    [UiName("Lime 8")]
    [UiInfo("The second darkest lime in the open-color standard.")]
    public static Color Lime8
    {
      get
      {
        return Color.FromArgb(0x66, 0xa8, 0x0f);
      }
    }

    [UiName("Lime 9")]
    [UiInfo("The darkest lime in the open-color standard.")]
    public static Color Lime9
    {
      get
      {
        return Color.FromArgb(0x5c, 0x94, 0x0d);
      }
    }

    [UiName("Yellow 0")]
    [UiInfo("The lightest yellow in the open-color standard.")]
    public static Color Yellow0
    {
      get
      {
        // Yellow holds red at 0xff for shades 0 to 4, and blue reaches 0x00 at shade 7 and stays
        // there through shade 9.
        return Color.FromArgb(0xff, 0xf9, 0xdb);
      }
    }

    [UiName("Yellow 1")]
    [UiInfo("The second lightest yellow in the open-color standard.")]
    public static Color Yellow1
    {
      get
      {
        return Color.FromArgb(0xff, 0xf3, 0xbf);
      }
    }

    [UiName("Yellow 2")]
    [UiInfo("The third lightest yellow in the open-color standard.")]
    public static Color Yellow2
    {
      get
      {
        return Color.FromArgb(0xff, 0xec, 0x99);
      }
    }

    [UiName("Yellow 3")]
    [UiInfo("The fourth lightest yellow in the open-color standard.")]
    public static Color Yellow3
    {
      get
      {
        return Color.FromArgb(0xff, 0xe0, 0x66);
      }
    }

    [UiName("Yellow 4")]
    [UiInfo("Mid-range yellow in the open-color standard.")]
    public static Color Yellow4
    {
      get
      {
        return Color.FromArgb(0xff, 0xd4, 0x3b);
      }
    }

    [UiName("Yellow 5")]
    [UiInfo("Mid-range yellow in the open-color standard.")]
    public static Color Yellow5
    {
      get
      {
        return Color.FromArgb(0xfc, 0xc4, 0x19);
      }
    }

    [UiName("Yellow 6")]
    [UiInfo("The fourth darkest yellow in the open-color standard.")]
    public static Color Yellow6
    {
      get
      {
        return Color.FromArgb(0xfa, 0xb0, 0x05);
      }
    }

    [UiName("Yellow 7")]
    [UiInfo("The third darkest yellow in the open-color standard.")]
    public static Color Yellow7
    {
      get
      {
        return Color.FromArgb(0xf5, 0x9f, 0x00);
      }
    }

    [UiName("Yellow 8")]
    [UiInfo("The second darkest yellow in the open-color standard.")]
    public static Color Yellow8
    {
      get
      {
        return Color.FromArgb(0xf0, 0x8c, 0x00);
      }
    }

    [UiName("Yellow 9")]
    [UiInfo("The darkest yellow in the open-color standard.")]
    public static Color Yellow9
    {
      get
      {
        return Color.FromArgb(0xe6, 0x77, 0x00);
      }
    }

    [UiName("Yellow X")]
    [UiInfo("A non-standard addition to the open-color palette to provide a shade of yellow darker than 'Yellow 9'.")]
    public static Color YellowX
    {
      get
      {
        // YellowX (0xd6, 0x60, 0x00) lies beyond Yellow9 and can be reached only through this
        // property, not through any index passed to Create.
        return Color.FromArgb(0xd6, 0x60, 0x00);
      }
    }

    [UiName("Yellow Y")]
    [UiInfo("A non-standard addition to the open-color palette to provide a shade of yellow darker than 'Yellow X'.")]
    public static Color YellowY
    {
      get
      {
        // YellowY (0xc1, 0x47, 0x00) is darker again than YellowX, and like it can be reached only
        // through this property.
        return Color.FromArgb(0xc1, 0x47, 0x00);
      }
    }

    [UiName("Orange 0")]
    [UiInfo("The lightest orange in the open-color standard.")]
    public static Color Orange0
    {
      get
      {
        // Orange holds red at 0xff for shades 0 to 5, and at shade 6 red drops to 0xfd as green
        // and blue keep falling.
        return Color.FromArgb(0xff, 0xf4, 0xe6);
      }
    }

    [UiName("Orange 1")]
    [UiInfo("The second lightest orange in the open-color standard.")]
    public static Color Orange1
    {
      get
      {
        return Color.FromArgb(0xff, 0xe8, 0xcc);
      }
    }

    [UiName("Orange 2")]
    [UiInfo("The third lightest orange in the open-color standard.")]
    public static Color Orange2
    {
      get
      {
        return Color.FromArgb(0xff, 0xd8, 0xa8);
      }
    }

    [UiName("Orange 3")]
    [UiInfo("The fourth lightest orange in the open-color standard.")]
    public static Color Orange3
    {
      get
      {
        return Color.FromArgb(0xff, 0xc0, 0x78);
      }
    }

    [UiName("Orange 4")]
    [UiInfo("Mid-range orange in the open-color standard.")]
    public static Color Orange4
    {
      get
      {
        return Color.FromArgb(0xff, 0xa9, 0x4d);
      }
    }

    [UiName("Orange 5")]
    [UiInfo("Mid-range orange in the open-color standard.")]
    public static Color Orange5
    {
      get
      {
        return Color.FromArgb(0xff, 0x92, 0x2b);
      }
    }

    [UiName("Orange 6")]
    [UiInfo("The fourth darkest orange in the open-color standard.")]
    public static Color Orange6
    {
      get
      {
        return Color.FromArgb(0xfd, 0x7e, 0x14);
      }
    }

    [UiName("Orange 7")]
    [UiInfo("The third darkest orange in the open-color standard.")]
    public static Color Orange7
    {
      get
      {
        return Color.FromArgb(0xf7, 0x67, 0x07);
      }
    }

    [UiName("Orange 8")]
    [UiInfo("The second darkest orange in the open-color standard.")]
    public static Color Orange8
    {
      get
      {
        return Color.FromArgb(0xe8, 0x59, 0x0c);
      }
    }

    [UiName("Orange 9")]
    [UiInfo("The darkest orange in the open-color standard.")]
    public static Color Orange9
    {
      get
      {
        return Color.FromArgb(0xd9, 0x48, 0x0f);
      }
    }

    [UiName("Orange X")]
    [UiInfo("A non-standard addition to the open-color palette to provide a shade of orange darker than 'Orange 9'.")]
    public static Color OrangeX
    {
      get
      {
        // OrangeX (0xbe, 0x34, 0x0e) is darker than Orange9 and, like the other extras, is never
        // produced by Create, Approximate, MatchFamily or PickShade.
        return Color.FromArgb(0xbe, 0x34, 0x0e);
      }
    }
  }
}
