/*
 * Builds a named palette of opaque colours, each one a static read-only property of a static
 * class. Every getter passes fixed red, green and blue channel values, plus an alpha of 255, to
 * Eto's Color.FromArgb and returns the result. No state is stored or shared between the
 * properties, so they can be read in any order without setup. Some names map to identical channel
 * values and so produce equal colours.
 */
using Eto.Drawing;

namespace Grasshopper2.Eto.Drawing;

public static partial class StandardColours
{
	/// <summary>
	/// The arguments run red, green, blue, then alpha, even though the method name lists alpha
	/// first. Here red 4, green 86 and blue 108 give a dark blue, and the trailing 255 makes it
	/// fully opaque.
	/// </summary>
	public static Color SuperbBlue => Color.FromArgb(4, 86, 108, 255);

	/// <summary>
	/// This is an expression-bodied getter rather than a field, so FromArgb runs again on every
	/// read. A drawing loop that reads the property each pass builds the colour each pass.
	/// </summary>
	public static Color SwampLanternYellow => Color.FromArgb(205, 200, 88, 255);

	/// <summary>
	/// Green is 0 and blue sits at its maximum of 255, the two ends of the 0 to 255 range that
	/// every channel argument in this class stays within.
	/// </summary>
	public static Color SyntheticUltramarine => Color.FromArgb(38, 0, 255, 255);

	public static Color Tan => Color.FromArgb(181, 108, 20, 255);

	public static Color TanagerYellow => Color.FromArgb(221, 225, 119, 255);

	public static Color TangBlue => Color.FromArgb(0, 89, 207, 255);

	public static Color Tangelo => Color.FromArgb(249, 77, 0, 255);

	public static Color Tangerine => Color.FromArgb(242, 133, 0, 255);

	/// <summary>
	/// Tango and the next property both pass 228, 113, 122, 255, so their results compare equal by
	/// channel. Each property holds its own literals, so editing one leaves the other unchanged.
	/// </summary>
	public static Color Tango => Color.FromArgb(228, 113, 122, 255);

	/// <summary>
	/// This entry duplicates Tango channel for channel. Code that recovers a name from a colour
	/// value cannot tell the two apart.
	/// </summary>
	public static Color TangoPink => Color.FromArgb(228, 113, 122, 255);

	public static Color Taupe => Color.FromArgb(72, 60, 50, 255);

	public static Color TaupeBrown => Color.FromArgb(103, 76, 71, 255);

	public static Color TaupeGrey => Color.FromArgb(139, 133, 137, 255);

	public static Color TaupeSand => Color.FromArgb(145, 109, 23, 255);

	public static Color Tawny => Color.FromArgb(174, 104, 56, 255);

	public static Color TawnyBirch => Color.FromArgb(168, 124, 109, 255);

	public static Color TawnyOlive => Color.FromArgb(130, 102, 68, 255);

	public static Color TawnyPort => Color.FromArgb(100, 58, 72, 255);

	public static Color TeaGreen => Color.FromArgb(208, 240, 192, 255);

	public static Color TeaRosePink => Color.FromArgb(243, 177, 177, 255);

	public static Color Teal => Color.FromArgb(49, 120, 115, 255);

	public static Color TealBlue => Color.FromArgb(54, 117, 136, 255);

	public static Color TearoseOrange => Color.FromArgb(246, 127, 112, 255);

	public static Color Telemagenta => Color.FromArgb(207, 52, 118, 255);

	public static Color TerraRosa => Color.FromArgb(112, 40, 21, 255);

	public static Color Terracotta => Color.FromArgb(190, 101, 22, 255);

	public static Color TerradiSienaBruciata => Color.FromArgb(98, 48, 52, 255);

	public static Color TerradiSienaNaturale => Color.FromArgb(150, 84, 52, 255);

	public static Color TerreVerte => Color.FromArgb(87, 141, 128, 255);

	public static Color Testaceous => Color.FromArgb(189, 119, 92, 255);

	public static Color Thistle => Color.FromArgb(158, 79, 136, 255);

	public static Color ThomsoniteRed => Color.FromArgb(236, 110, 112, 255);

	/// <summary>
	/// ThulianPink and ThulitePink both pass 221, 130, 171, 255 and therefore yield the same
	/// colour.
	/// </summary>
	public static Color ThulianPink => Color.FromArgb(221, 130, 171, 255);

	/// <summary>
	/// This entry has the same channels as ThulianPink. A lookup from colour back to name will find
	/// two candidates here.
	/// </summary>
	public static Color ThulitePink => Color.FromArgb(221, 130, 171, 255);

	public static Color TiberGreen => Color.FromArgb(194, 215, 172, 255);

	public static Color TilleulBuff => Color.FromArgb(231, 205, 193, 255);

	public static Color ToadflaxYellow => Color.FromArgb(227, 222, 182, 255);

	public static Color Tomato => Color.FromArgb(255, 99, 71, 255);

	public static Color TourmalinePink => Color.FromArgb(199, 127, 144, 255);

	/// <summary>
	/// Green is at the maximum of 255 and blue is 0, so the result is a saturated yellow-green with
	/// red at 223.
	/// </summary>
	public static Color TraditionalChartreuse => Color.FromArgb(223, 255, 0, 255);

	public static Color TraditionalSpringGreen => Color.FromArgb(167, 252, 0, 255);

	public static Color TragopanPurple => Color.FromArgb(86, 80, 180, 255);

	public static Color TransparentOxideofChromium => Color.FromArgb(0, 155, 125, 255);

	public static Color TremoliteGreen => Color.FromArgb(217, 233, 217, 255);

	public static Color TropicalIndigo => Color.FromArgb(150, 131, 236, 255);

	public static Color TuracoGreen => Color.FromArgb(171, 179, 82, 255);

	public static Color TurkeyRed => Color.FromArgb(190, 0, 50, 255);

	/// <summary>
	/// Red 64, green 224, blue 208: green and blue dominate, which gives the cyan-leaning hue.
	/// </summary>
	public static Color Turquoise => Color.FromArgb(64, 224, 208, 255);

	public static Color TurtleGreen => Color.FromArgb(138, 154, 91, 255);

	public static Color Tuscan => Color.FromArgb(241, 200, 145, 255);

	public static Color TuscanBrown => Color.FromArgb(111, 78, 55, 255);

	public static Color TuscanRed => Color.FromArgb(124, 48, 48, 255);

	public static Color TuscanTan => Color.FromArgb(214, 172, 118, 255);

	public static Color TweediaGreen => Color.FromArgb(210, 210, 172, 255);

	public static Color TyrianBlue => Color.FromArgb(96, 121, 152, 255);

	public static Color TyrianPink => Color.FromArgb(233, 101, 159, 255);

	/// <summary>
	/// TyrianPurple and TyrianRed both pass 102, 2, 60, 255. Despite the different names they
	/// return equal colours.
	/// </summary>
	public static Color TyrianPurple => Color.FromArgb(102, 2, 60, 255);

	/// <summary>
	/// This entry matches TyrianPurple in every channel, so changing the look of one name means
	/// editing both literals.
	/// </summary>
	public static Color TyrianRed => Color.FromArgb(102, 2, 60, 255);

	public static Color TyrianRose => Color.FromArgb(193, 48, 95, 255);

	public static Color TyroliteGreen => Color.FromArgb(21, 180, 159, 255);

	public static Color UltramarineAsh => Color.FromArgb(86, 126, 183, 255);

	public static Color UltramarineNatural => Color.FromArgb(42, 96, 194, 255);

	public static Color Umber => Color.FromArgb(99, 81, 71, 255);

	/// <summary>
	/// All three colour channels are high (255, 221, 202), so the result is a pale tint close to
	/// white.
	/// </summary>
	public static Color UnbleachedSilk => Color.FromArgb(255, 221, 202, 255);

	public static Color UnitedNationsBlue => Color.FromArgb(57, 123, 206, 255);

	public static Color VanderpoelsBlue => Color.FromArgb(85, 143, 204, 255);

	public static Color VanderpoelsGreen => Color.FromArgb(106, 199, 127, 255);

	public static Color VanderpoelsViolet => Color.FromArgb(117, 108, 148, 255);

	public static Color VandykeBrown => Color.FromArgb(97, 66, 53, 255);

	public static Color VandykeRed => Color.FromArgb(114, 54, 60, 255);

	public static Color VangaBlue => Color.FromArgb(74, 174, 230, 255);

	public static Color Vanilla => Color.FromArgb(244, 230, 173, 255);

	public static Color VanillaIce => Color.FromArgb(243, 217, 223, 255);

	public static Color Vanillin => Color.FromArgb(209, 190, 168, 255);

	public static Color VarisciteGreen => Color.FromArgb(154, 204, 179, 255);

	public static Color VarleysGreen => Color.FromArgb(81, 98, 67, 255);

	public static Color VarleysGrey => Color.FromArgb(124, 117, 134, 255);

	public static Color VegasGold => Color.FromArgb(197, 179, 88, 255);

	public static Color VenetianBlue => Color.FromArgb(90, 147, 197, 255);

	public static Color VenetianPink => Color.FromArgb(250, 193, 191, 255);

	public static Color VenetianRed => Color.FromArgb(131, 25, 3, 255);

	public static Color VeniceGreen => Color.FromArgb(82, 205, 186, 255);

	public static Color VerbenaViolet => Color.FromArgb(162, 162, 185, 255);

	public static Color Verdigris => Color.FromArgb(65, 177, 163, 255);

	public static Color Vermilion => Color.FromArgb(227, 66, 52, 255);

	public static Color VernoniaPurple => Color.FromArgb(148, 83, 94, 255);

	public static Color VeronaBrown => Color.FromArgb(140, 96, 77, 255);

	public static Color VetiverGreen => Color.FromArgb(149, 152, 112, 255);

	public static Color ViciaBlue => Color.FromArgb(137, 150, 221, 255);

	public static Color VictoriaLake => Color.FromArgb(102, 53, 52, 255);

	public static Color Vinaceous => Color.FromArgb(230, 146, 150, 255);

	public static Color VinaceousCinnamon => Color.FromArgb(222, 149, 107, 255);

	public static Color VinaceousFawn => Color.FromArgb(203, 152, 134, 255);

	public static Color VinaceousGrey => Color.FromArgb(162, 145, 153, 255);

	public static Color VinaceousLavender => Color.FromArgb(209, 183, 192, 255);

	public static Color VinaceousLilac => Color.FromArgb(188, 133, 147, 255);

	public static Color VinaceousPink => Color.FromArgb(238, 179, 159, 255);

	public static Color VinaceousPurple => Color.FromArgb(136, 83, 99, 255);

	public static Color VinaceousRufous => Color.FromArgb(199, 83, 54, 255);

	public static Color VinaceousRusset => Color.FromArgb(179, 102, 83, 255);

	public static Color VinaceousSlate => Color.FromArgb(102, 81, 89, 255);

	public static Color VinaceousTawny => Color.FromArgb(180, 116, 94, 255);

	public static Color Violet => Color.FromArgb(112, 39, 198, 255);

	public static Color VioletFlax => Color.FromArgb(164, 188, 237, 255);

	public static Color VioletGrey => Color.FromArgb(130, 126, 135, 255);

	public static Color VioletPlumbeous => Color.FromArgb(131, 133, 150, 255);

	public static Color VioletSlate => Color.FromArgb(88, 85, 97, 255);

	public static Color VioletUltramarine => Color.FromArgb(89, 64, 154, 255);

	public static Color VireoYellow => Color.FromArgb(234, 227, 114, 255);

	public static Color Viridian => Color.FromArgb(64, 130, 109, 255);

	public static Color ViridineGreen => Color.FromArgb(217, 228, 155, 255);

	public static Color ViridineYellow => Color.FromArgb(181, 208, 95, 255);

	public static Color VividBurgundy => Color.FromArgb(159, 29, 53, 255);

	public static Color VividGreen => Color.FromArgb(13, 166, 117, 255);

	/// <summary>
	/// Red 255, green 121 and blue 0 put this entry at both ends of the channel range at once.
	/// </summary>
	public static Color VividOrange => Color.FromArgb(255, 121, 0, 255);

	/// <summary>
	/// Blue is maxed at 255 and green is 0, with red at 159 pulling the hue toward violet rather
	/// than pure blue.
	/// </summary>
	public static Color VividViolet => Color.FromArgb(159, 0, 255, 255);

	public static Color WalkersLowBlue => Color.FromArgb(150, 152, 225, 255);

	public static Color WallGreen => Color.FromArgb(4, 109, 105, 255);

	public static Color WalnutBrown => Color.FromArgb(114, 67, 42, 255);

	public static Color WanLavender => Color.FromArgb(197, 202, 226, 255);

	public static Color WanPlum => Color.FromArgb(206, 209, 243, 255);

	public static Color WanPurplePearl => Color.FromArgb(173, 183, 238, 255);

	public static Color WarblerGreen => Color.FromArgb(125, 113, 49, 255);

	public static Color WaterGreen => Color.FromArgb(197, 207, 170, 255);

	public static Color WaxYellow => Color.FromArgb(226, 181, 62, 255);

	public static Color WedgewoodBlue => Color.FromArgb(187, 201, 238, 255);

	public static Color Wenge => Color.FromArgb(95, 65, 61, 255);

	public static Color Wheat => Color.FromArgb(240, 224, 156, 255);

	/// <summary>
	/// All four arguments are 255, giving opaque white. This value belongs to this class and has no
	/// link to any white defined by Eto itself.
	/// </summary>
	public static Color White => Color.FromArgb(255, 255, 255, 255);

	/// <summary>
	/// Equal channels of 245 give a neutral near-white, ten steps below White in each of red, green
	/// and blue.
	/// </summary>
	public static Color WhiteSmoke => Color.FromArgb(245, 245, 245, 255);

	public static Color WindsorBlue => Color.FromArgb(96, 108, 152, 255);

	public static Color WindsorTan => Color.FromArgb(173, 99, 48, 255);

	public static Color Wine => Color.FromArgb(125, 33, 56, 255);

	public static Color WineDregs => Color.FromArgb(103, 49, 71, 255);

	public static Color WinterGreen => Color.FromArgb(100, 140, 103, 255);

	public static Color Wisteria => Color.FromArgb(140, 130, 182, 255);

	public static Color WitheriteGreen => Color.FromArgb(227, 226, 192, 255);

	public static Color WoodBrown => Color.FromArgb(193, 154, 107, 255);

	public static Color XanthineOrange => Color.FromArgb(201, 99, 25, 255);

	public static Color XeranthemumPurple => Color.FromArgb(208, 147, 213, 255);

	public static Color YInMnBlue => Color.FromArgb(46, 80, 144, 255);

	public static Color YaleBlue => Color.FromArgb(0, 53, 107, 255);

	/// <summary>
	/// The channels are 254, 236 and 4, not 255, 255 and 0. A comparison against a pure yellow
	/// built elsewhere will therefore not match this value.
	/// </summary>
	public static Color Yellow => Color.FromArgb(254, 236, 4, 255);

	public static Color YewGreen => Color.FromArgb(78, 87, 61, 255);

	public static Color YvetteViolet => Color.FromArgb(84, 66, 92, 255);

	/// <summary>
	/// Red 0, green 20 and blue 168 make a deep blue. Like every entry here, alpha is passed as the
	/// fourth argument.
	/// </summary>
	public static Color Zaffre => Color.FromArgb(0, 20, 168, 255);

	public static Color ZincOrange => Color.FromArgb(224, 129, 61, 255);

	public static Color ZinnwalditeGreen => Color.FromArgb(117, 103, 68, 255);

	/// <summary>
	/// As with every property in this class, alpha is fixed at 255. None of these colours lets what
	/// lies beneath show through when it is drawn.
	/// </summary>
	public static Color Zomp => Color.FromArgb(57, 167, 142, 255);
}
