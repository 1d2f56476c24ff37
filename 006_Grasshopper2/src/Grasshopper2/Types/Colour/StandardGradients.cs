/*
 * Publishes a fixed catalogue of named colour gradients as static read-only properties and lets
 * callers look them up by Nomen key or by name. Callers can also test whether an arbitrary
 * gradient equals one of them, list them in a context menu, or parse text made of a name with an
 * optional ' from … to …' range. The first lookup reflects over the class's own public get-only
 * Gradient properties, reads each once and stores the value under the Nomen from its attribute in
 * a shared dictionary. Every other member reads that dictionary. The build takes a lock and then
 * swaps in a finished dictionary, so callers need no setup step before calling any lookup member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.UI;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Types.Colour
{
    /// <summary>
    /// Defines a sample set of standard gradients.
    /// </summary>
    public static class StandardGradients
    {

        #region constants
        /// <summary>
        /// Group labels passed to the Nomen attributes below. Gradients that should share a group
        /// must carry exactly the same string, because PopulateContextMenu compares a Nomen's
        /// Section with existing menu text using string.Equals, which is ordinal and
        /// case-sensitive. Keeping the labels as constants stops those spellings from drifting
        /// apart. Every attribute in this class passes Standard together with one of the other
        /// constants.
        /// </summary>
        private const string Standard = "Standard";
        private const string Monotone = "Monotone";
        private const string Analytic = "Analytic";
        private const string Diagram = "Diagram";
        private const string Sombre = "Sombre";
        private const string Natural = "Natural";
        private const string Scientific = "Scientific";
        private const string Topography = "Topography";
        #endregion

        /// <summary>
        /// Taken only inside BuildStandardDictionary, so that two threads racing through the first
        /// lookup do not both fill and publish a dictionary. Readers never take it. They test
        /// _presets.Count directly and rely on the published map being complete as soon as it is
        /// non-empty.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Maps each attribute's Nomen to the gradient read once from that property. It starts as
        /// an empty dictionary that nothing ever adds to. BuildStandardDictionary replaces the
        /// whole reference with a dictionary it has already filled. Volatile makes the new
        /// reference visible to other threads, so a reader sees either the empty initial map, and
        /// then triggers a build, or the complete one. A count of zero is the "not built yet"
        /// signal that every public lookup checks. If reflection found no attributed gradients, the
        /// map would stay empty and every lookup would attempt the build again.
        /// </summary>
        private static volatile Dictionary<Nomen, Gradient> _presets = new Dictionary<Nomen, Gradient>();
        /// <summary>
        /// Shorthand used by the field-initialised presets. Each tuple gives a grip position and a
        /// colour. They become GradientGrips wrapped in a GripGradient with the given progression
        /// and colour space. Positions are passed through unscaled, so each preset's range is
        /// simply whatever its tuples say. The presets below use quite different ranges, for
        /// example 350 to 850 for the spectrum preset, 0 to 10000 for the black-body preset and -5
        /// to 5 for the divergent one.
        /// </summary>
        private static GripGradient Create(Progression progression, Space3 space, params (double, Color)[] grips)
        {
            // Each tuple goes through Convert, with Item1 becoming the grip position and Item2 its
            // colour. A tuple holds only one colour, so a grip that needs two colours at one
            // position cannot be written through this helper. The blue-sienna preset is one such
            // case and calls the GradientGrip constructor directly for that reason.
            return new GripGradient(progression, space, grips.Convert(g => new GradientGrip(g.Item1, g.Item2)));
        }

        #region monotone

        /// <summary>
        /// Gets the "Grey" colour gradient.
        /// </summary>
        [Nomen("Grey|D", "Black to white.", Standard, Monotone)]
        public static Gradient Grey { get; } = Create(Progression.Linear, Space3.RgbLinear,
            (0, global::Eto.Drawing.Colors.Black),
            (1, global::Eto.Drawing.Colors.White));

        /// <summary>
        /// Gets the "Red" colour gradient.
        /// </summary>
        [Nomen("Red|A", "Black to white via red.", Standard, Monotone)]
        public static Gradient Red { get; } = Gradient.FromColour(StandardColours.Red);

        /// <summary>
        /// Gets the "Green" colour gradient.
        /// </summary>
        [Nomen("Green|B", "Black to white via green.", Standard, Monotone)]
        public static Gradient Green { get; } = Gradient.FromColour(StandardColours.Green);

        /// <summary>
        /// Gets the "Blue" colour gradient.
        /// </summary>
        [Nomen("Blue|C", "Black to white via blue.", Standard, Monotone)]
        public static Gradient Blue { get; } = Gradient.FromColour(StandardColours.Blue);

        /// <summary>
        /// Gets the "Purple" colour gradient.
        /// </summary>
        [Nomen("Purple|A", "Black to white via purple.", Standard, Monotone, 2)]
        public static Gradient Purple { get; } = Gradient.FromColour(global::Eto.Drawing.Colors.Purple);

        /// <summary>
        /// Gets the "Pink" colour gradient.
        /// </summary>
        [Nomen("Pink|B", "Black to white via pink.", Standard, Monotone, 2)]
        public static Gradient Pink { get; } = Gradient.FromColour(global::Eto.Drawing.Colors.DeepPink);

        /// <summary>
        /// Gets the "Orange" colour gradient.
        /// </summary>
        [Nomen("Orange|C", "Black to white via orange.", Standard, Monotone, 2)]
        public static Gradient Orange { get; } = Gradient.FromColour(global::Eto.Drawing.Colors.Orange);

        /// <summary>
        /// Gets the "Gold" colour gradient.
        /// </summary>
        [Nomen("Gold|D", "Black to white via gold.", Standard, Monotone, 2)]
        public static Gradient Gold { get; } = Gradient.FromColour(global::Eto.Drawing.Colors.Gold.MoveTo(global::Eto.Drawing.Colors.Yellow, 0.3f, true));

        /// <summary>
        /// Gets the "YellowGreen" colour gradient.
        /// </summary>
        [Nomen("YellowGreen|E", "Black to white via yellowish green.", Standard, Monotone, 2)]
        public static Gradient YellowGreen { get; } = Gradient.FromColour(global::Eto.Drawing.Colors.YellowGreen);

        /// <summary>
        /// Gets the "Teal" colour gradient.
        /// </summary>
        [Nomen("Teal|F", "Black to white via teal.", Standard, Monotone, 2)]
        public static Gradient Teal { get; } = Gradient.FromColour(global::Eto.Drawing.Colors.Teal.MoveTo(global::Eto.Drawing.Colors.Cyan, 0.5f, true));

        /// <summary>
        /// Gets the "RoyalBlue" colour gradient.
        /// </summary>
        [Nomen("RoyalBlue|E", "Black to white via royal blue.", Standard, Monotone, 2)]
        public static Gradient RoyalBlue { get; } = Gradient.FromColour(global::Eto.Drawing.Colors.RoyalBlue);
        #endregion

        #region analytic

        /// <summary>
        /// Gets the "Traffic" colour gradient.
        /// </summary>
        [Nomen("Traffic|A", "Green to red, via yellow.", Standard, Analytic)]
        public static Gradient Traffic { get; } = Create(Progression.Linear, Space3.Rgb,
            (0, global::Eto.Drawing.Colors.Green),
            (0.5, Color.FromArgb(250,210,0,255)),
            (1, global::Eto.Drawing.Colors.Red));

        /// <summary>
        /// Gets the "Heat" colour gradient.
        /// </summary>
        [Nomen("Heat|B", "Temperature associated colours from cool blue to hot red.", Standard, Analytic)]
        public static Gradient Heat { get; } = Create(Progression.Smooth, Space3.Rgb,
            (0, Color.FromArgb(75,107,169,255)),
            (0.25, Color.FromArgb(173,203,249,255)),
            (0.5, Color.FromArgb(254,244,84,255)),
            (0.75, Color.FromArgb(234,126,0,255)),
            (1, Color.FromArgb(234,38,0,255)));

        /// <summary>
        /// Gets the "Fire" colour gradient.
        /// </summary>
        [Nomen("Fire|C", "Flame like colours.", Standard, Analytic)]
        public static Gradient Fire { get; } = Create(Progression.Cubic, Space3.RgbLinear,
            (0, Color.FromArgb(0,0,0,255)),
            (0.125, Color.FromArgb(46,0,160,255)),
            (0.25, Color.FromArgb(143,0,212,255)),
            (0.375, Color.FromArgb(193,0,96,255)),
            (0.5, Color.FromArgb(238,76,0,255)),
            (0.625, Color.FromArgb(255,147,0,255)),
            (0.75, Color.FromArgb(255,203,0,255)),
            (0.875, Color.FromArgb(255,254,90,255)),
            (1, Color.FromArgb(255,255,255,255)));

        /// <summary>
        /// Gets the "Divergent" colour gradient.
        /// </summary>
        [Nomen("Divergent|D", "Continuous diverent scheme by P. Holloway.", Standard, Analytic)]
        public static Gradient Divergent { get; } = Create(Progression.Smooth, Space3.RgbLinear,
            (-5, Color.FromArgb(165,0,38,255)),
            (-3, Color.FromArgb(244,109,67,255)),
            (-1, Color.FromArgb(254,224,144,255)),
            (0, Color.FromArgb(255,255,191,255)),
            (1, Color.FromArgb(224,243,248,255)),
            (3, Color.FromArgb(116,173,209,255)),
            (5, Color.FromArgb(49,54,149,255)));

        /// <summary>
        /// Gets the "Garish" colour gradient.
        /// </summary>
        [Nomen("Garish|E", "Garish scheme by P. Holloway.", Standard, Analytic)]
        public static Gradient Garish { get; } = Create(Progression.Cubic, Space3.RgbLinear,
            (0, Color.FromArgb(65,194,60,255)),
            (0.0083, Color.FromArgb(94,201,64,255)),
            (0.0167, Color.FromArgb(153,216,72,255)),
            (0.025, Color.FromArgb(198,226,65,255)),
            (0.0333, Color.FromArgb(228,234,42,255)),
            (0.05, Color.FromArgb(245,228,30,255)),
            (0.0667, Color.FromArgb(248,210,30,255)),
            (0.1111, Color.FromArgb(249,184,22,255)),
            (0.1667, Color.FromArgb(249,151,7,255)),
            (0.25, Color.FromArgb(226,114,31,255)),
            (0.3333, Color.FromArgb(180,76,94,255)),
            (0.5, Color.FromArgb(172,82,147,255)),
            (0.6667, Color.FromArgb(200,136,192,255)),
            (0.8333, Color.FromArgb(222,181,222,255)),
            (1, Color.FromArgb(230,200,230,255)));

        /// <summary>
        /// Gets the "Turbo" colour gradient.
        /// </summary>
        [Nomen("Turbo|F", "A smooth progression from dark blue to green to red based on a design by A. Mikhailov.", Standard, Analytic)]
        public static Gradient Turbo { get; } = Create(Progression.Linear, Space3.RgbLinear,
            (0, Color.FromArgb(48,18,59,255)),
            (0.058823529411764705, Color.FromArgb(63,62,156,255)),
            (0.11764705882352941, Color.FromArgb(70,102,221,255)),
            (0.17647058823529413, Color.FromArgb(69,140,253,255)),
            (0.23529411764705882, Color.FromArgb(47,178,244,255)),
            (0.29411764705882354, Color.FromArgb(26,212,208,255)),
            (0.35294117647058826, Color.FromArgb(34,235,170,255)),
            (0.4117647058823529, Color.FromArgb(82,250,122,255)),
            (0.47058823529411764, Color.FromArgb(139,255,75,255)),
            (0.5294117647058824, Color.FromArgb(183,247,53,255)),
            (0.5882352941176471, Color.FromArgb(219,226,54,255)),
            (0.6470588235294118, Color.FromArgb(245,197,58,255)),
            (0.7058823529411765, Color.FromArgb(254,161,48,255)),
            (0.7647058823529411, Color.FromArgb(249,117,29,255)),
            (0.8235294117647058, Color.FromArgb(232,75,12,255)),
            (0.8823529411764706, Color.FromArgb(206,45,4,255)),
            (0.9411764705882353, Color.FromArgb(169,22,1,255)),
            (1, Color.FromArgb(122,4,3,255)));

        /// <summary>
        /// Gets the "BlueSienna" colour gradient.
        /// </summary>
        [Nomen("BlueSienna|A", "Blue to sienna with a discontinuity in the middle from cyan to yellow.", Standard, Analytic, 2)]
        public static Gradient BlueSienna { get; } = new GripGradient(Progression.Linear, Space3.Rgb, new []
        {
            new GradientGrip(-1, Color.FromArgb(5,35,80,255)),
            new GradientGrip(-0.5, Color.FromArgb(87,165,207,255)),
            new GradientGrip(0, Color.FromArgb(120,245,255,255), Color.FromArgb(255,255,200,255)),
            new GradientGrip(0.5, Color.FromArgb(236,159,44,255)),
            new GradientGrip(1, Color.FromArgb(135,40,23,255))
        });

        /// <summary>
        /// Gets the "Hue" colour gradient.
        /// </summary>
        [Nomen("Hue|B", "The hue wheel, starting and ending at red.", Standard, Analytic, 2)]
        public static Gradient Hue { get; } = Create(Progression.Cyclic, Space3.Rgb,
            (0, Color.FromArgb(243,57,0,255)),
            (0.1, Color.FromArgb(236,27,60,255)),
            (0.2, Color.FromArgb(210,0,118,255)),
            (0.3, Color.FromArgb(103,0,120,255)),
            (0.4, Color.FromArgb(39,72,161,255)),
            (0.5, Color.FromArgb(1,192,229,255)),
            (0.6, Color.FromArgb(18,178,90,255)),
            (0.7, Color.FromArgb(79,186,8,255)),
            (0.8, Color.FromArgb(220,237,32,255)),
            (0.9, Color.FromArgb(247,159,20,255)),
            (1, Color.FromArgb(243,57,0,255)));

        /// <summary>
        /// Gets the "Spectrum" colour gradient.
        /// </summary>
        [Nomen("Spectrum|C", "The entire visible spectrum, parameterised at nanometre wavelengths.", Standard, Analytic, 2)]
        public static Gradient Spectrum { get; } = Create(Progression.Cubic, Space3.RgbLinear,
            (350, Color.FromArgb(0,0,0,255)),
            (400, Color.FromArgb(80,11,107,255)),
            (445, Color.FromArgb(117,125,186,255)),
            (475, Color.FromArgb(155,210,242,255)),
            (510, Color.FromArgb(0,161,78,255)),
            (570, Color.FromArgb(242,242,0,255)),
            (590, Color.FromArgb(245,208,0,255)),
            (650, Color.FromArgb(224,0,10,255)),
            (780, Color.FromArgb(150,15,0,255)),
            (850, Color.FromArgb(0,0,0,255)));

        /// <summary>
        /// Gets the "Blackbody" colour gradient.
        /// </summary>
        [Nomen("Blackbody|D", "Visible component of black-body radiation, parameterised at the Kelvin scale.", Standard, Analytic, 2)]
        public static Gradient Blackbody { get; } = Create(Progression.Linear, Space3.RgbLinear,
            (0, Color.FromArgb(0,0,0,255)),
            (1000, Color.FromArgb(255,59,0,255)),
            (2000, Color.FromArgb(255,192,63,255)),
            (3000, Color.FromArgb(255,233,162,255)),
            (4000, Color.FromArgb(255,248,219,255)),
            (5000, Color.FromArgb(255,252,255,255)),
            (6000, Color.FromArgb(246,253,255,255)),
            (7000, Color.FromArgb(217,239,255,255)),
            (8000, Color.FromArgb(204,232,255,255)),
            (9000, Color.FromArgb(190,221,255,255)),
            (10000, Color.FromArgb(181,215,255,255)));
        #endregion

        // Diagram

        /// <summary>
        /// Gets the "Zebra" colour gradient.
        /// </summary>
        [Nomen("Zebra|A", "Ten sharp transitions from white to black.", Standard, Diagram)]
        public static Gradient Zebra
        {
            // The presets above are auto-properties with initialisers, created once when the type
            // initialises and returning the same instance on every read. This getter, and every
            // getter body after it, builds a new GripGradient each time it is read. Two direct
            // reads therefore give two separate objects. The copy held in _presets is the one
            // produced by the single read inside BuildStandardDictionary. Whether a fresh read
            // counts as the same preset is decided by Gradient.Equals, which IsPresetExact depends
            // on.
            get
            {
                // Eleven grips 0.1 apart alternate white and black, starting and ending on white.
                // The ten gaps between them are the ten transitions the info text counts. Moving
                // any position off the 0.1 grid makes the bands uneven.
                var grips = new []
                {
                    new GradientGrip(0, global::Eto.Drawing.Colors.White),
                    new GradientGrip(0.1, global::Eto.Drawing.Colors.Black),
                    new GradientGrip(0.2, global::Eto.Drawing.Colors.White),
                    new GradientGrip(0.3, global::Eto.Drawing.Colors.Black),
                    new GradientGrip(0.4, global::Eto.Drawing.Colors.White),
                    new GradientGrip(0.5, global::Eto.Drawing.Colors.Black),
                    new GradientGrip(0.6, global::Eto.Drawing.Colors.White),
                    new GradientGrip(0.7, global::Eto.Drawing.Colors.Black),
                    new GradientGrip(0.8, global::Eto.Drawing.Colors.White),
                    new GradientGrip(0.9, global::Eto.Drawing.Colors.Black),
                    new GradientGrip(1.0, global::Eto.Drawing.Colors.White)
                };
                // Paired with the Nearest progression rather than Linear, which the info text
                // describes as sharp transitions. The array is passed straight to the constructor
                // instead of through Create.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Spectral 6" colour gradient, by 'Intercative Things'.
        /// </summary>
        [Nomen("Spectral 6|B", "Six discontinuous spectral colours by 'Interactive Things'.", Standard, Diagram)]
        public static Gradient Spectral6
        {
            // Positions here are the integers 0 to 5, one per colour, rather than fractions of 0
            // to 1. A caller feeding values to this gradient either works in that integer range or
            // remaps it, for example through the ' from … to …' suffix that
            // TryParseStandardGradient splits off.
            get
            {
                // Six grips, one per integer index. The colours are reused in the same order at
                // the odd positions of the Mixed 12 preset below, so changing one here without the
                // other makes the two sets diverge.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(88,132,179,255)),
                    new GradientGrip(1, Color.FromArgb(204,102,134,255)),
                    new GradientGrip(2, Color.FromArgb(232,123,112,255)),
                    new GradientGrip(3, Color.FromArgb(229,207,108,255)),
                    new GradientGrip(4, Color.FromArgb(145,190,100,255)),
                    new GradientGrip(5, Color.FromArgb(91,190,148,255))
                };
                // Immediate progression, which the info text describes as discontinuous colours.
                // The other band-like presets with integer or banded positions use the same
                // choice.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Paired 10" colour gradient, by Cynthia Brewer.
        /// </summary>
        [Nomen("Paired 10|B", "Ten discontinuous paired colours by Cynthia Brewer.", Standard, Diagram)]
        public static Gradient Paired10
        {
            // Builds a new instance on every read, like the other getter-bodied presets.
            get
            {
                // Ten colours at integer positions 0 to 9. The positions are written out by hand,
                // so inserting a colour means renumbering every grip after it.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(166,206,227,255)),
                    new GradientGrip(1, Color.FromArgb(31,120,180,255)),
                    new GradientGrip(2, Color.FromArgb(178,223,138,255)),
                    new GradientGrip(3, Color.FromArgb(51,160,44,255)),
                    new GradientGrip(4, Color.FromArgb(251,154,153,255)),
                    new GradientGrip(5, Color.FromArgb(227,26,28,255)),
                    new GradientGrip(6, Color.FromArgb(253,191,111,255)),
                    new GradientGrip(7, Color.FromArgb(255,127,0,255)),
                    new GradientGrip(8, Color.FromArgb(202,178,214,255)),
                    new GradientGrip(9, Color.FromArgb(106,61,154,255))
                };
                // Immediate progression in plain RGB, matching the other discontinuous presets.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Mixed 12" colour gradient, by 'Intercative Things'.
        /// </summary>
        [Nomen("Mixed 12|D", "Twelve discontinuous mixed colours by 'Interactive Things'.", Standard, Diagram)]
        public static Gradient Mixed12
        {
            // Builds a new instance on every read.
            get
            {
                // Twelve grips at 0 to 11. The colours at the odd indices 1, 3, 5, 7, 9 and 11 are
                // exactly the six colours of the Spectral 6 preset, in the same order, each
                // preceded by a different colour at the even index before it.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(182,206,229,255)),
                    new GradientGrip(1, Color.FromArgb(88,132,179,255)),
                    new GradientGrip(2, Color.FromArgb(229,181,197,255)),
                    new GradientGrip(3, Color.FromArgb(204,102,134,255)),
                    new GradientGrip(4, Color.FromArgb(242,206,193,255)),
                    new GradientGrip(5, Color.FromArgb(232,123,112,255)),
                    new GradientGrip(6, Color.FromArgb(249,235,170,255)),
                    new GradientGrip(7, Color.FromArgb(229,207,108,255)),
                    new GradientGrip(8, Color.FromArgb(204,229,181,255)),
                    new GradientGrip(9, Color.FromArgb(145,190,100,255)),
                    new GradientGrip(10, Color.FromArgb(182,227,209,255)),
                    new GradientGrip(11, Color.FromArgb(91,190,148,255))
                };
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Rainbow 18" colour gradient, by 'KST visualizer'.
        /// </summary>
        [Nomen("Rainbow 18|E", "Eighteen discontinuous colour bands from 'KST visualizer'.", Standard, Diagram)]
        public static Gradient Rainbow18
        {
            // Builds a new instance on every read.
            get
            {
                // Nineteen grips. Both ends have a narrow extra band: 0 to 0.0078 at the bottom
                // and 0.9922 to 1 at the top. Between them lie fifteen grips at the multiples of
                // 0.0625 from 0.0625 to 0.9375. The last two grips are both white, so any value
                // from 0.9922 to 1 lands on plain white.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(0,0,0,255)),
                    new GradientGrip(0.0078, Color.FromArgb(150,0,150,255)),
                    new GradientGrip(0.0625, Color.FromArgb(200,0,200,255)),
                    new GradientGrip(0.125, Color.FromArgb(100,100,150,255)),
                    new GradientGrip(0.1875, Color.FromArgb(100,100,200,255)),
                    new GradientGrip(0.25, Color.FromArgb(100,100,255,255)),
                    new GradientGrip(0.3125, Color.FromArgb(0,140,0,255)),
                    new GradientGrip(0.375, Color.FromArgb(150,170,0,255)),
                    new GradientGrip(0.4375, Color.FromArgb(200,200,0,255)),
                    new GradientGrip(0.5, Color.FromArgb(150,200,0,255)),
                    new GradientGrip(0.5625, Color.FromArgb(200,255,120,255)),
                    new GradientGrip(0.625, Color.FromArgb(255,255,0,255)),
                    new GradientGrip(0.6875, Color.FromArgb(255,200,0,255)),
                    new GradientGrip(0.75, Color.FromArgb(255,160,0,255)),
                    new GradientGrip(0.8125, Color.FromArgb(255,125,0,255)),
                    new GradientGrip(0.875, Color.FromArgb(200,50,100,255)),
                    new GradientGrip(0.9375, Color.FromArgb(175,50,75,255)),
                    new GradientGrip(0.9922, Color.FromArgb(255,255,255,255)),
                    new GradientGrip(1, Color.FromArgb(255,255,255,255)),
                };
                // Immediate progression, so each of the nineteen grips defines its own band.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Logarithmic" colour gradient, parameterised to base 10 logarithms according to the Open Color Standard.
        /// </summary>
        [Nomen("Logarithmic|F", "Base-10 logarithmic scale from 1e-5 to 1e+5 based on the Open Color Standard.", Standard, Diagram)]
        public static Gradient Logarithmic
        {
            // Builds a new, fairly large instance on every read. Direct reads cost more here than
            // lookups through the cached dictionary.
            get
            {
                // Ninety-two grips. One sits at 0, then ten decades from 1e-5 up to 90000, each
                // with nine grips at one to nine times the decade's unit, and a final grip at
                // 100000. The colour changes at every grip, so a value's decade picks a block of
                // nine and its leading digit picks the colour within it. For example, 0.0034 falls
                // between the grips at 0.003 and 0.004, in the third step of the 0.001 decade.
                // Adding a decade means adding nine grips in order.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(248,249,250,255)),
                    new GradientGrip(1e-5, Color.FromArgb(241,243,245,255)),
                    new GradientGrip(2e-5, Color.FromArgb(233,236,239,255)),
                    new GradientGrip(3e-5, Color.FromArgb(222,226,230,255)),
                    new GradientGrip(4e-5, Color.FromArgb(206,212,218,255)),
                    new GradientGrip(5e-5, Color.FromArgb(173,181,189,255)),
                    new GradientGrip(6e-5, Color.FromArgb(134,142,150,255)),
                    new GradientGrip(7e-5, Color.FromArgb(73,80,87,255)),
                    new GradientGrip(8e-5, Color.FromArgb(52,58,64,255)),
                    new GradientGrip(9e-5, Color.FromArgb(33,37,41,255)),
                    new GradientGrip(0.0001, Color.FromArgb(219,228,255,255)),
                    new GradientGrip(0.0002, Color.FromArgb(186,200,255,255)),
                    new GradientGrip(0.0003, Color.FromArgb(145,167,255,255)),
                    new GradientGrip(0.0004, Color.FromArgb(116,143,252,255)),
                    new GradientGrip(0.0005, Color.FromArgb(92,124,250,255)),
                    new GradientGrip(0.0006, Color.FromArgb(76,110,245,255)),
                    new GradientGrip(0.0007, Color.FromArgb(66,99,235,255)),
                    new GradientGrip(0.0008, Color.FromArgb(59,91,219,255)),
                    new GradientGrip(0.0009, Color.FromArgb(54,79,199,255)),
                    new GradientGrip(0.001, Color.FromArgb(231,245,255,255)),
                    new GradientGrip(0.002, Color.FromArgb(208,235,255,255)),
                    new GradientGrip(0.003, Color.FromArgb(165,216,255,255)),
                    new GradientGrip(0.004, Color.FromArgb(116,192,252,255)),
                    new GradientGrip(0.005, Color.FromArgb(77,171,247,255)),
                    new GradientGrip(0.006, Color.FromArgb(51,154,240,255)),
                    new GradientGrip(0.007, Color.FromArgb(34,139,230,255)),
                    new GradientGrip(0.008, Color.FromArgb(28,126,214,255)),
                    new GradientGrip(0.009, Color.FromArgb(25,113,194,255)),
                    new GradientGrip(0.01, Color.FromArgb(197,246,250,255)),
                    new GradientGrip(0.02, Color.FromArgb(153,233,242,255)),
                    new GradientGrip(0.03, Color.FromArgb(102,217,232,255)),
                    new GradientGrip(0.04, Color.FromArgb(59,201,219,255)),
                    new GradientGrip(0.05, Color.FromArgb(34,184,207,255)),
                    new GradientGrip(0.06, Color.FromArgb(21,170,191,255)),
                    new GradientGrip(0.07, Color.FromArgb(16,152,173,255)),
                    new GradientGrip(0.08, Color.FromArgb(12,133,153,255)),
                    new GradientGrip(0.09, Color.FromArgb(11,114,133,255)),
                    new GradientGrip(0.1, Color.FromArgb(195,250,232,255)),
                    new GradientGrip(0.2, Color.FromArgb(150,242,215,255)),
                    new GradientGrip(0.3, Color.FromArgb(99,230,190,255)),
                    new GradientGrip(0.4, Color.FromArgb(56,217,169,255)),
                    new GradientGrip(0.5, Color.FromArgb(32,201,151,255)),
                    new GradientGrip(0.6, Color.FromArgb(18,184,134,255)),
                    new GradientGrip(0.7, Color.FromArgb(12,166,120,255)),
                    new GradientGrip(0.8, Color.FromArgb(9,146,104,255)),
                    new GradientGrip(0.9, Color.FromArgb(8,127,91,255)),
                    new GradientGrip(1, Color.FromArgb(211,249,216,255)),
                    new GradientGrip(2, Color.FromArgb(178,242,187,255)),
                    new GradientGrip(3, Color.FromArgb(140,233,154,255)),
                    new GradientGrip(4, Color.FromArgb(105,219,124,255)),
                    new GradientGrip(5, Color.FromArgb(81,207,102,255)),
                    new GradientGrip(6, Color.FromArgb(64,192,87,255)),
                    new GradientGrip(7, Color.FromArgb(55,178,77,255)),
                    new GradientGrip(8, Color.FromArgb(47,158,68,255)),
                    new GradientGrip(9, Color.FromArgb(43,138,62,255)),
                    new GradientGrip(10, Color.FromArgb(255,243,191,255)),
                    new GradientGrip(20, Color.FromArgb(255,236,153,255)),
                    new GradientGrip(30, Color.FromArgb(255,224,102,255)),
                    new GradientGrip(40, Color.FromArgb(255,212,59,255)),
                    new GradientGrip(50, Color.FromArgb(252,196,25,255)),
                    new GradientGrip(60, Color.FromArgb(250,176,5,255)),
                    new GradientGrip(70, Color.FromArgb(245,159,0,255)),
                    new GradientGrip(80, Color.FromArgb(240,140,0,255)),
                    new GradientGrip(90, Color.FromArgb(230,119,0,255)),
                    new GradientGrip(100, Color.FromArgb(255,227,227,255)),
                    new GradientGrip(200, Color.FromArgb(255,201,201,255)),
                    new GradientGrip(300, Color.FromArgb(255,168,168,255)),
                    new GradientGrip(400, Color.FromArgb(255,135,135,255)),
                    new GradientGrip(500, Color.FromArgb(255,107,107,255)),
                    new GradientGrip(600, Color.FromArgb(250,82,82,255)),
                    new GradientGrip(700, Color.FromArgb(240,62,62,255)),
                    new GradientGrip(800, Color.FromArgb(224,49,49,255)),
                    new GradientGrip(900, Color.FromArgb(201,42,42,255)),
                    new GradientGrip(1000, Color.FromArgb(243,217,250,255)),
                    new GradientGrip(2000, Color.FromArgb(238,190,250,255)),
                    new GradientGrip(3000, Color.FromArgb(229,153,247,255)),
                    new GradientGrip(4000, Color.FromArgb(218,119,242,255)),
                    new GradientGrip(5000, Color.FromArgb(204,93,232,255)),
                    new GradientGrip(6000, Color.FromArgb(190,75,219,255)),
                    new GradientGrip(7000, Color.FromArgb(174,62,201,255)),
                    new GradientGrip(8000, Color.FromArgb(156,54,181,255)),
                    new GradientGrip(9000, Color.FromArgb(134,46,156,255)),
                    new GradientGrip(10000, Color.FromArgb(229,219,255,255)),
                    new GradientGrip(20000, Color.FromArgb(208,191,255,255)),
                    new GradientGrip(30000, Color.FromArgb(177,151,252,255)),
                    new GradientGrip(40000, Color.FromArgb(151,117,250,255)),
                    new GradientGrip(50000, Color.FromArgb(132,94,247,255)),
                    new GradientGrip(60000, Color.FromArgb(121,80,242,255)),
                    new GradientGrip(70000, Color.FromArgb(112,72,232,255)),
                    new GradientGrip(80000, Color.FromArgb(103,65,217,255)),
                    new GradientGrip(90000, Color.FromArgb(95,61,196,255)),
                    new GradientGrip(100000, Color.FromArgb(0,0,0,255))
                };
                // Immediate progression, so each grip's colour holds until the next grip position.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        #region flirty

        /// <summary>
        /// Gets the "Happy Happy" colour gradient.
        /// </summary>
        [Nomen("Happy Happy|A", "Pleasing spectral progression from red to cream to green to blue.", Standard, Diagram, 2)]
        public static Gradient HappyHappy
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1, interpolated with the Cubic progression in
                // linear RGB, the same pairing the field-initialised fire preset uses.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(238,64,53, 255)),
                    new GradientGrip(0.25, Color.FromArgb(243,119,54,255)),
                    new GradientGrip(0.5, Color.FromArgb(253,244,152,255)),
                    new GradientGrip(0.75, Color.FromArgb(123,192,67,255)),
                    new GradientGrip(1, Color.FromArgb(3,146,207,255))
                };
                // Cubic progression in linear RGB.
                return new GripGradient(Progression.Cubic, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Candy" colour gradient.
        /// </summary>
        [Nomen("Candy|A", "Percentage based progression from pale yellow to dark purple with a bias towards the end of the scale.", Standard, Diagram, 2)]
        public static Gradient Candy
        {
            // Builds a new instance on every read.
            get
            {
                // Positions run from 0 to 100 as percentages, per the info text. Three quarters of
                // the range lies between the first two grips, then 22 units up to 97 and only 3
                // units from 97 to 100. That crowding near the top is the bias toward the end of
                // the scale that the info text describes.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(255,255,110,255)),
                    new GradientGrip(75, Color.FromArgb(235,95,210,255)),
                    new GradientGrip(97, Color.FromArgb(100,0,120,255)),
                    new GradientGrip(100, Color.FromArgb(0,0,0,255))
                };
                // Cubic progression in linear RGB, like the other presets in this region.
                return new GripGradient(Progression.Cubic, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Sous-vide Steak" colour gradient.
        /// </summary>
        [Nomen("Sous-vide Steak|B", "Steak done-ness parameterised at degrees Celsius.", Standard, Diagram, 2)]
        public static Gradient SousVideSteak
        { 
            // Builds a new instance on every read.
            get
            {
                // The range starts at 45, not 0. Positions are degrees Celsius per the info text:
                // five grips 5 degrees apart from 45 to 65. A value below 45 or above 65 lies
                // outside the listed grips.
                var grips = new []
                {
                    new GradientGrip(45, Color.FromArgb(165,90,155,255)),
                    new GradientGrip(50, Color.FromArgb(215,40,35,255)),
                    new GradientGrip(55, Color.FromArgb(230,70,69,255)),
                    new GradientGrip(60, Color.FromArgb(200,115,105,255)),
                    new GradientGrip(65, Color.FromArgb(135,115,115,255))
                };
                // Cubic progression in linear RGB.
                return new GripGradient(Progression.Cubic, Space3.RgbLinear, grips);
            }
        }
        #endregion

        #region palettes

        /// <summary>
        /// Gets the "Hortus Botanicus" colour gradient, least saturation.
        /// </summary>
        [Nomen("Hortus Botanicus|A", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient HortusBotanicus
        {
            // Builds a new instance on every read.
            get
            {
                // Five colours at integer positions 0 to 4. The nine palette presets after this
                // one have exactly the same shape and differ only in their colours and attribute
                // letters, so a change to this pattern should be applied to all ten.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(230,162,0, 255)),
	                new GradientGrip(1, Color.FromArgb(196,181,0, 255)),
	                new GradientGrip(2, Color.FromArgb(133,163,0, 255)),
	                new GradientGrip(3, Color.FromArgb(75,135,0, 255)),
	                new GradientGrip(4, Color.FromArgb(33,108,0, 255))
                };
                // Nearest progression in plain RGB, shared by the whole palette group.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Ganesha's Blessing" colour gradient, more saturated.
        /// </summary>
        [Nomen("Ganesha's Blessing|B", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient GaneshasBlessing
        {
            // Builds a new instance on every read.
            get
            {
                // Same five-grip, integer-position layout as the first palette preset. Only the
                // colours differ.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(242,221,157, 255)),
	                new GradientGrip(1, Color.FromArgb(255,198,25, 255)),
	                new GradientGrip(2, Color.FromArgb(230,143,23, 255)),
	                new GradientGrip(3, Color.FromArgb(242,73,87, 255)),
	                new GradientGrip(4, Color.FromArgb(166,50,98, 255))
                };
                // Nearest progression, as for every palette preset.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Chocolate Moose" colour gradient.
        /// </summary>
        [Nomen("Chocolate Moose|C", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient ChocolateMoose
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at positions 0 to 4, like the other palettes.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(79,79,89, 255)),
	                new GradientGrip(1, Color.FromArgb(151,151,163, 255)),
	                new GradientGrip(2, Color.FromArgb(208,209,213, 255)),
	                new GradientGrip(3, Color.FromArgb(173,128,86, 255)),
	                new GradientGrip(4, Color.FromArgb(89,36,13, 255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Icecream from Italy" colour gradient.
        /// </summary>
        [Nomen("Icecream from Italy|D", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient IcecreamFromItaly
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at positions 0 to 4, like the other palettes.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(247,247,221, 255)),
	                new GradientGrip(1, Color.FromArgb(210,238,150, 255)),
	                new GradientGrip(2, Color.FromArgb(172,228,78, 255)),
	                new GradientGrip(3, Color.FromArgb(227,77,131, 255)),
	                new GradientGrip(4, Color.FromArgb(155,28,74, 255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Nerd Flirt" colour gradient.
        /// </summary>
        [Nomen("Nerd Flirt|E", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient NerdFlirt
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at positions 0 to 4, like the other palettes.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(166,209,201, 255)),
	                new GradientGrip(1, Color.FromArgb(111,196,191, 255)),
	                new GradientGrip(2, Color.FromArgb(0,170,170, 255)),
	                new GradientGrip(3, Color.FromArgb(238,219,138, 255)),
	                new GradientGrip(4, Color.FromArgb(255,217,64, 255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Good News Bad News" colour gradient.
        /// </summary>
        [Nomen("Good News Bad News|F", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient GoodNewsBadNews
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at positions 0 to 4. The first colour is pure white, written out as
                // three 255 channels rather than taken from the named colour constants.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(255,255,255, 255)),
	                new GradientGrip(1, Color.FromArgb(170,191,124, 255)),
	                new GradientGrip(2, Color.FromArgb(125,153,107, 255)),
	                new GradientGrip(3, Color.FromArgb(104,128,89, 255)),
	                new GradientGrip(4, Color.FromArgb(230,184,187, 255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "ActiValue" colour gradient.
        /// </summary>
        [Nomen("ActiValue|G", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient ActiValue
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at positions 0 to 4, like the other palettes.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(0,52,99, 255)),
	                new GradientGrip(1, Color.FromArgb(0,68,135, 255)),
	                new GradientGrip(2, Color.FromArgb(121,209,243, 255)),
	                new GradientGrip(3, Color.FromArgb(175,161,147, 255)),
	                new GradientGrip(4, Color.FromArgb(253,85,0, 255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Conceptuality" colour gradient.
        /// </summary>
        [Nomen("Conceptuality|H", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient Conceptuality
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at positions 0 to 4. The middle grip at 2 is pure white.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(102,10,56, 255)),
	                new GradientGrip(1, Color.FromArgb(171,0,85, 255)),
	                new GradientGrip(2, Color.FromArgb(255,255,255, 255)),
	                new GradientGrip(3, Color.FromArgb(171,167,145, 255)),
	                new GradientGrip(4, Color.FromArgb(128,122,96, 255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Remembrance" colour gradient.
        /// </summary>
        [Nomen("Remembrance|I", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient Remembrance
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at positions 0 to 4, like the other palettes.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(23,22,26, 255)),
	                new GradientGrip(1, Color.FromArgb(43,38,51, 255)),
	                new GradientGrip(2, Color.FromArgb(62,54,77, 255)),
	                new GradientGrip(3, Color.FromArgb(137,166,83, 255)),
	                new GradientGrip(4, Color.FromArgb(179,204,133, 255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Mellow Gold" colour gradient.
        /// </summary>
        [Nomen("Mellow Gold|J", "Palette of five colours designed by Wout Meerman.", Standard, Diagram, 3)]
        public static Gradient MellowGold
        {
            // Builds a new instance on every read.
            get
            {
                // Five grips at positions 0 to 4, the last palette in the group sharing this
                // layout.
                var grips = new []
                {
	                new GradientGrip(0, Color.FromArgb(44,76,88, 255)),
	                new GradientGrip(1, Color.FromArgb(143,169,179, 255)),
	                new GradientGrip(2, Color.FromArgb(212,230,115, 255)),
	                new GradientGrip(3, Color.FromArgb(128,52,38, 255)),
	                new GradientGrip(4, Color.FromArgb(38,27,25, 255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }
        #endregion

        #region sombre

        /// <summary>
        /// Gets the "Dark and Neutral" colour gradient.
        /// </summary>
        [Nomen("Dark and Neutral|A", "A progression from dark green to medium grey.", Standard, Sombre)]
        public static Gradient DarkAndNeutral
        {
            // Builds a new instance on every read.
            get
            {
                // Three grips at 0, 0.5 and 1. The next four sombre presets, up to and including
                // Mulberry, use the same three-grip layout with the Smooth progression in linear
                // RGB.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(20,76,47,255)),
                    new GradientGrip(0.5, Color.FromArgb(65,155,97,255)),
                    new GradientGrip(1, Color.FromArgb(136,136,136,255))
                };
                // Smooth progression in linear RGB.
                return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Dark but Warm" colour gradient.
        /// </summary>
        [Nomen("Dark but Warm|B", "A progression from dark red to Spanish orange.", Standard, Sombre)]
        public static Gradient DarkButWarm
        {
            // Builds a new instance on every read.
            get 
            {
                // Three grips at 0, 0.5 and 1, matching the other simple sombre presets.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(67,0,0,255)),
                    new GradientGrip(0.5, Color.FromArgb(154,31,5,255)),
                    new GradientGrip(1, Color.FromArgb(199,119,0,255))
                };
                // Smooth progression in linear RGB.
                return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
             }
        }

        /// <summary>
        /// Gets the "Dark yet Cold" colour gradient.
        /// </summary>
        [Nomen("Dark yet Cold|C", "A progression from Delft blue to Cadet blue.", Standard, Sombre)]
        public static Gradient DarkYetCold
        {
            // Builds a new instance on every read.
            get 
            {
            // Three grips at 0, 0.5 and 1.
            var grips = new []
            {
                    new GradientGrip(0, Color.FromArgb(20,51,82,255)),
                    new GradientGrip(0.5, Color.FromArgb(63,123,155,255)),
                    new GradientGrip(1, Color.FromArgb(96,164,150,255))
                };
                // Smooth progression in linear RGB.
                return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Gloomy Disco" colour gradient.
        /// </summary>
        [Nomen("Gloomy Disco|A", "A progression from royal purple to celestial blue.", Standard, Sombre, 2)]
        public static Gradient GloomyDisco
        { 
        // Builds a new instance on every read.
        get
        {
            // Three grips at 0, 0.5 and 1. The blank line inside the initialiser has no effect on
            // the array.
            var grips = new []
            {
                    new GradientGrip(0, Color.FromArgb(99,10,79,255)),
                    new GradientGrip(0.5, Color.FromArgb(149,76,188,255)),
                    new GradientGrip(1, Color.FromArgb(72,147,197,255))

                };
                // Smooth progression in linear RGB.
                return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Mulberry" colour gradient.
        /// </summary>
        [Nomen("Mulberry|B", "A progression from carmine to egyptian blue.", Standard, Sombre, 2)]
        public static Gradient Mulberry
        { 
        // Builds a new instance on every read.
        get
        {
            // Three grips at 0, 0.5 and 1, the last of the sombre presets with this layout.
            var grips = new []
            {
                new GradientGrip(0, Color.FromArgb(173,14,87,255)),
                new GradientGrip(0.5, Color.FromArgb(103,44,118,255)),
                new GradientGrip(1, Color.FromArgb(31,62,130,255))
            };
            // Smooth progression in linear RGB.
            return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Heat Death" colour gradient.
        /// </summary>
        [Nomen("Heat Death|C", "A dark spectral cycle.", Standard, Sombre, 2)]
        public static Gradient HeatDeath
        { 
        // Builds a new instance on every read.
        get
        {
            // Nine grips at the eighths of 0 to 1. The first and last share the same colour.
            // Together with the Cyclic progression below, this closes the gradient on itself, so
            // editing one end without the other leaves a visible seam where the cycle wraps.
            var grips = new []
            {
                new GradientGrip(0, Color.FromArgb(123,86,4,255)),
                new GradientGrip(0.125, Color.FromArgb(144,58,45,255)),
                new GradientGrip(0.25, Color.FromArgb(149,25,95,255)),
                new GradientGrip(0.375, Color.FromArgb(127,38,153,255)),
                new GradientGrip(0.5, Color.FromArgb(84,77,172,255)),
                new GradientGrip(0.625, Color.FromArgb(30,100,134,255)),
                new GradientGrip(0.75, Color.FromArgb(9,119,97,255)),
                new GradientGrip(0.875, Color.FromArgb(72,115,22,255)),
                new GradientGrip(1, Color.FromArgb(123,86,4,255))
            };
            // Cyclic progression in linear RGB, as the info text's spectral cycle needs.
            return new GripGradient(Progression.Cyclic, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Sad Alpaca" colour gradient.
        /// </summary>
        [Nomen("Sad Alpaca|A", "A dark progression from greyish brown, through depressing orange, to bland olive.", Standard, Sombre, 3)]
        public static Gradient SadAlpaca
        { 
        // Builds a new instance on every read.
        get
        {
            // Five grips at the quarters of 0 to 1, interpolated with Smooth in linear RGB.
            var grips = new []
            {
                new GradientGrip(0, Color.FromArgb(95,78,69,255)),
                new GradientGrip(0.25, Color.FromArgb(145,78,53,255)),
                new GradientGrip(0.5, Color.FromArgb(206,137,20,255)),
                new GradientGrip(0.75, Color.FromArgb(155,140,45,255)),
                new GradientGrip(1, Color.FromArgb(157,160,113,255))
            };
            // Smooth progression in linear RGB.
            return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Bipolar Llama" colour gradient.
        /// </summary>
        [Nomen("Bipolar Llama|B", "Purple and veridian on opposites sides of grey.", Standard, Sombre, 3)]
        public static Gradient BipolarLlama
        { 
        // Builds a new instance on every read.
        get
        {
            // Uses the same seven positions as the field-initialised divergent preset: -5, -3, -1,
            // 0, 1, 3 and 5. The neutral grey sits at 0. Grips are one unit from the centre but
            // two units apart further out, so colours change faster near zero than toward the
            // ends.
            var grips = new []
            {
                new GradientGrip(-5, Color.FromArgb(74,0,63,255)),
                new GradientGrip(-3, Color.FromArgb(155,8,96,255)),
                new GradientGrip(-1, Color.FromArgb(226,57,141,255)),
                new GradientGrip(0, Color.FromArgb(145,145,145,255)),
                new GradientGrip(1, Color.FromArgb(86,161,143,255)),
                new GradientGrip(3, Color.FromArgb(8,105,85,255)),
                new GradientGrip(5, Color.FromArgb(6,51,44,255))
            };
            // Cubic progression in linear RGB, the same pairing as the other divergent layout.
            return new GripGradient(Progression.Cubic, Space3.RgbLinear, grips);
            }
        }
        #endregion

        #region natural
        /// <summary>
        /// Gets the "Soil" colour gradient.
        /// </summary>
        [Nomen("Soil|A", "A collection of earthly browns.", Standard, Natural)]
        public static Gradient Soil
        { 
        // Builds a new instance on every read.
        get
        {
            // Three grips at 0, 0.5 and 1.
            var grips = new []
            {
                new GradientGrip(0, Color.FromArgb(30,10,0,255)),
                new GradientGrip(0.5, Color.FromArgb(159,65,29,255)),
                new GradientGrip(1, Color.FromArgb(130,120,120,255))
            };
            // Smooth progression in linear RGB, like the rest of this group.
            return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Forest" colour gradient.
        /// </summary>
        [Nomen("Forest|B", "A collection of forest greens.", Standard, Natural)]
        public static Gradient Forest
        {
        // Builds a new instance on every read.
        get
        {
            // Five grips at the quarters of 0 to 1.
            var grips = new []
            {
            new GradientGrip(0, Color.FromArgb(100,40,20,255)),
            new GradientGrip(0.25, Color.FromArgb(0,90,0,255)),
            new GradientGrip(0.5, Color.FromArgb(81,175,17,255)),
            new GradientGrip(0.75, Color.FromArgb(130,180,40,255)),
            new GradientGrip(1, Color.FromArgb(230,255,100,255))
            };
            // Smooth progression in linear RGB.
            return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Water" colour gradient.
        /// </summary>
        [Nomen("Water|C", "A collection of watery blues.", Standard, Natural)]
        public static Gradient Water
        {
        // Builds a new instance on every read.
        get
        {
            // Grips crowd toward the top: the gaps shrink from 0.5 to 0.25, then 0.15, then 0.1.
            // The lower half of the range changes colour slowly and the upper end quickly.
            var grips = new []
            {
            new GradientGrip(0, Color.FromArgb(0,2,43,255)),
            new GradientGrip(0.5, Color.FromArgb(23,51,100,255)),
            new GradientGrip(0.75, Color.FromArgb(46,99,158,255)),
            new GradientGrip(0.9, Color.FromArgb(23,173,203,255)),
            new GradientGrip(1, Color.FromArgb(0,247,247,255))
            };
            // Smooth progression in linear RGB.
            return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Sunrise" colour gradient.
        /// </summary>
        [Nomen("Sunrise|D", "A collection of sunrise and water colours.", Standard, Natural)]
        public static Gradient Sunrise
        {
        // Builds a new instance on every read.
        get
        {
            // Thirteen grips, of which six lie between 0.48 and 0.61. The colour therefore changes
            // much faster in that narrow middle stretch than across the wide spans at either end.
            var grips = new []
            {
            new GradientGrip(0, Color.FromArgb(255,255,255,255)),
            new GradientGrip(0.1, Color.FromArgb(248,251,231,255)),
            new GradientGrip(0.2, Color.FromArgb(242,247,207,255)),
            new GradientGrip(0.38, Color.FromArgb(248,194,138,255)),
            new GradientGrip(0.48, Color.FromArgb(255,141,69,255)),
            new GradientGrip(0.5, Color.FromArgb(202,83,56,255)),
            new GradientGrip(0.53, Color.FromArgb(148,25,43,255)),
            new GradientGrip(0.55, Color.FromArgb(111,32,28,255)),
            new GradientGrip(0.57, Color.FromArgb(73,40,13,255)),
            new GradientGrip(0.61, Color.FromArgb(0,74,108,255)),
            new GradientGrip(0.7, Color.FromArgb(86,109,204,255)),
            new GradientGrip(0.85, Color.FromArgb(151,180,230,255)),
            new GradientGrip(1, Color.FromArgb(217,251,255,255))
            };
            // Smooth progression in linear RGB.
            return new GripGradient(Progression.Smooth, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Summer" colour gradient.
        /// </summary>
        [Nomen("Summer|A", "A collection of summer colours.", Standard, Natural, 2)]
        public static Gradient Summer
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at 0, 0.15, 0.65, 0.9 and 1. Half the range lies between the second
                // and third grips.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(100,150,0,255)),
                    new GradientGrip(0.15, Color.FromArgb(22,224,177,255)),
                    new GradientGrip(0.65, Color.FromArgb(100,150,250,255)),
                    new GradientGrip(0.9, Color.FromArgb(255,196,0,255)),
                    new GradientGrip(1, Color.FromArgb(220,45,0,255))
                };
                // Cubic progression in linear RGB, shared by the four season presets.
                return new GripGradient(Progression.Cubic, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Autumn" colour gradient.
        /// </summary>
        [Nomen("Autumn|B", "A collection of autumn colours.", Standard, Natural, 2)]
        public static Gradient Autumn
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(255,194,89,255)),
                    new GradientGrip(0.25, Color.FromArgb(242,112,12,255)),
                    new GradientGrip(0.5, Color.FromArgb(163,22,0,255)),
                    new GradientGrip(0.75, Color.FromArgb(50,125,0,255)),
                    new GradientGrip(1, Color.FromArgb(145,145,145,255))
                };
                // Cubic progression in linear RGB.
                return new GripGradient(Progression.Cubic, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Winter" colour gradient.
        /// </summary>
        [Nomen("Winter|C", "A collection of winter colours.", Standard, Natural, 2)]
        public static Gradient Winter
        {
            // Builds a new instance on every read.
            get
            {
                // The grips at 0 and 0.15 carry the same colour, so the lowest 15 percent of the
                // range stays on that colour before the gradient starts moving.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(75,75,90,255)),
                    new GradientGrip(0.15, Color.FromArgb(75,75,90,255)),
                    new GradientGrip(0.5, Color.FromArgb(50,100,200,255)),
                    new GradientGrip(0.75, Color.FromArgb(80,180,255,255)),
                    new GradientGrip(0.85, Color.FromArgb(196,196,196,255)),
                    new GradientGrip(1, Color.FromArgb(255,255,255,255))
                };
                // Cubic progression in linear RGB.
                return new GripGradient(Progression.Cubic, Space3.RgbLinear, grips);
            }
        }

        /// <summary>
        /// Gets the "Spring" colour gradient.
        /// </summary>
        [Nomen("Spring|D", "A collection of spring colours.", Standard, Natural, 2)]
        public static Gradient Spring
        { 
            // Builds a new instance on every read.
            get
            {
                // Six grips, with extra ones at 0.9 and 1 after the quarter steps, so the last
                // tenth has its own colour change.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(255,194,28,255)),
                    new GradientGrip(0.25, Color.FromArgb(162,252,43,255)),
                    new GradientGrip(0.5, Color.FromArgb(0,212,53,255)),
                    new GradientGrip(0.75, Color.FromArgb(255,145,145,255)),
                    new GradientGrip(0.9, Color.FromArgb(250,173,250,255)),
                    new GradientGrip(1, Color.FromArgb(255,245,245,255))
                };
                // Cubic progression in linear RGB.
                return new GripGradient(Progression.Cubic, Space3.RgbLinear, grips);
            }
        }
        #endregion

        #region topographic
        /// <summary>
        /// Gets the "Earth" colour gradient.
        /// </summary>
        [Nomen("Earth|A", "A collection of Terran colours.", Standard, Natural, 3)]
        public static Gradient Earth
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips at the eighths of 0 to 1. The three presets after this one share
                // exactly this layout and progression. Although this sits in the topographic
                // region, its attribute passes the Natural constant, as do the next three.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(71,39,20,255)),
                    new GradientGrip(0.125, Color.FromArgb(184,153,114,255)),
                    new GradientGrip(0.25, Color.FromArgb(110,48,8,255)),
                    new GradientGrip(0.375, Color.FromArgb(196,115,2,255)),
                    new GradientGrip(0.500, Color.FromArgb(242,221,116,255)),
                    new GradientGrip(0.625, Color.FromArgb(102,135,65,255)),
                    new GradientGrip(0.750, Color.FromArgb(173,201,143,255)),
                    new GradientGrip(0.875, Color.FromArgb(121,130,143,255)),
                    new GradientGrip(1.00, Color.FromArgb(175,183,189,255))
                };
                // Immediate progression, so each eighth is a flat band.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Venus" colour gradient.
        /// </summary>
        [Nomen("Venus|B", "A collection of Venerian colours.", Standard, Natural, 3)]
        public static Gradient Venus
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips at the eighths of 0 to 1, like the other planetary presets.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(56,24,6,255)),
                    new GradientGrip(0.125, Color.FromArgb(148,83,27,255)),
                    new GradientGrip(0.25, Color.FromArgb(176,147,72,255)),
                    new GradientGrip(0.375, Color.FromArgb(240,231,163,255)),
                    new GradientGrip(0.500, Color.FromArgb(247,240,213,255)),
                    new GradientGrip(0.625, Color.FromArgb(196,118,27,255)),
                    new GradientGrip(0.750, Color.FromArgb(207,81,31,255)),
                    new GradientGrip(0.875, Color.FromArgb(181,62,25,255)),
                    new GradientGrip(1.000, Color.FromArgb(130,35,0,255))
                };
                // Immediate progression in plain RGB.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Jupiter" colour gradient.
        /// </summary>
        [Nomen("Jupiter|C", "A collection of Jovian colours.", Standard, Natural, 3)]
        public static Gradient Jupiter
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips at the eighths of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(158,142,126,255)),
                    new GradientGrip(0.125, Color.FromArgb(128,114,87,255)),
                    new GradientGrip(0.25, Color.FromArgb(133,146,158,255)),
                    new GradientGrip(0.375, Color.FromArgb(187,199,197,255)),
                    new GradientGrip(0.500, Color.FromArgb(98,130,153,255)),
                    new GradientGrip(0.625, Color.FromArgb(168,154,141,255)),
                    new GradientGrip(0.750, Color.FromArgb(189,136,87,255)),
                    new GradientGrip(0.875, Color.FromArgb(201,126,28,255)),
                    new GradientGrip(1.000, Color.FromArgb(102,14,1,255))
                };
                // Immediate progression in plain RGB.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Neptune" colour gradient.
        /// </summary>
        [Nomen("Neptune|D", "A collection of Neptunian colours.", Standard, Natural, 3)]
        public static Gradient Neptune
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips at the eighths of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(237,71,71,255)),
                    new GradientGrip(0.125, Color.FromArgb(142,69,143,255)),
                    new GradientGrip(0.25, Color.FromArgb(20,53,163,255)),
                    new GradientGrip(0.375, Color.FromArgb(22,185,240,255)),
                    new GradientGrip(0.500, Color.FromArgb(160,230,255,255)),
                    new GradientGrip(0.625, Color.FromArgb(187,250,222,255)),
                    new GradientGrip(0.750, Color.FromArgb(31,204,91,255)),
                    new GradientGrip(0.875, Color.FromArgb(147,153,61,255)),
                    new GradientGrip(1.000, Color.FromArgb(214,192,79,255))
                };
                // Immediate progression in plain RGB.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }
        #endregion

        #region scientific
        /// <summary>
        /// Gets the "Thermal" colour gradient.
        /// </summary>
        [Nomen("Thermal|A", "Normalised thermal gradient designed by Kristen Thyng.", Standard, Scientific)]
        public static Gradient Thermal
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips at the eighths of 0 to 1. Thermal, Haline, Phase and Delta use
                // eighths, while Solar through Dense use quarters. Every preset in this group
                // except Phase interpolates linearly in plain RGB.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(4,35,51,255)),
                    new GradientGrip(0.125, Color.FromArgb(23,51,122,255)),
                    new GradientGrip(0.25, Color.FromArgb(85,59,157,255)),
                    new GradientGrip(0.375, Color.FromArgb(129,79,143,255)),
                    new GradientGrip(0.500, Color.FromArgb(175,95,130,255)),
                    new GradientGrip(0.625, Color.FromArgb(222,112,101,255)),
                    new GradientGrip(0.750, Color.FromArgb(249,146,66,255)),
                    new GradientGrip(0.875, Color.FromArgb(249,196,65,255)),
                    new GradientGrip(1.00, Color.FromArgb(232,250,91,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Haline" colour gradient.
        /// </summary>
        [Nomen("Haline|B", "Normalised haline gradient designed by Kristen Thyng.", Standard, Scientific)]
        public static Gradient Haline
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips at the eighths of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(42,24,108,255)),
                    new GradientGrip(0.125, Color.FromArgb(33,50,162,255)),
                    new GradientGrip(0.25, Color.FromArgb(15,90,145,255)),
                    new GradientGrip(0.375, Color.FromArgb(40,118,137,255)),
                    new GradientGrip(0.500, Color.FromArgb(59,146,135,255)),
                    new GradientGrip(0.625, Color.FromArgb(79,175,126,255)),
                    new GradientGrip(0.750, Color.FromArgb(120,203,104,255)),
                    new GradientGrip(0.875, Color.FromArgb(196,221,101,255)),
                    new GradientGrip(1.00, Color.FromArgb(253,239,154,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Phase" colour gradient.
        /// </summary>
        [Nomen("Phase|C", "Normalised phase gradient designed by Kristen Thyng.", Standard, Scientific)]
        public static Gradient Phase
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips at the eighths of 0 to 1. The first and last colours are identical,
                // which the Cyclic progression below needs for a seamless wrap. Both ends must be
                // edited together.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(168,120,13,255)),
                    new GradientGrip(0.125, Color.FromArgb(207,86,67,255)),
                    new GradientGrip(0.25, Color.FromArgb(223,43,144,255)),
                    new GradientGrip(0.375, Color.FromArgb(192,65,229,255)),
                    new GradientGrip(0.500, Color.FromArgb(125,115,240,255)),
                    new GradientGrip(0.625, Color.FromArgb(46,143,190,255)),
                    new GradientGrip(0.750, Color.FromArgb(12,152,124,255)),
                    new GradientGrip(0.875, Color.FromArgb(94,148,32,255)),
                    new GradientGrip(1.00, Color.FromArgb(168,120,13,255))
                };
                // Cyclic progression, the only one in the scientific group.
                return new GripGradient(Progression.Cyclic, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Oxy" colour gradient.
        /// </summary>
        [Nomen("Oxy|D", "Normalised oxy gradient designed by Kristen Thyng.", Standard, Scientific)]
        public static Gradient Oxy
        { 
            // Builds a new instance on every read.
            get
            {
                // The grips at 0.2 and 0.8 each carry two colours. This is the same two-colour
                // form that the blue-sienna preset's info text describes as a discontinuity, so
                // the colour jumps at both positions instead of blending through them.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(64,5,5,255)),
                    new GradientGrip(0.2, Color.FromArgb(143,25,7,255), Color.FromArgb(80,80,80,255)),
                    new GradientGrip(0.8, Color.FromArgb(244,244,244,255), Color.FromArgb(247,254,104,255)),
                    new GradientGrip(1.00, Color.FromArgb(221,175,25,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Curl" colour gradient.
        /// </summary>
        [Nomen("Curl|E", "Normalised curl gradient designed by Kristen Thyng.", Standard, Scientific)]
        public static Gradient Curl
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips from -1 to 1 in steps of 0.25, centred on the light colour at 0. The
                // Balance preset uses the same positions.
                var grips = new []
                {
                    new GradientGrip(-1, Color.FromArgb(21,29,68,255)),
                    new GradientGrip(-0.75, Color.FromArgb(27,88,103,255)),
                    new GradientGrip(-0.5, Color.FromArgb(41,147,127,255)),
                    new GradientGrip(-0.25, Color.FromArgb(160,193,161,255)),
                    new GradientGrip(0, Color.FromArgb(254,245,243,255)),
                    new GradientGrip(0.25, Color.FromArgb(227,169,145,255)),
                    new GradientGrip(0.5, Color.FromArgb(196,90,97,255)),
                    new GradientGrip(0.75, Color.FromArgb(132,31,96,255)),
                    new GradientGrip(1.00, Color.FromArgb(52,13,53,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Balance" colour gradient.
        /// </summary>
        [Nomen("Balance|F", "Normalised balance gradient designed by Kristen Thyng.", Standard, Scientific)]
        public static Gradient Balance
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips from -1 to 1 in quarter steps, the same layout as Curl. The blank
                // line before the closing brace does not change the array.
                var grips = new []
                {
                    new GradientGrip(-1, Color.FromArgb(24,28,67,255)),
                    new GradientGrip(-0.75, Color.FromArgb(37,72,176,255)),
                    new GradientGrip(-0.5, Color.FromArgb(54,134,186,255)),
                    new GradientGrip(-0.25, Color.FromArgb(148,184,196,255)),
                    new GradientGrip(0, Color.FromArgb(241,236,236,255)),
                    new GradientGrip(0.25, Color.FromArgb(215,162,144,255)),
                    new GradientGrip(0.5, Color.FromArgb(192,90,60,255)),
                    new GradientGrip(0.75, Color.FromArgb(141,16,41,255)),
                    new GradientGrip(1.00, Color.FromArgb(60,9,18,255))

                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Delta" colour gradient.
        /// </summary>
        [Nomen("Delta|G", "Normalised delta gradient designed by Kristen Thyng.", Standard, Scientific)]
        public static Gradient Delta
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips at the eighths of 0 to 1, with the lightest colour in the middle at
                // 0.5.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(17,32,64,255)),
                    new GradientGrip(0.125, Color.FromArgb(29,80,156,255)),
                    new GradientGrip(0.25, Color.FromArgb(51,145,169,255)),
                    new GradientGrip(0.375, Color.FromArgb(148,196,189,255)),
                    new GradientGrip(0.5, Color.FromArgb(253,250,230,255)),
                    new GradientGrip(0.625, Color.FromArgb(203,187,71,255)),
                    new GradientGrip(0.75, Color.FromArgb(94,145,13,255)),
                    new GradientGrip(0.875, Color.FromArgb(11,94,45,255)),
                    new GradientGrip(1.00, Color.FromArgb(23,35,19,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Solar" colour gradient.
        /// </summary>
        [Nomen("Solar|A", "Normalised solar gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Solar
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1. The following presets up to Dense share
                // this layout.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(51,20,24,255)),
                    new GradientGrip(0.25, Color.FromArgb(130,45,34,255)),
                    new GradientGrip(0.5, Color.FromArgb(182,100,19,255)),
                    new GradientGrip(0.75, Color.FromArgb(212,172,36,255)),
                    new GradientGrip(1.00, Color.FromArgb(225,253,75,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Ice" colour gradient.
        /// </summary>
        [Nomen("Ice|B", "Normalised ice gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Ice
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(4,6,19,255)),
                    new GradientGrip(0.25, Color.FromArgb(56,56,115,255)),
                    new GradientGrip(0.5, Color.FromArgb(66,123,183,255)),
                    new GradientGrip(0.75, Color.FromArgb(123,191,208,255)),
                    new GradientGrip(1.00, Color.FromArgb(234,253,253,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Speed" colour gradient.
        /// </summary>
        [Nomen("Speed|C", "Normalised speed gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Speed
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(255,253,205,255)),
                    new GradientGrip(0.25, Color.FromArgb(201,186,69,255)),
                    new GradientGrip(0.5, Color.FromArgb(95,146,12,255)),
                    new GradientGrip(0.75, Color.FromArgb(11,96,45,255)),
                    new GradientGrip(1.00, Color.FromArgb(23,35,19,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Tempo" colour gradient.
        /// </summary>
        [Nomen("Tempo|D", "Normalised tempo gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Tempo
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(255,246,244,255)),
                    new GradientGrip(0.25, Color.FromArgb(163,194,162,255)),
                    new GradientGrip(0.5, Color.FromArgb(44,148,127,255)),
                    new GradientGrip(0.75, Color.FromArgb(27,88,103,255)),
                    new GradientGrip(1.00, Color.FromArgb(21,29,68,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb,grips);
            }
        }

        /// <summary>
        /// Gets the "Matter" colour gradient.
        /// </summary>
        [Nomen("Matter|E", "Normalised matter gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Matter
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(254,237,176,255)),
                    new GradientGrip(0.25, Color.FromArgb(242,150,104,255)),
                    new GradientGrip(0.5, Color.FromArgb(206,67,86,255)),
                    new GradientGrip(0.75, Color.FromArgb(132,28,99,255)),
                    new GradientGrip(1.00, Color.FromArgb(47,15,62,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Deep" colour gradient.
        /// </summary>
        [Nomen("Deep|F", "Normalised depth gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Deep
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(253,254,204,255)),
                    new GradientGrip(0.25, Color.FromArgb(122,206,163,255)),
                    new GradientGrip(0.5, Color.FromArgb(72,143,158,255)),
                    new GradientGrip(0.75, Color.FromArgb(64,77,140,255)),
                    new GradientGrip(1.00, Color.FromArgb(40,26,44,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Dense" colour gradient.
        /// </summary>
        [Nomen("Dense|G", "Normalised density gradient designed by Kristen Thyng.", Standard, Scientific, 2)]
        public static Gradient Dense
        { 
            // Builds a new instance on every read.
            get
            {
                // Five grips at the quarters of 0 to 1, the last quarter-step preset in this
                // group.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(230,241,241,255)),
                    new GradientGrip(0.25, Color.FromArgb(135,186,227,255)),
                    new GradientGrip(0.5, Color.FromArgb(119,114,214,255)),
                    new GradientGrip(0.75, Color.FromArgb(110,45,132,255)),
                    new GradientGrip(1.00, Color.FromArgb(54,14,36,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Colour Vision" colour gradient.
        /// </summary>
        [Nomen("Colour Vision|A", "A set of colours visible to people with regular colour vision.", Standard, Scientific, 3)]
        public static Gradient ColourVision
        {
        // Builds a new instance on every read.
        get
        {
            // Twelve grips at integer positions 0 to 11. The three presets after this one keep the
            // same positions and the same first colour and replace the other eleven. Index n
            // therefore names the same slot in all four, and a change to the positions here must
            // be repeated in each.
            var grips = new []
            {
                new GradientGrip(0, Color.FromArgb(44,44,44,255)),
                new GradientGrip(1, Color.FromArgb(40,44,99,255)),
                new GradientGrip(2, Color.FromArgb(33,58,160,255)),
                new GradientGrip(3, Color.FromArgb(105,224,254,255)),
                new GradientGrip(4, Color.FromArgb(22,116,96,255)),
                new GradientGrip(5, Color.FromArgb(31,200,93,255)),
                new GradientGrip(6, Color.FromArgb(250,238,58,255)),
                new GradientGrip(7, Color.FromArgb(254,103,11,255)),
                new GradientGrip(8, Color.FromArgb(243,55,42,255)),
                new GradientGrip(9, Color.FromArgb(252,64,114,255)),
                new GradientGrip(10, Color.FromArgb(255,146,193,255)),
                new GradientGrip(11, Color.FromArgb(118,57,50,255))
            };
            // Nearest progression in plain RGB, shared by all four colour-vision presets.
            return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Deuteranomialia" colour gradient.
        /// </summary>
        [Nomen("Deuteranomialia|B", "Modification of 'Colour Vision' gradient adjusted for deuteranomalia colour blindness.", Standard, Scientific, 3)]
        public static Gradient Deuteranomialia
        {
        // Builds a new instance on every read.
        get
        {
            // Same twelve integer positions and first colour as the Colour Vision preset, with the
            // remaining eleven colours replaced.
            var grips = new []
            {
                new GradientGrip(0, Color.FromArgb(44,44,44,255)),
                new GradientGrip(1, Color.FromArgb(15,46,88,255)),
                new GradientGrip(2, Color.FromArgb(12,64,138,255)),
                new GradientGrip(3, Color.FromArgb(168,212,254,255)),
                new GradientGrip(4, Color.FromArgb(82,106,97,255)),
                new GradientGrip(5, Color.FromArgb(146,180,101,255)),
                new GradientGrip(6, Color.FromArgb(255,234,146,255)),
                new GradientGrip(7, Color.FromArgb(215,129,3,255)),
                new GradientGrip(8, Color.FromArgb(193,99,28,255)),
                new GradientGrip(9, Color.FromArgb(195,109,109,255)),
                new GradientGrip(10, Color.FromArgb(218,164,191,255)),
                new GradientGrip(11, Color.FromArgb(99,66,47,255))
            };
            // Nearest progression in plain RGB.
            return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Protanopia" colour gradient.
        /// </summary>
        [Nomen("Protanopia|C", "Modification of 'Colour Vision' gradient adjusted for protanopia colour blindness.", Standard, Scientific, 3)]
        public static Gradient Protanopia
        {
        // Builds a new instance on every read.
        get
            {
                // Same twelve integer positions and first colour as the Colour Vision preset.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(44,44,44,255)),
                    new GradientGrip(1, Color.FromArgb(2,51,93,255)),
                    new GradientGrip(2, Color.FromArgb(0,71,123,255)),
                    new GradientGrip(3, Color.FromArgb(203,204,255,255)),
                    new GradientGrip(4, Color.FromArgb(114,100,100,255)),
                    new GradientGrip(5, Color.FromArgb(209,166,105,255)),
                    new GradientGrip(6, Color.FromArgb(255,232,198,255)),
                    new GradientGrip(7, Color.FromArgb(193,144,0,255)),
                    new GradientGrip(8, Color.FromArgb(165,124,19,255)),
                    new GradientGrip(9, Color.FromArgb(164,133,105,255)),
                    new GradientGrip(10, Color.FromArgb(196,174,190,255)),
                    new GradientGrip(11, Color.FromArgb(89,72,44,255))
                };
                // Nearest progression in plain RGB.
                return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Tritanopia" colour gradient.
        /// </summary>
        [Nomen("Tritanopia|D", "Modification of 'Colour Vision' gradient adjusted for tritanopia colour blindness.", Standard, Scientific, 3)]
        public static Gradient Tritanopia
        {
        // Builds a new instance on every read.
        get
        {
            // Same twelve integer positions and first colour as the Colour Vision preset.
            var grips = new []
            {
                new GradientGrip(0, Color.FromArgb(44,44,44,255)),
                new GradientGrip(1, Color.FromArgb(22,52,60,255)),
                new GradientGrip(2, Color.FromArgb(1,75,82,255)),
                new GradientGrip(3, Color.FromArgb(98,228,245,255)),
                new GradientGrip(4, Color.FromArgb(40,113,122,255)),
                new GradientGrip(5, Color.FromArgb(82,190,205,255)),
                new GradientGrip(6, Color.FromArgb(255,228,240,255)),
                new GradientGrip(7, Color.FromArgb(255,96,103,255)),
                new GradientGrip(8, Color.FromArgb(244,55,58,255)),
                new GradientGrip(9, Color.FromArgb(251,72,78,255)),
                new GradientGrip(10, Color.FromArgb(254,150,162,255)),
                new GradientGrip(11, Color.FromArgb(116,57,60,255))
            };
            // Nearest progression in plain RGB.
            return new GripGradient(Progression.Nearest, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the geological eras parameterised at millions of years ago (MYA).
        ///     0MYA-66MYA: cenozoic.
        ///     66MYA-252MYA: mesozoic.
        ///     252MYA-541MYA: paleozoic.
        ///     541MYA-2500MYA: proterozoic.
        ///     2500MYA-4000MYA: archaen.
        ///     >=4000MYA: hadean.
        /// </summary>
        [Nomen("Geological Eras|A", "The geological eras according to the GTS 2012 standard, parameterised at MYA.", Standard, Scientific, 4)]
        public static Gradient GeologicalEras
        {
            // Builds a new instance on every read.
            get
            {
                // Eleven grips against the six eras listed in the summary. The grips at 0, 66,
                // 252, 541, 2500 and 4000 are the era boundaries. The grips at 1000 and 1600 split
                // the 541 to 2500 span, and the ones at 2800, 3200 and 3600 split the 2500 to 4000
                // span. The grips at 541 and 1000 share a colour, so those two bands look the
                // same.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(242,249,29,255)),
                    new GradientGrip(66, Color.FromArgb(103,197,202,255)),
                    new GradientGrip(252, Color.FromArgb(153,192,141,255)),
                    new GradientGrip(541, Color.FromArgb(254,179,66,255)),
                    new GradientGrip(1000, Color.FromArgb(254,179,66,255)),
                    new GradientGrip(1600, Color.FromArgb(253,180,98,255)),
                    new GradientGrip(2500, Color.FromArgb(247,67,112,255)),
                    new GradientGrip(2800, Color.FromArgb(249,155,193,255)),
                    new GradientGrip(3200, Color.FromArgb(247,104,169,255)),
                    new GradientGrip(3600, Color.FromArgb(244,68,159,255)),
                    new GradientGrip(4000, Color.FromArgb(218,3,127,255))
                };
                // Immediate progression, so each boundary starts a flat band.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the geological periods parameterised at millions of years ago (MYA).
        /// </summary>
        [Nomen("Geological Periods|B", "The geological periods according to the GTS 2012 standard, parameterised at MYA.", Standard, Scientific, 4)]
        public static Gradient GeologicalPeriods
        {
            // Builds a new instance on every read.
            get
            {
                // Twenty-seven grips from 0 to 4000 in millions of years. The grips at 2.588 and
                // 23.03 share a colour. The last four grips, at 2800, 3200, 3600 and 4000, use
                // exactly the same colours as the matching grips in the Geological Eras preset, so
                // those bands agree between the two.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(249,249,127,255)),
                    new GradientGrip(2.588, Color.FromArgb(255,230,25,255)),
                    new GradientGrip(23.03, Color.FromArgb(255,230,25,255)),
                    new GradientGrip(66, Color.FromArgb(253,154,82,255)),
                    new GradientGrip(145.5, Color.FromArgb(127,198,78,255)),
                    new GradientGrip(201.3, Color.FromArgb(52,178,201,255)),
                    new GradientGrip(252.17, Color.FromArgb(129,43,146,255)),
                    new GradientGrip(298.9, Color.FromArgb(240,64,40,255)),
                    new GradientGrip(358.9, Color.FromArgb(103,165,153,255)),
                    new GradientGrip(419.2, Color.FromArgb(203,140,55,255)),
                    new GradientGrip(443.4, Color.FromArgb(179,225,182,255)),
                    new GradientGrip(485.4, Color.FromArgb(0,146,112,255)),
                    new GradientGrip(541, Color.FromArgb(127,160,86,255)),
                    new GradientGrip(635, Color.FromArgb(254,217,106,255)),
                    new GradientGrip(850, Color.FromArgb(254,204,92,255)),
                    new GradientGrip(1000, Color.FromArgb(254,191,78,255)),
                    new GradientGrip(1200, Color.FromArgb(254,217,154,255)),
                    new GradientGrip(1400, Color.FromArgb(253,204,138,255)),
                    new GradientGrip(1600, Color.FromArgb(253,192,122,255)),
                    new GradientGrip(1800, Color.FromArgb(248,117,167,255)),
                    new GradientGrip(2050, Color.FromArgb(247,104,152,255)),
                    new GradientGrip(2300, Color.FromArgb(247,91,137,255)),
                    new GradientGrip(2500, Color.FromArgb(247,79,124,255)),
                    new GradientGrip(2800, Color.FromArgb(249,155,193,255)),
                    new GradientGrip(3200, Color.FromArgb(247,104,169,255)),
                    new GradientGrip(3600, Color.FromArgb(244,68,159,255)),
                    new GradientGrip(4000, Color.FromArgb(218,3,127,255)),
                };
                // Immediate progression, so each period start is a hard boundary.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the geological epochs parameterised in millions of years ago (MYA).
        ///     0MYA-0.0117MYA: Holocene.
        ///     0.0117MYA-2.588MYA: Pleistocene.
        ///     2.588MYA-5.333MYA: Pliocene.
        ///     5.333MYA-23.03MYA: Miocene.
        ///     23.03MYA-33.9MYA: Oligocene. 
        ///     33.9MYA-56MYA: Eocene.
        ///     56MYA-66MYA: Palaeocene.
        ///     66MYA-100.5MYA: Late Cretaceous.
        ///     100.5MYA-145MYA: Early Cretaceous.
        ///     145MYA-163.5MYA: Late Jurassic.
        ///     163.5MYA-174.1MYA: Middle Jurassic.
        ///     174.1MYA-201.3MYA: Early Jurassic.
        ///     201.3MYA-235MYA: Late Triassic.
        ///     235MYA-247.2MYA: Middle Triassic.
        ///     247.2MYA-252.2MYA: Early Triassic.
        ///     252.2MYA-259.9MYA: Lopingian.
        ///     259.9MYA-272.3MYA: Guadalupian.
        ///     272.3MYA-298.9MYA: Cisuralian.
        ///     298.9MYA-332.2MYA: Pennyslvanian.
        ///     332.2MYA-358.9MYA: Mississippian.
        ///     358.9MYA-382.7MYA: Devonian.
        ///     382.7MYA-393.3MYA: Late Silurian.
        ///     393.3MYA-419.2MYA: Early Silurian.
        ///     419.2MYA-423MYA: Pridoli.
        ///     423MYA-427.4MYA: Ludlow.
        ///     427.4MYA-433.4MYA: Wenlock.
        ///     433.4MYA-443.4MYA: Llandovery.
        ///     443.4MYA-458.4MYA: Late Ordovician.
        ///     458.4MYA-470MYA: Mid Ordovician.
        ///     470MYA-485.4MYA: Early Ordovician.
        ///     485.4MYA-497MYA: Late Cambrian.
        ///     497MYA-509MYA: Mid Cambrian.
        ///     509MYA-521MYA: Early Cambrian.
        ///     521MYA-541MYA: Terminal Cambrian.
        /// </summary>
        [Nomen("Geological Epochs|C", "The geological epochs according to the GTS 2012 standard, parameterised at MYA.", Standard, Scientific, 4)]
        public static Gradient GeologicalEpochs
        {
            // Builds a new instance on every read.
            get
            {
                // Thirty-five grips. The first thirty-four are the start points of the thirty-four
                // bands in the summary, in the same order, and the white grip at 541 marks the end
                // of the last listed band. Inserting an epoch means adding a grip at its start
                // position in sorted order.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(254,242,236,255)),
                    new GradientGrip(0.0117, Color.FromArgb(255,242,174,255)),
                    new GradientGrip(2.588, Color.FromArgb(255,255,153,255)),  
                    new GradientGrip(5.333, Color.FromArgb(255,255,0,255)),  
                    new GradientGrip(23.03, Color.FromArgb(253,192,122,255)),  
                    new GradientGrip(33.9, Color.FromArgb(253,180,108,255)),  
                    new GradientGrip(56, Color.FromArgb(253,167,95,255)),  
                    new GradientGrip(66, Color.FromArgb(166,216,74,255)),  
                    new GradientGrip(100.5, Color.FromArgb(140,205,87,255)),  
                    new GradientGrip(145, Color.FromArgb(179,227,238,255)),  
                    new GradientGrip(163.5, Color.FromArgb(128,207,216,255)),  
                    new GradientGrip(174.1, Color.FromArgb(66,174,208,255)),  
                    new GradientGrip(201.3, Color.FromArgb(189,140,195,255)),  
                    new GradientGrip(235, Color.FromArgb(177,104,177,255)),  
                    new GradientGrip(247.2, Color.FromArgb(152,57,153,255)),  
                    new GradientGrip(252.2, Color.FromArgb(251,167,148,255)),  
                    new GradientGrip(259.9, Color.FromArgb(251,116,92,255)),  
                    new GradientGrip(272.3, Color.FromArgb(239,88,69,255)),  
                    new GradientGrip(298.9, Color.FromArgb(153,194,181,255)),  
                    new GradientGrip(332.2, Color.FromArgb(103,143,102,255)),  
                    new GradientGrip(358.9, Color.FromArgb(242,223,174,255)),  
                    new GradientGrip(382.7, Color.FromArgb(242,202,133,255)),  
                    new GradientGrip(393.3, Color.FromArgb(230,182,110,255)),  
                    new GradientGrip(419.2, Color.FromArgb(228,242,232,255)),  
                    new GradientGrip(423, Color.FromArgb(191,227,221,255)),  
                    new GradientGrip(427.4, Color.FromArgb(177,222,211,255)),  
                    new GradientGrip(433.4, Color.FromArgb(152,212,201,255)),  
                    new GradientGrip(443.4, Color.FromArgb(126,204,174,255)),  
                    new GradientGrip(458.4, Color.FromArgb(39,186,157,255)),  
                    new GradientGrip(470, Color.FromArgb(0,173,142,255)),  
                    new GradientGrip(485.4, Color.FromArgb(182,219,173,255)),  
                    new GradientGrip(497, Color.FromArgb(170,207,161,255)),  
                    new GradientGrip(509, Color.FromArgb(158,194,149,255)),  
                    new GradientGrip(521, Color.FromArgb(148,181,138,255)),  
                    new GradientGrip(541, Color.FromArgb(255,255,255,255))  
                };
                // Immediate progression, so each listed epoch is one flat band.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }
        #endregion

        #region topography

        /// <summary>
        /// Gets the "Bathymetry" colour gradient.
        /// </summary>
        [Nomen("Bathymetry|A", "Bathometry scale parameterised at metres depth.", Standard, Topography)]
        public static Gradient Bathymetry
        {
            // Builds a new instance on every read.
            get
            {
                // Fifteen colours, darkest first. They are kept in a separate array because the
                // first grip uses two of them.
                var clrs = new []
                {
		            Color.FromArgb(0,5,20,255),
		            Color.FromArgb(0,10,40,255),
		            Color.FromArgb(0,20,50,255),
		            Color.FromArgb(0,30,60,255),
		            Color.FromArgb(0,35,70,255),
		            Color.FromArgb(0,40,80,255),
		            Color.FromArgb(38,60,106,255),
		            Color.FromArgb(46,80,133,255),
		            Color.FromArgb(53,99,160,255),
		            Color.FromArgb(60,119,188,255),
		            Color.FromArgb(72,151,211,255),
		            Color.FromArgb(90,185,233,255),
		            Color.FromArgb(95,198,242,255),
		            Color.FromArgb(114,202,238,255),
		            Color.FromArgb(141,210,239,255)
                };
                // The indices shift by one after the first grip. The grip at -12000 takes clrs[0]
                // and clrs[1], and every later grip takes the next single colour, ending with
                // clrs[14] at -250 and named white at 0. Adding a colour means renumbering every
                // index after it. Positions are negative metres of depth, per the info text.
                var grips = new []
                {
                    new GradientGrip(-12000, clrs[0], clrs[1]),
                    new GradientGrip(-11000, clrs[2]),
                    new GradientGrip(-10000, clrs[3]),
                    new GradientGrip(-9000, clrs[4]),
                    new GradientGrip(-8000, clrs[5]),
                    new GradientGrip(-7000, clrs[6]),
                    new GradientGrip(-6000, clrs[7]),
                    new GradientGrip(-5000, clrs[8]),
                    new GradientGrip(-4000, clrs[9]),
                    new GradientGrip(-3000, clrs[10]),
                    new GradientGrip(-2000, clrs[11]),
                    new GradientGrip(-1000, clrs[12]),
                    new GradientGrip(-500, clrs[13]),
                    new GradientGrip(-250, clrs[14]),
                    new GradientGrip(0, global::Eto.Drawing.Colors.White),
                };
                // Immediate progression, so each depth step is a flat band.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Nordisk" colour gradient.
        /// </summary>
        [Nomen("Nordisk|B", "Norwegian scale parameterised to metres.", Standard, Topography)]
        public static Gradient Nordisk
        {
            // Builds a new instance on every read.
            get
            {
                // Eleven grips from -8000 to 3000 metres. Five lie below zero, one is at zero, and
                // five lie above, with finer steps of 200 and 500 close to zero.
                var grips = new []
                {
                    new GradientGrip(-8000, Color.FromArgb(108,139,141,255)),
                    new GradientGrip(-6000, Color.FromArgb(129,159,144,255)),
                    new GradientGrip(-4000, Color.FromArgb(169,182,162,255)),
                    new GradientGrip(-2000, Color.FromArgb(192,198,173,255)),
                    new GradientGrip(-200, Color.FromArgb(230,221,204,255)),
                    new GradientGrip(0, Color.FromArgb(188,187,128,255)),
                    new GradientGrip(200, Color.FromArgb(207,199,153,255)),
                    new GradientGrip(500, Color.FromArgb(227,194,165,255)),
                    new GradientGrip(1000, Color.FromArgb(215,158,120,255)),
                    new GradientGrip(2000, Color.FromArgb(213,130,85,255)),
                    new GradientGrip(3000, Color.FromArgb(93,42,19,255)),
                };
                // Immediate progression in plain RGB.
                return new GripGradient(Progression.Immediate, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Global Relief" colour gradient.
        /// </summary>
        [Nomen("Global Relief|C", "NGDC elevation gradient for relief maps, parameterised to metres.", Standard, Topography)]
        public static Gradient GlobalRelief
        {
            // Builds a new instance on every read.
            get
            {
                // Forty-two grips from -11000 to 8500 metres. There are twenty-two grips every 500
                // up to -500, then a two-colour grip at 0, then extra grips at 100 and 200, then
                // seventeen grips every 500 from 500 to 8500. The two colours at 0 let the sea
                // side and land side meet without blending across the shoreline.
                var grips = new []
                {
                    new GradientGrip(-11000, Color.FromArgb(10,0,121,255)),
                    new GradientGrip(-10500, Color.FromArgb(26,0,137,255)),
                    new GradientGrip(-10000, Color.FromArgb(38,0,152,255)),
                    new GradientGrip(-9500, Color.FromArgb(27,3,166,255)),
                    new GradientGrip(-9000, Color.FromArgb(16,6,180,255)),
                    new GradientGrip(-8500, Color.FromArgb(5,9,193,255)),
                    new GradientGrip(-8000, Color.FromArgb(0,14,203,255)),
                    new GradientGrip(-7500, Color.FromArgb(0,22,210,255)),
                    new GradientGrip(-7000, Color.FromArgb(0,30,216,255)),
                    new GradientGrip(-6500, Color.FromArgb(0,39,223,255)),
                    new GradientGrip(-6000, Color.FromArgb(12,68,231,255)),
                    new GradientGrip(-5500, Color.FromArgb(26,102,240,255)),
                    new GradientGrip(-5000, Color.FromArgb(19,117,244,255)),
                    new GradientGrip(-4500, Color.FromArgb(14,133,249,255)),
                    new GradientGrip(-4000, Color.FromArgb(21,158,252,255)),
                    new GradientGrip(-3500, Color.FromArgb(30,178,255,255)),
                    new GradientGrip(-3000, Color.FromArgb(43,186,255,255)),
                    new GradientGrip(-2500, Color.FromArgb(55,193,255,255)),
                    new GradientGrip(-2000, Color.FromArgb(65,200,255,255)),
                    new GradientGrip(-1500, Color.FromArgb(79,210,255,255)),
                    new GradientGrip(-1000, Color.FromArgb(94,223,255,255)),
                    new GradientGrip(-500, Color.FromArgb(138,227,255,255)),
                    new GradientGrip(0, Color.FromArgb(188,230,255,255), Color.FromArgb(51,102,0,255)),
                    new GradientGrip(100, Color.FromArgb(51,204,102,255)),
                    new GradientGrip(200, Color.FromArgb(187,228,146,255)),
                    new GradientGrip(500, Color.FromArgb(255,220,185,255)),
                    new GradientGrip(1000, Color.FromArgb(243,202,137,255)),
                    new GradientGrip(1500, Color.FromArgb(230,184,88,255)),
                    new GradientGrip(2000, Color.FromArgb(217,166,39,255)),
                    new GradientGrip(2500, Color.FromArgb(168,154,31,255)),
                    new GradientGrip(3000, Color.FromArgb(164,144,25,255)),
                    new GradientGrip(3500, Color.FromArgb(162,134,19,255)),
                    new GradientGrip(4000, Color.FromArgb(159,123,13,255)),
                    new GradientGrip(4500, Color.FromArgb(156,113,7,255)),
                    new GradientGrip(5000, Color.FromArgb(153,102,0,255)),
                    new GradientGrip(5500, Color.FromArgb(162,89,89,255)),
                    new GradientGrip(6000, Color.FromArgb(178,118,118,255)),
                    new GradientGrip(6500, Color.FromArgb(183,147,147,255)),
                    new GradientGrip(7000, Color.FromArgb(194,176,176,255)),
                    new GradientGrip(7500, Color.FromArgb(204,204,204,255)),
                    new GradientGrip(8000, Color.FromArgb(229,229,229,255)),
                    new GradientGrip(8500, Color.FromArgb(255,255,255,255))
                };
                // Linear progression, unlike the banded depth presets above.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "DEM Poster" colour gradient.
        /// </summary>
        [Nomen("DEM Poster|D", "DEM colour scale for positive elevations in metres.", Standard, Topography)]
        public static Gradient DemPoster
        { 
            // Builds a new instance on every read.
            get
            {
                // Seven grips from 0 to 4000 metres, with uneven gaps. For example, 0 to 50 is one
                // step and 1700 to 2800 is another.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(0,97,71,255)),
                    new GradientGrip(50, Color.FromArgb(16,122,47,255)),
                    new GradientGrip(500, Color.FromArgb(232,215,125,255)),
                    new GradientGrip(1200, Color.FromArgb(161,67,0,255)),
                    new GradientGrip(1700, Color.FromArgb(158,0,0,255)),
                    new GradientGrip(2800, Color.FromArgb(110,110,110,255)),
                    new GradientGrip(4000, Color.FromArgb(255,255,255,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Icelandic" colour gradient.
        /// </summary>
        [Nomen("Icelandic|E", "Icelandic topographic palette for positive elevations in metres.", Standard, Topography)]
        public static Gradient Icelandic
        { 
            // Builds a new instance on every read.
            get
            {
                // Seven grips from 0 to 2000 metres, with finer steps near sea level.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(112,168,0,255)),
                    new GradientGrip(50, Color.FromArgb(167,204,0,255)),
                    new GradientGrip(100, Color.FromArgb(219,235,0,255)),
                    new GradientGrip(200, Color.FromArgb(255,255,5,255)),
                    new GradientGrip(500, Color.FromArgb(255,255,250,255)),
                    new GradientGrip(1000, Color.FromArgb(218,218,218,255)),
                    new GradientGrip(2000, Color.FromArgb(179,179,179,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }

        /// <summary>
        /// Gets the "Pakistani" colour gradient.
        /// </summary>
        [Nomen("Pakistani|F", "Pakistani topographic palette for positive elevations in metres.", Standard, Topography)]
        public static Gradient Pakistani
        { 
            // Builds a new instance on every read.
            get
            {
                // Nine grips from 0 to 6000 metres. The gaps are 500 up to 2500, then 1000 twice,
                // then 1500 for the last step.
                var grips = new []
                {
                    new GradientGrip(0, Color.FromArgb(218,228,201,255)),
                    new GradientGrip(500, Color.FromArgb(233,234,194,255)),
                    new GradientGrip(1000, Color.FromArgb(240,236,209,255)),
                    new GradientGrip(1500, Color.FromArgb(242,227,189,255)),
                    new GradientGrip(2000, Color.FromArgb(237,207,162,255)),
                    new GradientGrip(2500, Color.FromArgb(226,197,150,255)),
                    new GradientGrip(3500, Color.FromArgb(202,186,224,255)),
                    new GradientGrip(4500, Color.FromArgb(223,214,236,255)),
                    new GradientGrip(6000, Color.FromArgb(243,243,255,255))
                };
                // Linear progression in plain RGB.
                return new GripGradient(Progression.Linear, Space3.Rgb, grips);
            }
        }
        #endregion

        /// <summary>
        /// Enumerate the colour gradient names.
        /// </summary>
        public static IEnumerable<Nomen> StandardNames
        {
            // An iterator. The body, including the build check, runs only when the caller starts
            // enumerating, not when the property is read. Keys come out in the order _presets
            // enumerates them, which PopulateContextMenu turns into menu order.
            get
            {
                // The first enumeration ever triggers the reflection build. Later ones skip
                // straight to the loop.
                if (_presets.Count == 0)
                {
                    BuildStandardDictionary();
                }

                // The field is read once here, so the loop works on the dictionary that was
                // current when enumeration began.
                foreach (var x in _presets.Keys)
                {
                    yield return x;
                }
            }
        }

        /// <summary>
        /// Returns the colour gradient associated with the given Nomen object.
        /// </summary>
        /// <returns>The associated colour gradient, or null on error.</returns>
        public static Gradient GetStandardGradient(Nomen nomen)
        {
            // Lazily builds the dictionary so the lookup works even if nothing has touched the
            // class yet.
            if (_presets.Count == 0)
            {
                BuildStandardDictionary();
            }
            // Fast path: a direct key lookup, decided by Nomen's own equality and hashing.
            if (_presets.TryGetValue(nomen, out var gradient))
            {
                return gradient;
            }
            // When the key lookup misses, the string overload searches by the Nomen's Name. A
            // Nomen that is not equal to a stored key can still find its gradient there,
            // case-insensitively and ignoring spaces. If both searches fail, the result is null.
            return GetStandardGradient(nomen.Name);
        }

        /// <summary>
        /// Gets a named gradient.
        /// </summary>
        /// <param name="name">Name of the gradient.</param>
        /// <returns>The named gradient, or null if it does not exist.</returns>
        public static Gradient GetStandardGradient(string name)
        {
            // Every public lookup makes this same check, so any of them can be the first call.
            if (_presets.Count == 0)
            {
                BuildStandardDictionary();
            }

            // usual case - use ordinal case-insensitive comparison to avoid any unpleasant localization surprises.
            foreach (var key in _presets.Keys)
            {
                // Linear scan. The first key in enumeration order whose Name matches wins. A name
                // of "heat" matches a key whose Name is "Heat".
                if (key.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return _presets[key];
                }
            }

            // remove spaces, and try again.
            var space_name = name.Replace(" ", string.Empty);
            {
                // Second pass, reached only when no name matched exactly. Both sides lose their
                // spaces before comparing, so the result is the first key whose stripped name
                // matches.
                foreach (var key in _presets.Keys)
                {
                    // For example, if a key's Name is "Happy Happy", the input "happyhappy" fails
                    // the first pass. Here both become "happyhappy" or "HappyHappy", which compare
                    // equal ignoring case. Only spaces are stripped, so a hyphen or apostrophe
                    // must still be typed.
                    if (key.Name.Replace(" ",string.Empty).Equals(space_name, StringComparison.OrdinalIgnoreCase))
                    {
                        return _presets[key];
                    }
                }
            }
            // Callers treat null as "no such standard gradient". TryParseStandardGradient then
            // tries the custom lookup.
            return null; // can't find a match.
        }

        /// <summary>
        /// Fills _presets from the class's own properties. It is called lazily by every public
        /// lookup and does nothing once the map is non-empty. The fill runs under _lock, and the
        /// filled map is published in one assignment.
        /// </summary>
        private static void BuildStandardDictionary()
        {
            // Avoids taking the lock on the common path once the map has been published.
            if (_presets.Count > 0) // quick early test.
            {
                return;
            }
            // Readers test Count without the lock, so the dictionary is filled aside and only then
            // published.
            lock (_lock)
            {
                // Checked again inside the lock because another thread may have published the map
                // between the outer test and acquiring the lock.
                if (_presets.Count == 0) // false alarm if two threads tested simultaneously.
                {
                    // Base type used as the filter. IsAssignableFrom also admits properties
                    // declared as a subclass, such as GripGradient.
                    var type = typeof(Gradient);
                    // Filled privately and published only when complete, so readers never see a
                    // partly built map.
                    var presets = new Dictionary<Nomen, Gradient>();
                    // GetProperties without flags returns public properties. Because the class is
                    // static, these are all static. StandardNames and CustomNames are among them
                    // but fail the Gradient type test below.
                    var props = typeof(StandardGradients).GetProperties();
                    foreach (var prop in props)
                    {
                        // Keeps only get-only properties whose type is a Gradient, which matches
                        // every preset, whether it is an initialised auto-property or has a getter
                        // body.
                        if (prop.CanRead && !prop.CanWrite &&  type.IsAssignableFrom(prop.PropertyType))
                        {
                            // A static property takes a null target. For getter-bodied presets
                            // this is the one read whose result is cached. For initialised ones it
                            // returns the instance created at type initialisation.
                            var gradient = (Gradient)prop.GetValue(null);
                            // A property that returned null is skipped instead of stored.
                            if (gradient != null)
                            {
                                // A gradient property without a NomenAttribute is left out of the
                                // map, so it cannot be found by name, listed in the menu or
                                // matched as a preset.
                                if (Attribute.GetCustomAttribute(prop, typeof(NomenAttribute)) is NomenAttribute category)
                                {
                                    // Dictionary.Add throws if two attributes produce keys that
                                    // Nomen's equality treats as the same. The exception leaves
                                    // the lock before the publish below, so _presets stays empty
                                    // and the next lookup attempts the whole build again.
                                    presets.Add(category.Nomen, gradient);
                                }
                            }
                        }
                    }

                    // Publishing replaces the reference in one step. Because the field is
                    // volatile, other threads see the full map as soon as they read a non-zero
                    // Count.
                    _presets = presets;
                }
            }
        }

        /// <summary>
        /// Test if the specified gradient exactly matches a known preset.
        /// </summary>
        /// <param name="gradient">Colour gradient to test.</param>
        /// <param name="name">The preset name on success, null on failure.</param>
        /// <returns>True if the gradient is exactly equal to a known preset, false if not or if an error occurs.</returns>
        public static bool IsPresetExact(Gradient gradient, out string name)
        {
            // Lazily builds the map before scanning.
            if (_presets.Count == 0)
            {
                BuildStandardDictionary();
            }

            // Linear scan over every preset. It returns the first match in the map's enumeration
            // order.
            foreach (var kvp in _presets)
            {
                // Equals is called on the argument, so the argument must be non-null, and its
                // Equals implementation decides what counts as exact.
                if (gradient.Equals(kvp.Value))
                {
                    // Reports the Nomen's Name, not the property name, so the result can be fed
                    // straight back into GetStandardGradient(string).
                    name = kvp.Key.Name;
                    return true;
                }
            }
            // The out parameter must be assigned on every path, so failure sets null.
            name = null;
            return false;
        }

        /// <summary>
        /// Test if the specified gradient fuzzily matches a known preset.
        /// </summary>
        /// <param name="gradient">Colour gradient to test.</param>
        /// <param name="name">The preset name on success, null on failure.</param>
        /// <param name="lower">The lower bound of the range.</param>
        /// <param name="upper">The upper bound of the range.</param>
        /// <returns>True if the gradient matches a known preset, possibly over a different domain, false if not or if an error occurs.</returns>
        public static bool IsPresetFuzzy(Gradient gradient, out string name, out double lower, out double upper)
        {
            // Lazily builds the map before either pass.
            if (_presets.Count == 0)
            {
                BuildStandardDictionary();
            }

            //presets are exact.
            foreach (var kvp in _presets)
            {
                // An exact match returns NaN for both bounds, meaning the preset's own range
                // applies unchanged.
                if (gradient.Equals(kvp.Value))
                {
                    name = kvp.Key.Name;
                    lower = double.NaN;
                    upper = double.NaN;
                    return true;
                }
            }

            // The mapped comparison needs grip data, so only GripGradient arguments get the second
            // pass. Any other gradient type that missed the exact pass returns false.
            if (gradient is GripGradient ggrad)
            {
                // check mapped domains.
                const ulong digits = 16;
                // Tolerance for the domain check below. If both ends are within this many steps of
                // the preset's ends by NumbersBetween, the domain is treated as unchanged.
                foreach (var kvp in _presets)
                {
                    // EqualsMapped compares the argument with each GripGradient preset. The first
                    // preset it accepts decides the name. Presets that are not GripGradients are
                    // skipped here.
                    if (kvp.Value is GripGradient pgrad && pgrad.EqualsMapped(ggrad))
                    {
                        name = kvp.Key.Name;

                        // If both ends are close to the preset's own ends, the match is reported
                        // like an exact one, with NaN bounds. Otherwise the caller receives the
                        // argument's actual range.
                        if (gradient.IntrinsicDomain.Item1.NumbersBetween(pgrad.IntrinsicDomain.Item1)<=digits
                            && gradient.IntrinsicDomain.Item2.NumbersBetween(pgrad.IntrinsicDomain.Item2) <=digits)
                        {
                            lower = double.NaN;
                            upper = double.NaN;
                        }
                        else
                        {
                            // Returns the argument's own intrinsic domain, so the caller can
                            // describe it as the named preset stretched over lower to upper.
                            lower = gradient.IntrinsicDomain.Item1;
                            upper = gradient.IntrinsicDomain.Item2;
                        }

                        return true;
                    }
                }
            }

            // No match leaves the name null and both bounds NaN, the same bounds an exact match
            // reports. Callers must check the return value rather than the bounds.
            name = null;
            lower = double.NaN;
            upper = double.NaN;
            return false;
        }

        /// <summary>
        /// Enumerate the names of any custom colour gradients.
        /// </summary>
        public static IEnumerable<string> CustomNames
        {
            get
            {
                yield break;
            }
        }

        /// <summary>
        /// Gets a custom named gradient.
        /// </summary>
        /// <param name="name">Name of the gradient.</param>
        /// <returns>The named gradient, or null if it does not exist.</returns>
        public static Gradient GetCustomGradient(string name)
        {
            return null;
        }

        /// <summary>
        /// Deletes a custom named gradient.
        /// </summary>
        /// <returns>True on success, false otherwise.</returns>
        public static bool DeleteCustomGradient(string name)
        {
            return false;
        }

        /// <summary>
        /// Adds a custom named gradient.
        /// </summary>
        public static void AddCustomGradient(string name, Gradient gradient)
        {
        }

        /// <summary>
        /// Appends a menu item for each known gradient to the context menu.
        /// </summary>
        /// <param name="menu">Context menu to append to.</param>
        /// <param name="menuClickHandler">Event handler for menu click events.</param>
        public static void PopulateContextMenu(ContextMenu menu, EventHandler<EventArgs> menuClickHandler)
        {
            // Both arguments are checked before the menu is touched, so a null argument leaves the
            // menu unchanged.
            if (menu == null)
            {
                throw new ArgumentNullException(nameof(menu));
            }
            if (menuClickHandler == null)
            {
                throw new ArgumentNullException(nameof(menuClickHandler));
            }

            // Enumerating StandardNames triggers the lazy build, and items are added in its key
            // order. Calling this method twice on the same menu reuses the section submenus but
            // appends a second copy of every item.
            foreach (var nom in StandardNames)
            {
                ButtonMenuItem submenu = null;
                // Looks for an existing top-level entry whose text equals the Section, so all
                // gradients of one section collect under a single submenu. Only the menu's own
                // top-level items are searched.
                foreach (var item in menu.Items)
                {
                    // string.Equals here is ordinal and case-sensitive, so two Sections differing
                    // only in case produce two separate submenus.
                    if (item is ButtonMenuItem bmi && item.Text.Equals(nom.Section))
                    {
                        submenu = bmi;
                        break;
                    }
                }
                // The first gradient of each new section creates its submenu, so section order
                // follows the first appearance of each Section in the key order.
                if (submenu == null)
                {
                    // The submenu is created with an empty Command of its own. Gradient items get
                    // their commands further down.
                    submenu = menu.AddItem(nom.Section, new Command()) as ButtonMenuItem;
                }

                // Looked up by the Nomen just enumerated, so this normally hits the dictionary
                // directly.
                var grad = GetStandardGradient(nom);
                if (grad != null)
                {
                    // A separator goes in only when the submenu already has items and the last
                    // one's Nomen has a different Slot. For example, a section whose entries run
                    // in slot order 1, 1, 2, 2 receives one separator before the first slot-2
                    // item. Items are always added right after any separator, so Last() is a
                    // gradient item whenever this check runs.
                    if (submenu.Items.Count > 0 &&
                        (submenu.Items.Last().Command as Command)?.CommandParameter is Nomen n && n.Slot != nom.Slot)
                    {
                        submenu.Items.AddSeparator();
                    }

                    // Each item gets a 24 by 24 preview bitmap rendered from the gradient.
                    var bmap = grad.ToBitmap(24, 24);
                    // The Nomen travels as the CommandParameter. The shared click handler uses it
                    // to tell which gradient was chosen, and the separator check above uses it to
                    // read the previous item's Slot.
                    var cmd = new Command
                    {
                        MenuText = nom.Name,
                        ToolTip = nom.Info,
                        Image = bmap,
                        CommandParameter = nom
                    };
                    // The same handler is subscribed to every item's command. It is not
                    // unsubscribed here, so its lifetime follows the menu items.
                    cmd.Executed += menuClickHandler;
                    // Each command becomes one menu item inside its section's submenu.
                    submenu.Items.Add(cmd.CreateMenuItem());
                }
            }
        }

        /// <summary>
        /// Try to convert a string specifier into a gradient object.
        /// This approach is more flexible than TryParseExact by attempting a failback on any setting or gradient string.
        /// This should make this function suitable for parsing of gradients from components.
        /// </summary>
        /// <param name="text">Text string to parse.</param>
        /// <param name="gradient">The resulting gradient on success, or null on error.</param>
        public static bool TryParseStandardGradient(string text, out Gradient gradient)
        {
            // The out value is set first so every failure path returns null.
            gradient = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // Captured by the local function Map. It stays null unless a range suffix is split off
            // below, which is why it is declared before Map.
            string range = null;
            // Applies the optional range to a found gradient. A null input stays null, no range
            // means the gradient is returned unchanged, and an unparsable range turns the result
            // into null so the whole parse fails.
            Gradient Map(Gradient g)
            {
                if (g == null)
                {
                    return g;
                }
                // Without a range suffix, the named preset is returned with its own domain.
                if (string.IsNullOrWhiteSpace(range))
                {
                    return g;
                }
                // The range text is parsed against the gradient's own intrinsic bounds, which
                // ParseRange receives as its second and third arguments.
                var r = GradientMapping.ParseRange(range, g.IntrinsicDomain.Item1, g.IntrinsicDomain.Item2);
                // A failed range parse gives null rather than the unmapped gradient.
                return r.Success ? g.Remap(r.Value) : null;

            }

            // does this string denote a mapping-range specifier:

            if (text.WildcardMatch("* from ?* to ?*", StringComparison.InvariantCultureIgnoreCase))
            {
                // LastIndexOf splits at the final " from ", so a name that itself contains " from
                // " keeps it. For example, "Heat from 0 to 100" splits at index 4.
                var index = text.LastIndexOf(" from ", StringComparison.InvariantCultureIgnoreCase);
                // Keeps everything after the space, including the word "from". For the example,
                // the range becomes "from 0 to 100", and that is the form handed to ParseRange.
                range = text.Substring(index + 1).Trim();
                // The name part before the split, trimmed. For the example, this is "Heat".
                text = text.Substring(0, index).Trim();
            }

            // The standard lookup comes first, ignoring case and spaces. The custom lookup runs
            // only if it returned null. Whatever is found then goes through Map for the optional
            // range.
            gradient = Map(GetStandardGradient(text) ?? GetCustomGradient(text));

            // Success means a gradient was found and, if a range was given, it parsed.
            return gradient != null;
        }
    }
}
