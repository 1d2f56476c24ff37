/*
 * Supplies the built-in colour gradients and turns text notation into gradients. Each named
 * gradient is a static property tagged with a NomenAttribute. The computed properties build a new
 * GripGradient from a fixed grip table on every read. The auto-properties near the end of the
 * class are built once, when the type is initialised. BuildStandardDictionary reflects over those
 * properties the first time any lookup runs and caches one instance per attribute in _presets,
 * which StandardNames, GetStandardGradient, IsPreset and PopulateContextMenu all read. TryParse
 * first tries a named lookup, then parses a braced, comma-separated colour list with optional
 * location, progression, colour-space and range notation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Special;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using MathNet.Numerics;
using Color = Eto.Drawing.Color;
using Colors = Eto.Drawing.Colors;

namespace Grasshopper.Types.Colour
{
    /// <summary>
    ///     Defines a set of standard gradients.
    /// </summary>
    /// <remarks>
    ///     Static properties must be non-null and appear in the order that they are to appear in context menus, within
    ///     categories.
    /// </remarks>
    public static class StandardGradients
    {

    #region Delineation

        //
        //	'Standard'			-	the menu section shared by all standard gradients
        //		'Monotone'		-	colours from black to white via a single hue
        //		'Analytic'		-	generic analytic scales
        //		'Diagram'		-	colour-coding for diagrams
        //		'Somber'		-	dark colour-coding for diagrams
        //		'Natural'		-	colours with natural associations (e.g. Soil, Forest, Venus)
        //		'Scientific'	-	scientific sets (e.g. oceanographic, colour vision, geological time)
        //		'Topography'	-	topographic colours in metres (e.g. Bathymetry)
        //

        private const string Standard = "Standard";
        /// <summary>
        /// Used only by Grey through RoyalBlue, the auto-properties near the end of the class;
        /// renaming it changes the grouping value stored in every one of their attributes.
        /// </summary>
        private const string Monotone = "Monotone";
        /// <summary>
        /// Used only by Traffic through Blackbody, the ten auto-properties that follow the Monotone
        /// group near the end of the class.
        /// </summary>
        private const string Analytic = "Analytic";
        /// <summary>
        /// Shared by the named, intuitive and five-colour palette regions; those regions keep apart
        /// only through the final integer argument of their attributes (1, 2 and 3).
        /// </summary>
        private const string Diagram = "Diagram";
        /// <summary>
        /// Shared by the three-grip somber gradients and the Somber series that follows them, again
        /// told apart by the final attribute argument.
        /// </summary>
        private const string Somber = "Somber";

        /// <summary>
        /// Tags Soil through Neptune: the seasonal, terran and planetary gradients.
        /// </summary>
        private const string Natural = "Natural";

        /// <summary>
        /// Tags the normalised scientific scales, the colour-vision sets and the three geological
        /// time scales.
        /// </summary>
        private const string Scientific = "Scientific";
        /// <summary>
        /// Tags the six elevation and depth gradients, whose grip locations are given in metres.
        /// </summary>
        private const string Topography = "Topography";

    #endregion

    #region Named standard gradients

        /// <summary>
        /// Builds a GripGradient from (location, colour) tuples, wrapping each tuple in a
        /// GradientGrip in argument order. The auto-properties near the end of the class use it to
        /// keep their grip tables short; the computed properties build GradientGrip arrays directly
        /// instead.
        /// </summary>
        private static GripGradient Create(Progression progression, Space space, params (double, Color)[] grips)
        {
            // Item1 of each tuple becomes the grip location and Item2 its colour; Convert maps the
            // whole params array before the constructor sees it.
            return new GripGradient(progression, space, grips.Convert((g) => new GradientGrip(g.Item1, g.Item2)));
        }

        /// <summary>
        ///     'Zebra': Ten (10) sharp transitions from white to black.
        /// </summary>
        [Nomen("Zebra|A", "Ten sharp transitions from white to black.", Standard, Diagram, 1)]
        public static Gradient Zebra
        {
            // Eleven grips alternate white and black at steps of 0.1 from 0 to 1, so there are ten
            // intervals between neighbouring grips, which gives the ten transitions named in the
            // attribute.
            get
            {
                // The array and the gradient are rebuilt on every read, so each direct caller gets
                // its own instance; only the copy cached by BuildStandardDictionary is shared.
                var grips = new[]
                {
                    new GradientGrip(0.0, Colors.White), new GradientGrip(.1, Colors.Black),
                    new GradientGrip(0.2, Colors.White), new GradientGrip(.3, Colors.Black),
                    new GradientGrip(0.4, Colors.White), new GradientGrip(.5, Colors.Black),
                    new GradientGrip(0.6, Colors.White), new GradientGrip(.7, Colors.Black),
                    new GradientGrip(0.8, Colors.White), new GradientGrip(.9, Colors.Black),
                    new GradientGrip(1.0, Colors.White)
                };

                // Zebra is the only gradient in this region that uses Nearest; the others here use
                // Immediate.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Spectral6': Six discontinuous spectral colours by 'Interactive Things'.
        /// </summary>
        [Nomen("Spectral 6|B", "Six discontinuous spectral colours by 'Interactive Things'.", Standard, Diagram, 1)]
        public static Gradient Spectral6
        {
            // Six grips sit at integer locations 0 through 5, one per colour, so the locations
            // span 0 to 5 rather than 0 to 1. A sample at 2.5 lies between the third and fourth
            // grips.
            get
            {
                // See: https://studiointeractivethings.com/colour-palettes/
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(88, 132, 179, 255)), // Dark Pastel Blue
                    new GradientGrip(1, Color.FromArgb(204, 102, 134, 255)), // Dark Pastel Magenta
                    new GradientGrip(2, Color.FromArgb(232, 123, 112, 255)), // Dark Pastel Red
                    new GradientGrip(3, Color.FromArgb(229, 207, 108, 255)), // Dark Pastel Orange
                    new GradientGrip(4, Color.FromArgb(145, 190, 100, 255)), // Dark Pastel Yellow
                    new GradientGrip(5, Color.FromArgb(91, 190, 148, 255)) // Dark Pastel Green
                };

                // Immediate in Rgb space, the same pairing as Paired10, Mixed12, Rainbow18 and
                // Logarithmic in this region.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Paired10': Ten (10) discontinuous paired colours by Cynthia Brewer.
        /// </summary>
        [Nomen("Paired 10|B", "Ten discontinuous paired colours by Cynthia Brewer.", Standard, Diagram, 1)]
        public static Gradient Paired10
        {
            // Ten grips at integers 0 through 9. As the inline names show, the colours alternate
            // between a lighter and a darker member of each hue pair.
            get
            {
                // See: http://colorbrewer2.org/
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(166, 206, 227, 255)), // Light Blue
                    new GradientGrip(1, Color.FromArgb(31, 120, 180, 255)), // Blue
                    new GradientGrip(2, Color.FromArgb(178, 223, 138, 255)), // Light Green
                    new GradientGrip(3, Color.FromArgb(51, 160, 44, 255)), // Green
                    new GradientGrip(4, Color.FromArgb(251, 154, 153, 255)), // Light Red
                    new GradientGrip(5, Color.FromArgb(227, 26, 28, 255)), // Red
                    new GradientGrip(6, Color.FromArgb(253, 191, 111, 255)), // Light Orange
                    new GradientGrip(7, Color.FromArgb(255, 127, 0, 255)), // Orange
                    new GradientGrip(8, Color.FromArgb(202, 178, 214, 255)), // Light Violet
                    new GradientGrip(9, Color.FromArgb(106, 61, 154, 255)) // Violet
                };

                // Same integer layout and Immediate progression as Spectral6, with four more
                // colours.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Mixed12': Twelve (12) discontinuous mixed colours by 'Interactive Things'.
        /// </summary>
        [Nomen("Mixed 12|D", "Twelve discontinuous mixed colours by 'Interactive Things'.", Standard, Diagram, 1)]
        public static Gradient Mixed12
        {
            // Twelve grips at integers 0 through 11. Every odd location repeats a Spectral6 colour
            // in the same order (1 holds Spectral6's grip 0, 3 its grip 1, and so on up to 11),
            // and each of them is preceded by a lighter companion at the even location.
            get
            {
                // See: https://studiointeractivethings.com/colour-palettes/
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(182, 206, 229, 255)), // Light Pastel Blue
                    new GradientGrip(1, Color.FromArgb(88, 132, 179, 255)), // Dark Pastel Blue
                    new GradientGrip(2, Color.FromArgb(229, 181, 197, 255)), // Light Pastel Magenta
                    new GradientGrip(3, Color.FromArgb(204, 102, 134, 255)), // Dark Pastel Magenta
                    new GradientGrip(4, Color.FromArgb(242, 206, 193, 255)), // Light Pastel Red
                    new GradientGrip(5, Color.FromArgb(232, 123, 112, 255)), // Dark Pastel Red
                    new GradientGrip(6, Color.FromArgb(249, 235, 170, 255)), // Light Pastel Orange
                    new GradientGrip(7, Color.FromArgb(229, 207, 108, 255)), // Dark Pastel Orange
                    new GradientGrip(8, Color.FromArgb(204, 229, 181, 255)), // Light Pastel Yellow
                    new GradientGrip(9, Color.FromArgb(145, 190, 100, 255)), // Dark Pastel Yellow
                    new GradientGrip(10, Color.FromArgb(182, 227, 209, 255)), // Light Pastel Green
                    new GradientGrip(11, Color.FromArgb(91, 190, 148, 255)) // Dark Pastel Green
                };

                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Rainbow18': Eighteen (18) discontinuous colour bands from 'KST visualizer'.
        /// </summary>
        [Nomen("Rainbow 18|E", "Eighteen discontinuous colour bands from 'KST visualizer'.", Standard, Diagram, 1)]
        public static Gradient Rainbow18
        {
            // Nineteen grips bound eighteen intervals between 0 and 1. The inner grips are spaced
            // 0.0625 apart, while the grips at 0.0078 and 0.9922 sit just inside the two ends. The
            // last two grips share the same white, so the final short interval has white at both
            // ends.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(0, 0, 0, 255)),
                    new GradientGrip(0.0078, Color.FromArgb(150, 0, 150, 255)),
                    new GradientGrip(0.0625, Color.FromArgb(200, 0, 200, 255)),
                    new GradientGrip(0.1250, Color.FromArgb(100, 100, 150, 255)),
                    new GradientGrip(0.1875, Color.FromArgb(100, 100, 200, 255)),
                    new GradientGrip(0.2500, Color.FromArgb(100, 100, 255, 255)),
                    new GradientGrip(0.3125, Color.FromArgb(0, 140, 0, 255)),
                    new GradientGrip(0.3750, Color.FromArgb(150, 170, 0, 255)),
                    new GradientGrip(0.4375, Color.FromArgb(200, 200, 0, 255)),
                    new GradientGrip(0.5000, Color.FromArgb(150, 200, 0, 255)),
                    new GradientGrip(0.5625, Color.FromArgb(200, 255, 120, 255)),
                    new GradientGrip(0.6250, Color.FromArgb(255, 255, 0, 255)),
                    new GradientGrip(0.6875, Color.FromArgb(255, 200, 0, 255)),
                    new GradientGrip(0.7500, Color.FromArgb(255, 160, 0, 255)),
                    new GradientGrip(0.8125, Color.FromArgb(255, 125, 0, 255)),
                    new GradientGrip(0.8750, Color.FromArgb(200, 50, 100, 255)),
                    new GradientGrip(0.9375, Color.FromArgb(175, 50, 75, 255)),
                    new GradientGrip(0.9922, Color.FromArgb(255, 255, 255, 255)),
                    new GradientGrip(1.0000, Color.FromArgb(255, 255, 255, 255))
                };

                // Immediate in Rgb; the narrow first interval from 0 to 0.0078 is the only one
                // that starts at black.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Logarithmic': Base-10 logarithmic scale from 10^-5 to 10^5 using the Open Colour Standard.
        /// </summary>
        [Nomen("Logarithmic|F", "Base-10 logarithmic scale from 1e-5 to 1e+5 based on the Open Color Standard.", Standard,
            Diagram, 1)]
        public static Gradient Logarithmic
        {
            // Grips follow 1 to 9 times each power of ten from 1e-5 up to 1e4, after a zero grip
            // and before a single black grip at 1e5, for 92 grips in all. The locations are plain
            // linear numbers; the logarithmic behaviour comes only from this decade spacing, and
            // each decade uses nine shades of one colour family.
            get
            {
                // See: https://yeun.github.io/open-color/
                var grips = new[]
                {
                    // greyscale
                    new GradientGrip(0E+00, Color.FromArgb(248, 249, 250, 255)),
                    new GradientGrip(1E-05, Color.FromArgb(241, 243, 245, 255)),
                    new GradientGrip(2E-05, Color.FromArgb(233, 236, 239, 255)),
                    new GradientGrip(3E-05, Color.FromArgb(222, 226, 230, 255)),
                    new GradientGrip(4E-05, Color.FromArgb(206, 212, 218, 255)),
                    new GradientGrip(5E-05, Color.FromArgb(173, 181, 189, 255)),
                    new GradientGrip(6E-05, Color.FromArgb(134, 142, 150, 255)),
                    new GradientGrip(7E-05, Color.FromArgb(73, 80, 87, 255)),
                    new GradientGrip(8E-05, Color.FromArgb(52, 58, 64, 255)),
                    new GradientGrip(9E-05, Color.FromArgb(33, 37, 41, 255)),

                    // indigo
                    new GradientGrip(1.0E-04, Color.FromArgb(219, 228, 255, 255)),
                    new GradientGrip(2.0E-04, Color.FromArgb(186, 200, 255, 255)),
                    new GradientGrip(3.0E-04, Color.FromArgb(145, 167, 255, 255)),
                    new GradientGrip(4.0E-04, Color.FromArgb(116, 143, 252, 255)),
                    new GradientGrip(5.0E-04, Color.FromArgb(92, 124, 250, 255)),
                    new GradientGrip(6.0E-04, Color.FromArgb(76, 110, 245, 255)),
                    new GradientGrip(7.0E-04, Color.FromArgb(66, 99, 235, 255)),
                    new GradientGrip(8.0E-04, Color.FromArgb(59, 91, 219, 255)),
                    new GradientGrip(9.0E-04, Color.FromArgb(54, 79, 199, 255)),

                    // blue
                    new GradientGrip(1.0E-03, Color.FromArgb(231, 245, 255, 255)),
                    new GradientGrip(2.0E-03, Color.FromArgb(208, 235, 255, 255)),
                    new GradientGrip(3.0E-03, Color.FromArgb(165, 216, 255, 255)),
                    new GradientGrip(4.0E-03, Color.FromArgb(116, 192, 252, 255)),
                    new GradientGrip(5.0E-03, Color.FromArgb(77, 171, 247, 255)),
                    new GradientGrip(6.0E-03, Color.FromArgb(51, 154, 240, 255)),
                    new GradientGrip(7.0E-03, Color.FromArgb(34, 139, 230, 255)),
                    new GradientGrip(8.0E-03, Color.FromArgb(28, 126, 214, 255)),
                    new GradientGrip(9.0E-03, Color.FromArgb(25, 113, 194, 255)),

                    // cyan
                    new GradientGrip(1.0E-02, Color.FromArgb(197, 246, 250, 255)),
                    new GradientGrip(2.0E-02, Color.FromArgb(153, 233, 242, 255)),
                    new GradientGrip(3.0E-02, Color.FromArgb(102, 217, 232, 255)),
                    new GradientGrip(4.0E-02, Color.FromArgb(59, 201, 219, 255)),
                    new GradientGrip(5.0E-02, Color.FromArgb(34, 184, 207, 255)),
                    new GradientGrip(6.0E-02, Color.FromArgb(21, 170, 191, 255)),
                    new GradientGrip(7.0E-02, Color.FromArgb(16, 152, 173, 255)),
                    new GradientGrip(8.0E-02, Color.FromArgb(12, 133, 153, 255)),
                    new GradientGrip(9.0E-02, Color.FromArgb(11, 114, 133, 255)),

                    // teal
                    new GradientGrip(1.0E-01, Color.FromArgb(195, 250, 232, 255)),
                    new GradientGrip(2.0E-01, Color.FromArgb(150, 242, 215, 255)),
                    new GradientGrip(3.0E-01, Color.FromArgb(99, 230, 190, 255)),
                    new GradientGrip(4.0E-01, Color.FromArgb(56, 217, 169, 255)),
                    new GradientGrip(5.0E-01, Color.FromArgb(32, 201, 151, 255)),
                    new GradientGrip(6.0E-01, Color.FromArgb(18, 184, 134, 255)),
                    new GradientGrip(7.0E-01, Color.FromArgb(12, 166, 120, 255)),
                    new GradientGrip(8.0E-01, Color.FromArgb(9, 146, 104, 255)),
                    new GradientGrip(9.0E-01, Color.FromArgb(8, 127, 91, 255)),

                    // green
                    new GradientGrip(1.0E+00, Color.FromArgb(211, 249, 216, 255)),
                    new GradientGrip(2.0E+00, Color.FromArgb(178, 242, 187, 255)),
                    new GradientGrip(3.0E+00, Color.FromArgb(140, 233, 154, 255)),
                    new GradientGrip(4.0E+00, Color.FromArgb(105, 219, 124, 255)),
                    new GradientGrip(5.0E+00, Color.FromArgb(81, 207, 102, 255)),
                    new GradientGrip(6.0E+00, Color.FromArgb(64, 192, 87, 255)),
                    new GradientGrip(7.0E+00, Color.FromArgb(55, 178, 77, 255)),
                    new GradientGrip(8.0E+00, Color.FromArgb(47, 158, 68, 255)),
                    new GradientGrip(9.0E+00, Color.FromArgb(43, 138, 62, 255)),

                    // yellow
                    new GradientGrip(1.0E+01, Color.FromArgb(255, 243, 191, 255)),
                    new GradientGrip(2.0E+01, Color.FromArgb(255, 236, 153, 255)),
                    new GradientGrip(3.0E+01, Color.FromArgb(255, 224, 102, 255)),
                    new GradientGrip(4.0E+01, Color.FromArgb(255, 212, 59, 255)),
                    new GradientGrip(5.0E+01, Color.FromArgb(252, 196, 25, 255)),
                    new GradientGrip(6.0E+01, Color.FromArgb(250, 176, 5, 255)),
                    new GradientGrip(7.0E+01, Color.FromArgb(245, 159, 0, 255)),
                    new GradientGrip(8.0E+01, Color.FromArgb(240, 140, 0, 255)),
                    new GradientGrip(9.0E+01, Color.FromArgb(230, 119, 0, 255)),

                    // red
                    new GradientGrip(1.0E+02, Color.FromArgb(255, 227, 227, 255)),
                    new GradientGrip(2.0E+02, Color.FromArgb(255, 201, 201, 255)),
                    new GradientGrip(3.0E+02, Color.FromArgb(255, 168, 168, 255)),
                    new GradientGrip(4.0E+02, Color.FromArgb(255, 135, 135, 255)),
                    new GradientGrip(5.0E+02, Color.FromArgb(255, 107, 107, 255)),
                    new GradientGrip(6.0E+02, Color.FromArgb(250, 82, 82, 255)),
                    new GradientGrip(7.0E+02, Color.FromArgb(240, 62, 62, 255)),
                    new GradientGrip(8.0E+02, Color.FromArgb(224, 49, 49, 255)),
                    new GradientGrip(9.0E+02, Color.FromArgb(201, 42, 42, 255)),

                    // grape
                    new GradientGrip(1.0E+03, Color.FromArgb(243, 217, 250, 255)),
                    new GradientGrip(2.0E+03, Color.FromArgb(238, 190, 250, 255)),
                    new GradientGrip(3.0E+03, Color.FromArgb(229, 153, 247, 255)),
                    new GradientGrip(4.0E+03, Color.FromArgb(218, 119, 242, 255)),
                    new GradientGrip(5.0E+03, Color.FromArgb(204, 93, 232, 255)),
                    new GradientGrip(6.0E+03, Color.FromArgb(190, 75, 219, 255)),
                    new GradientGrip(7.0E+03, Color.FromArgb(174, 62, 201, 255)),
                    new GradientGrip(8.0E+03, Color.FromArgb(156, 54, 181, 255)),
                    new GradientGrip(9.0E+03, Color.FromArgb(134, 46, 156, 255)),

                    // violet
                    new GradientGrip(1.0E+04, Color.FromArgb(229, 219, 255, 255)),
                    new GradientGrip(2.0E+04, Color.FromArgb(208, 191, 255, 255)),
                    new GradientGrip(3.0E+04, Color.FromArgb(177, 151, 252, 255)),
                    new GradientGrip(4.0E+04, Color.FromArgb(151, 117, 250, 255)),
                    new GradientGrip(5.0E+04, Color.FromArgb(132, 94, 247, 255)),
                    new GradientGrip(6.0E+04, Color.FromArgb(121, 80, 242, 255)),
                    new GradientGrip(7.0E+04, Color.FromArgb(112, 72, 232, 255)),
                    new GradientGrip(8.0E+04, Color.FromArgb(103, 65, 217, 255)),
                    new GradientGrip(9.0E+04, Color.FromArgb(95, 61, 196, 255)),

                    // black
                    new GradientGrip(1.0E+05, Color.FromArgb(0, 0, 0, 255))
                };

                // Worked example: 0.0035 lies between the blue grips at 3e-3 and 4e-3, so a
                // value's decade picks the colour family and its leading digit picks the shade.
                // Values of 1e5 and above meet only the black grip.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

    #endregion

    #region Intuitive Standard Gradients

        /// <summary>
        ///     'Happy-Happy': A pleasing progression from red to cream to green to blue.
        /// </summary>
        [Nomen("Happy Happy|A", "Pleasing spectral progression from red to cream to green to blue.", Standard, Diagram, 2)]
        public static Gradient HappyHappy
        {
            // Five grips at quarter steps from 0 to 1. All three gradients in this region pair
            // Cubic progression with RgbLinear space.
            get
            {
                // The yellow grip sits exactly at 0.5, so a midpoint sample lands on it.
                var grips = new[]
                {
                    new GradientGrip(0.0, Color.FromArgb(238, 64, 53, 255)), // red
                    new GradientGrip(0.25, Color.FromArgb(243, 119, 54, 255)), // orange
                    new GradientGrip(0.5, Color.FromArgb(253, 244, 152, 255)), // yellow
                    new GradientGrip(0.75, Color.FromArgb(123, 192, 67, 255)), // green
                    new GradientGrip(1.0, Color.FromArgb(3, 146, 207, 255)) // blue
                };

                return new GripGradient(Progression.Cubic, Space.RgbLinear, grips);
            }
        }

        /// <summary>
        ///     'Candy': A percentage based progression from pale yellow to dark purple with a bias towards the end of the scale.
        /// </summary>
        [Nomen("Candy|A", "Percentage based progression from pale yellow to dark purple with a bias towards the end of " +
                        "the scale.", Standard, Diagram, 2)]
        public static Gradient Candy
        {
            // Locations are percentages from 0 to 100. Pale yellow to pink takes the first 75
            // units, pink to violet the next 22, and violet to black only the last 3, which is how
            // the bias toward the end is built.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.0, Color.FromArgb(255, 255, 110, 255)), // pale yellow
                    new GradientGrip(75.0, Color.FromArgb(235, 95, 210, 255)), // pink
                    new GradientGrip(97.0, Color.FromArgb(100, 0, 120, 255)), // violet
                    new GradientGrip(100.0, Color.FromArgb(0, 0, 0, 255)) // black
                };

                // Cubic in RgbLinear; samples outside 0 to 100 fall beyond every grip.
                return new GripGradient(Progression.Cubic, Space.RgbLinear, grips);
            }
        }

        /// <summary>
        ///     'SousVideSteak': Steak done-ness parameterised at degrees Celcius, a dark gradient which may be customised to
        ///     temperature ranges for a variety of animals.
        /// </summary>
        [Nomen("Sous-vide Steak|B", "Steak done-ness parameterised at degrees Celsius.", Standard, Diagram, 2)]
        public static Gradient SousVideSteak
        {
            // Grips run in 5-degree steps from 45 to 65, so a temperature of 57.5 lies midway
            // between the 55 and 60 grips.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(45, Color.FromArgb(165, 90, 155, 255)), // violet
                    new GradientGrip(50, Color.FromArgb(215, 40, 35, 255)), // rare
                    new GradientGrip(55, Color.FromArgb(230, 70, 69, 255)), // medium rare
                    new GradientGrip(60, Color.FromArgb(200, 115, 105, 255)), // medium well
                    new GradientGrip(65, Color.FromArgb(135, 115, 115, 255)) // well
                };

                // Input must already be in the grip units (degrees here); nothing in this getter
                // rescales values.
                return new GripGradient(Progression.Cubic, Space.RgbLinear, grips);
            }
        }

    #endregion

    #region Five-colour discontinuous 'Spacefaring' gradients

        /// <summary>
        ///     'HortusBotanicus': Palette of five (5) colours.
        /// </summary>
        [Nomen("Hortus Botanicus|A", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient HortusBotanicus
        {
            // Five grips at integers 0 through 4, one per colour. All ten palettes in this region
            // share this 0 to 4 layout with Nearest progression and Rgb space, so one set of input
            // values indexes any of them.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(230, 162, 0, 255)), // yellow
                    new GradientGrip(1, Color.FromArgb(196, 181, 0, 255)), // sphagnum
                    new GradientGrip(2, Color.FromArgb(133, 163, 0, 255)), // pine
                    new GradientGrip(3, Color.FromArgb(75, 135, 0, 255)), // spruce
                    new GradientGrip(4, Color.FromArgb(33, 108, 0, 255)) // forest
                };

                // Nearest in Rgb, shared across this region.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'GaneshasBlessing': Palette of five (5) colours.
        /// </summary>
        [Nomen("Ganesha's Blessing|B", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient GaneshasBlessing
        {
            // Starts at cream, then moves through increasingly dark warm colours to maroon at
            // location 4.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(242, 221, 157, 255)), // cream
                    new GradientGrip(1, Color.FromArgb(255, 198, 25, 255)), // corn
                    new GradientGrip(2, Color.FromArgb(230, 143, 23, 255)), // ochre
                    new GradientGrip(3, Color.FromArgb(242, 73, 87, 255)), // crimson
                    new GradientGrip(4, Color.FromArgb(166, 50, 98, 255)) // maroon
                };

                // Same 0 to 4 Nearest layout as the rest of the region.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'ChocolateMoose': Palette of five (5) colours.
        /// </summary>
        [Nomen("Chocolate Moose|C", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient ChocolateMoose
        {
            // Lightness rises over the first three grips (charcoal, grey, silver) and falls over
            // the last two, so location 2 holds the lightest colour.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(79, 79, 89, 255)), // charcoal
                    new GradientGrip(1, Color.FromArgb(151, 151, 163, 255)), // grey
                    new GradientGrip(2, Color.FromArgb(208, 209, 213, 255)), // silver
                    new GradientGrip(3, Color.FromArgb(173, 128, 86, 255)), // caramel
                    new GradientGrip(4, Color.FromArgb(89, 36, 13, 255)) // chocolate
                };

                // Same 0 to 4 Nearest layout.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'IcecreamFromItaly': Palette of five (5) colours.
        /// </summary>
        [Nomen("Icecream from Italy|D", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient IcecreamFromItaly
        {
            // The first three grips are pale to bright greens and the last two are pink to ruby,
            // so the hue changes sharply between locations 2 and 3.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(247, 247, 221, 255)), // birch
                    new GradientGrip(1, Color.FromArgb(210, 238, 150, 255)), // sage
                    new GradientGrip(2, Color.FromArgb(172, 228, 78, 255)), // lime
                    new GradientGrip(3, Color.FromArgb(227, 77, 131, 255)), // pastel-pink
                    new GradientGrip(4, Color.FromArgb(155, 28, 74, 255)) // ruby
                };

                // Same 0 to 4 Nearest layout.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'NerdFlirt': Palette of five (5) colours.
        /// </summary>
        [Nomen("Nerd Flirt|E", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient NerdFlirt
        {
            // Three teals at locations 0 to 2 are followed by sand and orange at 3 and 4, so the
            // break in hue falls between 2 and 3.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(166, 209, 201, 255)), // light teal
                    new GradientGrip(1, Color.FromArgb(111, 196, 191, 255)), // teal
                    new GradientGrip(2, Color.FromArgb(0, 170, 170, 255)), // dark teal
                    new GradientGrip(3, Color.FromArgb(238, 219, 138, 255)), // dark sand
                    new GradientGrip(4, Color.FromArgb(255, 217, 64, 255)) // orange
                };

                // Same 0 to 4 Nearest layout.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'GoodNewsBadNews': Palette of five (5) colours.
        /// </summary>
        [Nomen("Good News Bad News|F", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient GoodNewsBadNews
        {
            // White at 0, three moss greens at 1 to 3 and rose at 4, so the two ends are the odd
            // ones out.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(255, 255, 255, 255)), // white
                    new GradientGrip(1, Color.FromArgb(170, 191, 124, 255)), // spring moss
                    new GradientGrip(2, Color.FromArgb(125, 153, 107, 255)), // moss
                    new GradientGrip(3, Color.FromArgb(104, 128, 89, 255)), // dark moss
                    new GradientGrip(4, Color.FromArgb(230, 184, 187, 255)) // rose
                };

                // Same 0 to 4 Nearest layout.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'ActiValue': Palette of five (5) colours.
        /// </summary>
        [Nomen("ActiValue|G", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient ActiValue
        {
            // Three blues at 0 to 2 are followed by a grey at 3 and orange at 4.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(0, 52, 99, 255)), // dark blue
                    new GradientGrip(1, Color.FromArgb(0, 68, 135, 255)), // blue
                    new GradientGrip(2, Color.FromArgb(121, 209, 243, 255)), // light blue
                    new GradientGrip(3, Color.FromArgb(175, 161, 147, 255)), // grey
                    new GradientGrip(4, Color.FromArgb(253, 85, 0, 255)) // orange
                };

                // Same 0 to 4 Nearest layout.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Conceptuality': Palette of five (5) colours.
        /// </summary>
        [Nomen("Conceptuality|H", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient Conceptuality
        {
            // White sits at the middle location 2, with darker purples before it and greys after
            // it.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(102, 10, 56, 255)), // purple
                    new GradientGrip(1, Color.FromArgb(171, 0, 85, 255)), // seashell
                    new GradientGrip(2, Color.FromArgb(255, 255, 255, 255)), // white_smoke
                    new GradientGrip(3, Color.FromArgb(171, 167, 145, 255)), // grey
                    new GradientGrip(4, Color.FromArgb(128, 122, 96, 255)) // dimgrey
                };

                // Same 0 to 4 Nearest layout.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        // <summary>
        //		'Remembrance': Palette of five (5) colours.
        // </summary>
        [Nomen("Remembrance|I", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient Remembrance
        {
            // Three very dark grips at 0 to 2 are followed by two greens at 3 and 4.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(23, 22, 26, 255)), // howlite_black
                    new GradientGrip(1, Color.FromArgb(43, 38, 51, 255)), // nightshade_purple
                    new GradientGrip(2, Color.FromArgb(62, 54, 77, 255)), // bloodstone_purple
                    new GradientGrip(3, Color.FromArgb(137, 166, 83, 255)), // aventurine
                    new GradientGrip(4, Color.FromArgb(179, 204, 133, 255)) // olivine
                };

                // Same 0 to 4 Nearest layout.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        // <summary>
        //		'MellowGold': Palette of five (5) colours.
        // </summary>
        [Nomen("Mellow Gold|J", "Palette of five colours designed by Marit Dolan.", Standard, Diagram, 3)]
        public static Gradient MellowGold
        {
            // Two slate greys at 0 and 1, yellow-green at 2, and two dark browns at 3 and 4.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0, Color.FromArgb(44, 76, 88, 255)), // dark_slate_gray
                    new GradientGrip(1, Color.FromArgb(143, 169, 179, 255)), // light_slate_gray
                    new GradientGrip(2, Color.FromArgb(212, 230, 115, 255)), // yellow_green
                    new GradientGrip(3, Color.FromArgb(128, 52, 38, 255)), // brown
                    new GradientGrip(4, Color.FromArgb(38, 27, 25, 255)) // old_burgundy
                };

                // Same 0 to 4 Nearest layout.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

    #endregion

    #region Three-grip 'Somber' gradients

        /// <summary>
        ///     'DarkAndNeutral': A prrogression from dark green to medium grey.
        /// </summary>
        [Nomen("Dark and Neutral|A", "A progression from dark green to medium grey.", Standard, Somber, 1)]
        public static Gradient DarkAndNeutral
        {
            // Three grips at 0, 0.5 and 1. All three gradients in this region share that layout
            // with Smooth progression in RgbLinear space and differ only in colour.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.0, Color.FromArgb(20, 76, 47, 255)), // dark-green
                    new GradientGrip(0.5, Color.FromArgb(65, 155, 97, 255)), // pure-green
                    new GradientGrip(1.0, Color.FromArgb(136, 136, 136, 255)) // medium-grey
                };

                // Smooth in RgbLinear, shared by the region.
                return new GripGradient(Progression.Smooth, Space.RgbLinear, grips);
            }
        }

        /// <summary>
        ///     'DarkButWarm': A progressiion from dark red to Spanish orange.
        /// </summary>
        [Nomen("Dark but Warm|B", "A progression from dark red to Spanish orange.", Standard, Somber, 1)]
        public static Gradient DarkButWarm
        {
            // Same 0, 0.5, 1 layout; the colours lighten from dark red to orange.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.0, Color.FromArgb(67, 0, 0, 255)), // dark-red
                    new GradientGrip(0.5, Color.FromArgb(154, 31, 5, 255)), // pure-red
                    new GradientGrip(1.0, Color.FromArgb(199, 119, 0, 255)) // spanish-orange
                };

                // Smooth in RgbLinear, shared by the region.
                return new GripGradient(Progression.Smooth, Space.RgbLinear, grips);
            }
        }

        /// <summary>
        ///     'DarkYetCold': A progression from Delft blue to Cadet blue.
        /// </summary>
        [Nomen("Dark yet Cold|C", "A progression from Delft blue to Cadet blue.", Standard, Somber, 1)]
        public static Gradient DarkYetCold
        {
            // Same 0, 0.5, 1 layout; the colours move from dark blue to a lighter blue-green.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.0, Color.FromArgb(20, 51, 82, 255)), // dark-blue
                    new GradientGrip(0.5, Color.FromArgb(63, 123, 155, 255)), // pure-blue
                    new GradientGrip(1.0, Color.FromArgb(96, 164, 150, 255)) // medium-blue
                };

                // Smooth in RgbLinear, shared by the region.
                return new GripGradient(Progression.Smooth, Space.RgbLinear, grips);
            }
        }

    #endregion

    #region Somber series

        /// <summary>
        ///     'GloomyDisco': A progression from royal purple to celestial blue.
        /// </summary>
        [Nomen("Gloomy Disco|A", "A progression from royal purple to celestial blue.", Standard, Somber, 2)]
        public static Gradient GloomyDisco
        {
            // Same 0, 0.5, 1 layout and Smooth/RgbLinear pairing as the preceding three, though
            // its attribute carries 2 as the final argument rather than 1.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.0, Color.FromArgb(99, 10, 79, 255)),
                    new GradientGrip(0.5, Color.FromArgb(149, 76, 188, 255)),
                    new GradientGrip(1.0, Color.FromArgb(72, 147, 197, 255))
                };

                // Smooth in RgbLinear.
                return new GripGradient(Progression.Smooth, Space.RgbLinear, grips);
            }
        }

        /// <summary>
        ///     'Mulberry': A progression from carmine to egyptian blue.
        /// </summary>
        [Nomen("Mulberry|B", "A progression from carmine to egyptian blue.", Standard, Somber, 2)]
        public static Gradient Mulberry
        {
            // Same three-grip layout; the middle grip at 0.5 is the darkest of the three.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.0, Color.FromArgb(173, 14, 87, 255)), // carmine-pink
                    new GradientGrip(0.5, Color.FromArgb(103, 44, 118, 255)), // dark-indigo
                    new GradientGrip(1.0, Color.FromArgb(31, 62, 130, 255)) // egyptian-blue
                };

                // Smooth in RgbLinear.
                return new GripGradient(Progression.Smooth, Space.RgbLinear, grips);
            }
        }

        /// <summary>
        ///     'HeatDeath': A dark spectral cycle.
        /// </summary>
        [Nomen("Heat Death|C", "A dark spectral cycle.", Standard, Somber, 2)]
        public static Gradient HeatDeath
        {
            // Nine grips at steps of 0.125. The first and last carry the same colour, so both ends
            // of the Cyclic range agree.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000, Color.FromArgb(123, 86, 4, 255)), // yellow-sandstorm
                    new GradientGrip(0.125, Color.FromArgb(144, 58, 45, 255)), // vermilion
                    new GradientGrip(0.250, Color.FromArgb(149, 25, 95, 255)), // carmine-(m&p)!
                    new GradientGrip(0.375, Color.FromArgb(127, 38, 153, 255)), // electric-indigo!
                    new GradientGrip(0.500, Color.FromArgb(84, 77, 172, 255)), // medium-slate-blue
                    new GradientGrip(0.625, Color.FromArgb(30, 100, 134, 255)), // sacremento-green
                    new GradientGrip(0.750, Color.FromArgb(9, 119, 97, 255)), // pure-sea-green
                    new GradientGrip(0.875, Color.FromArgb(72, 115, 22, 255)), // kiwi
                    new GradientGrip(1.000, Color.FromArgb(123, 86, 4, 255)) // yellow-sandstorm
                };

                // HeatDeath is the only gradient in this region that uses the Cyclic progression.
                return new GripGradient(Progression.Cyclic, Space.RgbLinear, grips);
            }
        }

        /// <summary>
        ///     'SadAlpaca': A dark progression from greyish brown, through depressing orange, to bland olive.
        /// </summary>
        [Nomen("Sad Alpaca|A", "A dark progression from greyish brown, through depressing orange, to bland olive.",
            Standard, Somber, 3)]
        public static Gradient SadAlpaca
        {
            // Five grips at quarter steps. Its attribute ends with 3, which groups it with
            // BipolarLlama rather than with the three-grip gradients.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.00, Color.FromArgb(95, 78, 69, 255)), // quartz
                    new GradientGrip(0.25, Color.FromArgb(145, 78, 53, 255)), // van-dyke-brown
                    new GradientGrip(0.50, Color.FromArgb(206, 137, 20, 255)), // sandy-brown-cc9
                    new GradientGrip(0.75, Color.FromArgb(155, 140, 45, 255)), // dark-khaki
                    new GradientGrip(1.00, Color.FromArgb(157, 160, 113, 255)) // battleship-grey
                };

                // Smooth in RgbLinear.
                return new GripGradient(Progression.Smooth, Space.RgbLinear, grips);
            }
        }

        /// <summary>
        ///     'BipolarLlama': A dark cubic gradient, changing from purple, through grey, to turquoise.
        /// </summary>
        [Nomen("Bipolar Llama|B", "Purple and veridian on opposites sides of grey.", Standard, Somber, 3)]
        public static Gradient BipolarLlama
        {
            // Seven grips from -5 to 5 at -5, -3, -1, 0, 1, 3 and 5. They are two apart away from
            // zero but one apart beside it, so the colour changes faster per unit close to the
            // grey grip at 0 than near the ends.
            get
            {
                // The grey grip at 0 has no inline name, unlike its neighbours.
                var grips = new[]
                {
                    new GradientGrip(-5, Color.FromArgb(74, 0, 63, 255)), // dark-purple
                    new GradientGrip(-3, Color.FromArgb(155, 8, 96, 255)), // pantone-197c
                    new GradientGrip(-1, Color.FromArgb(226, 57, 141, 255)), // pantone-219c
                    new GradientGrip(0, Color.FromArgb(145, 145, 145, 255)),
                    new GradientGrip(1, Color.FromArgb(86, 161, 143, 255)), // local-(tiffany)
                    new GradientGrip(3, Color.FromArgb(8, 105, 85, 255)), // medium-jungle-green
                    new GradientGrip(5, Color.FromArgb(6, 51, 44, 255)) // dark-slate-grey
                };

                // Cubic in RgbLinear; input is expected around zero, not in 0 to 1.
                return new GripGradient(Progression.Cubic, Space.RgbLinear, grips);
            }
        }

    #endregion

    #region 'Terran' grips

        /// <summary>
        ///     'Soil':  A collection of earthly browns.
        /// </summary>
        [Nomen("Soil|A", "A collection of earthly browns.", Standard, Natural, 1)]
        public static Gradient Soil
        {
            // Three grips at 0, 0.5 and 1 are passed inline instead of through a local array;
            // every gradient from here to Neptune uses this inline form.
            get
            {
                return new GripGradient
                (
                    Progression.Smooth,
                    Space.RgbLinear,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.00, Color.FromArgb(30, 10, 0, 255)), // Black earth
                        new GradientGrip(0.50, Color.FromArgb(159, 65, 29, 255)), // Clay
                        new GradientGrip(1.00, Color.FromArgb(130, 120, 120, 255)) // Sandy regolith
                    }
                );
            }
        }

        /// <summary>
        ///     'Forest':  A collection of forest greens.
        /// </summary>
        [Nomen("Forest|B", "A collection of forest greens.", Standard, Natural, 1)]
        public static Gradient Forest
        {
            // Five grips at quarter steps. Smooth in RgbLinear, like the other gradients in this
            // region whose attributes end in 1.
            get
            {
                return new GripGradient
                (
                    Progression.Smooth,
                    Space.RgbLinear,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.00, Color.FromArgb(100, 40, 20, 255)), // Dry soil
                        new GradientGrip(0.25, Color.FromArgb(0, 90, 0, 255)), // Moist soil
                        new GradientGrip(0.50, Color.FromArgb(81, 175, 17, 255)), // Grass
                        new GradientGrip(0.75, Color.FromArgb(130, 180, 40, 255)), // Deciduous
                        new GradientGrip(1.00, Color.FromArgb(230, 255, 100, 255)) // Coniferous
                    }
                );
            }
        }

        /// <summary>
        ///     'Water':  A collection of watery blues.
        /// </summary>
        [Nomen("Water|C", "A collection of watery blues.", Standard, Natural, 1)]
        public static Gradient Water
        {
            // Grips crowd toward the bright end: half the range lies between the two darkest
            // blues, while the last 0.25 holds three grips at 0.75, 0.9 and 1.0.
            get
            {
                return new GripGradient
                (
                    Progression.Smooth,
                    Space.RgbLinear,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.0, Color.FromArgb(0, 2, 43, 255)), // Deep navy
                        new GradientGrip(0.5, Color.FromArgb(23, 51, 100, 255)), // Pthalo
                        new GradientGrip(0.75, Color.FromArgb(46, 99, 158, 255)), // Ocean
                        new GradientGrip(0.9, Color.FromArgb(23, 173, 203, 255)), // Cyanish
                        new GradientGrip(1.0, Color.FromArgb(0, 247, 247, 255)) // Bright cyan
                    }
                );
            }
        }

        /// <summary>
        ///     'Sunrise':  A collection of sunrise and water colours.
        /// </summary>
        [Nomen("Sunrise|D", "A collection of sunrise and water colours.", Standard, Natural, 1)]
        public static Gradient Sunrise
        {
            // Thirteen grips, six of which lie within 0.48 to 0.61, so the darkest part of the
            // gradient takes up only a narrow middle band.
            get
            {
                // Literals such as 069 and 025 are ordinary decimal numbers; C# has no octal
                // literals, so the leading zeros only align the columns.
                return new GripGradient
                (
                    Progression.Smooth,
                    Space.RgbLinear,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.00, Color.FromArgb(255, 255, 255, 255)), // Start
                        new GradientGrip(0.10, Color.FromArgb(248, 251, 231, 255)), // Cyanish
                        new GradientGrip(0.20, Color.FromArgb(242, 247, 207, 255)), // Light yellow cyan
                        new GradientGrip(0.38, Color.FromArgb(248, 194, 138, 255)), // Light orange
                        new GradientGrip(0.48, Color.FromArgb(255, 141, 069, 255)), // Sunrise orange
                        new GradientGrip(0.500, Color.FromArgb(202, 083, 056, 255)), // Midway orange/red
                        new GradientGrip(0.530, Color.FromArgb(148, 025, 043, 255)), // Carmine
                        new GradientGrip(0.550, Color.FromArgb(111, 032, 028, 255)), // Dark red
                        new GradientGrip(0.570, Color.FromArgb(73, 040, 013, 255)), // Black red/orange
                        new GradientGrip(0.610, Color.FromArgb(000, 074, 108, 255)), // Dark blue
                        new GradientGrip(0.700, Color.FromArgb(086, 109, 204, 255)), // Purp blue
                        new GradientGrip(0.850, Color.FromArgb(151, 180, 230, 255)), // Blue cyan
                        new GradientGrip(1.000, Color.FromArgb(217, 251, 255, 255)) // End
                    }
                );
            }
        }

        /// <summary>
        ///     'Summer':  A collection of summer colours.
        /// </summary>
        [Nomen("Summer|A", "A collection of summer colours.", Standard, Natural, 2)]
        public static Gradient Summer
        {
            // The four seasonal gradients pair Cubic with RgbLinear. Here the grips are unevenly
            // spaced, with half the range lying between the grips at 0.15 and 0.65.
            get
            {
                return new GripGradient
                (
                    Progression.Cubic,
                    Space.RgbLinear,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.00, Color.FromArgb(100, 150, 000, 255)), // Grass
                        new GradientGrip(0.15, Color.FromArgb(022, 224, 177, 255)), // Azure
                        new GradientGrip(0.65, Color.FromArgb(100, 150, 250, 255)), // Bluesky
                        new GradientGrip(0.90, Color.FromArgb(255, 196, 000, 255)), // Aurora
                        new GradientGrip(1.00, Color.FromArgb(220, 045, 000, 255)) // Sunset
                    }
                );
            }
        }

        /// <summary>
        ///     'Autumn':  A collection of autumn colours.
        /// </summary>
        [Nomen("Autumn|B", "A collection of autumn colours.", Standard, Natural, 2)]
        public static Gradient Autumn
        {
            // Five grips at quarter steps, Cubic in RgbLinear.
            get
            {
                return new GripGradient
                (
                    Progression.Cubic,
                    Space.RgbLinear,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.00, Color.FromArgb(255, 194, 089, 255)), // Corn
                        new GradientGrip(0.25, Color.FromArgb(242, 112, 012, 255)), // Pumpkin
                        new GradientGrip(0.50, Color.FromArgb(163, 022, 000, 255)), // Scorched
                        new GradientGrip(0.75, Color.FromArgb(050, 125, 000, 255)), // Bole
                        new GradientGrip(1.00, Color.FromArgb(145, 145, 145, 255)) // Moss
                    }
                );
            }
        }

        /// <summary>
        ///     'Winter':  A collection of winter colours.
        /// </summary>
        [Nomen("Winter|C", "A collection of winter colours.", Standard, Natural, 2)]
        public static Gradient Winter
        {
            // The grips at 0 and 0.15 carry identical colours, so the first interval has the same
            // shade at both ends before the blues begin at 0.5.
            get
            {
                return new GripGradient
                (
                    Progression.Cubic,
                    Space.RgbLinear,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.00, Color.FromArgb(075, 075, 090, 255)), // Shadow
                        new GradientGrip(0.15, Color.FromArgb(075, 075, 090, 255)), // Shadow
                        new GradientGrip(0.50, Color.FromArgb(050, 100, 200, 255)), // Bluesky
                        new GradientGrip(0.75, Color.FromArgb(080, 180, 255, 255)), // South polar blue
                        new GradientGrip(0.85, Color.FromArgb(196, 196, 196, 255)), // Woodsnow
                        new GradientGrip(1.00, Color.FromArgb(255, 255, 255, 255)) // Pure snow
                    }
                );
            }
        }

        /// <summary>
        ///     'Spring':  A collection of spring colours.
        /// </summary>
        [Nomen("Spring|D", "A collection of spring colours.", Standard, Natural, 2)]
        public static Gradient Spring
        {
            // Six grips, at quarter steps up to 0.75 and then at 0.9 and 1.0.
            get
            {
                return new GripGradient
                (
                    Progression.Cubic,
                    Space.RgbLinear,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.00, Color.FromArgb(255, 194, 028, 255)), // Pollen
                        new GradientGrip(0.25, Color.FromArgb(162, 252, 043, 255)), // Lawn
                        new GradientGrip(0.50, Color.FromArgb(000, 212, 053, 255)), // Foliage
                        new GradientGrip(0.75, Color.FromArgb(255, 145, 145, 255)), // Blossom
                        new GradientGrip(0.90, Color.FromArgb(250, 173, 250, 255)), // Nostalgia
                        new GradientGrip(1.00, Color.FromArgb(255, 245, 245, 255)) // Chalk
                    }
                );
            }
        }

    #endregion

    #region 'Planetary' colours

        /// <summary>
        ///     'Earth'.
        /// </summary>
        [Nomen("Earth|A", "A collection of Terran colours.", Standard, Natural, 3)]
        public static Gradient Earth
        {
            // Nine grips at steps of 0.125 with Immediate progression in Rgb space. All four
            // planetary gradients share this exact layout, so only their colour tables differ.
            get
            {
                return new GripGradient
                (
                    Progression.Immediate,
                    Space.Rgb,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.000, Color.FromArgb(71, 39, 20, 255)), // Dirt
                        new GradientGrip(0.125, Color.FromArgb(184, 153, 114, 255)), // Clay
                        new GradientGrip(0.250, Color.FromArgb(110, 48, 8, 255)), // Sod
                        new GradientGrip(0.375, Color.FromArgb(196, 115, 2, 255)), // Moss
                        new GradientGrip(0.500, Color.FromArgb(242, 221, 116, 255)), // Soybean
                        new GradientGrip(0.625, Color.FromArgb(102, 135, 65, 255)), // Grass
                        new GradientGrip(0.750, Color.FromArgb(173, 201, 143, 255)), // Foliage
                        new GradientGrip(0.875, Color.FromArgb(121, 130, 143, 255)), // LGrey
                        new GradientGrip(1.000, Color.FromArgb(175, 183, 189, 255)) // DGrey
                    }
                );
            }
        }

        /// <summary>
        ///     'Venus'.
        /// </summary>
        [Nomen("Venus|B", "A collection of Venerian colours.", Standard, Natural, 3)]
        public static Gradient Venus
        {
            // Same nine-grip, eighth-step Immediate layout as Earth.
            get
            {
                return new GripGradient
                (
                    Progression.Immediate,
                    Space.Rgb,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.000, Color.FromArgb(56, 24, 6, 255)), // Atmosphere
                        new GradientGrip(0.125, Color.FromArgb(148, 83, 27, 255)), // Mesophere
                        new GradientGrip(0.250, Color.FromArgb(176, 147, 72, 255)), // Thermosphere
                        new GradientGrip(0.375, Color.FromArgb(240, 231, 163, 255)), // Exosphere
                        new GradientGrip(0.500, Color.FromArgb(247, 240, 213, 255)), // Protonsphere
                        new GradientGrip(0.625, Color.FromArgb(196, 118, 27, 255)), // Surface
                        new GradientGrip(0.750, Color.FromArgb(207, 81, 31, 255)), // Boro silicate
                        new GradientGrip(0.875, Color.FromArgb(181, 62, 25, 255)), // Basalt
                        new GradientGrip(1.000, Color.FromArgb(130, 35, 0, 255)) // Lithosphere
                    }
                );
            }
        }

        /// <summary>
        ///     'Jupiter'.
        /// </summary>
        [Nomen("Jupiter|C", "A collection of Jovian colours.", Standard, Natural, 3)]
        public static Gradient Jupiter
        {
            // Two grips are labelled Polar Zone and two Polar Belt, at different locations and
            // with different colours; the inline labels play no part in lookup.
            get
            {
                return new GripGradient
                (
                    Progression.Immediate,
                    Space.Rgb,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.000, Color.FromArgb(158, 142, 126, 255)), // Zone
                        new GradientGrip(0.125, Color.FromArgb(128, 114, 87, 255)), // Belt
                        new GradientGrip(0.250, Color.FromArgb(133, 146, 158, 255)), // Polar Zone
                        new GradientGrip(0.375, Color.FromArgb(187, 199, 197, 255)), // Polar Belt
                        new GradientGrip(0.500, Color.FromArgb(98, 130, 153, 255)), // Equatorial
                        new GradientGrip(0.625, Color.FromArgb(168, 154, 141, 255)), // Polar Zone
                        new GradientGrip(0.750, Color.FromArgb(189, 136, 87, 255)), // Polar Belt
                        new GradientGrip(0.875, Color.FromArgb(201, 126, 28, 255)), // Temperate Zone
                        new GradientGrip(1.000, Color.FromArgb(102, 14, 1, 255)) // GRS
                    }
                );
            }
        }

        /// <summary>
        ///     'Neptune'.
        /// </summary>
        [Nomen("Neptune|D", "A collection of Neptunian colours.", Standard, Natural, 3)]
        public static Gradient Neptune
        {
            // Same eighth-step Immediate layout; the repeated inline labels are names only.
            get
            {
                return new GripGradient
                (
                    Progression.Immediate,
                    Space.Rgb,
                    new GradientGrip[]
                    {
                        new GradientGrip(0.000, Color.FromArgb(237, 71, 71, 255)), // Equatorial
                        new GradientGrip(0.125, Color.FromArgb(142, 69, 143, 255)), // Polar Zone
                        new GradientGrip(0.250, Color.FromArgb(20, 53, 163, 255)), // Polar Belt
                        new GradientGrip(0.375, Color.FromArgb(22, 185, 240, 255)), // Temperate Zone
                        new GradientGrip(0.500, Color.FromArgb(160, 230, 255, 255)), // Temperate Belt
                        new GradientGrip(0.625, Color.FromArgb(187, 250, 222, 255)), // Polar Zone
                        new GradientGrip(0.750, Color.FromArgb(31, 204, 91, 255)), // Polar Belt
                        new GradientGrip(0.875, Color.FromArgb(147, 153, 61, 255)), // Dark Spots
                        new GradientGrip(1.000, Color.FromArgb(214, 192, 79, 255)) // GDS
                    }
                );
            }
        }

    #endregion

    #region Standard Scaitifec Gradients

        /// <summary>
        ///     'Thermal': Normalised thermal scale for quite studies.
        /// </summary>
        [Nomen("Thermal|A", "Normalised thermal gradient designed by Kristen Thyng.", Standard, Scientific, 1)]
        public static Gradient Thermal
        {
            // Nine grips at eighths of the unit range, with Linear progression in Rgb space.
            // Haline and Delta share this layout, Phase uses it with Cyclic, and Curl and Balance
            // spread nine grips over -1 to 1 instead.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(04, 35, 51, 255)),
                    new GradientGrip(0.125000, Color.FromArgb(23, 51, 122, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(85, 59, 157, 255)),
                    new GradientGrip(0.375000, Color.FromArgb(129, 79, 143, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(175, 95, 130, 255)),
                    new GradientGrip(0.625000, Color.FromArgb(222, 112, 101, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(249, 146, 66, 255)),
                    new GradientGrip(0.875000, Color.FromArgb(249, 196, 65, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(232, 250, 91, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Haline': Normalised halince scale for quite studies.
        /// </summary>
        [Nomen("Haline|B", "Normalised haline gradient designed by Kristen Thyng.", Standard, Scientific, 1)]
        public static Gradient Haline
        {
            // Same eighth-step layout and Linear/Rgb pairing as Thermal.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(42, 24, 108, 255)),
                    new GradientGrip(0.125000, Color.FromArgb(33, 50, 162, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(15, 90, 145, 255)),
                    new GradientGrip(0.375000, Color.FromArgb(40, 118, 137, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(59, 146, 135, 255)),
                    new GradientGrip(0.625000, Color.FromArgb(79, 175, 126, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(120, 203, 104, 255)),
                    new GradientGrip(0.875000, Color.FromArgb(196, 221, 101, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(253, 239, 154, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Phase': Normalised phase scale for quite studies.
        /// </summary>
        [Nomen("Phase|C", "Normalised phase gradient designed by Kristen Thyng.", Standard, Scientific, 1)]
        public static Gradient Phase
        {
            // The first and last grips share a colour, matching the Cyclic progression, which no
            // other gradient in this region uses.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(168, 120, 13, 255)),
                    new GradientGrip(0.125000, Color.FromArgb(207, 86, 67, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(223, 43, 144, 255)),
                    new GradientGrip(0.375000, Color.FromArgb(192, 65, 229, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(125, 115, 240, 255)),
                    new GradientGrip(0.625000, Color.FromArgb(46, 143, 190, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(12, 152, 124, 255)),
                    new GradientGrip(0.875000, Color.FromArgb(94, 148, 32, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(168, 120, 13, 255))
                };

                // Cyclic in Rgb.
                return new GripGradient(Progression.Cyclic, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Oxy': Normalised oxy scale for quite studies.
        /// </summary>
        [Nomen("Oxy|D", "Normalised oxy gradient designed by Kristen Thyng.", Standard, Scientific, 1)]
        public static Gradient Oxy
        {
            // Only four grips. The inner grips at 0.2 and 0.8 are each given a second colour, so
            // both of those locations carry two colours rather than one.
            get
            {
                //See: https://github.com/kthyng/cmocean/blob/master/cmocean/colorlist.py
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(64, 5, 5, 255)),
                    new GradientGrip(0.200000, Color.FromArgb(143, 25, 7, 255), Color.FromArgb(80, 80, 80, 255)),
                    new GradientGrip(0.800000, Color.FromArgb(244, 244, 244, 255),
                        Color.FromArgb(247, 254, 104, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(221, 175, 25, 255))
                };

                // Linear in Rgb, applied across the two-colour grips.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Curl': Normalised curl scale for quite studies.
        /// </summary>
        [Nomen("Curl|E", "Normalised curl gradient designed by Kristen Thyng.", Standard, Scientific, 1)]
        public static Gradient Curl
        {
            // Nine grips from -1 to 1 in quarter steps. The near-white grip sits at 0, so input
            // symmetric about zero puts its midpoint on the lightest colour.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(-1.00000, Color.FromArgb(21, 29, 68, 255)),
                    new GradientGrip(-0.75000, Color.FromArgb(27, 88, 103, 255)),
                    new GradientGrip(-0.50000, Color.FromArgb(41, 147, 127, 255)),
                    new GradientGrip(-0.25000, Color.FromArgb(160, 193, 161, 255)),
                    new GradientGrip(0, Color.FromArgb(254, 245, 243, 255)),
                    new GradientGrip(0.25000, Color.FromArgb(227, 169, 145, 255)),
                    new GradientGrip(0.50000, Color.FromArgb(196, 90, 97, 255)),
                    new GradientGrip(0.75000, Color.FromArgb(132, 31, 96, 255)),
                    new GradientGrip(1.00000, Color.FromArgb(52, 13, 53, 255))
                };

                // Linear in Rgb; the input range is -1 to 1, not 0 to 1.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Balance': Normalised balance scale for quite studies.
        /// </summary>
        [Nomen("Balance|F", "Normalised balance gradient designed by Kristen Thyng.", Standard, Scientific, 1)]
        public static Gradient Balance
        {
            // Same -1 to 1 quarter-step layout as Curl, with the lightest grip again at 0.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(-1.00000, Color.FromArgb(24, 28, 67, 255)),
                    new GradientGrip(-0.75000, Color.FromArgb(37, 72, 176, 255)),
                    new GradientGrip(-0.50000, Color.FromArgb(54, 134, 186, 255)),
                    new GradientGrip(-0.25000, Color.FromArgb(148, 184, 196, 255)),
                    new GradientGrip(0, Color.FromArgb(241, 236, 236, 255)),
                    new GradientGrip(0.25000, Color.FromArgb(215, 162, 144, 255)),
                    new GradientGrip(0.50000, Color.FromArgb(192, 90, 60, 255)),
                    new GradientGrip(0.75000, Color.FromArgb(141, 16, 41, 255)),
                    new GradientGrip(1.00000, Color.FromArgb(60, 9, 18, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Delta': Normalised delta scale for quite studies.
        /// </summary>
        [Nomen("Delta|G", "Normalised delta gradient designed by Kristen Thyng.", Standard, Scientific, 1)]
        public static Gradient Delta
        {
            // Nine grips from 0 to 1 in eighths; the lightest colour is at 0.5, so for this
            // gradient the midpoint, not zero, is the neutral point.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(17, 32, 64, 255)),
                    new GradientGrip(0.125000, Color.FromArgb(29, 80, 156, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(51, 145, 169, 255)),
                    new GradientGrip(0.375000, Color.FromArgb(148, 196, 189, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(253, 250, 230, 255)),
                    new GradientGrip(0.625000, Color.FromArgb(203, 187, 71, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(94, 145, 13, 255)),
                    new GradientGrip(0.875000, Color.FromArgb(11, 94, 45, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(23, 35, 19, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Solar': Normalised solar scale for quite studies.
        /// </summary>
        [Nomen("Solar|A", "Normalised solar gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Solar
        {
            // Five grips at quarter steps. This layout is shared by all seven gradients in this
            // region whose attributes end in 2.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(51, 20, 24, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(130, 45, 34, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(182, 100, 19, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(212, 172, 36, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(225, 253, 75, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Ice'.
        /// </summary>
        [Nomen("Ice|B", "Normalised ice gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Ice
        {
            // Same quarter-step layout, running from near-black to near-white.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(4, 6, 19, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(56, 56, 115, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(66, 123, 183, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(123, 191, 208, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(234, 253, 253, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Speed': Normalised speed scale for quite studies.
        /// </summary>
        [Nomen("Speed|C", "Normalised speed gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Speed
        {
            // Same quarter-step layout, running from the lightest colour to the darkest.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(255, 253, 205, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(201, 186, 69, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(95, 146, 12, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(11, 96, 45, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(23, 35, 19, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Tempo': Normalised tempo scale for quite studies.
        /// </summary>
        [Nomen("Tempo|D", "Normalised tempo gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Tempo
        {
            // Same quarter-step layout, light at 0 and dark at 1.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(255, 246, 244, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(163, 194, 162, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(44, 148, 127, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(27, 88, 103, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(21, 29, 68, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Matter': Normalised matter scale for quite studies.
        /// </summary>
        [Nomen("Matter|E", "Normalised matter gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Matter
        {
            // Same quarter-step layout, light at 0 and dark at 1.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(254, 237, 176, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(242, 150, 104, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(206, 67, 86, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(132, 28, 99, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(47, 15, 62, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Deep': Normalised depth scale for quite studies.
        /// </summary>
        [Nomen("Deep|F", "Normalised depth gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Deep
        {
            // Same quarter-step layout, light at 0 and dark at 1.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(253, 254, 204, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(122, 206, 163, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(72, 143, 158, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(64, 77, 140, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(40, 26, 44, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Dense': Normalised density scale for quite studies.
        /// </summary>
        [Nomen("Dense|G", "Normalised density gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Dense
        {
            // Same quarter-step layout, light at 0 and dark at 1.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0.000000, Color.FromArgb(230, 241, 241, 255)),
                    new GradientGrip(0.250000, Color.FromArgb(135, 186, 227, 255)),
                    new GradientGrip(0.500000, Color.FromArgb(119, 114, 214, 255)),
                    new GradientGrip(0.750000, Color.FromArgb(110, 45, 132, 255)),
                    new GradientGrip(1.000000, Color.FromArgb(54, 14, 36, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

    #endregion

    #region Accessibility Standard Gradients

        /// <summary>
        ///     'ColourVision': Colours visible to people with regular colour vision.
        /// </summary>
        [Nomen("Colour Vision|A", "A set of colours visible to people with regular colour vision.", Standard, Scientific,
            3)]
        public static Gradient ColourVision
        {
            // Twelve grips at integers 0 through 11 with Nearest progression. The three gradients
            // that follow reuse this layout grip for grip and keep the same grey at 0, so one
            // index picks matching entries across all four sets.
            get
            {
                // Leading zeros in these literals are decimal, not octal; they only align the
                // columns.
                var grips = new[]
                {
                    new GradientGrip(00, Color.FromArgb(044, 044, 044, 255)), // Grey 2
                    new GradientGrip(01, Color.FromArgb(040, 044, 099, 255)), // Ultra-deep blue
                    new GradientGrip(02, Color.FromArgb(033, 058, 160, 255)), // Deep blue
                    new GradientGrip(03, Color.FromArgb(105, 224, 254, 255)), // Light blue
                    new GradientGrip(04, Color.FromArgb(022, 116, 096, 255)), // Pistachio
                    new GradientGrip(05, Color.FromArgb(031, 200, 093, 255)), // Green
                    new GradientGrip(06, Color.FromArgb(250, 238, 058, 255)), // Canary
                    new GradientGrip(07, Color.FromArgb(254, 103, 011, 255)), // Orange
                    new GradientGrip(08, Color.FromArgb(243, 055, 042, 255)), // Red
                    new GradientGrip(09, Color.FromArgb(252, 064, 114, 255)), // Rose
                    new GradientGrip(10, Color.FromArgb(255, 146, 193, 255)), // Magenta
                    new GradientGrip(11, Color.FromArgb(118, 057, 050, 255)) // Sienna
                };

                // Nearest in Rgb, shared by the four colour-vision sets.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Deuteranomialia': A modification of the 'ColourVision' gradient adjusted for deuteranomalia colour blindness.
        /// </summary>
        [Nomen("Deuteranomialia|B", "Modification of 'Colour Vision' gradient adjusted for deuteranomalia colour " +
                                  "blindness.", Standard, Scientific, 3)]
        public static Gradient Deuteranomialia
        {
            // Same 0 to 11 layout as ColourVision, with each grip's colour replaced.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(00, Color.FromArgb(044, 044, 044, 255)), // Grey 2
                    new GradientGrip(01, Color.FromArgb(015, 046, 088, 255)), // Indigo
                    new GradientGrip(02, Color.FromArgb(012, 064, 138, 255)), // BlueDE
                    new GradientGrip(03, Color.FromArgb(168, 212, 254, 255)), // LBlueDE
                    new GradientGrip(04, Color.FromArgb(082, 106, 097, 255)), // AquaDE
                    new GradientGrip(05, Color.FromArgb(146, 180, 101, 255)), // LOlive
                    new GradientGrip(06, Color.FromArgb(255, 234, 146, 255)), // LBrown
                    new GradientGrip(07, Color.FromArgb(215, 129, 003, 255)), // Dish
                    new GradientGrip(08, Color.FromArgb(193, 099, 028, 255)), // Orange
                    new GradientGrip(09, Color.FromArgb(195, 109, 109, 255)), // Red
                    new GradientGrip(10, Color.FromArgb(218, 164, 191, 255)), // Pink
                    new GradientGrip(11, Color.FromArgb(099, 066, 047, 255)) // Brown
                };

                // Nearest in Rgb.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Protanopia': A modification of the 'ColourVision' gradient adjusted for protanopia colour blindness.
        /// </summary>
        [Nomen("Protanopia|C", "Modification of 'Colour Vision' gradient adjusted for protanopia colour blindness.",
            Standard, Scientific, 3)]
        public static Gradient Protanopia
        {
            // Same 0 to 11 layout as ColourVision, with each grip's colour replaced.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(00, Color.FromArgb(044, 044, 044, 255)), // Grey 2
                    new GradientGrip(01, Color.FromArgb(002, 051, 093, 255)), // Indigo
                    new GradientGrip(02, Color.FromArgb(000, 071, 123, 255)), // BlueTN
                    new GradientGrip(03, Color.FromArgb(203, 204, 255, 255)), // LBlueTN
                    new GradientGrip(04, Color.FromArgb(114, 100, 100, 255)), // AquaTN
                    new GradientGrip(05, Color.FromArgb(209, 166, 105, 255)), // LOlive
                    new GradientGrip(06, Color.FromArgb(255, 232, 198, 255)), // LBrown
                    new GradientGrip(07, Color.FromArgb(193, 144, 000, 255)), // Dish
                    new GradientGrip(08, Color.FromArgb(165, 124, 019, 255)), // Orange
                    new GradientGrip(09, Color.FromArgb(164, 133, 105, 255)), // Red
                    new GradientGrip(10, Color.FromArgb(196, 174, 190, 255)), // Pink
                    new GradientGrip(11, Color.FromArgb(089, 072, 044, 255)) // Brown
                };

                // Nearest in Rgb.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Tritanopia': A modification of the 'ColourVision' gradient adjusted for tritanopia colour blindness.
        /// </summary>
        [Nomen("Tritanopia|D", "Modification of 'Colour Vision' gradient adjusted for tritanopia colour blindness.",
            Standard, Scientific, 3)]
        public static Gradient Tritanopia
        {
            // Same 0 to 11 layout as ColourVision, with each grip's colour replaced.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(00, Color.FromArgb(044, 044, 044, 255)), // Grey 2
                    new GradientGrip(01, Color.FromArgb(022, 052, 060, 255)), // Indigo
                    new GradientGrip(02, Color.FromArgb(001, 075, 082, 255)), // BlueDT
                    new GradientGrip(03, Color.FromArgb(098, 228, 245, 255)), // LBlueDT
                    new GradientGrip(04, Color.FromArgb(040, 113, 122, 255)), // AquaDT
                    new GradientGrip(05, Color.FromArgb(082, 190, 205, 255)), // LOlive
                    new GradientGrip(06, Color.FromArgb(255, 228, 240, 255)), // LBrown
                    new GradientGrip(07, Color.FromArgb(255, 096, 103, 255)), // Dish
                    new GradientGrip(08, Color.FromArgb(244, 055, 058, 255)), // Orange
                    new GradientGrip(09, Color.FromArgb(251, 072, 078, 255)), // Red
                    new GradientGrip(10, Color.FromArgb(254, 150, 162, 255)), // Pink
                    new GradientGrip(11, Color.FromArgb(116, 057, 060, 255)) // Brown
                };

                // Nearest in Rgb.
                return new GripGradient(Progression.Nearest, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'GeologicalEras': The geological eras according to the GTS 2012 standard, parameterised at MYA.
        /// </summary>
        [Nomen("Geological Eras|A", "The geological eras according to the GTS 2012 standard, parameterised at MYA.",
            Standard, Scientific, 4)]
        public static Gradient GeologicalEras
        {
            // Locations are millions of years before present, from 0 to 4000. The grips at 541 and
            // 1000 share one colour, so that span has the same colour at both ends.
            get
            {
                // See: https://stackoverflow.com/a/56814682
                var grips = new[]
                {
                    new GradientGrip(0.000e0, Color.FromArgb(242, 249, 29, 255)), // Quaternary
                    new GradientGrip(6.600e1, Color.FromArgb(103, 197, 202, 255)), // Cenozoic
                    new GradientGrip(2.520e2, Color.FromArgb(153, 192, 141, 255)), // Mesozoic
                    new GradientGrip(5.410e2, Color.FromArgb(254, 179, 66, 255)), // Neoproterozoic
                    new GradientGrip(1.000e3, Color.FromArgb(254, 179, 66, 255)), // nMesoproterozoic
                    new GradientGrip(1.600e3, Color.FromArgb(253, 180, 98, 255)), // nStenian
                    new GradientGrip(2.500e3, Color.FromArgb(247, 67, 112, 255)), // Archean
                    new GradientGrip(2.800e3, Color.FromArgb(249, 155, 193, 255)), // nArcheanEoarchean
                    new GradientGrip(3.200e3, Color.FromArgb(247, 104, 169, 255)), // Paleoarchean
                    new GradientGrip(3.600e3, Color.FromArgb(244, 68, 159, 255)), // nArcheanMesoarchean
                    new GradientGrip(4.000e3, Color.FromArgb(218, 3, 127, 255)) // Hadean
                };

                // Immediate in Rgb, like the other two geological scales.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'GeologicalPeriods': The geological periods according to the GTS 2012 standard, parameterised at MYA.
        /// </summary>
        [Nomen("Geological Periods|B", "The geological periods according to the GTS 2012 standard, parameterised at MYA.",
            Standard, Scientific, 4)]
        public static Gradient GeologicalPeriods
        {
            // Twenty-seven grips in millions of years from 0 to 4000. The grips at 2.588 and 23.03
            // share one colour.
            get
            {
                // See: https://stackoverflow.com/a/56814682
                var grips = new[]
                {
                    new GradientGrip(0.000e+00, Color.FromArgb(249, 249, 127, 255)), // Quaternary
                    new GradientGrip(2.588e+00, Color.FromArgb(255, 230, 025, 255)), // Paleogene
                    new GradientGrip(2.303e+01, Color.FromArgb(255, 230, 025, 255)), // Neogene
                    new GradientGrip(6.600e+01, Color.FromArgb(253, 154, 082, 255)), // Cretaceous
                    new GradientGrip(1.455e+02, Color.FromArgb(127, 198, 078, 255)), // Jurassic
                    new GradientGrip(2.013e+02, Color.FromArgb(052, 178, 201, 255)), // Triassic
                    new GradientGrip(2.5217e+02, Color.FromArgb(129, 043, 146, 255)), // Permian
                    new GradientGrip(2.989e+02, Color.FromArgb(240, 064, 040, 255)), // Carboniferous
                    new GradientGrip(3.589e+02, Color.FromArgb(103, 165, 153, 255)), // Devonian
                    new GradientGrip(4.192e+02, Color.FromArgb(203, 140, 055, 255)), // Silurian
                    new GradientGrip(4.434e+02, Color.FromArgb(179, 225, 182, 255)), // Ordovician
                    new GradientGrip(4.854e+02, Color.FromArgb(000, 146, 112, 255)), // Cambrian
                    new GradientGrip(5.410e+02, Color.FromArgb(127, 160, 086, 255)), // Ediacaran
                    new GradientGrip(6.350e+02, Color.FromArgb(254, 217, 106, 255)), // Cryogenian
                    new GradientGrip(8.500e+02, Color.FromArgb(254, 204, 092, 255)), // Tonian
                    new GradientGrip(1.000e+03, Color.FromArgb(254, 191, 078, 255)), // Stenian
                    new GradientGrip(1.200e+03, Color.FromArgb(254, 217, 154, 255)), // Ectasian
                    new GradientGrip(1.400e+03, Color.FromArgb(253, 204, 138, 255)), // Calymmian
                    new GradientGrip(1.600e+03, Color.FromArgb(253, 192, 122, 255)), // Statherian
                    new GradientGrip(1.800e+03, Color.FromArgb(248, 117, 167, 255)), // Orosirian
                    new GradientGrip(2.050e+03, Color.FromArgb(247, 104, 152, 255)), // Rhyacian
                    new GradientGrip(2.300e+03, Color.FromArgb(247, 091, 137, 255)), // Siderian
                    new GradientGrip(2.500e+03, Color.FromArgb(247, 079, 124, 255)), // Neoarchean
                    new GradientGrip(2.800e+03, Color.FromArgb(249, 155, 193, 255)), // Eoarchean
                    new GradientGrip(3.200e+03, Color.FromArgb(247, 104, 169, 255)), // Paleoarchean
                    new GradientGrip(3.600e+03, Color.FromArgb(244, 068, 159, 255)), // Mesoarchean
                    new GradientGrip(4.000e+03, Color.FromArgb(218, 003, 127, 255)) // Hadean
                };

                // Immediate in Rgb.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'GeologicalEpochs': The geological epochs according to the GTS 2012 standard, parameterised at MYA.
        /// </summary>
        [Nomen("Geological Epochs|C", "The geological epochs according to the GTS 2012 standard, parameterised at MYA.",
            Standard, Scientific, 4)]
        public static Gradient GeologicalEpochs
        {
            // Thirty-five grips from 0 to 541 million years. Labels such as Early, Middle and Late
            // recur across successive spans, and only the locations tell them apart.
            get
            {
                // See: https://stackoverflow.com/a/56814682
                var grips = new[]
                {
                    new GradientGrip(0.000e+00, Color.FromArgb(254, 242, 236, 255)), // recent
                    new GradientGrip(1.170e-02, Color.FromArgb(255, 242, 174, 255)), // Holocene
                    new GradientGrip(2.588e+00, Color.FromArgb(255, 255, 153, 255)), // Pleistocene
                    new GradientGrip(5.333e+00, Color.FromArgb(255, 255, 000, 255)), // Pliocene
                    new GradientGrip(2.303e+01, Color.FromArgb(253, 192, 122, 255)), // Miocene
                    new GradientGrip(3.390e+01, Color.FromArgb(253, 180, 108, 255)), // Oligocene
                    new GradientGrip(5.600e+01, Color.FromArgb(253, 167, 095, 255)), // Eocene
                    new GradientGrip(6.600e+01, Color.FromArgb(166, 216, 074, 255)), // Paleocene
                    new GradientGrip(1.005e+02, Color.FromArgb(140, 205, 087, 255)), // Late
                    new GradientGrip(1.450e+02, Color.FromArgb(179, 227, 238, 255)), // Early
                    new GradientGrip(1.635e+02, Color.FromArgb(128, 207, 216, 255)), // Middle
                    new GradientGrip(1.741e+02, Color.FromArgb(066, 174, 208, 255)), // Early
                    new GradientGrip(2.013e+02, Color.FromArgb(189, 140, 195, 255)), // Late
                    new GradientGrip(2.350e+02, Color.FromArgb(177, 104, 177, 255)), // Middle
                    new GradientGrip(2.472e+02, Color.FromArgb(152, 057, 153, 255)), // Early
                    new GradientGrip(2.522e+02, Color.FromArgb(251, 167, 148, 255)), // Late
                    new GradientGrip(2.599e+02, Color.FromArgb(251, 116, 092, 255)), // Middle
                    new GradientGrip(2.723e+02, Color.FromArgb(239, 088, 069, 255)), // Early
                    new GradientGrip(2.989e+02, Color.FromArgb(153, 194, 181, 255)), // Late
                    new GradientGrip(3.322e+02, Color.FromArgb(103, 143, 102, 255)), // Middle
                    new GradientGrip(3.589e+02, Color.FromArgb(242, 223, 174, 255)), // Late
                    new GradientGrip(3.827e+02, Color.FromArgb(242, 202, 133, 255)), // Middle
                    new GradientGrip(3.933e+02, Color.FromArgb(230, 182, 110, 255)), // Early
                    new GradientGrip(4.192e+02, Color.FromArgb(228, 242, 232, 255)), // Late
                    new GradientGrip(4.230e+02, Color.FromArgb(191, 227, 221, 255)), // Middle
                    new GradientGrip(4.274e+02, Color.FromArgb(177, 222, 211, 255)), // Earliest
                    new GradientGrip(4.334e+02, Color.FromArgb(152, 212, 201, 255)), // Late
                    new GradientGrip(4.434e+02, Color.FromArgb(126, 204, 174, 255)), // Mid
                    new GradientGrip(4.584e+02, Color.FromArgb(039, 186, 157, 255)), // Early
                    new GradientGrip(4.700e+02, Color.FromArgb(000, 173, 142, 255)), // Late
                    new GradientGrip(4.854e+02, Color.FromArgb(182, 219, 173, 255)), // Series 3
                    new GradientGrip(4.970e+02, Color.FromArgb(170, 207, 161, 255)), // Series 2
                    new GradientGrip(5.090e+02, Color.FromArgb(158, 194, 149, 255)), // Fortunian
                    new GradientGrip(5.210e+02, Color.FromArgb(148, 181, 138, 255)), // Ediacaran
                    new GradientGrip(5.410e+02, Color.FromArgb(255, 255, 255, 255)) // Cryogenian
                };

                // Immediate in Rgb.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

    #endregion

    #region Topography

        /// <summary>
        ///     'Bathymetry': An OpenStreetMap interpretation of bathymetry parameterised at metres depth.
        /// </summary>
        [Nomen("Bathymetry|A", "Bathometry scale parameterised at metres depth.", Standard, Topography, 1)]
        public static Gradient Bathymetry
        {
            // Locations are metres relative to sea level, from -12000 up to 0, so depths must be
            // passed as negative numbers. The colours are held in named locals so that the grip
            // table reads as a list of depth bands.
            get
            {
                // Derived from OpenStreetMap Carto 'colors.less' bathymetry colour standard; see:
                // https://github.com/gravitystorm/openstreetmap-carto/blob/master/colors.less

                var deep0 = Color.FromArgb(0, 5, 20, 255);
                // deep1 appears only as the second colour of the deepest grip, alongside deep0.
                var deep1 = Color.FromArgb(0, 10, 40, 255);
                // deep2 to deep5 fill the grips from -11000 to -8000 in 1000 m steps.
                var deep2 = Color.FromArgb(000, 20, 50, 255);
                var deep3 = Color.FromArgb(000, 30, 60, 255);
                var deep4 = Color.FromArgb(000, 35, 70, 255);
                var deep5 = Color.FromArgb(000, 40, 80, 255);
                // The rich colours cover -7000 to -2000 in 1000 m steps.
                var rich0 = Color.FromArgb(38, 60, 106, 255);
                var rich1 = Color.FromArgb(46, 80, 133, 255);
                var rich2 = Color.FromArgb(53, 99, 160, 255);
                var rich3 = Color.FromArgb(60, 119, 188, 255);
                var rich5 = Color.FromArgb(72, 151, 211, 255);
                var rich6 = Color.FromArgb(90, 185, 233, 255);
                // base1, base2 and flat0 fill the shallow end, where the grips tighten from 1000 m
                // steps to 500 and then 250.
                var base1 = Color.FromArgb(95, 198, 242, 255);
                var base2 = Color.FromArgb(114, 202, 238, 255);
                var flat0 = Color.FromArgb(141, 210, 239, 255);

                // Fifteen grips. White at 0 is the only grip above -250, so nothing in this table
                // describes elevations above sea level.
                var grips = new[]
                {
                    new GradientGrip(-12000, deep0, deep1),
                    new GradientGrip(-11000, deep2),
                    new GradientGrip(-10000, deep3),
                    new GradientGrip(-9000, deep4),
                    new GradientGrip(-8000, deep5),
                    new GradientGrip(-7000, rich0),
                    new GradientGrip(-6000, rich1),
                    new GradientGrip(-5000, rich2),
                    new GradientGrip(-4000, rich3),
                    new GradientGrip(-3000, rich5),
                    new GradientGrip(-2000, rich6),
                    new GradientGrip(-1000, base1),
                    new GradientGrip(-500, base2),
                    new GradientGrip(-250, flat0),
                    new GradientGrip(000, Colors.White),
                };

                // Immediate in Rgb.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Nordisk': A Norwegian scale parameterised to metres based on historic national map colours.
        /// </summary>
        [Nomen("Nordisk|B", "Norwegian scale parameterised to metres.", Standard, Topography, 1)]
        public static Gradient Nordisk
        {
            // Eleven grips from -8000 to 3000 metres. They are 2000 apart at depth but only 200 to
            // 500 apart around sea level, so most colour changes fall within a few hundred metres
            // of 0.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(-8000, Color.FromArgb(108, 139, 141, 255)),
                    new GradientGrip(-6000, Color.FromArgb(129, 159, 144, 255)),
                    new GradientGrip(-4000, Color.FromArgb(169, 182, 162, 255)),
                    new GradientGrip(-2000, Color.FromArgb(192, 198, 173, 255)),
                    new GradientGrip(-200, Color.FromArgb(230, 221, 204, 255)),
                    new GradientGrip(000, Color.FromArgb(188, 187, 128, 255)),
                    new GradientGrip(200, Color.FromArgb(207, 199, 153, 255)),
                    new GradientGrip(500, Color.FromArgb(227, 194, 165, 255)),
                    new GradientGrip(1000, Color.FromArgb(215, 158, 120, 255)),
                    new GradientGrip(2000, Color.FromArgb(213, 130, 085, 255)),
                    new GradientGrip(3000, Color.FromArgb(093, 042, 019, 255))
                };

                // Immediate in Rgb.
                return new GripGradient(Progression.Immediate, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'GlobalRelief': NGDC gradient for relief maps, adapted from <see><cref>https://www.ngdc.noaa.gov/mgg/global/etopo1_ocean_tnew_cmap.txt" /></cref></see>,
        ///     parameterised to metres.
        /// </summary>
        [Nomen("Global Relief|C", "NGDC elevation gradient for relief maps, parameterised to metres.", Standard,
            Topography, 1)]
        public static Gradient GlobalRelief
        {
            // Forty-two grips every 500 m from -11000 to 8500, except that grips at 100 and 200
            // are added just above sea level. The sea-level grip is written as the float literal
            // 00f, which is widened to double, and it carries two colours.
            get
            {
                // See: https://www.ngdc.noaa.gov/mgg/global/etopo1_ocean_tnew_cmap.txt
                var grips = new[]
                {
                    // NGDC
                    new GradientGrip(-11000, Color.FromArgb(010, 000, 121, 255)),
                    new GradientGrip(-10500, Color.FromArgb(026, 000, 137, 255)),
                    new GradientGrip(-10000, Color.FromArgb(038, 000, 152, 255)),
                    new GradientGrip(-9500, Color.FromArgb(027, 003, 166, 255)),
                    new GradientGrip(-9000, Color.FromArgb(016, 006, 180, 255)),
                    new GradientGrip(-8500, Color.FromArgb(005, 009, 193, 255)),
                    new GradientGrip(-8000, Color.FromArgb(000, 014, 203, 255)),
                    new GradientGrip(-7500, Color.FromArgb(000, 022, 210, 255)),
                    new GradientGrip(-7000, Color.FromArgb(000, 030, 216, 255)),
                    new GradientGrip(-6500, Color.FromArgb(000, 039, 223, 255)),
                    new GradientGrip(-6000, Color.FromArgb(012, 068, 231, 255)),
                    new GradientGrip(-5500, Color.FromArgb(026, 102, 240, 255)),
                    new GradientGrip(-5000, Color.FromArgb(019, 117, 244, 255)),
                    new GradientGrip(-4500, Color.FromArgb(014, 133, 249, 255)),
                    new GradientGrip(-4000, Color.FromArgb(021, 158, 252, 255)),
                    new GradientGrip(-3500, Color.FromArgb(030, 178, 255, 255)),
                    new GradientGrip(-3000, Color.FromArgb(043, 186, 255, 255)),
                    new GradientGrip(-2500, Color.FromArgb(055, 193, 255, 255)),
                    new GradientGrip(-2000, Color.FromArgb(065, 200, 255, 255)),
                    new GradientGrip(-1500, Color.FromArgb(079, 210, 255, 255)),
                    new GradientGrip(-1000, Color.FromArgb(094, 223, 255, 255)),
                    new GradientGrip(-500, Color.FromArgb(138, 227, 255, 255)),
                    new GradientGrip(00f, Color.FromArgb(188, 230, 255, 255), Color.FromArgb(051, 102, 000, 255)),
                    new GradientGrip(100, Color.FromArgb(051, 204, 102, 255)),
                    new GradientGrip(200, Color.FromArgb(187, 228, 146, 255)),
                    new GradientGrip(500, Color.FromArgb(255, 220, 185, 255)),
                    new GradientGrip(1000, Color.FromArgb(243, 202, 137, 255)),
                    new GradientGrip(1500, Color.FromArgb(230, 184, 088, 255)),
                    new GradientGrip(2000, Color.FromArgb(217, 166, 039, 255)),
                    new GradientGrip(2500, Color.FromArgb(168, 154, 031, 255)),
                    new GradientGrip(3000, Color.FromArgb(164, 144, 025, 255)),
                    new GradientGrip(3500, Color.FromArgb(162, 134, 019, 255)),
                    new GradientGrip(4000, Color.FromArgb(159, 123, 013, 255)),
                    new GradientGrip(4500, Color.FromArgb(156, 113, 007, 255)),
                    new GradientGrip(5000, Color.FromArgb(153, 102, 000, 255)),
                    new GradientGrip(5500, Color.FromArgb(162, 089, 089, 255)),
                    new GradientGrip(6000, Color.FromArgb(178, 118, 118, 255)),
                    new GradientGrip(6500, Color.FromArgb(183, 147, 147, 255)),
                    new GradientGrip(7000, Color.FromArgb(194, 176, 176, 255)),
                    new GradientGrip(7500, Color.FromArgb(204, 204, 204, 255)),
                    new GradientGrip(8000, Color.FromArgb(229, 229, 229, 255)),
                    new GradientGrip(8500, Color.FromArgb(255, 255, 255, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'DemPoster': DEM colour scale for positive elevations in metres.
        /// </summary>
        [Nomen("DEM Poster|D", "DEM colour scale for positive elevations in metres.", Standard, Topography, 1)]
        public static Gradient DemPoster
        {
            // Seven unevenly spaced grips from 0 to 4000 metres (0, 50, 500, 1200, 1700, 2800,
            // 4000). Zero-padded literals such as 0050 are decimal.
            get
            {
                // See: https://gisgeography.com/dem-dsm-dtm-differences/
                var grips = new[]
                {
                    new GradientGrip(0000, Color.FromArgb(000, 097, 071, 255)),
                    new GradientGrip(0050, Color.FromArgb(016, 122, 047, 255)),
                    new GradientGrip(0500, Color.FromArgb(232, 215, 125, 255)),
                    new GradientGrip(1200, Color.FromArgb(161, 067, 000, 255)),
                    new GradientGrip(1700, Color.FromArgb(158, 000, 000, 255)),
                    new GradientGrip(2800, Color.FromArgb(110, 110, 110, 255)),
                    new GradientGrip(4000, Color.FromArgb(255, 255, 255, 255))
                };

                // Linear in Rgb; negative elevations fall below every grip.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Icelandic': Icelandic topographic scale for positive elevations in metres.
        /// </summary>
        [Nomen("Icelandic|E", "Icelandic topographic palette for positive elevations in metres.", Standard, Topography, 1)]
        public static Gradient Icelandic
        {
            // Seven grips from 0 to 2000 m whose spacing roughly doubles at each step (50, 50,
            // 100, 300, 500, 1000).
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0000, Color.FromArgb(112, 168, 000, 255)),
                    new GradientGrip(0050, Color.FromArgb(167, 204, 000, 255)),
                    new GradientGrip(0100, Color.FromArgb(219, 235, 000, 255)),
                    new GradientGrip(0200, Color.FromArgb(255, 255, 005, 255)),
                    new GradientGrip(0500, Color.FromArgb(255, 255, 250, 255)),
                    new GradientGrip(1000, Color.FromArgb(218, 218, 218, 255)),
                    new GradientGrip(2000, Color.FromArgb(179, 179, 179, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

        /// <summary>
        ///     'Pakistani': Pakistani topographic scale for positive elevations in metres.
        /// </summary>
        [Nomen("Pakistani|F", "Pakistani topographic palette for positive elevations in metres.", Standard, Topography, 1)]
        public static Gradient Pakistani
        {
            // Nine grips from 0 to 6000 m: every 500 m up to 2500, then 1000 and finally 1500
            // apart.
            get
            {
                var grips = new[]
                {
                    new GradientGrip(0000, Color.FromArgb(218, 228, 201, 255)),
                    new GradientGrip(0500, Color.FromArgb(233, 234, 194, 255)),
                    new GradientGrip(1000, Color.FromArgb(240, 236, 209, 255)),
                    new GradientGrip(1500, Color.FromArgb(242, 227, 189, 255)),
                    new GradientGrip(2000, Color.FromArgb(237, 207, 162, 255)),
                    new GradientGrip(2500, Color.FromArgb(226, 197, 150, 255)),
                    new GradientGrip(3500, Color.FromArgb(202, 186, 224, 255)),
                    new GradientGrip(4500, Color.FromArgb(223, 214, 236, 255)),
                    new GradientGrip(6000, Color.FromArgb(243, 243, 255, 255))
                };

                // Linear in Rgb.
                return new GripGradient(Progression.Linear, Space.Rgb, grips);
            }
        }

    #endregion

    #region Enumeration of standard gradients

        /// <summary>
        ///     Enumerates the standard gradient names.
        /// </summary>
        public static IEnumerable<Nomen> StandardNames
        {
            // This is an iterator, so the build check runs on the first MoveNext, not when the
            // property is read. The keys then stream from whichever dictionary _presets holds at
            // that moment.
            get
            {
                // An empty _presets marks the cache as not yet built. The field starts as an empty
                // dictionary rather than null, so Count can be read before any build.
                if (_presets.Count == 0)
                {
                    // Every public entry point repeats this guard, so any of them can be the first
                    // call.
                    BuildStandardDictionary();
                }

                // After a successful build, _presets is only reassigned while it is empty, so this
                // loop enumerates one stable dictionary.
                foreach (var nomen in _presets.Keys)
                {
                    // Keys are yielded one at a time; callers that stop early leave the remaining
                    // keys untouched.
                    yield return nomen;
                }
            }
        }

        /// <summary>
        ///     Returns the gradient with the requested 'Nomen' or null if one is not found.
        /// </summary>
        public static Gradient GetStandardGradient(Nomen nomen)
        {
            // Same build guard as StandardNames.
            if (_presets.Count == 0)
            {
                // Builds the cache if needed, so the first lookup also pays for invoking every
                // gradient getter.
                BuildStandardDictionary();
            }

            // Tries an exact key match first, which depends on Nomen's equality. Otherwise it
            // looks up the Name alone through the string overload, so a Nomen with the same name
            // but different other fields still resolves.
            return _presets.TryGetValue(nomen, out var gradient)
                ? gradient
                : GetStandardGradient(nomen.Name);
        }

        /// <summary>
        ///     Returns the gradient with the requested name or null if one is not found.
        /// </summary>
        public static Gradient GetStandardGradient(string name)
        {
            // Same build guard; the string overload can also be the first entry point, for example
            // from TryParse.
            if (_presets.Count == 0)
            {
                // Builds the cache if needed before any names are compared.
                BuildStandardDictionary();
            }

            // Case-insensitive quick compare.
            foreach (var nomen in _presets.Keys)
            {
                // First pass: ordinal, case-insensitive equality, so a stored name 'Abc Def'
                // matches the request 'abc def'. The first key in enumeration order that matches
                // wins.
                if (string.Equals(nomen.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    // The value is read from the same dictionary being enumerated; nothing is
                    // modified during the loop.
                    return _presets[nomen];
                }
            }

            // ReSharper disable once StringLiteralTypo
            var space = name.Replace(" ", string.Empty);

            // Now case-insensitive compare for names with spaces
            foreach (var nomen in _presets.Keys)
            {
                // Second pass strips the space character from both names before comparing, so
                // 'abcdef' or 'Abc  Def' both match a stored 'Abc Def'. Tabs and other whitespace
                // are not removed. The name argument must be non-null, because Replace is called
                // on it before this loop.
                if (string.Equals(nomen.Name.Replace(" ", string.Empty), space,
                    StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the shared cached instance, so every caller receives the same object
                    // for a given preset.
                    return _presets[nomen];
                }
            }

            // null signals no match; TryParse relies on this to move on to brace notation.
            return null;
        }

        /// <summary>
        /// Fills the preset cache by reflection over this class's public properties. Callers check
        /// Count first, and this method checks again both before and inside the lock, which is
        /// double-checked locking.
        /// </summary>
        private static void BuildStandardDictionary()
        {
            // Fast path taken when another thread finished the build between the caller's check
            // and this call.
            if (_presets.Count > 0)
            {
                // Leaves the already published dictionary untouched.
                return;
            }

            // Makes sure only one thread invokes the gradient getters and builds the dictionary
            // when several threads arrive at once.
            lock (_lock)
            {
                // Checked again under the lock, because a thread that was waiting may find the
                // dictionary already published by another thread.
                if (_presets.Count == 0)
                {
                    // The base type that a qualifying property's type must be assignable to.
                    var type = typeof(Gradient);
                    // Filled as a local and assigned to the volatile field only when it is
                    // complete, so readers outside the lock never see a partly filled cache.
                    var presets = new Dictionary<Nomen, Gradient>();

                    // GetProperties with no flags returns public instance and static properties.
                    // This class is static, so every property returned is static, and
                    // GetValue(null) below works for each of them.
                    foreach (var p in typeof(StandardGradients).GetProperties())
                    {
                        // Skips write-only properties, whose getter could not be invoked.
                        if (!p.CanRead) continue;
                        // Skips settable properties; every gradient here is get-only, either
                        // computed or auto-implemented.
                        if (p.CanWrite) continue;
                        // Filters out StandardNames, CustomNames and any other property whose type
                        // is not Gradient or a subtype of it.
                        if (!type.IsAssignableFrom(p.PropertyType)) continue;

                        // Invokes the getter once. Computed properties build a fresh GripGradient
                        // here, and that instance is the one all later lookups share.
                        var gradient = (Gradient) p.GetValue(null);
                        // A getter that returns null is left out of the cache rather than stored.
                        if (gradient is null) continue;

                        // Properties without a NomenAttribute are ignored, so a new gradient needs
                        // the attribute to appear in lookups and menus.
                        var attributes = (NomenAttribute) Attribute.GetCustomAttribute(p, typeof(NomenAttribute));
                        // Attribute.GetCustomAttribute returns null when the attribute is absent;
                        // it throws if the attribute is applied more than once.
                        if (attributes is null) continue;

                        // Dictionary.Add throws ArgumentException on a duplicate key, so every
                        // attribute must give a Nomen that is distinct under Nomen's equality. If
                        // Add throws, _presets stays empty and the next call tries the build
                        // again.
                        presets.Add(attributes.Nomen, gradient);
                    }

                    // Publishes the completed dictionary; the volatile write makes it visible to
                    // the unlocked Count checks in the other methods.
                    _presets = presets;
                }
            }
        }

        /// <summary>
        ///     Checks if the provided <paramref name="gradient" /> matches a known preset.
        /// </summary>
        public static bool IsPreset(Gradient gradient, out string name)
        {
            // Same build guard as the lookup methods.
            if (_presets.Count == 0)
            {
                BuildStandardDictionary();
            }

            // Linear scan over all presets. gradient must be non-null, because its Equals is
            // called on each entry.
            foreach (var p in _presets)
            {
                // Whether two gradients match depends on Gradient.Equals.
                if (!gradient.Equals(p.Value)) continue;

                // Reports the name of the first match; if two presets compare equal, dictionary
                // enumeration order decides which one is reported.
                name = p.Key.Name;
                // Stops at the first match without checking the rest.
                return true;
            }

            // name is set to null on the failure path because out parameters must be assigned on
            // every path.
            name = null;
            return false;
        }

        /// <summary>
        ///     Enumerates the cusom gradient names.
        /// </summary>
        public static IEnumerable<string> CustomNames
        {
            get { yield break; }
        }

        /// <summary>
        ///     Returns the gradient with the requested name or null if one is not found.
        /// </summary>
        public static Gradient GetCustomGradient(string name)
        {
            return null;
        }

        /// <summary>
        ///     Attempts to remove a custom gradient with a requested name returning <c>true</c> if one was found and removed, or
        ///     <c>false</c> otherwise.
        /// </summary>
        public static bool DeleteCustomGradient(string name)
        {
            return false;
        }

        /// <summary>
        ///     Adds a new custom gradient with the requested name.
        /// </summary>
        public static void AddCustomGradient(string name, Gradient gradient)
        {
        }

        /// <summary>
        ///     Adds standard and user-defined gradients to a context menu.
        /// </summary>
        /// <remarks>
        ///     This is a work in progress; the idea is to found standard 'delineations' into sub-menus.
        /// </remarks>
        public static void PopulateContextMenu(ContextMenu menu, EventHandler<EventArgs> menuClickHandler)
        {
            // Both arguments are required; the checks run before anything is added to the menu.
            if (menu is null) throw new ArgumentNullException(nameof(menu));
            // The same handler is later attached to every gradient command, so it must tell
            // gradients apart by the command's parameter.
            if (menuClickHandler is null) throw new ArgumentNullException(nameof(menuClickHandler));

            // Reading StandardNames may trigger the cache build; items are added in the order the
            // keys enumerate.
            foreach (var nomen in StandardNames)
            {
                // Reset for each gradient, so every key searches for its own section submenu.
                ButtonMenuItem category = null;

                // Searches the top-level items for a submenu whose text equals the section.
                // Gradients of one section therefore collect under one entry, including an entry
                // the menu already held before this call.
                foreach (MenuItem m in menu.Items)
                {
                    // Skips items that cannot hold sub-items, such as separators.
                    if (!(m is ButtonMenuItem bmi)) continue;
                    // The text comparison is ordinal and case-sensitive.
                    if (!m.Text.Equals(nomen.Section)) continue;

                    // The matching submenu becomes the target for this gradient's item.
                    category = bmi;
                    // Stops at the first matching submenu.
                    break;
                }

                // No submenu exists yet for this section.
                if (category == null)
                {
                    // Creates the section submenu the first time it is needed; the cast requires
                    // AddItem to return a ButtonMenuItem.
                    category = (ButtonMenuItem) menu.AddItem(nomen.Section, new Command());
                }

                // Fetches the cached instance, so the icons are drawn from the same objects that
                // GetStandardGradient returns.
                var gradient = GetStandardGradient(nomen);
                // A key without a gradient adds no item.
                if (gradient is null) continue;

                // Add a separator if not the first item and last item was another pattern or palette
                if (category.Items.Count > 0)
                {
                    // Inspects the last item's Command. A separator or an item without a Command
                    // gives null here through the as-cast and null-conditional, so a separator is
                    // never followed by another separator.
                    var item = category.Items.Last().Command as Command;

                    // A separator is inserted only between items whose Nomen slots differ. For
                    // example, in a section whose gradients carry slots 1, 2 and 3, the first
                    // slot-2 item gets a separator in front of it.
                    if (item?.CommandParameter is Nomen cmdPattern && cmdPattern.Slot != nomen.Slot)
                    {
                        // Passes 0 as the separator's order argument.
                        category.Items.AddSeparator(0);
                    }
                }

                // A new 24 by 24 bitmap is drawn for every item on every call.
                var bitmap = gradient.ToBitmap(24, 24);
                // The Nomen is stored as CommandParameter so the shared click handler can tell
                // which gradient was chosen.
                var command = new Command
                {
                    MenuText = nomen.Name,
                    ToolTip = nomen.Info,
                    Image = bitmap,
                    CommandParameter = nomen
                };

                // The same handler is attached to every command.
                command.Executed += menuClickHandler;
                // Appends the item to the end of the section submenu, after any separator added
                // above.
                category.Items.Add(command.CreateMenuItem());
            }
        }

    #endregion

		/// <summary>
		///		Attempts to parse the provided text as a collection of colours.
		/// </summary>
		/// <remarks>
		///		This is a flexible and robust parser, see the unit tests for examples.
		/// </remarks>
		public static bool TryParse(string text, out Gradient gradient)
		{
			// Assigned up front so every false return leaves the out parameter null.
			gradient = null;

			// Null, empty and whitespace-only text is rejected before any parsing.
			if (string.IsNullOrWhiteSpace(text)) { return false; }

			// Holds the optional 'from ... to ...' suffix that Map applies to whatever gradient is
			// parsed.
			string range = null;

			// The local function reads range when it is called, not when it is declared, because
			// local functions capture variables rather than their values.
			Gradient Map(Gradient r)
			{
				// Passes a failed name lookup through as null.
				if (r == null) { return r; }
				// Without a range suffix the gradient is returned unchanged.
				if (string.IsNullOrWhiteSpace(range)) { return r; }

				// Worked example: a range of 'from 0 to 100' makes min 0 and max 100, and the
				// gradient is remapped to that span.
				if (ParseRange(range, out double min, out double max))
				{ return r.Remap(min, max); }

				// An unparsable range turns the result into null; for the named lookup this means
				// falling through to brace parsing.
				return null;
			}

			// Trim notation from the end part of the string (after " from "):
			if (text.WildcardMatch("* from ?* to ?*"))
			{
				// LastIndexOf is used so that only the final ' from ' marks the range, and earlier
				// occurrences stay in the text.
				var index = text.LastIndexOf(" from ");

				// index + 1 drops only the leading space, which leaves 'from ...'; ParseRange
				// strips that prefix itself. Example: 'Abc from 0 to 100' gives the range 'from 0
				// to 100' and the text 'Abc'.
				range = text.Substring(index + 1).Trim();
				// The text before the suffix is trimmed before it is used as a name or as brace
				// notation.
				text = text.Substring(0, index).Trim();
			}

			// Check for nomens.
			gradient = Map(GetStandardGradient(text));
			// A named preset, with any range applied, takes priority over brace notation.
			if (gradient != null) { return true; }

			// Chop-off the graph prefix if provided.
			text = text.Trim();
			// Removes an 8-character 'gradient' prefix in any case, e.g. 'Gradient{red, blue}'
			// becomes '{red, blue}'.
			if (text.StartsWith("gradient", StringComparison.OrdinalIgnoreCase)) { text = text.Substring(8); }

			// Braces are required; however, will be deprecated since in practice they do not enhance accuracy.
			if (!text.StartsWith("{")) { return false; }
			// Both braces must be present, at the very start and end of the text.
			if (!text.EndsWith("}")) { return false; }

			// Strips the two braces, keeping only the inner list.
			text = text.Substring(1, text.Length - 2);
			// '{}' has no fragments and is rejected.
			if (text.Length == 0) { return false; }

			// Define delimiters for splitting.
			var masks = Prose.MaskString(text, Prose.MaskPattern.CsBlockComment, Prose.MaskPattern.CsLineComment,
				Prose.MaskPattern.CsCharLiteral, Prose.MaskPattern.CsStringLiteral,
				Prose.MaskPattern.Parentheses, Prose.MaskPattern.CurlyBraces, Prose.MaskPattern.SquareBrackets);
			// FindAll returns the comma indices that lie outside the masked regions, so commas
			// inside parentheses, braces, brackets, strings, character literals or comments do not
			// split fragments.
			var delimiters = text.FindAll(masks, ',');

			// Split the string into fragments.
			var fragments = text.Split(delimiters, SplitOptions.SegmentsBetweenIndices);

			// Parse out master attributes.
			var progression = ParseInterpolation(ref fragments);
			// Progression keywords are removed first, then colour-space keywords. The two prefix
			// sets do not overlap, so each keyword fragment is removed by exactly one of the two
			// calls.
			var space = ParseColourSpace(ref fragments);

			// Prepare for fragments to specify grip locations.
			var locations = new double[fragments.Length];
			// Both arrays are sized after the keyword fragments have been removed, so index i
			// matches fragments[i].
			var colours = new Color[fragments.Length];

			// Track how many grips have locations assigned explicitly.
			int ncount = 0, ccount = 0;

			// Each remaining fragment must parse as a colour, with or without a location; any
			// failure rejects the whole text.
			for (var i = 0; i < fragments.Length; i++)
			{
				// Preview the next fragment.
				var fragment = fragments[i].Trim();

				// An '=' marks an explicit 'location=colour' fragment.
				if (fragment.Contains('='))
				{
					// Splits at the first '=' only, so any later '=' stays in the colour part.
					var split = fragment.Split('=', 2);
					// Guards the two-part form before both parts are indexed.
					if (split.Length != 2) { return false; }

					// The location must be numeric according to Maths.Parse.
					if (!Maths.Parse(split[0], out double index)) { return false; }
					// A result equal to its type's default counts as a failed colour parse.
					if (ColourConversions.TryParseColour(split[1], out var colour) == default) { return false; }

					// Explicit location stored at the same index as its colour.
					locations[i] = index;
					// Colour paired with the explicit location.
					colours[i] = colour;

					// Counts explicit locations for the shape checks after the loop.
					ncount++;
				}
				else
				{
					// A bare colour with no location.
					if (ColourConversions.TryParseColour(fragment, out var colour) == default) { return false; }

					// NaN marks a location still to be filled in.
					locations[i] = double.NaN;
					// Colour stored at the fragment's own index, keeping fragment order.
					colours[i] = colour;

					// Counts bare colours for the shape checks after the loop.
					ccount++;
				}
			}

			// Every fragment named its location, so the locations are used exactly as written.
			if (ncount == fragments.Length)
			{
				// The colours keep the order in which they were written.
				gradient = Map(new GripGradient(progression, space, locations, colours));
				// Returns success once the explicitly placed grips are built and the range is
				// applied.
				return true;
			}

			// Every fragment was a bare colour. Example: '{red, green, blue}' gives three
			// fragments and no explicit locations.
			if (ccount == fragments.Length)
			{
				// A single colour gets location 0 from a one-element array, whose only entry is
				// 0.0. Otherwise ArrayTo builds the positions from 0.0 to 1.0, using
				// fragments.Length - 1 as its count argument.
				locations = fragments.Length == 1 ? new double[1] : 0.0.ArrayTo(1.0, fragments.Length - 1);

				// Bare colours become grips on the generated positions, then the range is applied.
				gradient = Map(new GripGradient(progression, space, locations, colours));
				// Returns success for the all-bare form.
				return true;
			}

			// Otherwise, complete between the indices.
			if (ncount == 2 && !double.IsNaN(locations[0]) && !double.IsNaN(locations.Last()))
			{
				// Exactly two locations were explicit, and they are the first and the last. Every
				// location, explicit ones included, is rebuilt by ArrayTo between those two
				// values, replacing the NaN entries inside. Example: '{0=red, green, 10=blue}'
				// spans 0 to 10.
				locations = locations[0].ArrayTo(locations.Last(), fragments.Length - 1);
				// Builds the grips on the rebuilt locations and applies any range.
				gradient = Map(new GripGradient(progression, space, locations, colours));

				// Returns success for the two-ended form.
				return true;
			}

			// Any other mix fails, e.g. '{0=red, green, blue}', which has only one explicit
			// location.
			return false;
		}

		/// <summary>
		///     Attempts to parse a <see cref="Progression" /> definition from one of the provided fragments, reducing the
		///     collection to exclude the identified fragment.
		/// </summary>
		private static Progression ParseInterpolation(ref string[] fragments)
		{
			// Linear is returned when no progression keyword fragment is present.
			var interpolation = Progression.Linear;
			// Prefixes are matched case-insensitively at the start of a trimmed fragment, e.g.
			// 'Type: cubic'.
			string[] keywords = {"interpolation:", "progression:", "type:"};

			// The index is adjusted inside the loop whenever a fragment is removed.
			for (var f = 0; f < fragments.Length; f++)
			{
				// Trimmed so that leading spaces left by the comma split do not block the prefix
				// match.
				var fragment = fragments[f].Trim();

				// Check for a keyword.
				var match = false;

				foreach (var keyword in keywords)
				{
					// A fragment that does not start with this prefix moves on to the next prefix.
					if (!fragment.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)) continue;

					// Marks the fragment as a keyword fragment.
					match = true;
					// The value after the prefix is trimmed, so 'type:  smooth' yields 'smooth'.
					fragment = fragment.Substring(keyword.Length).Trim();
					// Only the first matching prefix is stripped.
					break;
				}

				// Check for a matching interpolation keyword.
				if (!match) continue; // Optionally, no keyword required.

				// Removes the keyword fragment so the colour loop in TryParse never sees it. The
				// reduced array replaces the caller's through the ref parameter.
				fragments = fragments.RemoveAt(f);
				// Steps back so that the fragment which moved into index f is examined next.
				f -= 1;

				// An unrecognised value leaves the current progression unchanged, although its
				// fragment has already been removed. When several keyword fragments appear, the
				// last recognised one wins.
				switch (fragment.ToLowerInvariant())
				{
					case "near":
					case "nearest":
						interpolation = Progression.Nearest;
						break;
					// 'block' is accepted as an alias for Immediate.
					case "block":
					case "immediate":
						interpolation = Progression.Immediate;
						break;
					case "linear":
						interpolation = Progression.Linear;
						break;
					case "smooth":
						interpolation = Progression.Smooth;
						break;
					case "cubic":
						interpolation = Progression.Cubic;
						break;
					// Both spellings select Cyclic.
					case "cyclical":
					case "cubic(cyclical)":
						interpolation = Progression.Cyclic;
						break;
					// Gaussian can only be reached through this notation; none of the built-in
					// gradients here use it.
					case "gaussian":
						interpolation = Progression.Gaussian;
						break;
				}
			}

			// Returns the default or the last recognised value.
			return interpolation;
		}

		/// <summary>
		///     Attempts to parse a <see cref="Space" /> definition from one of the provided fragments, reducing the collection
		///     to exclude the identified fragment.
		/// </summary>
		private static Space ParseColourSpace(ref string[] fragments)
		{
			// Rgb is returned when no colour-space keyword fragment is present.
			var space = Space.Rgb;
			// Matched case-insensitively at the start of a trimmed fragment, e.g. 'Model: lab'.
			string[] keywords = {"space:", "model:"};

			// Same removal-and-step-back scan as ParseInterpolation.
			for (var f = 0; f < fragments.Length; f++)
			{
				// Trimmed so that leading spaces left by the comma split do not block the prefix
				// match.
				var fragment = fragments[f].Trim();

				// Check for a keyword.
				var match = false;

				foreach (var keyword in keywords)
				{
					// A fragment that does not start with this prefix moves on to the next prefix.
					if (!fragment.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)) continue;

					// Marks the fragment as a keyword fragment.
					match = true;
					// The value after the prefix is trimmed before the switch compares it.
					fragment = fragment.Substring(keyword.Length).Trim();
					// Only the first matching prefix is stripped.
					break;
				}

				// Check for a matching space keyword.
				if (!match) continue; // Optionally, no keyword required.

				// Removes the keyword fragment so the colour loop never sees it; the reduced array
				// goes back to the caller through ref.
				fragments = fragments.RemoveAt(f);
				// Steps back so that the fragment which moved into index f is examined next.
				f -= 1;

				// An unrecognised value leaves the space unchanged after its fragment has already
				// been removed; with several keyword fragments the last recognised one wins.
				switch (fragment.ToLowerInvariant())
				{
					case "rgb":
					case "srgb":
						space = Space.Rgb;
						break;
					// Four spellings all select RgbLinear.
					case "lrgb":
					case "linear":
					case "linearrgb":
					case "rgblinear":
						space = Space.RgbLinear;
						break;
					case "hsv":
						space = Space.Hsv;
						break;
					case "hsl":
						space = Space.Hsl;
						break;
					// 'h*sp' is also accepted for Hsp.
					case "hsp":
					case "h*sp":
						space = Space.Hsp;
						break;
					case "cmy":
						space = Space.Cmy;
						break;
					case "xyz":
						space = Space.Xyz;
						break;
					// Three spellings, with and without asterisks, select Lab.
					case "lab":
					case "l*ab":
					case "l*a*b*":
						space = Space.Lab;
						break;
					// 'chroma' and 'chromaticity' are aliases for Yxy.
					case "yxy":
					case "chroma":
					case "chromaticity":
						space = Space.Yxy;
						break;
				}
			}

			// Returns the default or the last recognised value.
			return space;
		}

		/// <summary>
		/// Parses 'from A to B' into two doubles. Both ends must be recognised as the same kind of
		/// value, and a and b are only meaningful when the result is true.
		/// </summary>
		private static bool ParseRange(string notation, out double a, out double b)
		{
			// NaN is the value left in a and b on every failure path.
			a = double.NaN;
			// Stays NaN unless both ends parse as the same kind of value.
			b = double.NaN;

			// Remove prefix if it is included.
			if (notation.StartsWith("from ", StringComparison.OrdinalIgnoreCase)) { notation = notation.Substring(5).Trim(); }

			// Break the notation at the midpoint.
			var terms = notation.Split(new[] {" to "}, StringSplitOptions.RemoveEmptyEntries);
			// Exactly two non-empty terms are required, so 'from 1 to 2 to 3' gives three and
			// fails. The ' to ' separator needs a space on each side.
			if (terms.Length != 2) { return false; }

			// Prepare the parsing mask.
			var mask = Parser.Numbers | Parser.Angles | Parser.Times | Parser.Dates;

			// See if each argument is convertible to a number.

			var pa = ValueObject.Interpret(terms[0], mask, out var va);
			// Each end is interpreted on its own against the same mask of numbers, angles, times
			// and dates.
			var pb = ValueObject.Interpret(terms[1], mask, out var vb);

			// Ends of different kinds fail, for example a number paired with a date.
			if (pa != pb) { return false; }

			// The kind that both ends share decides how each is turned into a double.
			switch (pa)
			{
				case Parser.Numbers:
					a = va is double ia ? ia : Convert.ToDouble(va);
					b = vb is double ib ? ib : Convert.ToDouble(vb);
					return true;

				// Angles are mapped to their value in degrees.
				case Parser.Angles:
					a = ((Angle) va).Degrees;
					b = ((Angle) vb).Degrees;
					return true;

				// Both dates go through the same ToNumber conversion, so the remapped range is
				// expressed in that numeric scale.
				case Parser.Dates:
					a = ((DateTime) va).ToNumber();
					b = ((DateTime) vb).ToNumber();
					return true;

				// Durations are turned into total days, so a 12-hour span becomes 0.5.
				case Parser.Times:
					a = ((TimeSpan) va).TotalDays;
					b = ((TimeSpan) vb).TotalDays;
					return true;

				// Any other shared kind is rejected, including both ends failing to parse.
				default:
					return false;
			}
		}

	#region Monotone and analytic gradients

		/// <summary>
		///     'Grey': Black to white.
		/// </summary>
		[Nomen("Grey|D", "Black to white.", Standard, Monotone, 1)]
		public static Gradient Grey { get; } = Create(Progression.Linear, Space.RgbLinear,
			(0.0, Colors.Black),
			(1.0, Colors.White));

		/// <summary>
		///     'Red': Black to white via red.
		/// </summary>
		[Nomen("Red|A", "Black to white via red.", Standard, Monotone, 1)]
		public static Gradient Red { get; } = Gradient.FromColour((Colour) StandardColours.Red);

		/// <summary>
		///     'Green': Black to white via green.
		/// </summary>
		[Nomen("Green|B", "Black to white via green.", Standard, Monotone, 1)]
		public static Gradient Green { get; } = Gradient.FromColour((Colour) StandardColours.Green);

		/// <summary>
		///     'Blue': Black to white via blue.
		/// </summary>
		[Nomen("Blue|C", "Black to white via blue.", Standard, Monotone, 1)]
		public static Gradient Blue { get; } = Gradient.FromColour((Colour) StandardColours.Blue);

		/// <summary>
		///     'Purple': Black to white via purple.
		/// </summary>
		[Nomen("Purple|A", "Black to white via purple.", Standard, Monotone, 2)]
		public static Gradient Purple { get; } = Gradient.FromColour((Colour) Colors.Purple);

		/// <summary>
		///     'Pink': Black to white via pink.
		/// </summary>
		[Nomen("Pink|B", "Black to white via pink.", Standard, Monotone, 2)]
		public static Gradient Pink { get; } = Gradient.FromColour((Colour) Colors.DeepPink);

		/// <summary>
		///     'Orange': Black to white via orange.
		/// </summary>
		[Nomen("Orange|C", "Black to white via orange.", Standard, Monotone, 2)]
		public static Gradient Orange { get; } = Gradient.FromColour((Colour) Colors.Orange);

		/// <summary>
		///     'Gold': Black to white via gold.
		/// </summary>
		[Nomen("Gold|D", "Black to white via gold.", Standard, Monotone, 2)]
		public static Gradient Gold { get; } =
			Gradient.FromColour((Colour) Colors.Gold.MoveTo(Colors.Yellow, 0.3f, true));

		/// <summary>
		///     'YellowGreen': Black to white via yellowish green.
		/// </summary>
		[Nomen("YellowGreen|E", "Black to white via yellowish green.", Standard, Monotone, 2)]
		public static Gradient YellowGreen { get; } = Gradient.FromColour((Colour) Colors.YellowGreen);

		/// <summary>
		///     'Teal': Black to white via teal.
		/// </summary>
		[Nomen("Teal|F", "Black to white via teal.", Standard, Monotone, 2)]
		public static Gradient Teal { get; } =
			Gradient.FromColour((Colour) Colors.Teal.MoveTo(Colors.Cyan, 0.5f, true));

		/// <summary>
		///     'RoyalBlue': Black to white via royal blue.
		/// </summary>
		[Nomen("RoyalBlue|E", "Black to white via royal blue.", Standard, Monotone, 2)]
		public static Gradient RoyalBlue { get; } = Gradient.FromColour((Colour) Colors.RoyalBlue);

		/// <summary>
		///     'Traffic': Green to red, via yellow.
		/// </summary>
		[Nomen("Traffic|A", "Green to red, via yellow.", Standard, Analytic, 1)]
		public static Gradient Traffic { get; } = Create(Progression.Linear, Space.Rgb,
			(0.0, Colors.Green),
			(0.5, Color.FromArgb(250, 210, 0, 255)),
			(1.0, Colors.Red));

		/// <summary>
		///     'Heat': Temperature associated colours from cool blue to hot red.
		/// </summary>
		[Nomen("Heat|B", "Temperature associated colours from cool blue to hot red.", Standard, Analytic, 1)]
		public static Gradient Heat { get; } = Create(Progression.Smooth, Space.Rgb,
			(0.00, Color.FromArgb(75, 107, 169, 255)),
			(0.25, Color.FromArgb(173, 203, 249, 255)),
			(0.50, Color.FromArgb(254, 244, 84, 255)),
			(0.75, Color.FromArgb(234, 126, 0, 255)),
			(1.00, Color.FromArgb(234, 38, 0, 255)));

		/// <summary>
		///     'Fire': Flame like colours.
		/// </summary>
		[Nomen("Fire|C", "Flame like colours.", Standard, Analytic, 1)]
		public static Gradient Fire { get; } = Create(Progression.Cubic, Space.RgbLinear,
			(0.000, Color.FromArgb(0, 0, 0, 255)),
			(0.125, Color.FromArgb(46, 0, 160, 255)),
			(0.250, Color.FromArgb(143, 0, 212, 255)),
			(0.375, Color.FromArgb(193, 0, 96, 255)),
			(0.500, Color.FromArgb(238, 76, 0, 255)),
			(0.625, Color.FromArgb(255, 147, 0, 255)),
			(0.750, Color.FromArgb(255, 203, 0, 255)),
			(0.875, Color.FromArgb(255, 254, 90, 255)),
			(1.000, Color.FromArgb(255, 255, 255, 255)));

		/// <summary>
		///     'Divergent': Continuous divergent scheme.
		/// </summary>
		[Nomen("Divergent|D", "Continuous diverent scheme by K. Arlow.", Standard, Analytic, 1)]
		public static Gradient Divergent { get; } = Create(Progression.Smooth, Space.RgbLinear,
			(-5.0, Color.FromArgb(165, 0, 38, 255)),
			(-3.0, Color.FromArgb(244, 109, 67, 255)),
			(-1.0, Color.FromArgb(254, 224, 144, 255)),
			(0.0, Color.FromArgb(255, 255, 191, 255)),
			(1.0, Color.FromArgb(224, 243, 248, 255)),
			(3.0, Color.FromArgb(116, 173, 209, 255)),
			(5.0, Color.FromArgb(49, 54, 149, 255)));

		/// <summary>
		///     'Garish': Garish scheme.
		/// </summary>
		[Nomen("Garish|E", "Garish scheme by K. Arlow.", Standard, Analytic, 1)]
		public static Gradient Garish { get; } = Create(Progression.Cubic, Space.RgbLinear,
			(0.0000, Color.FromArgb(65, 194, 60, 255)),
			(0.0083, Color.FromArgb(94, 201, 64, 255)),
			(0.0167, Color.FromArgb(153, 216, 72, 255)),
			(0.0250, Color.FromArgb(198, 226, 65, 255)),
			(0.0333, Color.FromArgb(228, 234, 42, 255)),
			(0.0500, Color.FromArgb(245, 228, 30, 255)),
			(0.0667, Color.FromArgb(248, 210, 30, 255)),
			(0.1111, Color.FromArgb(249, 184, 22, 255)),
			(0.1667, Color.FromArgb(249, 151, 7, 255)),
			(0.2500, Color.FromArgb(226, 114, 31, 255)),
			(0.3333, Color.FromArgb(180, 76, 94, 255)),
			(0.5000, Color.FromArgb(172, 82, 147, 255)),
			(0.6667, Color.FromArgb(200, 136, 192, 255)),
			(0.8333, Color.FromArgb(222, 181, 222, 255)),
			(1.0000, Color.FromArgb(230, 200, 230, 255)));

		/// <summary>
		///     'Turbo': A smooth progression from dark blue to green to red.
		/// </summary>
		[Nomen("Turbo|F", "A smooth progression from dark blue to green to red based on a design by A. Mikhailov.",
			Standard, Analytic, 1)]
		public static Gradient Turbo { get; } = Create(Progression.Linear, Space.RgbLinear,
			(0.0, Color.FromArgb(48, 18, 59, 255)),
			(1.0 / 17, Color.FromArgb(63, 62, 156, 255)),
			(2.0 / 17, Color.FromArgb(70, 102, 221, 255)),
			(3.0 / 17, Color.FromArgb(69, 140, 253, 255)),
			(4.0 / 17, Color.FromArgb(47, 178, 244, 255)),
			(5.0 / 17, Color.FromArgb(26, 212, 208, 255)),
			(6.0 / 17, Color.FromArgb(34, 235, 170, 255)),
			(7.0 / 17, Color.FromArgb(82, 250, 122, 255)),
			(8.0 / 17, Color.FromArgb(139, 255, 75, 255)),
			(9.0 / 17, Color.FromArgb(183, 247, 53, 255)),
			(10.0 / 17, Color.FromArgb(219, 226, 54, 255)),
			(11.0 / 17, Color.FromArgb(245, 197, 58, 255)),
			(12.0 / 17, Color.FromArgb(254, 161, 48, 255)),
			(13.0 / 17, Color.FromArgb(249, 117, 29, 255)),
			(14.0 / 17, Color.FromArgb(232, 75, 12, 255)),
			(15.0 / 17, Color.FromArgb(206, 45, 4, 255)),
			(16.0 / 17, Color.FromArgb(169, 22, 1, 255)),
			(1.0, Color.FromArgb(122, 4, 3, 255)));

		/// <summary>
		///     'BlueSienna': Blue to sienna with a discontinuity in the middle from cyan to yellow.
		/// </summary>
		[Nomen("BlueSienna|A", "Blue to sienna with a discontinuity in the middle from cyan to yellow.", Standard,
			Analytic, 2)]
		public static Gradient BlueSienna { get; } = new GripGradient(Progression.Linear, Space.Rgb, new[]
		{
			new GradientGrip(-1.0, Color.FromArgb(5, 35, 80, 255)),
			new GradientGrip(-0.5, Color.FromArgb(87, 165, 207, 255)),
			new GradientGrip(0.0, Color.FromArgb(120, 245, 255, 255), Color.FromArgb(255, 255, 200, 255)),
			new GradientGrip(0.5, Color.FromArgb(236, 159, 44, 255)),
			new GradientGrip(1.0, Color.FromArgb(135, 40, 23, 255))
		});

		/// <summary>
		///     'Hue': The hue wheel, starting and ending at red.
		/// </summary>
		[Nomen("Hue|B", "The hue wheel, starting and ending at red.", Standard, Analytic, 2)]
		public static Gradient Hue { get; } = Create(Progression.Cyclic, Space.Rgb,
			(0.0, Color.FromArgb(243, 57, 0, 255)),
			(0.1, Color.FromArgb(236, 27, 60, 255)),
			(0.2, Color.FromArgb(210, 0, 118, 255)),
			(0.3, Color.FromArgb(103, 0, 120, 255)),
			(0.4, Color.FromArgb(39, 72, 161, 255)),
			(0.5, Color.FromArgb(1, 192, 229, 255)),
			(0.6, Color.FromArgb(18, 178, 90, 255)),
			(0.7, Color.FromArgb(79, 186, 8, 255)),
			(0.8, Color.FromArgb(220, 237, 32, 255)),
			(0.9, Color.FromArgb(247, 159, 20, 255)),
			(1.0, Color.FromArgb(243, 57, 0, 255)));

		/// <summary>
		///     'Spectrum': The entire visible spectrum, parameterised at nanometre wavelengths.
		/// </summary>
		[Nomen("Spectrum|C", "The entire visible spectrum, parameterised at nanometre wavelengths.", Standard,
			Analytic, 2)]
		public static Gradient Spectrum { get; } = Create(Progression.Cubic, Space.RgbLinear,
			(350.0, Color.FromArgb(0, 0, 0, 255)),
			(400.0, Color.FromArgb(80, 11, 107, 255)),
			(445.0, Color.FromArgb(117, 125, 186, 255)),
			(475.0, Color.FromArgb(155, 210, 242, 255)),
			(510.0, Color.FromArgb(0, 161, 78, 255)),
			(570.0, Color.FromArgb(242, 242, 0, 255)),
			(590.0, Color.FromArgb(245, 208, 0, 255)),
			(650.0, Color.FromArgb(224, 0, 10, 255)),
			(780.0, Color.FromArgb(150, 15, 0, 255)),
			(850.0, Color.FromArgb(0, 0, 0, 255)));

		/// <summary>
		///     'Blackbody': Visible component of black-body radiation, parameterised at the Kelvin scale.
		/// </summary>
		[Nomen("Blackbody|D", "Visible component of black-body radiation, parameterised at the Kelvin scale.", Standard,
			Analytic, 2)]
		public static Gradient Blackbody { get; } = Create(Progression.Linear, Space.RgbLinear,
			(00000.0, Color.FromArgb(0, 0, 0, 255)),
			(01000.0, Color.FromArgb(255, 59, 0, 255)),
			(02000.0, Color.FromArgb(255, 192, 63, 255)),
			(03000.0, Color.FromArgb(255, 233, 162, 255)),
			(04000.0, Color.FromArgb(255, 248, 219, 255)),
			(05000.0, Color.FromArgb(255, 252, 255, 255)),
			(06000.0, Color.FromArgb(246, 253, 255, 255)),
			(07000.0, Color.FromArgb(217, 239, 255, 255)),
			(08000.0, Color.FromArgb(204, 232, 255, 255)),
			(09000.0, Color.FromArgb(190, 221, 255, 255)),
			(10000.0, Color.FromArgb(181, 215, 255, 255)));

	#endregion

		/// <summary>
		/// Guards only the build in BuildStandardDictionary; reads of _presets take no lock.
		/// </summary>
		private static readonly object _lock = new object();
		/// <summary>
		/// Starts empty, and every entry point treats an empty dictionary as not yet built.
		/// volatile makes the later assignment of the completed dictionary visible to threads that
		/// check Count without taking the lock.
		/// </summary>
		private static volatile Dictionary<Nomen, Gradient> _presets = new Dictionary<Nomen, Gradient>();
	}
}
