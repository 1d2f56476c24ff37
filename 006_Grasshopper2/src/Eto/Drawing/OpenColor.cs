/*
 * Maps a hue family and a shade number from 0 to 9 onto fixed RGB colours, and offers three ways
 * to go from an arbitrary colour back into that palette. Create is the single dispatch point:
 * Approximate, MatchFamily and PickShade all get their candidates from it, so a colour only takes
 * part in matching if Create can return it. Approximate scans one family by luminance, MatchFamily
 * scans every family and shade by RGB distance, and PickShade chooses shade 8 or 2 from the
 * background's luminance. The palette entries are static getters with no stored state, and the
 * Flat entries are derived from the Gray entries each time they are read.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using System;

namespace Eto.Drawing
{
    public static class OpenColor
    {
        #region types

        /// <summary>
        /// Flat is pinned to -1 so that Gray through Orange take the values 0 to 12 in declaration
        /// order. Enum.GetValues sorts members by unsigned value, so when MatchFamily iterates the
        /// families Flat comes last. An integer cast to Family outside -1..12 names no declared
        /// member and ends up in the default branch of Create.
        /// </summary>
        public enum Family { Flat = -1, Gray, Red, Pink, Grape, Violet, Indigo, Blue, Cyan, Teal, Green, Lime, Yellow, Orange };

        #endregion

        #region methods

        /// <summary>
        /// Provides the <see cref="Color">Color</see> corresponding to the specified Family and Shade. 
        /// </summary>
        /// <param name="family"></param>
        /// <param name="index">
        /// The Shade or Index of the desired colour, clipped to the range 0 to 9: 
        ///   0 is the lightest, 
        ///   9 is the darkest.
        /// </param>
        /// <returns>The corresponding <see cref="Color">Color</see>.</returns>
        public static Color Create(Family family, int index)
        {
            // Clipping happens before dispatch, so by the documented range an index of -3 becomes
            // 0 and 15 becomes 9. Each inner switch therefore needs explicit cases only for 0 to
            // 8. Its default arm serves shade 9 and also catches anything else that reaches it, so
            // no inner switch can finish without returning a colour.
            index = index.Clip(0, 9);

            // Each family gets its own nested switch over its ten shade properties. The case order
            // here differs from the enum order, which has no effect because cases are matched by
            // value. Adding a family needs an enum member, a block here and ten properties.
            // Without the block, the new member falls through the default branch and silently maps
            // to Gray.
            switch (family)
            {
                // Every arm reads the matching property at call time. Create itself caches
                // nothing, so each call runs that property's expression again.
                case Family.Pink:
                    switch (index)
                    {
                        case 0: return Pink0;
                        case 1: return Pink1;
                        case 2: return Pink2;
                        case 3: return Pink3;
                        case 4: return Pink4;
                        case 5: return Pink5;
                        case 6: return Pink6;
                        case 7: return Pink7;
                        case 8: return Pink8;
                        // Shade 9 lives in the default arm rather than in a case 9. This makes it
                        // the catch-all for the whole inner switch, which is why the clipped index
                        // can never leave this switch without a result.
                        default: return Pink9;
                    }

                case Family.Grape:
                    switch (index)
                    {
                        case 0: return Grape0;
                        case 1: return Grape1;
                        case 2: return Grape2;
                        case 3: return Grape3;
                        case 4: return Grape4;
                        case 5: return Grape5;
                        case 6: return Grape6;
                        case 7: return Grape7;
                        case 8: return Grape8;
                        default: return Grape9;
                    }

                // The Violet, Indigo, Blue and Cyan blocks follow the same ten-way pattern. Only
                // the property names change, so a typo in one arm would hand back a shade from the
                // wrong row without any error.
                case Family.Violet:
                    switch (index)
                    {
                        case 0: return Violet0;
                        case 1: return Violet1;
                        case 2: return Violet2;
                        case 3: return Violet3;
                        case 4: return Violet4;
                        case 5: return Violet5;
                        case 6: return Violet6;
                        case 7: return Violet7;
                        case 8: return Violet8;
                        default: return Violet9;
                    }

                case Family.Indigo:
                    switch (index)
                    {
                        case 0: return Indigo0;
                        case 1: return Indigo1;
                        case 2: return Indigo2;
                        case 3: return Indigo3;
                        case 4: return Indigo4;
                        case 5: return Indigo5;
                        case 6: return Indigo6;
                        case 7: return Indigo7;
                        case 8: return Indigo8;
                        default: return Indigo9;
                    }

                case Family.Blue:
                    switch (index)
                    {
                        case 0: return Blue0;
                        case 1: return Blue1;
                        case 2: return Blue2;
                        case 3: return Blue3;
                        case 4: return Blue4;
                        case 5: return Blue5;
                        case 6: return Blue6;
                        case 7: return Blue7;
                        case 8: return Blue8;
                        default: return Blue9;
                    }

                case Family.Cyan:
                    switch (index)
                    {
                        case 0: return Cyan0;
                        case 1: return Cyan1;
                        case 2: return Cyan2;
                        case 3: return Cyan3;
                        case 4: return Cyan4;
                        case 5: return Cyan5;
                        case 6: return Cyan6;
                        case 7: return Cyan7;
                        case 8: return Cyan8;
                        default: return Cyan9;
                    }

                // The Teal, Green and Lime blocks follow the same shape. Any change to the set of
                // shades, such as adding a tenth explicit case, has to be repeated in every block
                // to keep the families consistent.
                case Family.Teal:
                    switch (index)
                    {
                        case 0: return Teal0;
                        case 1: return Teal1;
                        case 2: return Teal2;
                        case 3: return Teal3;
                        case 4: return Teal4;
                        case 5: return Teal5;
                        case 6: return Teal6;
                        case 7: return Teal7;
                        case 8: return Teal8;
                        default: return Teal9;
                    }

                case Family.Green:
                    switch (index)
                    {
                        case 0: return Green0;
                        case 1: return Green1;
                        case 2: return Green2;
                        case 3: return Green3;
                        case 4: return Green4;
                        case 5: return Green5;
                        case 6: return Green6;
                        case 7: return Green7;
                        case 8: return Green8;
                        default: return Green9;
                    }

                case Family.Lime:
                    switch (index)
                    {
                        case 0: return Lime0;
                        case 1: return Lime1;
                        case 2: return Lime2;
                        case 3: return Lime3;
                        case 4: return Lime4;
                        case 5: return Lime5;
                        case 6: return Lime6;
                        case 7: return Lime7;
                        case 8: return Lime8;
                        default: return Lime9;
                    }

                // Yellow also has YellowX and YellowY beyond shade 9, but this table stops at 9.
                // Those two entries can therefore never come back from Create or from the matching
                // methods built on it.
                case Family.Yellow:
                    switch (index)
                    {
                        case 0: return Yellow0;
                        case 1: return Yellow1;
                        case 2: return Yellow2;
                        case 3: return Yellow3;
                        case 4: return Yellow4;
                        case 5: return Yellow5;
                        case 6: return Yellow6;
                        case 7: return Yellow7;
                        case 8: return Yellow8;
                        default: return Yellow9;
                    }

                // OrangeX sits outside this table in the same way as YellowX and YellowY, so it
                // can only be obtained by reading it directly.
                case Family.Orange:
                    switch (index)
                    {
                        case 0: return Orange0;
                        case 1: return Orange1;
                        case 2: return Orange2;
                        case 3: return Orange3;
                        case 4: return Orange4;
                        case 5: return Orange5;
                        case 6: return Orange6;
                        case 7: return Orange7;
                        case 8: return Orange8;
                        default: return Orange9;
                    }

                // RedX is likewise outside the 0..9 table. Even a target colour equal to RedX is
                // reported by MatchFamily as the nearest listed shade, not as RedX.
                case Family.Red:
                    switch (index)
                    {
                        case 0: return Red0;
                        case 1: return Red1;
                        case 2: return Red2;
                        case 3: return Red3;
                        case 4: return Red4;
                        case 5: return Red5;
                        case 6: return Red6;
                        case 7: return Red7;
                        case 8: return Red8;
                        default: return Red9;
                    }

                // Gray is also the fallback family for the default branch below. This block must
                // stay present, or that recursion would no longer end.
                case Family.Gray:
                    switch (index)
                    {
                        case 0: return Gray0;
                        case 1: return Gray1;
                        case 2: return Gray2;
                        case 3: return Gray3;
                        case 4: return Gray4;
                        case 5: return Gray5;
                        case 6: return Gray6;
                        case 7: return Gray7;
                        case 8: return Gray8;
                        default: return Gray9;
                    }

                // Flat shades are computed by desaturating the Gray shade of the same index on
                // every request. This arm therefore does more work per call than the arms that
                // return literal colours.
                case Family.Flat:
                    switch (index)
                    {
                        case 0: return Flat0;
                        case 1: return Flat1;
                        case 2: return Flat2;
                        case 3: return Flat3;
                        case 4: return Flat4;
                        case 5: return Flat5;
                        case 6: return Flat6;
                        case 7: return Flat7;
                        case 8: return Flat8;
                        default: return Flat9;
                    }

                // Only a Family value that names no declared member reaches this branch, such as
                // (Family)42. The call recurses exactly once, because Gray is handled above, and
                // it passes on the index that was already clipped.
                default:
                    return Create(Family.Gray, index);
            }
        }

        /// <summary>
        /// Provides an approximation to the <see cref="Color">Color</see> target, using only colours from the given Family.
        /// </summary>
        /// <remarks>
        /// The returned <see cref="Color">Color</see> is the colour from the specified Family with the closest luminance to the target.
        /// </remarks>
        /// <param name="family"></param>
        /// <param name="luminanceTarget"></param>
        /// <returns>The <see cref="Color">Color</see> from the given Family with the closest luminance <paramref name="luminanceTarget"/></returns>
        public static Color Approximate(Family family, Color luminanceTarget)
        {
            // The target's luminance is computed once, and the loop compares it against the ten
            // shades of the chosen family. Hue is ignored, so a saturated blue target matched
            // against Yellow still returns the yellow shade whose luminance is nearest.
            var L = luminanceTarget.GetLuminance();

            // Holds the best candidate found so far. It is returned as default(Color) only if no
            // distance ever compares below infinity.
            var c = default(Color);
            // Starting at positive infinity means the first finite distance always replaces it, so
            // for ordinary colours shade 0 becomes the first candidate.
            var d = float.PositiveInfinity;

            // Shades run from lightest (0) to darkest (9). When two shades are equally close, the
            // strict comparison below keeps the lighter, lower-index one.
            for (var i = 0; i <= 9; i++)
            {
                var clr = Create(family, i);
                // The distance is the absolute difference of the two luminances. For example, a
                // target luminance of 0.5 against shades of 0.45 and 0.58 gives 0.05 and 0.08, and
                // the first shade is kept.
                var dd = Math.Abs(clr.GetLuminance() - L);
                // The comparison is strict less-than, so a later shade with the same distance does
                // not replace an earlier one.
                if (dd < d)
                {
                    d = dd;
                    c = clr;
                }
            }

            return c;
        }

        /// <summary>
        /// Finds the closest <see cref="Family"/> to <paramref name="target"/> without regard for distance of that match.
        /// </summary>
        /// <remarks>
        /// If the shade of the match is a concern use the overload that provides the closest shade too.
        /// </remarks>
        /// <param name="target"></param>
        /// <returns>The <see cref="Family"/> that includes the closest shade to <paramref name="target"/></returns>
        public static Family MatchFamily(Color target)
        {
            // The shade is thrown away through an out discard. The family returned is exactly the
            // one the two-argument overload picks, including how it breaks ties.
            return MatchFamily(target, out _);
        }

        /// <summary>
        /// Finds the closest <see cref="Family"/> to <paramref name="target"/>. Also returns the shade of the match.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="shade"></param>
        /// <returns>The <see cref="Family"/> that includes the closest shade to <paramref name="target"/></returns>
        public static Family MatchFamily(Color target, out int shade)
        {
            // These starting values are returned only if no candidate distance falls below
            // infinity. For any colour with ordinary channel values the first candidate, Gray
            // shade 0, replaces them at once.
            var closestFamily = Family.Flat;
            shade = 5;

            var closestDist = float.PositiveInfinity;

            // Enum.GetValues yields the members by unsigned value, so the order is Gray, Red, Pink
            // and so on to Orange, with Flat (-1) last. Combined with the strict comparison below,
            // when two families offer equally close shades, the one earlier in this order is
            // reported.
            foreach (Family fam in Enum.GetValues(typeof(Family)))
            {
                // Thirteen families by ten shades gives 130 candidates, each built through Create.
                // The ten Flat candidates also pay for a desaturation on every call to this
                // method.
                for (var j = 0; j <= 9; j++)
                {
                    var clr = Create(fam, j);

                    // Channel differences are signed, and squaring them below removes the sign
                    // before they are summed.
                    var rr = clr.R - target.R;
                    var gg = clr.G - target.G;
                    var bb = clr.B - target.B;

                    // This is the squared Euclidean distance in RGB. The square root is skipped
                    // because it does not change which candidate is smallest. Alpha takes no part
                    // in the comparison. A target exactly equal to Blue5 gives a distance of 0
                    // there, and since nothing can come in below 0, the method reports Blue with
                    // shade 5.
                    var dd = (rr * rr) + (gg * gg) + (bb * bb);

                    // Strict less-than keeps the first minimum found in iteration order. An exact
                    // tie between shades of different families is resolved in favour of the
                    // earlier family, and within one family in favour of the lower shade.
                    if (dd < closestDist)
                    {
                        closestDist = dd;
                        closestFamily = fam;
                        // The shade is written only together with the family, so the out value
                        // always names a shade of the family that is returned.
                        shade = j;
                    }
                }
            }

            return closestFamily;
        }

        /// <summary>
        /// Picks a <see cref="Color">Color</see> from the specified Family such that is distinct from the background.
        /// </summary>
        /// <remarks>
        /// This method blindly swaps between shade 2 and shade 8. If a background colour is drawn from the selected Family, or if some sort of contrast agorithm is required, this method should not be used.
        /// </remarks>
        /// <param name="family"></param>
        /// <param name="background"></param>
        /// <returns>Shade 8 of the specified Family for bright backgrounds, otherwise shade 2</returns>
        public static Color PickShade(Family family, Color background)
        {
            // A background luminance above 0.5 selects the dark shade 8. Anything at or below 0.5,
            // including exactly 0.5, selects the light shade 2. For example, a luminance of 0.8
            // gives shade 8 and 0.3 gives shade 2.
            var shade = background.GetLuminance() > 0.5f ? 8 : 2;
            // The shade is resolved through Create, so the family fallback applies here too: an
            // undeclared Family value yields Gray 8 or Gray 2.
            return Create(family, shade);
        }

        #endregion

        #region properties

        /// <summary>
        /// Every palette entry is a getter with an expression body, so nothing is stored. Each read
        /// runs the expression again and returns a new Color. Flat entries depend on the Gray entry
        /// with the same index, so editing a Gray value changes its Flat counterpart as well.
        /// </summary>
        [UiName("Flat 0")]
        [UiInfo("Desaturated version of Grey0.")]
        public static Color Flat0 => Gray0.SetSaturation(0.0f);

        /// <summary>
        /// Like Flat0, this has no literal value of its own, and its channels follow whatever the
        /// matching Gray entry holds when it is read.
        /// </summary>
        [UiName("Flat 1")]
        [UiInfo("Desaturated version of Grey1.")]
        public static Color Flat1 => Gray1.SetSaturation(0.0f);

        [UiName("Flat 2")]
        [UiInfo("Desaturated version of Grey2.")]
        public static Color Flat2 => Gray2.SetSaturation(0.0f);

        [UiName("Flat 3")]
        [UiInfo("Desaturated version of Grey3.")]
        public static Color Flat3 => Gray3.SetSaturation(0.0f);

        [UiName("Flat 4")]
        [UiInfo("Desaturated version of Grey4.")]
        public static Color Flat4 => Gray4.SetSaturation(0.0f);

        /// <summary>
        /// Flat5 is the mid-row entry. Its lightness comes from Gray5 alone, since only the
        /// saturation is forced to zero.
        /// </summary>
        [UiName("Flat 5")]
        [UiInfo("Desaturated version of Grey5.")]
        public static Color Flat5 => Gray5.SetSaturation(0.0f);

        [UiName("Flat 6")]
        [UiInfo("Desaturated version of Grey6.")]
        public static Color Flat6 => Gray6.SetSaturation(0.0f);

        [UiName("Flat 7")]
        [UiInfo("Desaturated version of Grey7.")]
        public static Color Flat7 => Gray7.SetSaturation(0.0f);

        [UiName("Flat 8")]
        [UiInfo("Desaturated version of Grey8.")]
        public static Color Flat8 => Gray8.SetSaturation(0.0f);

        /// <summary>
        /// Flat9 is the darkest derived entry, and the default arm of Create's Flat switch returns
        /// it for every clipped index of 9.
        /// </summary>
        [UiName("Flat 9")]
        [UiInfo("Desaturated version of Grey9.")]
        public static Color Flat9 => Gray9.SetSaturation(0.0f);

        /// <summary>
        /// The three-argument FromArgb sets red, green and blue and leaves alpha at its default. In
        /// every Gray entry blue is the highest channel and red the lowest, for example 248, 249,
        /// 250 here and 33, 37, 41 in Gray9. The desaturated Flat row sits alongside these slightly
        /// tinted greys.
        /// </summary>
        [UiName("Gray 0")]
        [UiInfo("The lightest grey in the open-color standard. Recommended for bright backgrounds.")]
        public static Color Gray0 => Color.FromArgb(248, 249, 250);

        [UiName("Gray 1")]
        [UiInfo("The second lightest grey in the open-color standard. Recommended for bright backgrounds.")]
        public static Color Gray1 => Color.FromArgb(241, 243, 245);

        [UiName("Gray 2")]
        [UiInfo("The third lightest grey in the open-color standard. Recommended for disabled elements.")]
        public static Color Gray2 => Color.FromArgb(233, 236, 239);

        [UiName("Gray 3")]
        [UiInfo("The fourth lightest grey in the open-color standard. Recommended for layout elements.")]
        public static Color Gray3 => Color.FromArgb(222, 226, 230);

        [UiName("Gray 4")]
        [UiInfo("Mid-range grey in the open-color standard. Recommended for layout elements.")]
        public static Color Gray4 => Color.FromArgb(206, 212, 218);

        /// <summary>
        /// Gray channel values fall at every step from shade 0 to 9. This matches the
        /// lightest-to-darkest order that PickShade relies on when it treats 2 as light and 8 as
        /// dark.
        /// </summary>
        [UiName("Gray 5")]
        [UiInfo("Mid-range grey in the open-color standard. Recommended for de-emphasised body text.")]
        public static Color Gray5 => Color.FromArgb(173, 181, 189);

        [UiName("Gray 6")]
        [UiInfo("Mid-range grey in the open-color standard. Recommended for de-emphasised body text.")]
        public static Color Gray6 => Color.FromArgb(134, 142, 150);

        [UiName("Gray 7")]
        [UiInfo("The third darkest grey in the open-color standard. Recommended for normal body text.")]
        public static Color Gray7 => Color.FromArgb(73, 80, 87);

        [UiName("Gray 8")]
        [UiInfo("The second darkest grey in the open-color standard. Recommended for normal body text.")]
        public static Color Gray8 => Color.FromArgb(52, 58, 64);

        /// <summary>
        /// Shade 9 is what the inner default arm returns, so after clipping any Gray request with
        /// an index of 9 or more ends here.
        /// </summary>
        [UiName("Gray 9")]
        [UiInfo("The darkest grey in the open-color standard. Not quite as dark as full black.")]
        public static Color Gray9 => Color.FromArgb(33, 37, 41);

        /// <summary>
        /// Red keeps its red channel at 255 from shade 0 through shade 5 and darkens by lowering
        /// green and blue. The red channel itself only starts to drop at shade 6, which reads 250.
        /// </summary>
        [UiName("Red 0")]
        [UiInfo("The lightest red in the open-color standard.")]
        public static Color Red0 => Color.FromArgb(255, 245, 245);

        [UiName("Red 1")]
        [UiInfo("The second lightest red in the open-color standard.")]
        public static Color Red1 => Color.FromArgb(255, 227, 227);

        [UiName("Red 2")]
        [UiInfo("The third lightest red in the open-color standard.")]
        public static Color Red2 => Color.FromArgb(255, 201, 201);

        [UiName("Red 3")]
        [UiInfo("The fourth lightest red in the open-color standard.")]
        public static Color Red3 => Color.FromArgb(255, 168, 168);

        [UiName("Red 4")]
        [UiInfo("Mid-range red in the open-color standard.")]
        public static Color Red4 => Color.FromArgb(255, 135, 135);

        [UiName("Red 5")]
        [UiInfo("Mid-range red in the open-color standard.")]
        public static Color Red5 => Color.FromArgb(255, 107, 107);

        /// <summary>
        /// Red6 is the first Red shade below 255 in the red channel. From here to Red9 all three
        /// channels fall together.
        /// </summary>
        [UiName("Red 6")]
        [UiInfo("The fourth darkest red in the open-color standard.")]
        public static Color Red6 => Color.FromArgb(250, 82, 82);

        [UiName("Red 7")]
        [UiInfo("The third darkest red in the open-color standard.")]
        public static Color Red7 => Color.FromArgb(240, 62, 62);

        [UiName("Red 8")]
        [UiInfo("The second darkest red in the open-color standard.")]
        public static Color Red8 => Color.FromArgb(224, 49, 49);

        [UiName("Red 9")]
        [UiInfo("The darkest red in the open-color standard.")]
        public static Color Red9 => Color.FromArgb(201, 42, 42);

        /// <summary>
        /// RedX cannot be reached through Create, Approximate, MatchFamily or PickShade, which only
        /// cover shades 0 to 9, so callers must read it directly. Its red channel, 165 against
        /// Red9's 201, also sets the scaling ratio used to build PinkX.
        /// </summary>
        [UiName("Red X")]
        [UiInfo("A non-standard addition to the open-color palette to provide a shade of red darker than 'Red 9'.")]
        public static Color RedX => Color.FromArgb(165, 35, 35);

        /// <summary>
        /// Pink begins darkening in green and blue like Red, but its red channel already leaves 255
        /// at shade 2, which reads 252.
        /// </summary>
        [UiName("Pink 0")]
        [UiInfo("The lightest pink in the open-color standard.")]
        public static Color Pink0 => Color.FromArgb(255, 240, 246);

        [UiName("Pink 1")]
        [UiInfo("The second lightest pink in the open-color standard.")]
        public static Color Pink1 => Color.FromArgb(255, 222, 235);

        [UiName("Pink 2")]
        [UiInfo("The third lightest pink in the open-color standard.")]
        public static Color Pink2 => Color.FromArgb(252, 194, 215);

        [UiName("Pink 3")]
        [UiInfo("The fourth lightest pink in the open-color standard.")]
        public static Color Pink3 => Color.FromArgb(250, 162, 193);

        [UiName("Pink 4")]
        [UiInfo("Mid-range pink in the open-color standard.")]
        public static Color Pink4 => Color.FromArgb(247, 131, 172);

        [UiName("Pink 5")]
        [UiInfo("Mid-range pink in the open-color standard.")]
        public static Color Pink5 => Color.FromArgb(240, 101, 149);

        [UiName("Pink 6")]
        [UiInfo("The fourth darkest pink in the open-color standard.")]
        public static Color Pink6 => Color.FromArgb(230, 73, 128);

        [UiName("Pink 7")]
        [UiInfo("The third darkest pink in the open-color standard.")]
        public static Color Pink7 => Color.FromArgb(214, 51, 108);

        [UiName("Pink 8")]
        [UiInfo("The second darkest pink in the open-color standard.")]
        public static Color Pink8 => Color.FromArgb(194, 37, 92);

        [UiName("Pink 9")]
        [UiInfo("The darkest pink in the open-color standard.")]
        public static Color Pink9 => Color.FromArgb(166, 30, 77);

        /// <summary>
        /// The integer arithmetic multiplies before it divides, so little precision is lost, and
        /// the division truncates. Red is 166 * 165 / 201 = 136, green is 30 * 165 / 201 = 24 and
        /// blue is 77 * 165 / 201 = 63, giving (136, 24, 63). The value is recomputed from Pink9,
        /// RedX and Red9 on every read, so changing any of those three moves PinkX.
        /// </summary>
        [UiName("Pink X")]
        [UiInfo("A non-standard addition to the open-color palette to provide a shade of pink darker than 'Pink 9'.")]
        // Pink 9 darkened in the same proportion as Red X is to Red 9.
        public static Color PinkX => Color.FromArgb(Pink9.Rb * RedX.Rb / Red9.Rb, Pink9.Gb * RedX.Rb / Red9.Rb, Pink9.Bb * RedX.Rb / Red9.Rb);

        /// <summary>
        /// Grape runs from a pale tint at (248, 240, 252) to (134, 46, 156) at shade 9. In every
        /// shade blue stays above red and green stays lowest.
        /// </summary>
        [UiName("Grape 0")]
        [UiInfo("The lightest grape in the open-color standard.")]
        public static Color Grape0 => Color.FromArgb(248, 240, 252);

        [UiName("Grape 1")]
        [UiInfo("The second lightest grape in the open-color standard.")]
        public static Color Grape1 => Color.FromArgb(243, 217, 250);

        [UiName("Grape 2")]
        [UiInfo("The third lightest grape in the open-color standard.")]
        public static Color Grape2 => Color.FromArgb(238, 190, 250);

        [UiName("Grape 3")]
        [UiInfo("The fourth lightest grape in the open-color standard.")]
        public static Color Grape3 => Color.FromArgb(229, 153, 247);

        [UiName("Grape 4")]
        [UiInfo("Mid-range grape in the open-color standard.")]
        public static Color Grape4 => Color.FromArgb(218, 119, 242);

        [UiName("Grape 5")]
        [UiInfo("Mid-range grape in the open-color standard.")]
        public static Color Grape5 => Color.FromArgb(204, 93, 232);

        [UiName("Grape 6")]
        [UiInfo("The fourth darkest grape in the open-color standard.")]
        public static Color Grape6 => Color.FromArgb(190, 75, 219);

        [UiName("Grape 7")]
        [UiInfo("The third darkest grape in the open-color standard.")]
        public static Color Grape7 => Color.FromArgb(174, 62, 201);

        [UiName("Grape 8")]
        [UiInfo("The second darkest grape in the open-color standard.")]
        public static Color Grape8 => Color.FromArgb(156, 54, 181);

        [UiName("Grape 9")]
        [UiInfo("The darkest grape in the open-color standard.")]
        public static Color Grape9 => Color.FromArgb(134, 46, 156);

        /// <summary>
        /// In Violet the blue channel is the highest in every shade, falling from 255 at shades 0
        /// to 2 down to 196 at shade 9.
        /// </summary>
        [UiName("Violet 0")]
        [UiInfo("The lightest violet in the open-color standard.")]
        public static Color Violet0 => Color.FromArgb(243, 240, 255);

        [UiName("Violet 1")]
        [UiInfo("The second lightest violet in the open-color standard.")]
        public static Color Violet1 => Color.FromArgb(229, 219, 255);

        [UiName("Violet 2")]
        [UiInfo("The third lightest violet in the open-color standard.")]
        public static Color Violet2 => Color.FromArgb(208, 191, 255);

        [UiName("Violet 3")]
        [UiInfo("The fourth lightest violet in the open-color standard.")]
        public static Color Violet3 => Color.FromArgb(177, 151, 252);

        [UiName("Violet 4")]
        [UiInfo("Mid-range violet in the open-color standard.")]
        public static Color Violet4 => Color.FromArgb(151, 117, 250);

        [UiName("Violet 5")]
        [UiInfo("Mid-range violet in the open-color standard.")]
        public static Color Violet5 => Color.FromArgb(132, 94, 247);

        [UiName("Violet 6")]
        [UiInfo("The fourth darkest violet in the open-color standard.")]
        public static Color Violet6 => Color.FromArgb(121, 80, 242);

        [UiName("Violet 7")]
        [UiInfo("The third darkest violet in the open-color standard.")]
        public static Color Violet7 => Color.FromArgb(112, 72, 232);

        [UiName("Violet 8")]
        [UiInfo("The second darkest violet in the open-color standard.")]
        public static Color Violet8 => Color.FromArgb(103, 65, 217);

        [UiName("Violet 9")]
        [UiInfo("The darkest violet in the open-color standard.")]
        public static Color Violet9 => Color.FromArgb(95, 61, 196);

        /// <summary>
        /// Indigo keeps blue at 255 through shade 3 and then lowers it slowly to 199, while red and
        /// green drop much further.
        /// </summary>
        [UiName("Indigo 0")]
        [UiInfo("The lightest indigo in the open-color standard.")]
        public static Color Indigo0 => Color.FromArgb(237, 242, 255);

        [UiName("Indigo 1")]
        [UiInfo("The second lightest indigo in the open-color standard.")]
        public static Color Indigo1 => Color.FromArgb(219, 228, 255);

        [UiName("Indigo 2")]
        [UiInfo("The third lightest indigo in the open-color standard.")]
        public static Color Indigo2 => Color.FromArgb(186, 200, 255);

        [UiName("Indigo 3")]
        [UiInfo("The fourth lightest indigo in the open-color standard.")]
        public static Color Indigo3 => Color.FromArgb(145, 167, 255);

        [UiName("Indigo 4")]
        [UiInfo("Mid-range indigo in the open-color standard.")]
        public static Color Indigo4 => Color.FromArgb(116, 143, 252);

        [UiName("Indigo 5")]
        [UiInfo("Mid-range indigo in the open-color standard.")]
        public static Color Indigo5 => Color.FromArgb(92, 124, 250);

        [UiName("Indigo 6")]
        [UiInfo("The fourth darkest indigo in the open-color standard.")]
        public static Color Indigo6 => Color.FromArgb(76, 110, 245);

        [UiName("Indigo 7")]
        [UiInfo("The third darkest indigo in the open-color standard.")]
        public static Color Indigo7 => Color.FromArgb(66, 99, 235);

        [UiName("Indigo 8")]
        [UiInfo("The second darkest indigo in the open-color standard.")]
        public static Color Indigo8 => Color.FromArgb(59, 91, 219);

        [UiName("Indigo 9")]
        [UiInfo("The darkest indigo in the open-color standard.")]
        public static Color Indigo9 => Color.FromArgb(54, 79, 199);

        /// <summary>
        /// Blue darkens mainly through red and green. At shade 9 the values are 24, 100, 171,
        /// compared with 231, 245, 255 at shade 0.
        /// </summary>
        [UiName("Blue 0")]
        [UiInfo("The lightest blue in the open-color standard.")]
        public static Color Blue0 => Color.FromArgb(231, 245, 255);

        [UiName("Blue 1")]
        [UiInfo("The second lightest blue in the open-color standard.")]
        public static Color Blue1 => Color.FromArgb(208, 235, 255);

        [UiName("Blue 2")]
        [UiInfo("The third lightest blue in the open-color standard.")]
        public static Color Blue2 => Color.FromArgb(165, 216, 255);

        [UiName("Blue 3")]
        [UiInfo("The fourth lightest blue in the open-color standard.")]
        public static Color Blue3 => Color.FromArgb(116, 192, 252);

        [UiName("Blue 4")]
        [UiInfo("Mid-range blue in the open-color standard.")]
        public static Color Blue4 => Color.FromArgb(77, 171, 247);

        [UiName("Blue 5")]
        [UiInfo("Mid-range blue in the open-color standard.")]
        public static Color Blue5 => Color.FromArgb(51, 154, 240);

        [UiName("Blue 6")]
        [UiInfo("The fourth darkest blue in the open-color standard.")]
        public static Color Blue6 => Color.FromArgb(34, 139, 230);

        [UiName("Blue 7")]
        [UiInfo("The third darkest blue in the open-color standard.")]
        public static Color Blue7 => Color.FromArgb(28, 126, 214);

        [UiName("Blue 8")]
        [UiInfo("The second darkest blue in the open-color standard.")]
        public static Color Blue8 => Color.FromArgb(25, 113, 194);

        [UiName("Blue 9")]
        [UiInfo("The darkest blue in the open-color standard.")]
        public static Color Blue9 => Color.FromArgb(24, 100, 171);

        /// <summary>
        /// Cyan keeps green and blue close together and lets red fall fastest, down to 11 at shade
        /// 9.
        /// </summary>
        [UiName("Cyan 0")]
        [UiInfo("The lightest cyan in the open-color standard.")]
        public static Color Cyan0 => Color.FromArgb(227, 250, 252);

        [UiName("Cyan 1")]
        [UiInfo("The second lightest cyan in the open-color standard.")]
        public static Color Cyan1 => Color.FromArgb(197, 246, 250);

        [UiName("Cyan 2")]
        [UiInfo("The third lightest cyan in the open-color standard.")]
        public static Color Cyan2 => Color.FromArgb(153, 233, 242);

        [UiName("Cyan 3")]
        [UiInfo("The fourth lightest cyan in the open-color standard.")]
        public static Color Cyan3 => Color.FromArgb(102, 217, 232);

        [UiName("Cyan 4")]
        [UiInfo("Mid-range cyan in the open-color standard.")]
        public static Color Cyan4 => Color.FromArgb(59, 201, 219);

        [UiName("Cyan 5")]
        [UiInfo("Mid-range cyan in the open-color standard.")]
        public static Color Cyan5 => Color.FromArgb(34, 184, 207);

        [UiName("Cyan 6")]
        [UiInfo("The fourth darkest cyan in the open-color standard.")]
        public static Color Cyan6 => Color.FromArgb(21, 170, 191);

        [UiName("Cyan 7")]
        [UiInfo("The third darkest cyan in the open-color standard.")]
        public static Color Cyan7 => Color.FromArgb(16, 152, 173);

        [UiName("Cyan 8")]
        [UiInfo("The second darkest cyan in the open-color standard.")]
        public static Color Cyan8 => Color.FromArgb(12, 133, 153);

        [UiName("Cyan 9")]
        [UiInfo("The darkest cyan in the open-color standard.")]
        public static Color Cyan9 => Color.FromArgb(11, 114, 133);

        /// <summary>
        /// Teal has green as its highest channel in every shade. Red falls from 230 to 8 across the
        /// ten steps.
        /// </summary>
        [UiName("Teal 0")]
        [UiInfo("The lightest teal in the open-color standard.")]
        public static Color Teal0 => Color.FromArgb(230, 252, 245);

        [UiName("Teal 1")]
        [UiInfo("The second lightest teal in the open-color standard.")]
        public static Color Teal1 => Color.FromArgb(195, 250, 232);

        [UiName("Teal 2")]
        [UiInfo("The third lightest teal in the open-color standard.")]
        public static Color Teal2 => Color.FromArgb(150, 242, 215);

        [UiName("Teal 3")]
        [UiInfo("The fourth lightest teal in the open-color standard.")]
        public static Color Teal3 => Color.FromArgb(99, 230, 190);

        [UiName("Teal 4")]
        [UiInfo("Mid-range teal in the open-color standard.")]
        public static Color Teal4 => Color.FromArgb(56, 217, 169);

        [UiName("Teal 5")]
        [UiInfo("Mid-range teal in the open-color standard.")]
        public static Color Teal5 => Color.FromArgb(32, 201, 151);

        [UiName("Teal 6")]
        [UiInfo("The fourth darkest teal in the open-color standard.")]
        public static Color Teal6 => Color.FromArgb(18, 184, 134);

        [UiName("Teal 7")]
        [UiInfo("The third darkest teal in the open-color standard.")]
        public static Color Teal7 => Color.FromArgb(12, 166, 120);

        [UiName("Teal 8")]
        [UiInfo("The second darkest teal in the open-color standard.")]
        public static Color Teal8 => Color.FromArgb(9, 146, 104);

        [UiName("Teal 9")]
        [UiInfo("The darkest teal in the open-color standard.")]
        public static Color Teal9 => Color.FromArgb(8, 127, 91);

        /// <summary>
        /// Green also peaks in the green channel throughout, reaching (43, 138, 62) at shade 9.
        /// </summary>
        [UiName("Green 0")]
        [UiInfo("The lightest green in the open-color standard.")]
        public static Color Green0 => Color.FromArgb(235, 251, 238);

        [UiName("Green 1")]
        [UiInfo("The second lightest green in the open-color standard.")]
        public static Color Green1 => Color.FromArgb(211, 249, 216);

        [UiName("Green 2")]
        [UiInfo("The third lightest green in the open-color standard.")]
        public static Color Green2 => Color.FromArgb(178, 242, 187);

        [UiName("Green 3")]
        [UiInfo("The fourth lightest green in the open-color standard.")]
        public static Color Green3 => Color.FromArgb(140, 233, 154);

        [UiName("Green 4")]
        [UiInfo("Mid-range green in the open-color standard.")]
        public static Color Green4 => Color.FromArgb(105, 219, 124);

        [UiName("Green 5")]
        [UiInfo("Mid-range green in the open-color standard.")]
        public static Color Green5 => Color.FromArgb(81, 207, 102);

        [UiName("Green 6")]
        [UiInfo("The fourth darkest green in the open-color standard.")]
        public static Color Green6 => Color.FromArgb(64, 192, 87);

        [UiName("Green 7")]
        [UiInfo("The third darkest green in the open-color standard.")]
        public static Color Green7 => Color.FromArgb(55, 178, 77);

        [UiName("Green 8")]
        [UiInfo("The second darkest green in the open-color standard.")]
        public static Color Green8 => Color.FromArgb(47, 158, 68);

        [UiName("Green 9")]
        [UiInfo("The darkest green in the open-color standard.")]
        public static Color Green9 => Color.FromArgb(43, 138, 62);

        /// <summary>
        /// Lime lets blue fall fastest, down to 13 at shade 9, while green stays the highest
        /// channel.
        /// </summary>
        [UiName("Lime 0")]
        [UiInfo("The lightest lime in the open-color standard.")]
        public static Color Lime0 => Color.FromArgb(244, 252, 227);

        [UiName("Lime 1")]
        [UiInfo("The second lightest lime in the open-color standard.")]
        public static Color Lime1 => Color.FromArgb(233, 250, 200);

        [UiName("Lime 2")]
        [UiInfo("The third lightest lime in the open-color standard.")]
        public static Color Lime2 => Color.FromArgb(216, 245, 162);

        [UiName("Lime 3")]
        [UiInfo("The fourth lightest lime in the open-color standard.")]
        public static Color Lime3 => Color.FromArgb(192, 235, 117);

        [UiName("Lime 4")]
        [UiInfo("Mid-range lime in the open-color standard.")]
        public static Color Lime4 => Color.FromArgb(169, 227, 75);

        [UiName("Lime 5")]
        [UiInfo("Mid-range lime in the open-color standard.")]
        public static Color Lime5 => Color.FromArgb(148, 216, 45);

        [UiName("Lime 6")]
        [UiInfo("The fourth darkest lime in the open-color standard.")]
        public static Color Lime6 => Color.FromArgb(130, 201, 30);

        [UiName("Lime 7")]
        [UiInfo("The third darkest lime in the open-color standard.")]
        public static Color Lime7 => Color.FromArgb(116, 184, 22);

        [UiName("Lime 8")]
        [UiInfo("The second darkest lime in the open-color standard.")]
        public static Color Lime8 => Color.FromArgb(102, 168, 15);

        [UiName("Lime 9")]
        [UiInfo("The darkest lime in the open-color standard.")]
        public static Color Lime9 => Color.FromArgb(92, 148, 13);

        /// <summary>
        /// Yellow holds red at 255 through shade 4 and darkens by dropping blue first and then
        /// green.
        /// </summary>
        [UiName("Yellow 0")]
        [UiInfo("The lightest yellow in the open-color standard.")]
        public static Color Yellow0 => Color.FromArgb(255, 249, 219);

        [UiName("Yellow 1")]
        [UiInfo("The second lightest yellow in the open-color standard.")]
        public static Color Yellow1 => Color.FromArgb(255, 243, 191);

        [UiName("Yellow 2")]
        [UiInfo("The third lightest yellow in the open-color standard.")]
        public static Color Yellow2 => Color.FromArgb(255, 236, 153);

        [UiName("Yellow 3")]
        [UiInfo("The fourth lightest yellow in the open-color standard.")]
        public static Color Yellow3 => Color.FromArgb(255, 224, 102);

        [UiName("Yellow 4")]
        [UiInfo("Mid-range yellow in the open-color standard.")]
        public static Color Yellow4 => Color.FromArgb(255, 212, 59);

        [UiName("Yellow 5")]
        [UiInfo("Mid-range yellow in the open-color standard.")]
        public static Color Yellow5 => Color.FromArgb(252, 196, 25);

        [UiName("Yellow 6")]
        [UiInfo("The fourth darkest yellow in the open-color standard.")]
        public static Color Yellow6 => Color.FromArgb(250, 176, 5);

        /// <summary>
        /// Yellow7, Yellow8 and Yellow9 all have a blue channel of 0, the lowest a channel can
        /// hold. Further darkening therefore comes only from red and green.
        /// </summary>
        [UiName("Yellow 7")]
        [UiInfo("The third darkest yellow in the open-color standard.")]
        public static Color Yellow7 => Color.FromArgb(245, 159, 0);

        [UiName("Yellow 8")]
        [UiInfo("The second darkest yellow in the open-color standard.")]
        public static Color Yellow8 => Color.FromArgb(240, 140, 0);

        [UiName("Yellow 9")]
        [UiInfo("The darkest yellow in the open-color standard.")]
        public static Color Yellow9 => Color.FromArgb(230, 119, 0);

        /// <summary>
        /// Like RedX, this is a literal value outside the 0..9 table, so only direct reads return
        /// it. It continues the darkening from Yellow9 (230, 119, 0).
        /// </summary>
        [UiName("Yellow X")]
        [UiInfo("A non-standard addition to the open-color palette to provide a shade of yellow darker than 'Yellow 9'.")]
        public static Color YellowX => Color.FromArgb(214, 96, 0);

        /// <summary>
        /// This is a second step past YellowX. Yellow is the only family here with two entries
        /// beyond shade 9.
        /// </summary>
        [UiName("Yellow Y")]
        [UiInfo("A non-standard addition to the open-color palette to provide a shade of yellow darker than 'Yellow X'.")]
        public static Color YellowY => Color.FromArgb(193, 71, 0);

        /// <summary>
        /// Orange keeps red at 255 through shade 5, and its blue channel drops to single digits
        /// from shade 7 on.
        /// </summary>
        [UiName("Orange 0")]
        [UiInfo("The lightest orange in the open-color standard.")]
        public static Color Orange0 => Color.FromArgb(255, 244, 230);

        [UiName("Orange 1")]
        [UiInfo("The second lightest orange in the open-color standard.")]
        public static Color Orange1 => Color.FromArgb(255, 232, 204);

        [UiName("Orange 2")]
        [UiInfo("The third lightest orange in the open-color standard.")]
        public static Color Orange2 => Color.FromArgb(255, 216, 168);

        [UiName("Orange 3")]
        [UiInfo("The fourth lightest orange in the open-color standard.")]
        public static Color Orange3 => Color.FromArgb(255, 192, 120);

        [UiName("Orange 4")]
        [UiInfo("Mid-range orange in the open-color standard.")]
        public static Color Orange4 => Color.FromArgb(255, 169, 77);

        [UiName("Orange 5")]
        [UiInfo("Mid-range orange in the open-color standard.")]
        public static Color Orange5 => Color.FromArgb(255, 146, 43);

        [UiName("Orange 6")]
        [UiInfo("The fourth darkest orange in the open-color standard.")]
        public static Color Orange6 => Color.FromArgb(253, 126, 20);

        [UiName("Orange 7")]
        [UiInfo("The third darkest orange in the open-color standard.")]
        public static Color Orange7 => Color.FromArgb(247, 103, 7);

        [UiName("Orange 8")]
        [UiInfo("The second darkest orange in the open-color standard.")]
        public static Color Orange8 => Color.FromArgb(232, 89, 12);

        [UiName("Orange 9")]
        [UiInfo("The darkest orange in the open-color standard.")]
        public static Color Orange9 => Color.FromArgb(217, 72, 15);

        /// <summary>
        /// OrangeX is the last of the extra shades and, like the others, is absent from Create's
        /// switch. MatchFamily therefore cannot report it even for a target equal to it, and
        /// returns the nearest listed shade instead.
        /// </summary>
        [UiName("Orange X")]
        [UiInfo("A non-standard addition to the open-color palette to provide a shade of orange darker than 'Orange 9'.")]
        public static Color OrangeX => Color.FromArgb(190, 52, 14);

        #endregion
    }
}
