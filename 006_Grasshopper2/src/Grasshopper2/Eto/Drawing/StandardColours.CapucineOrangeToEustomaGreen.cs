/*
 * Provides a fixed palette of named, fully opaque colours as static read-only properties, in
 * alphabetical order from CapucineOrange to EustomaGreen. Each getter calls Color.FromArgb with
 * decimal red, green and blue channels and an alpha of 255, so every access builds a new Color
 * value rather than reading a stored field. No state is shared and no call order is needed,
 * because the properties do not depend on each other. Several names use the same channel triple,
 * so one colour can be reached under more than one name. The alias needs the global:: prefix
 * because, inside Grasshopper2.Eto.Drawing, a bare Eto would resolve to Grasshopper2.Eto rather
 * than to the Eto library.
 */
using Color = global::Eto.Drawing.Color;

namespace Grasshopper2.Eto.Drawing;

public static partial class StandardColours
{
	/// <summary>
	/// The arguments run red, green, blue, alpha. The zero padding, as in 087, only lines up the
	/// columns: C# has no octal literals, so 087 is read as eighty-seven. This getter therefore
	/// yields red 255, green 170, blue 87, which is #FFAA57 in hex, at full alpha 255. Every
	/// channel in this file stays within the 0 to 255 byte range.
	/// </summary>
	public static Color CapucineOrange{get{return Color.FromArgb(255, 170, 087, 255);}}
	public static Color CapucineYellow{get{return Color.FromArgb(254, 163, 056, 255);}}
	public static Color Caramel{get{return Color.FromArgb(219, 140, 056, 255);}}
	public static Color Cardinal{get{return Color.FromArgb(196, 030, 058, 255);}}
	/// <summary>
	/// The triple 150, 0, 24 also appears in CochinealCarmine, CochinealRed, CrimsonLake and E120.
	/// Each literal is separate, so editing one leaves the others unchanged. Keep all five in step
	/// if they are meant to stay equal.
	/// </summary>
	public static Color Carmine{get{return Color.FromArgb(150, 000, 024, 255);}}
	public static Color CarnallitePink{get{return Color.FromArgb(246, 213, 193, 255);}}
	public static Color CarnationPink{get{return Color.FromArgb(239, 163, 178, 255);}}
	public static Color Carnelian{get{return Color.FromArgb(211, 072, 029, 255);}}
	public static Color CarobBrown{get{return Color.FromArgb(122, 077, 066, 255);}}
	public static Color CarrotOrange{get{return Color.FromArgb(237, 145, 033, 255);}}
	public static Color CarrotRed{get{return Color.FromArgb(252, 122, 087, 255);}}
	public static Color CartridgeBuff{get{return Color.FromArgb(250, 222, 198, 255);}}
	public static Color CastorGrey{get{return Color.FromArgb(084, 096, 088, 255);}}
	public static Color CedarGreen{get{return Color.FromArgb(089, 102, 062, 255);}}
	public static Color Celadon{get{return Color.FromArgb(172, 227, 189, 255);}}
	public static Color CelandineGreen{get{return Color.FromArgb(133, 164, 143, 255);}}
	/// <summary>
	/// This has the same channels as Ciel (178, 255, 255), so the two compare equal channel for
	/// channel even though their names differ.
	/// </summary>
	public static Color Celeste{get{return Color.FromArgb(178, 255, 255, 255);}}
	public static Color CelestialBlue{get{return Color.FromArgb(073, 151, 208, 255);}}
	public static Color CelestiteBlue{get{return Color.FromArgb(197, 218, 234, 255);}}
	public static Color CendreBlue{get{return Color.FromArgb(026, 172, 191, 255);}}
	public static Color CendreGreen{get{return Color.FromArgb(069, 183, 132, 255);}}
	public static Color Cerise{get{return Color.FromArgb(222, 049, 099, 255);}}
	public static Color CernuumPink{get{return Color.FromArgb(213, 150, 217, 255);}}
	public static Color CerroGreen{get{return Color.FromArgb(098, 108, 058, 255);}}
	/// <summary>
	/// A red channel of 0 written as 000 is still plain decimal zero. The result is 0, 123, 164, a
	/// blue-green with no red component.
	/// </summary>
	public static Color Cerulean{get{return Color.FromArgb(000, 123, 164, 255);}}
	public static Color CeruleanBlue{get{return Color.FromArgb(042, 082, 190, 255);}}
	public static Color ChaeturaBlack{get{return Color.FromArgb(072, 065, 059, 255);}}
	public static Color ChaeturaDrab{get{return Color.FromArgb(091, 077, 068, 255);}}
	public static Color ChalcedonyYellow{get{return Color.FromArgb(232, 227, 146, 255);}}
	public static Color Chamoisee{get{return Color.FromArgb(149, 108, 083, 255);}}
	public static Color Champagne{get{return Color.FromArgb(247, 231, 206, 255);}}
	public static Color ChapmansBlue{get{return Color.FromArgb(077, 123, 169, 255);}}
	public static Color Charcoal{get{return Color.FromArgb(054, 069, 079, 255);}}
	public static Color CharlestonGreen{get{return Color.FromArgb(035, 043, 043, 255);}}
	public static Color CharmPink{get{return Color.FromArgb(230, 143, 172, 255);}}
	/// <summary>
	/// This returns 223, 255, 0, the same triple as ChartreuseYellow on the next line. It is not
	/// the 127, 255, 0 used for chartreuse in the CSS named colours, so a CSS name here does not
	/// promise the CSS value.
	/// </summary>
	public static Color Chartreuse{get{return Color.FromArgb(223, 255, 000, 255);}}
	public static Color ChartreuseYellow{get{return Color.FromArgb(223, 255, 000, 255);}}
	public static Color ChatenayPink{get{return Color.FromArgb(246, 190, 187, 255);}}
	public static Color CherryBlossomPink{get{return Color.FromArgb(255, 183, 197, 255);}}
	public static Color ChessyliteBlue{get{return Color.FromArgb(054, 127, 158, 255);}}
	public static Color Chestnut{get{return Color.FromArgb(149, 069, 053, 255);}}
	public static Color ChicoryBlue{get{return Color.FromArgb(156, 164, 211, 255);}}
	public static Color ChiliRed{get{return Color.FromArgb(226, 061, 040, 255);}}
	public static Color ChinaBlue{get{return Color.FromArgb(071, 143, 177, 255);}}
	public static Color ChinaPink{get{return Color.FromArgb(222, 111, 161, 255);}}
	public static Color ChinaRose{get{return Color.FromArgb(168, 081, 110, 255);}}
	public static Color ChineseCarmine{get{return Color.FromArgb(215, 000, 064, 255);}}
	public static Color ChineseViolet{get{return Color.FromArgb(207, 119, 188, 255);}}
	public static Color ChineseYellow{get{return Color.FromArgb(250, 218, 094, 255);}}
	public static Color ChionodoxaBlue{get{return Color.FromArgb(200, 216, 236, 255);}}
	/// <summary>
	/// The blue channel is 0 here, so this is 123, 63, 0. The CSS chocolate is 210, 105, 30, which
	/// again shows that names shared with CSS can carry other values.
	/// </summary>
	public static Color Chocolate{get{return Color.FromArgb(123, 063, 000, 255);}}
	public static Color ChocolateCosmos{get{return Color.FromArgb(087, 016, 027, 255);}}
	public static Color ChromiumGreen{get{return Color.FromArgb(127, 141, 084, 255);}}
	public static Color ChrysoliteGreen{get{return Color.FromArgb(202, 195, 122, 255);}}
	public static Color ChrysophraseGreen{get{return Color.FromArgb(125, 193, 134, 255);}}
	/// <summary>
	/// This duplicates Celeste exactly (178, 255, 255). Either name gives the same colour until one
	/// literal is edited.
	/// </summary>
	public static Color Ciel{get{return Color.FromArgb(178, 255, 255, 255);}}
	public static Color Cinereous{get{return Color.FromArgb(152, 129, 123, 255);}}
	public static Color Cinnabar{get{return Color.FromArgb(227, 066, 052, 255);}}
	public static Color Cinnamon{get{return Color.FromArgb(200, 139, 089, 255);}}
	public static Color CinnamonBrown{get{return Color.FromArgb(140, 098, 067, 255);}}
	public static Color CinnamonBuff{get{return Color.FromArgb(235, 171, 115, 255);}}
	public static Color CinnamonDrab{get{return Color.FromArgb(155, 122, 107, 255);}}
	public static Color CinnamonRufous{get{return Color.FromArgb(206, 104, 067, 255);}}
	public static Color Citrine{get{return Color.FromArgb(228, 208, 010, 255);}}
	public static Color Citron{get{return Color.FromArgb(221, 208, 106, 255);}}
	public static Color CivetteGreen{get{return Color.FromArgb(090, 114, 078, 255);}}
	public static Color Claret{get{return Color.FromArgb(127, 023, 052, 255);}}
	public static Color ClaretBrown{get{return Color.FromArgb(102, 050, 039, 255);}}
	public static Color ClayColour{get{return Color.FromArgb(193, 143, 082, 255);}}
	public static Color CloveBrown{get{return Color.FromArgb(086, 072, 064, 255);}}
	public static Color CobaltBlue{get{return Color.FromArgb(019, 099, 211, 255);}}
	public static Color CobaltGreen{get{return Color.FromArgb(103, 205, 166, 255);}}
	/// <summary>
	/// CochinealCarmine and CochinealRed on the next line both return 150, 0, 24, the same as
	/// Carmine, CrimsonLake and E120.
	/// </summary>
	public static Color CochinealCarmine{get{return Color.FromArgb(150, 000, 024, 255);}}
	public static Color CochinealRed{get{return Color.FromArgb(150, 000, 024, 255);}}
	public static Color Coffee{get{return Color.FromArgb(117, 075, 046, 255);}}
	public static Color CoffeeandMilk{get{return Color.FromArgb(166, 123, 091, 255);}}
	public static Color ColonialBuff{get{return Color.FromArgb(238, 213, 159, 255);}}
	public static Color ColumbiaBlue{get{return Color.FromArgb(135, 167, 189, 255);}}
	public static Color CommelinaBlue{get{return Color.FromArgb(106, 130, 202, 255);}}
	public static Color CongoPink{get{return Color.FromArgb(248, 131, 121, 255);}}
	public static Color Copper{get{return Color.FromArgb(184, 115, 051, 255);}}
	public static Color CopperRed{get{return Color.FromArgb(193, 069, 032, 255);}}
	public static Color CopperRose{get{return Color.FromArgb(153, 102, 102, 255);}}
	public static Color Coquelicot{get{return Color.FromArgb(255, 056, 000, 255);}}
	public static Color Coral{get{return Color.FromArgb(255, 127, 080, 255);}}
	public static Color CoralPink{get{return Color.FromArgb(249, 110, 099, 255);}}
	public static Color CoralRed{get{return Color.FromArgb(239, 098, 072, 255);}}
	public static Color CordonBleuBlue{get{return Color.FromArgb(076, 177, 217, 255);}}
	public static Color Cordovan{get{return Color.FromArgb(132, 070, 059, 255);}}
	public static Color CorinthianPink{get{return Color.FromArgb(238, 159, 156, 255);}}
	public static Color CorinthianPurple{get{return Color.FromArgb(122, 069, 076, 255);}}
	public static Color CorinthianRed{get{return Color.FromArgb(197, 099, 090, 255);}}
	/// <summary>
	/// This value, 100, 149, 237 (#6495ED), does match the CSS cornflowerblue. Coral (255, 127, 80)
	/// and Cornsilk (255, 248, 220) just below also match their CSS namesakes.
	/// </summary>
	public static Color CornflowerBlue{get{return Color.FromArgb(100, 149, 237, 255);}}
	public static Color Cornsilk{get{return Color.FromArgb(255, 248, 220, 255);}}
	public static Color CorydalisGreen{get{return Color.FromArgb(190, 198, 175, 255);}}
	public static Color CosmicLatte{get{return Color.FromArgb(255, 248, 231, 255);}}
	public static Color CossackGreen{get{return Color.FromArgb(060, 091, 065, 255);}}
	public static Color CosseGreen{get{return Color.FromArgb(154, 170, 067, 255);}}
	public static Color CotingaPurple{get{return Color.FromArgb(099, 051, 096, 255);}}
	public static Color CourgeGreen{get{return Color.FromArgb(152, 153, 089, 255);}}
	public static Color CourtGrey{get{return Color.FromArgb(174, 178, 171, 255);}}
	public static Color CoyoteBrown{get{return Color.FromArgb(129, 097, 062, 255);}}
	public static Color Cream{get{return Color.FromArgb(255, 253, 208, 255);}}
	public static Color CressGreen{get{return Color.FromArgb(107, 121, 063, 255);}}
	/// <summary>
	/// Crimson here is 139, 26, 50, darker than the CSS crimson of 220, 20, 60. CrimsonGlory and
	/// CrimsonLake below are separate, unequal values apart from CrimsonLake's shared triple.
	/// </summary>
	public static Color Crimson{get{return Color.FromArgb(139, 026, 050, 255);}}
	public static Color CrimsonGlory{get{return Color.FromArgb(190, 000, 050, 255);}}
	public static Color CrimsonLake{get{return Color.FromArgb(150, 000, 024, 255);}}
	public static Color CrystalViolet{get{return Color.FromArgb(127, 051, 168, 255);}}
	/// <summary>
	/// Cyan returns 0, 183, 235 rather than the pure 0, 255, 255. Code that expects full-intensity
	/// cyan from this name gets a darker green channel of 183.
	/// </summary>
	public static Color Cyan{get{return Color.FromArgb(000, 183, 235, 255);}}
	public static Color CyanineBlue{get{return Color.FromArgb(053, 067, 120, 255);}}
	public static Color CyanotrichiteBlue{get{return Color.FromArgb(135, 196, 227, 255);}}
	public static Color Cyclamen{get{return Color.FromArgb(245, 111, 161, 255);}}
	public static Color DahliaCarmine{get{return Color.FromArgb(127, 060, 083, 255);}}
	public static Color DahliaPurple{get{return Color.FromArgb(108, 044, 080, 255);}}
	public static Color DanubeGreen{get{return Color.FromArgb(066, 093, 072, 255);}}
	public static Color DaphnePink{get{return Color.FromArgb(195, 119, 137, 255);}}
	public static Color DaphneRed{get{return Color.FromArgb(200, 095, 118, 255);}}
	public static Color DarkLava{get{return Color.FromArgb(086, 068, 053, 255);}}
	public static Color DarkRaspberry{get{return Color.FromArgb(135, 038, 087, 255);}}
	public static Color DarkSienna{get{return Color.FromArgb(060, 020, 020, 255);}}
	public static Color DauphinsViolet{get{return Color.FromArgb(113, 084, 144, 255);}}
	/// <summary>
	/// All three channels are 85, so this is a neutral grey with no hue. By comparison, DawnGrey on
	/// the next line tilts slightly green at 170, 176, 172.
	/// </summary>
	public static Color DavysGrey{get{return Color.FromArgb(085, 085, 085, 255);}}
	public static Color DawnGrey{get{return Color.FromArgb(170, 176, 172, 255);}}
	public static Color DeepChampagne{get{return Color.FromArgb(243, 229, 171, 255);}}
	public static Color DeepChrome{get{return Color.FromArgb(255, 177, 066, 255);}}
	public static Color DeepMauve{get{return Color.FromArgb(212, 115, 212, 255);}}
	public static Color DeepRuby{get{return Color.FromArgb(132, 063, 091, 255);}}
	/// <summary>
	/// This matches the CSS deepskyblue, 0, 191, 255 (#00BFFF). DodgerBlue further down (30, 144,
	/// 255) also matches its CSS namesake.
	/// </summary>
	public static Color DeepSkyBlue{get{return Color.FromArgb(000, 191, 255, 255);}}
	public static Color DelftBlue{get{return Color.FromArgb(031, 048, 094, 255);}}
	public static Color Denim{get{return Color.FromArgb(040, 102, 178, 255);}}
	public static Color Desert{get{return Color.FromArgb(192, 139, 075, 255);}}
	public static Color DesertSand{get{return Color.FromArgb(231, 203, 179, 255);}}
	public static Color Desire{get{return Color.FromArgb(234, 060, 083, 255);}}
	public static Color DiaminAzoBlue{get{return Color.FromArgb(066, 061, 090, 255);}}
	public static Color DiamineBrown{get{return Color.FromArgb(093, 058, 061, 255);}}
	public static Color DiamineGreen{get{return Color.FromArgb(047, 099, 088, 255);}}
	public static Color DivaBlue{get{return Color.FromArgb(075, 107, 175, 255);}}
	public static Color DodgerBlue{get{return Color.FromArgb(030, 144, 255, 255);}}
	/// <summary>
	/// DogwoodRed and DogwoodRose on the next line both return 215, 24, 104, so they are
	/// interchangeable unless one literal changes.
	/// </summary>
	public static Color DogwoodRed{get{return Color.FromArgb(215, 024, 104, 255);}}
	public static Color DogwoodRose{get{return Color.FromArgb(215, 024, 104, 255);}}
	public static Color Drab{get{return Color.FromArgb(150, 113, 023, 255);}}
	public static Color DragonsBloodRed{get{return Color.FromArgb(203, 080, 069, 255);}}
	public static Color DresdenBrown{get{return Color.FromArgb(152, 108, 064, 255);}}
	public static Color DuckBlue{get{return Color.FromArgb(000, 119, 145, 255);}}
	public static Color DuckGreen{get{return Color.FromArgb(040, 085, 086, 255);}}
	/// <summary>
	/// Red and green are both 0 and blue is 156, a dark blue at about 61 percent of full blue
	/// intensity (156 divided by 255).
	/// </summary>
	public static Color DukeBlue{get{return Color.FromArgb(000, 000, 156, 255);}}
	public static Color DumosusViolet{get{return Color.FromArgb(216, 188, 234, 255);}}
	public static Color DuskyBrown{get{return Color.FromArgb(089, 069, 068, 255);}}
	public static Color DuskyDrab{get{return Color.FromArgb(092, 077, 075, 255);}}
	public static Color DutchBlue{get{return Color.FromArgb(143, 156, 176, 255);}}
	public static Color DutchWhite{get{return Color.FromArgb(239, 223, 187, 255);}}
	/// <summary>
	/// This name is used as it stands. It returns 150, 0, 24, the same triple as Carmine and the
	/// Cochineal and CrimsonLake entries.
	/// </summary>
	public static Color E120{get{return Color.FromArgb(150, 000, 024, 255);}}
	public static Color ECESAEAmber{get{return Color.FromArgb(255, 130, 000, 255);}}
	public static Color EarthYellow{get{return Color.FromArgb(221, 166, 093, 255);}}
	public static Color Ebony{get{return Color.FromArgb(085, 093, 080, 255);}}
	public static Color Ecru{get{return Color.FromArgb(210, 194, 142, 255);}}
	public static Color EdelweissGreen{get{return Color.FromArgb(224, 227, 201, 255);}}
	public static Color Eggplant{get{return Color.FromArgb(065, 029, 061, 255);}}
	public static Color Eggshell{get{return Color.FromArgb(240, 234, 214, 255);}}
	public static Color EggshellBlue{get{return Color.FromArgb(150, 222, 209, 255);}}
	public static Color EgyptianBlue{get{return Color.FromArgb(071, 140, 202, 255);}}
	/// <summary>
	/// Eisengrau is 22, 22, 29, near black with a slightly higher blue channel. Even the darkest
	/// entries here keep alpha at 255.
	/// </summary>
	public static Color Eisengrau{get{return Color.FromArgb(022, 022, 029, 255);}}
	public static Color ElataGreen{get{return Color.FromArgb(199, 208, 161, 255);}}
	public static Color ElectricBlue{get{return Color.FromArgb(044, 117, 255, 255);}}
	/// <summary>
	/// This is a distinct colour from ElectricBlue on the line above: 3, 80, 150 against 44, 117,
	/// 255. Code that picks colours by name prefix would get two different blues.
	/// </summary>
	public static Color ElectricBlue_MP{get{return Color.FromArgb(003, 080, 150, 255);}}
	public static Color ElectricCrimson{get{return Color.FromArgb(255, 000, 063, 255);}}
	public static Color ElectricIndigo{get{return Color.FromArgb(111, 000, 255, 255);}}
	public static Color ElectricPurple{get{return Color.FromArgb(191, 000, 255, 255);}}
	public static Color ElectricViolet{get{return Color.FromArgb(143, 000, 255, 255);}}
	public static Color ElmGreen{get{return Color.FromArgb(092, 101, 063, 255);}}
	public static Color Emerald{get{return Color.FromArgb(080, 200, 120, 255);}}
	public static Color Eminence{get{return Color.FromArgb(108, 048, 130, 255);}}
	public static Color EmpireGreen{get{return Color.FromArgb(077, 094, 069, 255);}}
	public static Color EmpireYellow{get{return Color.FromArgb(231, 201, 085, 255);}}
	public static Color EmuGreen{get{return Color.FromArgb(063, 091, 070, 255);}}
	public static Color EndiveBlue{get{return Color.FromArgb(153, 155, 172, 255);}}
	public static Color EnglishGreen{get{return Color.FromArgb(026, 077, 037, 255);}}
	public static Color EnglishRed{get{return Color.FromArgb(163, 072, 072, 255);}}
	/// <summary>
	/// EnglishRuby returns 132, 63, 91, the same as DeepRuby. As with the other duplicates, each
	/// name is its own literal and must be edited separately.
	/// </summary>
	public static Color EnglishRuby{get{return Color.FromArgb(132, 063, 091, 255);}}
	public static Color EnglishViolet{get{return Color.FromArgb(091, 052, 100, 255);}}
	public static Color EnstatiteGreen{get{return Color.FromArgb(146, 129, 081, 255);}}
	public static Color EosinePink{get{return Color.FromArgb(253, 131, 134, 255);}}
	/// <summary>
	/// Erin combines full green 255 with a small blue 64 and no red, which gives 0, 255, 64, or
	/// #00FF40 in hex.
	/// </summary>
	public static Color Erin{get{return Color.FromArgb(000, 255, 064, 255);}}
	public static Color ErythritePurple{get{return Color.FromArgb(149, 047, 083, 255);}}
	public static Color EtainBlue{get{return Color.FromArgb(188, 206, 200, 255);}}
	public static Color EthylBlue{get{return Color.FromArgb(193, 220, 231, 255);}}
	public static Color EthylGreen{get{return Color.FromArgb(005, 121, 123, 255);}}
	public static Color EtoileViolet{get{return Color.FromArgb(146, 049, 153, 255);}}
	public static Color EtonBlue{get{return Color.FromArgb(150, 200, 162, 255);}}
	public static Color EtruscanRed{get{return Color.FromArgb(198, 104, 092, 255);}}
	public static Color EugeniaRed{get{return Color.FromArgb(183, 078, 087, 255);}}
	public static Color EupatoriumPurple{get{return Color.FromArgb(211, 114, 148, 255);}}
	/// <summary>
	/// This is the last entry in alphabetical order. A new name is placed by spelling, for example
	/// between ElmGreen and Emerald for something starting with Elm after ElmGreen. The same getter
	/// pattern, with a trailing alpha of 255, keeps every new entry fully opaque.
	/// </summary>
	public static Color EustomaGreen{get{return Color.FromArgb(105, 110, 075, 255);}}
}
