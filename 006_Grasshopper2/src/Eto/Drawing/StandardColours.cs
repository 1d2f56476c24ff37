/*
 * Exposes a large palette of named colours as static read-only properties. Each getter makes one
 * Color.FromArgb call with three constant integers for red, green and blue, so reading a property
 * always yields the same colour and never depends on any other member. The class has no fields and
 * no shared state, so the properties can be read in any order and from any thread. Names follow
 * ordinal character order, which puts capitals before lower-case letters. Many names map to the
 * same triple, so a Color value cannot be turned back into one unique name.
 */
using System.Collections.Generic;
using Eto.Drawing;

namespace Eto.Drawing
{
	/// <summary>
	/// List of standard colours with RGBA presets sorted alphabetically
	/// </summary>
	public static class StandardColours
	{
		/// <summary>
		/// The three arguments are red, green and blue, each an 8-bit level from 0 to 255. Alpha is
		/// left at its default of full opacity. For example (176, 188, 110) is hex #B0BC6E. The
		/// property is expression-bodied, so each read runs FromArgb again and returns a new value.
		/// Code that reads the same colour in a tight drawing loop can copy it into a local once.
		/// </summary>
		public static Color AbsintheGreen => Color.FromArgb(176, 188,110);
		public static Color AcajouRed => Color.FromArgb(152, 69, 74);
		public static Color AcetinBlue => Color.FromArgb(79, 84, 112);
		public static Color AckermannsGreen => Color.FromArgb(75, 136,104);
		public static Color AconiteViolet => Color.FromArgb(139, 97,136);
		public static Color AeoniumPurple => Color.FromArgb(90, 43, 55);
		public static Color Aero => Color.FromArgb(124, 185,232);
		public static Color AgeratumViolet => Color.FromArgb(157, 136,163);
		/// <summary>
		/// The suffixed AirForceBlue entries are three separate colours: (93,138,168), (0,48,143)
		/// and (0,79,152). Ordinal order puts _RAF before _USAF because R sorts before U. _USAF
		/// comes before _USAFA because a string sorts before any longer string that begins with it.
		/// </summary>
		public static Color AirForceBlue_RAF => Color.FromArgb(93, 138,168);
		public static Color AirForceBlue_USAF => Color.FromArgb(0, 48,143);
		public static Color AirForceBlue_USAFA => Color.FromArgb(0, 79,152);
		/// <summary>
		/// AirSuperiorityBlue and PRUBlue give the same triple (114,160,193). Colour equality
		/// therefore cannot tell these two names apart, and changing one value without the other
		/// makes them differ.
		/// </summary>
		public static Color AirSuperiorityBlue => Color.FromArgb(114, 160,193);
		public static Color Alabaster => Color.FromArgb(236, 213,197);
		/// <summary>
		/// AliceBlue (240,248,255) is repeated under IcyBlue. Both getters build the same colour,
		/// so a lookup keyed by colour value finds two names for it.
		/// </summary>
		public static Color AliceBlue => Color.FromArgb(240, 248,255);
		public static Color AlizarinCrimson => Color.FromArgb(181, 27, 57);
		public static Color AlizarineBlue => Color.FromArgb(59, 77,117);
		public static Color AlizarinePink => Color.FromArgb(249, 150,155);
		public static Color Almond => Color.FromArgb(238, 225,204);
		public static Color AlunitePink => Color.FromArgb(253, 154,140);
		public static Color Amaranth => Color.FromArgb(229, 43, 85);
		public static Color AmaranthDeepPurple => Color.FromArgb(159, 43,104);
		public static Color AmaranthPink => Color.FromArgb(241, 156,187);
		public static Color AmaranthPurple => Color.FromArgb(171, 39, 79);
		public static Color Amazon => Color.FromArgb(59, 122, 87);
		/// <summary>
		/// Amber is (253,186,0), or hex #FDBA00. The blue channel is zero, so all of its hue comes
		/// from the strong red and the somewhat weaker green. ECESAEAmber is a separate, more
		/// orange entry at (255,130,0).
		/// </summary>
		public static Color Amber => Color.FromArgb(253, 186, 0);
		public static Color AmberBrown => Color.FromArgb(155, 81, 35);
		public static Color AmberYellow => Color.FromArgb(227, 201,107);
		public static Color AmelloidesBlue => Color.FromArgb(193, 208,241);
		public static Color AmericanGreen => Color.FromArgb(96, 134,108);
		public static Color Amethyst => Color.FromArgb(131, 67,145);
		public static Color AmparoBlue => Color.FromArgb(116, 158,217);
		public static Color AmparoPurple => Color.FromArgb(175, 112,189);
		public static Color AndoverGreen => Color.FromArgb(106, 110, 89);
		public static Color AndroidGreen => Color.FromArgb(164, 198, 57);
		public static Color AngustifoliaBlue => Color.FromArgb(137, 179,238);
		public static Color AnilineBlack => Color.FromArgb(82, 62, 61);
		public static Color AnilineLilac => Color.FromArgb(164, 171,198);
		/// <summary>
		/// The extra spaces before 8 are only alignment and do not change the value. The same holds
		/// for the irregular spacing throughout the list. When adding an entry, only the digits and
		/// their order matter.
		/// </summary>
		public static Color AnilineYellow => Color.FromArgb(205, 152,  8);
		public static Color AnthraceneGreen => Color.FromArgb(24, 104, 97);
		public static Color AnthracenePurple => Color.FromArgb(97, 69, 78);
		public static Color AnthraceneViolet => Color.FromArgb(91, 68,107);
		public static Color AntiflashWhite => Color.FromArgb(242, 243,244);
		/// <summary>
		/// AntimonyYellow and NaplesYellow share (246,188,80). If either is retuned, check whether
		/// the other should follow, because nothing links the two getters.
		/// </summary>
		public static Color AntimonyYellow => Color.FromArgb(246, 188, 80);
		public static Color AntiqueBronze => Color.FromArgb(102, 93, 30);
		public static Color AntiqueBrown => Color.FromArgb(145, 86, 34);
		public static Color AntiqueFuchsia => Color.FromArgb(145, 92,131);
		public static Color AntiqueGreen => Color.FromArgb(54, 88, 77);
		public static Color AntiqueRuby => Color.FromArgb(132, 27, 45);
		public static Color AntiqueWhite => Color.FromArgb(250, 235,215);
		public static Color AntwerpBlue => Color.FromArgb(3, 97,149);
		public static Color AphyllaViolet => Color.FromArgb(173, 174,234);
		public static Color AppleGreen => Color.FromArgb(141, 182, 0);
		public static Color Apricot => Color.FromArgb(251, 206,177);
		public static Color ApricotBuff => Color.FromArgb(255, 164,110);
		public static Color ApricotOrange => Color.FromArgb(240, 132, 81);
		public static Color ApricotYellow => Color.FromArgb(252, 211,138);
		public static Color Aqua => Color.FromArgb(156, 215,220);
		public static Color Aquamarine => Color.FromArgb(102, 170,188);
		/// <summary>
		/// AquamarinePigment (0,255,191) and Aquamarine (102,170,188) are unrelated values despite
		/// the shared stem. A name prefix says nothing about closeness in colour.
		/// </summary>
		public static Color AquamarinePigment => Color.FromArgb(0, 255,191);
		public static Color ArcticusPink => Color.FromArgb(227, 137,202);
		public static Color ArgusBrown => Color.FromArgb(122, 70, 44);
		public static Color ArgylePurple => Color.FromArgb(181, 133,157);
		public static Color ArmyBrown => Color.FromArgb(148, 103, 90);
		public static Color ArmyGreen => Color.FromArgb(75, 83, 32);
		public static Color ArsenoliteYellow => Color.FromArgb(253, 195, 56);
		public static Color ArtemisiaGreen => Color.FromArgb(100, 131,120);
		public static Color Artichoke => Color.FromArgb(143, 151,121);
		public static Color ArylideYellow => Color.FromArgb(233, 214,107);
		public static Color AshGrey => Color.FromArgb(178, 190,181);
		/// <summary>
		/// AshesofRose sorts after AshGrey because ordinal comparison puts the lower-case e (101)
		/// after the capital G (71). Its triple (192,128,129) is repeated under OldRose.
		/// </summary>
		public static Color AshesofRose => Color.FromArgb(192, 128,129);
		public static Color AsphodelGreen => Color.FromArgb(143, 162,111);
		public static Color AsterPurple => Color.FromArgb(129,  49, 89);
		public static Color AtlapetesGreen => Color.FromArgb(209, 209,131);
		public static Color AtrataViolet => Color.FromArgb(69,  55, 89);
		/// <summary>
		/// Aubergine and Eggplant both return (65,29,61).
		/// </summary>
		public static Color Aubergine => Color.FromArgb(65,  29, 61);
		public static Color Auburn => Color.FromArgb(140,  62, 43);
		public static Color Aureolin => Color.FromArgb(240, 230, 81);
		public static Color AuriculaPurple => Color.FromArgb(124,  58, 90);
		public static Color AutumnalePurple => Color.FromArgb(220, 174,224);
		public static Color AvellanaYellow => Color.FromArgb(236, 227,116);
		public static Color Avellaneous => Color.FromArgb(198, 160,139);
		public static Color Avocado => Color.FromArgb(86, 130,  3);
		public static Color Azure => Color.FromArgb(0, 127,255);
		public static Color AzuriteBlue => Color.FromArgb(66,  64,106);
		/// <summary>
		/// BRG sorts before BabyBlue because the capital R (82) has a lower code than the
		/// lower-case a (97). It returns (0,66,37), the same triple as BritishRacingGreen further
		/// down.
		/// </summary>
		public static Color BRG => Color.FromArgb(0, 66, 37);
		public static Color BabyBlue => Color.FromArgb(137, 207,240);
		public static Color BabyBlueEyes => Color.FromArgb(161, 202,241);
		public static Color BabyPink => Color.FromArgb(244, 194,194);
		public static Color BachelorsButtonBlue => Color.FromArgb(140, 158,233);
		/// <summary>
		/// Badious (149,69,53) is the same triple that Chestnut returns.
		/// </summary>
		public static Color Badious => Color.FromArgb(149,  69, 53);
		public static Color BakerMillerPink => Color.FromArgb(255, 145,175);
		public static Color BantryBayPink => Color.FromArgb(241, 101,152);
		public static Color BariumYellow => Color.FromArgb(233, 223,168);
		public static Color BarnRed => Color.FromArgb(124,  10,  2);
		public static Color BarytaYellow => Color.FromArgb(239, 221,163);
		public static Color BattleshipGrey => Color.FromArgb(132, 132,130);
		public static Color Bay => Color.FromArgb(101,  60, 48);
		/// <summary>
		/// Beach (194,178,128) is repeated as Sand. The two names are interchangeable as values.
		/// </summary>
		public static Color Beach => Color.FromArgb(194, 178,128);
		public static Color BeauBlue => Color.FromArgb(188, 212,230);
		public static Color Beaver => Color.FromArgb(102,  64, 43);
		public static Color BegoniaRose => Color.FromArgb(253, 110,113);
		public static Color Beige => Color.FromArgb(241, 231,200);
		public static Color BenzoBrown => Color.FromArgb(130, 109,101);
		public static Color BenzolGreen => Color.FromArgb(10, 153,167);
		/// <summary>
		/// BerlinBlue (11,17,105), hex #0B1169, is one of four names for this triple. ParisBlue,
		/// Parisian and PrussianBlue return the same colour.
		/// </summary>
		public static Color BerlinBlue => Color.FromArgb(11,  17,105);
		public static Color BerylBlue => Color.FromArgb(176, 213,220);
		public static Color BerylGreen => Color.FromArgb(81, 195,193);
		/// <summary>
		/// BianchiGreen (178,255,255) has full green and blue with red at 178. Celeste, Ciel and
		/// ItalianSkyBlue return the identical triple.
		/// </summary>
		public static Color BianchiGreen => Color.FromArgb(178, 255,255);
		public static Color BiceGreen => Color.FromArgb(118, 141, 99);
		public static Color BiscayGreen => Color.FromArgb(141, 150, 84);
		public static Color BishopsViolet => Color.FromArgb(160, 100,136);
		/// <summary>
		/// Bistre (67,45,30) is repeated as SootBrown.
		/// </summary>
		public static Color Bistre => Color.FromArgb(67,  45, 30);
		public static Color BistreBrown => Color.FromArgb(172, 140, 64);
		public static Color BitterLemon => Color.FromArgb(202, 224, 13);
		public static Color BittersweetOrange => Color.FromArgb(252, 134, 68);
		public static Color BittersweetPink => Color.FromArgb(254, 145,105);
		/// <summary>
		/// Black sets every channel to zero. Because alpha keeps its default, it is an opaque black
		/// rather than a transparent one. Its counterpart is White, which sets every channel to
		/// 255.
		/// </summary>
		public static Color Black => Color.FromArgb(0, 0, 0);
		public static Color BlackBean => Color.FromArgb(61, 12, 2);
		/// <summary>
		/// BlackCoffee (75,54,33) returns the same triple as CaféNoir.
		/// </summary>
		public static Color BlackCoffee => Color.FromArgb(75, 54, 33);
		public static Color BlackOlive => Color.FromArgb(59, 60, 54);
		public static Color BlancsBlue => Color.FromArgb(52, 112,165);
		public static Color BlancsViolet => Color.FromArgb(95,  75,124);
		/// <summary>
		/// BlazeOrange (255,121,0) is the first of six names for this triple. CaltransOrange,
		/// HunterOrange, OSHAOrange, SafetyOrange and VividOrange return the same colour.
		/// </summary>
		public static Color BlazeOrange => Color.FromArgb(255, 121, 0);
		public static Color BleudeFrance => Color.FromArgb(49, 140,231);
		public static Color BloodRed => Color.FromArgb(102, 0, 0);
		/// <summary>
		/// Blue here is (0,107,188), not the pure primary. Code that needs full-intensity blue
		/// (0,0,255) should read RGBBlue instead.
		/// </summary>
		public static Color Blue => Color.FromArgb(0, 107,188);
		public static Color Blush => Color.FromArgb(220, 90,135);
		/// <summary>
		/// Bole (112,40,21) is repeated as TerraRosa.
		/// </summary>
		public static Color Bole => Color.FromArgb(112, 40, 21);
		public static Color BondiBlue => Color.FromArgb(0, 149,182);
		public static Color Bone => Color.FromArgb(227, 217,197);
		public static Color BoneBrown => Color.FromArgb(90,  71, 65);
		public static Color Bordeaux => Color.FromArgb(109, 42, 56);
		public static Color BottleGreen => Color.FromArgb(31, 86, 68);
		public static Color BougainvilleaPink => Color.FromArgb(179,  59,152);
		public static Color BradleysBlue => Color.FromArgb(67, 107,199);
		public static Color BradleysViolet => Color.FromArgb(125,  85,151);
		public static Color BraunherzPurple => Color.FromArgb(199, 203,234);
		public static Color BrazilRed => Color.FromArgb(180,  55, 42);
		public static Color BremenBlue => Color.FromArgb(112, 194,205);
		public static Color BrickRed => Color.FromArgb(164,  70, 55);
		/// <summary>
		/// BritishRacingGreen duplicates BRG at (0,66,37). It sits here, not next to BRG, because
		/// ordinal order puts the all-capitals name ahead of every Ba… name.
		/// </summary>
		public static Color BritishRacingGreen => Color.FromArgb(0, 66, 37);
		public static Color Bronze => Color.FromArgb(205, 127, 50);
		public static Color Brown => Color.FromArgb(134,  70, 22);
		public static Color BrownOchre => Color.FromArgb(87,  48,  5);
		public static Color BrugmansiaYellow => Color.FromArgb(226, 225,155);
		public static Color BrunswickGreen => Color.FromArgb(27,  77, 38);
		public static Color BrunswickRed => Color.FromArgb(88,  45, 57);
		public static Color BrusselsBrown => Color.FromArgb(107,  72, 45);
		public static Color Bubbles => Color.FromArgb(231, 254,255);
		public static Color BuckthornBrown => Color.FromArgb(186, 127, 70);
		public static Color BudGreen => Color.FromArgb(163, 209,130);
		public static Color Buff => Color.FromArgb(224, 171,118);
		public static Color BuffPink => Color.FromArgb(240, 178,153);
		public static Color BuffYellow => Color.FromArgb(254, 206,126);
		public static Color BuffyBrown => Color.FromArgb(158, 122, 94);
		public static Color BuffyCitrine => Color.FromArgb(164, 131, 77);
		public static Color BuffyOlive => Color.FromArgb(139, 119, 85);
		public static Color BulbocodiumPurple => Color.FromArgb(214, 146,212);
		public static Color Burgundy => Color.FromArgb(144,  0, 32);
		public static Color BurnBlue => Color.FromArgb(183, 194,216);
		public static Color BurntLake => Color.FromArgb(91,  49, 48);
		public static Color BurntOrange => Color.FromArgb(210, 86,  0);
		public static Color BurntSienna => Color.FromArgb(233, 116, 81);
		public static Color BurntUmber => Color.FromArgb(138, 51, 36);
		public static Color Butterscotch => Color.FromArgb(226, 163, 76);
		public static Color Byzantine => Color.FromArgb(189,  51,164);
		public static Color ByzantineBlue => Color.FromArgb(52,  87,213);
		public static Color Byzantium => Color.FromArgb(112,  41, 99);
		/// <summary>
		/// CMYKBlue sorts before CacaoBrown because M (77) is lower than a (97). It returns
		/// (51,51,153), the same as PigmentBlue. CMYKRed on the next line is (237,28,36), shared
		/// with Red and PigmentRed.
		/// </summary>
		public static Color CMYKBlue => Color.FromArgb(51,  51,153);
		public static Color CMYKRed => Color.FromArgb(237,  28, 36);
		public static Color CacaoBrown => Color.FromArgb(178, 114, 92);
		public static Color Cadet => Color.FromArgb(83, 104,114);
		public static Color CadetBlue => Color.FromArgb(95, 158,160);
		public static Color CadetGrey => Color.FromArgb(145, 163,176);
		public static Color CadmiumOrange => Color.FromArgb(254, 132, 0);
		public static Color CadmiumYellow => Color.FromArgb(250, 162, 1);
		/// <summary>
		/// CaféNoir uses a non-ASCII identifier, so callers must type the accented é. The source
		/// file must be saved in an encoding that keeps it. It sorts before CaféauLait because N
		/// (78) is lower than a (97) after the shared prefix. Its value matches BlackCoffee.
		/// </summary>
		public static Color CaféNoir => Color.FromArgb(75, 54, 33);
		/// <summary>
		/// CaféauLait (166,123,91) has the same value as CoffeeandMilk and Latte.
		/// </summary>
		public static Color CaféauLait => Color.FromArgb(166, 123, 91);
		public static Color CalamineBlue => Color.FromArgb(118, 196,209);
		public static Color CallaGreen => Color.FromArgb(102,111,58);
		public static Color CallisteGreen => Color.FromArgb(168,172, 65);
		/// <summary>
		/// CaltransOrange is another (255,121,0) entry in the group listed at BlazeOrange.
		/// </summary>
		public static Color CaltransOrange => Color.FromArgb(255, 121, 0);
		public static Color CambridgeBlue => Color.FromArgb(163, 193,173);
		public static Color Camel => Color.FromArgb(174,155,130);
		public static Color CameoBrown => Color.FromArgb(142, 92, 77);
		public static Color CameoPink => Color.FromArgb(239,187,204);
		public static Color CampanulaBlue => Color.FromArgb(135,156,215);
		public static Color CanaryYellow => Color.FromArgb(254,236,  4);
		public static Color CandyAppleRed => Color.FromArgb(200,  0,  6);
		public static Color CandyPink => Color.FromArgb(231, 121,121);
		public static Color CapitoYellow => Color.FromArgb(213,219, 83);
		public static Color Capri => Color.FromArgb(0, 94,131);
		public static Color CapucineBuff => Color.FromArgb(254,194,151);
		public static Color CapucineOrange => Color.FromArgb(255,170, 87);
		public static Color CapucineYellow => Color.FromArgb(254,163, 56);
		public static Color Caramel => Color.FromArgb(219,140, 56);
		public static Color Cardinal => Color.FromArgb(196, 30, 58);
		/// <summary>
		/// Carmine (150,0,24) is one of five names for this triple. CochinealCarmine, CochinealRed,
		/// CrimsonLake and E120 return the same colour.
		/// </summary>
		public static Color Carmine => Color.FromArgb(150,  0, 24);
		public static Color CarnallitePink => Color.FromArgb(246,213,193);
		public static Color CarnationPink => Color.FromArgb(239,163,178);
		public static Color Carnelian => Color.FromArgb(211, 72, 29);
		public static Color CarobBrown => Color.FromArgb(122, 77, 66);
		public static Color CarrotOrange => Color.FromArgb(237,145, 33);
		public static Color CarrotRed => Color.FromArgb(252,122, 87);
		public static Color CartridgeBuff => Color.FromArgb(250,222,198);
		public static Color CastorGrey => Color.FromArgb(84, 96, 88);
		public static Color CedarGreen => Color.FromArgb(89,102, 62);
		public static Color Celadon => Color.FromArgb(172, 227,189);
		public static Color CelandineGreen => Color.FromArgb(133,164,143);
		/// <summary>
		/// Celeste is one of the (178,255,255) names listed at BianchiGreen.
		/// </summary>
		public static Color Celeste => Color.FromArgb(178, 255,255);
		public static Color CelestialBlue => Color.FromArgb(73, 151,208);
		public static Color CelestiteBlue => Color.FromArgb(197, 218,234);
		public static Color CendreBlue => Color.FromArgb(26, 172,191);
		public static Color CendreGreen => Color.FromArgb(69, 183,132);
		public static Color Cerise => Color.FromArgb(222, 49, 99);
		public static Color CernuumPink => Color.FromArgb(213,150,217);
		public static Color CerroGreen => Color.FromArgb(98,108, 58);
		public static Color Cerulean => Color.FromArgb(0, 123,164);
		public static Color CeruleanBlue => Color.FromArgb(42,  82,190);
		public static Color ChaeturaBlack => Color.FromArgb(72,  65, 59);
		public static Color ChaeturaDrab => Color.FromArgb(91,  77, 68);
		public static Color ChalcedonyYellow => Color.FromArgb(232,227,146);
		public static Color Chamoisee => Color.FromArgb(149, 108, 83);
		public static Color Champagne => Color.FromArgb(247,231,206);
		public static Color ChapmansBlue => Color.FromArgb(77, 123,169);
		public static Color Charcoal => Color.FromArgb(54, 69, 79);
		public static Color CharlestonGreen => Color.FromArgb(35, 43, 43);
		public static Color CharmPink => Color.FromArgb(230,143,172);
		/// <summary>
		/// Chartreuse and ChartreuseYellow on the next line, together with TraditionalChartreuse,
		/// all return (223,255,0): full green, strong red, no blue.
		/// </summary>
		public static Color Chartreuse => Color.FromArgb(223,255,  0);
		public static Color ChartreuseYellow => Color.FromArgb(223,255,  0);
		public static Color ChatenayPink => Color.FromArgb(246,190,187);
		public static Color CherryBlossomPink => Color.FromArgb(255, 183,197);
		public static Color ChessyliteBlue => Color.FromArgb(54, 127,158);
		/// <summary>
		/// Chestnut (149,69,53) equals Badious.
		/// </summary>
		public static Color Chestnut => Color.FromArgb(149,  69, 53);
		public static Color ChicoryBlue => Color.FromArgb(156, 164,211);
		public static Color ChiliRed => Color.FromArgb(226,  61, 40);
		public static Color ChinaBlue => Color.FromArgb(71, 143,177);
		public static Color ChinaPink => Color.FromArgb(222,111,161);
		public static Color ChinaRose => Color.FromArgb(168,  81,110);
		/// <summary>
		/// ChineseCarmine (215,0,64) is repeated as RichCarmine.
		/// </summary>
		public static Color ChineseCarmine => Color.FromArgb(215,  0, 64);
		public static Color ChineseViolet => Color.FromArgb(207, 119,188);
		/// <summary>
		/// ChineseYellow (250,218,94) has the same value as ImperialYellow and RoyalYellow.
		/// </summary>
		public static Color ChineseYellow => Color.FromArgb(250,218, 94);
		public static Color ChionodoxaBlue => Color.FromArgb(200, 216,236);
		public static Color Chocolate => Color.FromArgb(123, 63,  0);
		public static Color ChocolateCosmos => Color.FromArgb(87,  16, 27);
		public static Color ChromiumGreen => Color.FromArgb(127, 141, 84);
		public static Color ChrysoliteGreen => Color.FromArgb(202,195,122);
		public static Color ChrysophraseGreen => Color.FromArgb(125,193,134);
		public static Color Ciel => Color.FromArgb(178, 255,255);
		public static Color Cinereous => Color.FromArgb(152, 129,123);
		/// <summary>
		/// Cinnabar (227,66,52) is repeated as Vermilion.
		/// </summary>
		public static Color Cinnabar => Color.FromArgb(227,  66, 52);
		public static Color Cinnamon => Color.FromArgb(200, 139, 89);
		public static Color CinnamonBrown => Color.FromArgb(140,  98, 67);
		public static Color CinnamonBuff => Color.FromArgb(235,171,115);
		public static Color CinnamonDrab => Color.FromArgb(155,122,107);
		public static Color CinnamonRufous => Color.FromArgb(206,104, 67);
		public static Color Citrine => Color.FromArgb(228,208, 10);
		public static Color Citron => Color.FromArgb(221,208,106);
		public static Color CivetteGreen => Color.FromArgb(90,114, 78);
		public static Color Claret => Color.FromArgb(127,  23, 52);
		public static Color ClaretBrown => Color.FromArgb(102,  50, 39);
		public static Color ClayColour => Color.FromArgb(193, 143, 82);
		public static Color CloveBrown => Color.FromArgb(86,  72, 64);
		public static Color CobaltBlue => Color.FromArgb(19,  99,211);
		public static Color CobaltGreen => Color.FromArgb(103, 205, 166);
		/// <summary>
		/// Both Cochineal entries belong to the (150,0,24) group listed at Carmine.
		/// </summary>
		public static Color CochinealCarmine => Color.FromArgb(150,  0, 24);
		public static Color CochinealRed => Color.FromArgb(150,  0, 24);
		public static Color Coffee => Color.FromArgb(117, 75, 46);
		public static Color CoffeeandMilk => Color.FromArgb(166, 123, 91);
		public static Color ColonialBuff => Color.FromArgb(238,213,159);
		public static Color ColumbiaBlue => Color.FromArgb(135,167,189);
		public static Color CommelinaBlue => Color.FromArgb(106, 130,202);
		public static Color CongoPink => Color.FromArgb(248, 131,121);
		public static Color Copper => Color.FromArgb(184, 115, 51);
		public static Color CopperRed => Color.FromArgb(193,  69, 32);
		public static Color CopperRose => Color.FromArgb(153, 102,102);
		public static Color Coquelicot => Color.FromArgb(255,  56, 0);
		public static Color Coral => Color.FromArgb(255, 127, 80);
		public static Color CoralPink => Color.FromArgb(249, 110, 99);
		public static Color CoralRed => Color.FromArgb(239,  98, 72);
		public static Color CordonBleuBlue => Color.FromArgb(76, 177,217);
		public static Color Cordovan => Color.FromArgb(132,  70, 59);
		public static Color CorinthianPink => Color.FromArgb(238,159,156);
		public static Color CorinthianPurple => Color.FromArgb(122,  69, 76);
		public static Color CorinthianRed => Color.FromArgb(197, 99, 90);
		/// <summary>
		/// CornflowerBlue (100,149,237) is hex #6495ED. The dominant blue channel with moderate red
		/// and green gives a light, slightly desaturated blue.
		/// </summary>
		public static Color CornflowerBlue => Color.FromArgb(100, 149,237);
		public static Color Cornsilk => Color.FromArgb(255, 248,220);
		public static Color CorydalisGreen => Color.FromArgb(190, 198,175);
		public static Color CosmicLatte => Color.FromArgb(255, 248,231);
		public static Color CossackGreen => Color.FromArgb(60,  91, 65);
		public static Color CosseGreen => Color.FromArgb(154, 170, 67);
		public static Color CotingaPurple => Color.FromArgb(99,  51, 96);
		public static Color CourgeGreen => Color.FromArgb(152, 153, 89);
		public static Color CourtGrey => Color.FromArgb(174,178,171);
		public static Color CoyoteBrown => Color.FromArgb(129,  97, 62);
		public static Color Cream => Color.FromArgb(255, 253, 208);
		public static Color CressGreen => Color.FromArgb(107,121, 63);
		/// <summary>
		/// Crimson (139,26,50) is not the same as CrimsonGlory (190,0,50) below it. CrimsonGlory in
		/// turn equals TurkeyRed.
		/// </summary>
		public static Color Crimson => Color.FromArgb(139, 26, 50);
		public static Color CrimsonGlory => Color.FromArgb(190, 0, 50);
		public static Color CrimsonLake => Color.FromArgb(150,  0, 24);
		public static Color CrystalViolet => Color.FromArgb(127,  51,168);
		/// <summary>
		/// Cyan (0,183,235) is a printing-style cyan and matches PigmentCyan and ProcessCyan. The
		/// full-intensity additive cyan (0,255,255) is RGBCyan.
		/// </summary>
		public static Color Cyan => Color.FromArgb(0, 183,235);
		public static Color CyanineBlue => Color.FromArgb(53,  67,120);
		public static Color CyanotrichiteBlue => Color.FromArgb(135, 196,227);
		public static Color Cyclamen => Color.FromArgb(245, 111,161);
		public static Color DahliaCarmine => Color.FromArgb(127,  60, 83);
		public static Color DahliaPurple => Color.FromArgb(108,  44, 80);
		public static Color DanubeGreen => Color.FromArgb(66,  93, 72);
		public static Color DaphnePink => Color.FromArgb(195, 119,137);
		public static Color DaphneRed => Color.FromArgb(200,  95,118);
		public static Color DarkLava => Color.FromArgb(86,  68, 53);
		public static Color DarkRaspberry => Color.FromArgb(135,  38, 87);
		public static Color DarkSienna => Color.FromArgb(60,  20, 20);
		public static Color DauphinsViolet => Color.FromArgb(113,  84,144);
		/// <summary>
		/// DavysGrey sets all three channels to 85. Equal channels give a neutral grey, and 85 is
		/// one third of 255, so each channel sits at about 33 percent intensity.
		/// </summary>
		public static Color DavysGrey => Color.FromArgb(85, 85, 85);
		public static Color DawnGrey => Color.FromArgb(170, 176,172);
		public static Color DeepChampagne => Color.FromArgb(243, 229,171);
		public static Color DeepChrome => Color.FromArgb(255, 177, 66);
		/// <summary>
		/// DeepMauve (212,115,212) is repeated as FrenchMauve.
		/// </summary>
		public static Color DeepMauve => Color.FromArgb(212, 115, 212);
		public static Color DeepRuby => Color.FromArgb(132,  63, 91);
		public static Color DeepSkyBlue => Color.FromArgb(0, 191,255);
		public static Color DelftBlue => Color.FromArgb(31,  48, 94);
		public static Color Denim => Color.FromArgb(40, 102,178);
		public static Color Desert => Color.FromArgb(192, 139, 75);
		public static Color DesertSand => Color.FromArgb(231, 203,179);
		public static Color Desire => Color.FromArgb(234,  60, 83);
		public static Color DiaminAzoBlue => Color.FromArgb(66, 61, 90);
		public static Color DiamineBrown => Color.FromArgb(93, 58, 61);
		public static Color DiamineGreen => Color.FromArgb(47, 99, 88);
		/// <summary>
		/// The missing space before =&gt; has no effect on parsing. This getter behaves like all
		/// the others.
		/// </summary>
		public static Color DivaBlue=> Color.FromArgb(75, 107, 175);
		public static Color DodgerBlue => Color.FromArgb(30, 144,255);
		/// <summary>
		/// DogwoodRed and DogwoodRose both return (215,24,104).
		/// </summary>
		public static Color DogwoodRed => Color.FromArgb(215,  24,104);
		public static Color DogwoodRose => Color.FromArgb(215,  24,104);
		/// <summary>
		/// Drab (150,113,23) has the same value as ModeBeige and SandDune.
		/// </summary>
		public static Color Drab => Color.FromArgb(150, 113, 23);
		public static Color DragonsBloodRed => Color.FromArgb(203,  80, 69);
		public static Color DresdenBrown => Color.FromArgb(152, 108, 64);
		public static Color DuckBlue => Color.FromArgb(0, 119,145);
		public static Color DuckGreen => Color.FromArgb(40, 85, 86);
		public static Color DukeBlue => Color.FromArgb(0, 0,156);
		public static Color DumosusViolet => Color.FromArgb(216,188,234);
		public static Color DuskyBrown => Color.FromArgb(89, 69, 68);
		public static Color DuskyDrab => Color.FromArgb(92, 77, 75);
		public static Color DutchBlue => Color.FromArgb(143, 156,176);
		public static Color DutchWhite => Color.FromArgb(239, 223,187);
		/// <summary>
		/// E120 sorts first among the E names because the digit 1 (49) has a lower code than any
		/// letter. Its value (150,0,24) is in the Carmine group.
		/// </summary>
		public static Color E120 => Color.FromArgb(150,  0, 24);
		public static Color ECESAEAmber => Color.FromArgb(255, 130, 0);
		public static Color EarthYellow => Color.FromArgb(221, 166, 93);
		public static Color Ebony => Color.FromArgb(85, 93, 80);
		public static Color Ecru => Color.FromArgb(210, 194,142);
		public static Color EdelweissGreen => Color.FromArgb(224, 227,201);
		/// <summary>
		/// Eggplant (65,29,61) equals Aubergine.
		/// </summary>
		public static Color Eggplant => Color.FromArgb(65,  29, 61);
		public static Color Eggshell => Color.FromArgb(240, 234,214);
		/// <summary>
		/// EggshellBlue (150,222,209) is repeated as RobinEggBlue.
		/// </summary>
		public static Color EggshellBlue => Color.FromArgb(150, 222,209);
		public static Color EgyptianBlue => Color.FromArgb(71, 140,202);
		public static Color Eisengrau => Color.FromArgb(22,  22, 29);
		public static Color ElataGreen => Color.FromArgb(199, 208,161);
		/// <summary>
		/// ElectricBlue (44,117,255) equals FrenchElectricBlue. ElectricBlue_MP on the next line is
		/// a different colour, (3,80,150). The shorter name sorts first because it is a prefix of
		/// the longer one.
		/// </summary>
		public static Color ElectricBlue => Color.FromArgb(44, 117,255);
		public static Color ElectricBlue_MP => Color.FromArgb(3, 80,150);
		public static Color ElectricCrimson => Color.FromArgb(255, 0, 63);
		public static Color ElectricIndigo => Color.FromArgb(111, 0,255);
		public static Color ElectricPurple => Color.FromArgb(191, 0,255);
		public static Color ElectricViolet => Color.FromArgb(143, 0,255);
		public static Color ElmGreen => Color.FromArgb(92, 101, 63);
		public static Color Emerald => Color.FromArgb(80, 200,120);
		public static Color Eminence => Color.FromArgb(108, 48,130);
		public static Color EmpireGreen => Color.FromArgb(77, 94, 69);
		public static Color EmpireYellow => Color.FromArgb(231, 201, 85);
		public static Color EmuGreen => Color.FromArgb(63, 91, 70);
		public static Color EndiveBlue => Color.FromArgb(153, 155,172);
		public static Color EnglishGreen => Color.FromArgb(26,  77, 37);
		public static Color EnglishRed => Color.FromArgb(163,  72, 72);
		public static Color EnglishRuby => Color.FromArgb(132,  63, 91);
		public static Color EnglishViolet => Color.FromArgb(91,  52,100);
		public static Color EnstatiteGreen => Color.FromArgb(146, 129, 81);
		public static Color EosinePink => Color.FromArgb(253, 131,134);
		public static Color Erin => Color.FromArgb(0, 255, 64);
		public static Color ErythritePurple => Color.FromArgb(149,  47, 83);
		public static Color EtainBlue => Color.FromArgb(188, 206,200);
		public static Color EthylBlue => Color.FromArgb(193, 220,231);
		public static Color EthylGreen => Color.FromArgb(5, 121,123);
		public static Color EtoileViolet => Color.FromArgb(146,  49,153);
		public static Color EtonBlue => Color.FromArgb(150, 200,162);
		public static Color EtruscanRed => Color.FromArgb(198, 104, 92);
		public static Color EugeniaRed => Color.FromArgb(183, 78, 87);
		public static Color EupatoriumPurple => Color.FromArgb(211, 114,148);
		public static Color EustomaGreen => Color.FromArgb(105, 110, 75);
		public static Color FairyPink => Color.FromArgb(253, 150,185);
		public static Color Fallow => Color.FromArgb(202, 171,133);
		public static Color FaluRed => Color.FromArgb(128,  24, 24);
		public static Color Fandango => Color.FromArgb(181,  51,137);
		public static Color FascinatorBlue => Color.FromArgb(196, 214,238);
		/// <summary>
		/// FashionFuchsia (244,0,161) returns the same value as HollywoodCerise.
		/// </summary>
		public static Color FashionFuchsia => Color.FromArgb(244,  0,161);
		public static Color Fawn => Color.FromArgb(221, 177, 88);
		public static Color Feldgrau => Color.FromArgb(84, 100, 90);
		public static Color FernGreen => Color.FromArgb(79, 121, 66);
		public static Color Ferruginous => Color.FromArgb(204, 93, 64);
		public static Color FieldDrab => Color.FromArgb(108, 84, 30);
		public static Color FireBrick => Color.FromArgb(178, 34, 34);
		public static Color FireEngineRed => Color.FromArgb(206,  32, 41);
		public static Color Flame => Color.FromArgb(226, 88, 34);
		public static Color FlameScarlet => Color.FromArgb(249, 110, 52);
		public static Color Flax => Color.FromArgb(238,220,130);
		public static Color FlaxFlowerBlue => Color.FromArgb(129, 164,228);
		public static Color FleshColor => Color.FromArgb(254, 158,129);
		public static Color FleshOchre => Color.FromArgb(255, 155,107);
		public static Color FleshPink => Color.FromArgb(241, 188,183);
		public static Color FlexuosaBlue => Color.FromArgb(152, 183,236);
		public static Color Flirt => Color.FromArgb(162,  0, 109);
		public static Color FloralWhite => Color.FromArgb(255, 250,240);
		public static Color FluorapatitePink => Color.FromArgb(247, 201,188);
		public static Color FluorescentBlue => Color.FromArgb(90, 255,234);
		public static Color FluoriteGreen => Color.FromArgb(117, 177,128);
		public static Color FluoritePurple => Color.FromArgb(208, 181,229);
		public static Color FluoriteViolet => Color.FromArgb(77,  48, 82);
		public static Color Folly => Color.FromArgb(255, 0, 79);
		public static Color ForestGreen => Color.FromArgb(80, 107, 82);
		public static Color ForgetMeNotBlue => Color.FromArgb(121, 173,222);
		public static Color FredaPink => Color.FromArgb(227, 139,201);
		public static Color FrenchBeige => Color.FromArgb(200, 173,127);
		public static Color FrenchBistre => Color.FromArgb(133, 109, 77);
		public static Color FrenchBlue => Color.FromArgb(0, 114,187);
		/// <summary>
		/// FrenchElectricBlue duplicates ElectricBlue at (44,117,255).
		/// </summary>
		public static Color FrenchElectricBlue => Color.FromArgb(44, 117,255);
		public static Color FrenchFuchsia => Color.FromArgb(253,  63,146);
		public static Color FrenchGreen => Color.FromArgb(77, 141,112);
		public static Color FrenchGrey => Color.FromArgb(193, 185,190);
		public static Color FrenchLilac => Color.FromArgb(123,  85,131);
		public static Color FrenchLime => Color.FromArgb(158, 253, 56);
		public static Color FrenchMauve => Color.FromArgb(212, 115,212);
		public static Color FrenchPink => Color.FromArgb(253, 108,158);
		public static Color FrenchPuce => Color.FromArgb(78,  22,  9);
		public static Color FrenchRaspberry => Color.FromArgb(199,  44, 72);
		public static Color FrenchRose => Color.FromArgb(246,  74,138);
		public static Color FrenchSkyBlue => Color.FromArgb(119, 181,254);
		public static Color FrenchViolet => Color.FromArgb(136,  6,206);
		/// <summary>
		/// Fuchsia (253,63,146) is the same as FrenchFuchsia, which sorts earlier under the French
		/// prefix.
		/// </summary>
		public static Color Fuchsia => Color.FromArgb(253,  63,146);
		public static Color Fulvous => Color.FromArgb(221, 128,  0);
		public static Color Fuscous => Color.FromArgb(96,  78, 70);
		public static Color FuscousBlack => Color.FromArgb(86,  74, 70);
		/// <summary>
		/// Gainsboro sets every channel to 220, a light neutral grey at about 86 percent of full
		/// intensity (220/255 ≈ 0.863).
		/// </summary>
		public static Color Gainsboro => Color.FromArgb(220, 220,220);
		public static Color GaltoniaGreen => Color.FromArgb(222, 225,192);
		public static Color Gamboge => Color.FromArgb(239, 155, 15);
		public static Color GannetOrange => Color.FromArgb(252, 209,154);
		public static Color Garnet => Color.FromArgb(140,  0,  0);
		public static Color GarnetBrown => Color.FromArgb(110,  48, 46);
		public static Color GendarmeBlue => Color.FromArgb(55, 101,141);
		public static Color GenericViridian => Color.FromArgb(0, 127,102);
		public static Color GentianBlue => Color.FromArgb(92, 105,173);
		public static Color GeraniumPink => Color.FromArgb(253,143,142);
		public static Color GhostWhite => Color.FromArgb(248, 248,255);
		public static Color GlassGreen => Color.FromArgb(223, 216,167);
		public static Color Glaucous => Color.FromArgb(96, 130,182);
		public static Color GlaucumGreen => Color.FromArgb(222, 223,117);
		public static Color GmeliniteRed => Color.FromArgb(255, 131,101);
		public static Color GnaphaliumGreen => Color.FromArgb(152, 168,155);
		/// <summary>
		/// GoGreen sorts before GobelinBlue because the capital G (71) of the second word is lower
		/// than the lower-case b (98).
		/// </summary>
		public static Color GoGreen => Color.FromArgb(0, 171,103);
		public static Color GobelinBlue => Color.FromArgb(93, 126,133);
		public static Color Gold => Color.FromArgb(212, 175, 55);
		public static Color GoldenBrown => Color.FromArgb(153, 101,  21);
		public static Color GoldenPoppy => Color.FromArgb(252,  194,  0);
		public static Color GoldenYellow => Color.FromArgb(255,  223,  0);
		/// <summary>
		/// Goldenrod comes after GoldenYellow because the lower-case r (114) sorts after the
		/// capital Y (89).
		/// </summary>
		public static Color Goldenrod => Color.FromArgb(218, 165, 32);
		public static Color GouraBlue => Color.FromArgb(209, 226,245);
		public static Color Grape => Color.FromArgb(47,  33,64);
		public static Color GrapeGreen => Color.FromArgb(159, 160, 94);
		public static Color GrassGreen => Color.FromArgb(101, 113, 68);
		/// <summary>
		/// Green (21,172,42) is not the pure primary. RGBGreen (0,255,0) is. Green_CMYK on the next
		/// line but one is (22,161,64), close to Green but not equal, and the same as PigmentGreen.
		/// Green_CMYK follows GreenEarth because E (69) sorts before the underscore (95).
		/// </summary>
		public static Color Green => Color.FromArgb(21, 172, 42);
		public static Color GreenEarth => Color.FromArgb(218, 221, 152);
		public static Color Green_CMYK => Color.FromArgb(22, 161, 64);
		public static Color Grenadine => Color.FromArgb(252, 136,93);
		public static Color GrenadinePink => Color.FromArgb(253, 152,119);
		public static Color GrenadineRed => Color.FromArgb(250,  94,33);
		/// <summary>
		/// Grey sets each channel to 128, which is 128/255 ≈ 0.502, just over half intensity. Gris
		/// on the next line is a lighter grey at 152 and equals SpanishGrey.
		/// </summary>
		public static Color Grey => Color.FromArgb(128, 128, 128);
		public static Color Gris => Color.FromArgb(152, 152, 152);
		public static Color GrossularGreen => Color.FromArgb(205, 202, 114);
		public static Color GuineaGreen => Color.FromArgb(0, 122, 107);
		public static Color GullGrey => Color.FromArgb(182, 185, 189);
		public static Color Gunmetal => Color.FromArgb(110, 110,107);
		public static Color HaematiteRed => Color.FromArgb(100,  65, 66);
		public static Color HaematoxylinViolet => Color.FromArgb(120,  76, 137);
		public static Color HairBrown => Color.FromArgb(116,  100, 88);
		public static Color HalotrichiteGreen => Color.FromArgb(213, 223,177);
		/// <summary>
		/// HansaYellow (233,214,107) is one of three names for this triple, along with
		/// ArylideYellow and MonoazoYellow.
		/// </summary>
		public static Color HansaYellow => Color.FromArgb(233, 214,107);
		public static Color HarknessOrange => Color.FromArgb(251, 207,164);
		public static Color Harlequin => Color.FromArgb(63, 255,  0);
		public static Color HarvestGold => Color.FromArgb(230, 168, 23);
		public static Color HathiGrey => Color.FromArgb(149, 159,149);
		public static Color HaysBlue => Color.FromArgb(62,  76,153);
		public static Color HaysBrown => Color.FromArgb(121,  84, 76);
		public static Color HaysGreen => Color.FromArgb(81, 113, 79);
		public static Color HaysLilac => Color.FromArgb(181, 149,179);
		public static Color HaysMaroon => Color.FromArgb(91,  56, 60);
		public static Color HaysRusset => Color.FromArgb(151,  73, 63);
		public static Color Hazel => Color.FromArgb(169,  90, 59);
		public static Color Heliotrope => Color.FromArgb(223, 115,255);
		public static Color HeliotropeGrey => Color.FromArgb(165, 150, 159);
		public static Color HeliotropeSlate => Color.FromArgb(95,  80, 91);
		public static Color HelleboreGreen => Color.FromArgb(93, 101, 64);
		public static Color HelleboreRed => Color.FromArgb(229, 114,130);
		public static Color HelvetiaBlue => Color.FromArgb(52,  76, 155);
		public static Color HemimorphiteBlue => Color.FromArgb(193, 229,224);
		public static Color HepaticaBlue => Color.FromArgb(137, 157, 223);
		public static Color HerbstBrokatOrange => Color.FromArgb(255, 173, 127);
		public static Color HermonisYellow => Color.FromArgb(221, 215,145);
		public static Color HermosaPink => Color.FromArgb(254, 191, 198);
		public static Color HessianBrown => Color.FromArgb(108, 58, 56);
		public static Color HiddeniteGreen => Color.FromArgb(232, 228,173);
		public static Color HirundinariaGreen => Color.FromArgb(220, 217,157);
		/// <summary>
		/// HollywoodCerise duplicates FashionFuchsia at (244,0,161).
		/// </summary>
		public static Color HollywoodCerise => Color.FromArgb(244,  0, 161);
		public static Color HoneyYellow => Color.FromArgb(223, 165, 84);
		/// <summary>
		/// Honeydew comes after HoneyYellow because the capital Y (89) sorts before the lower-case
		/// d (100).
		/// </summary>
		public static Color Honeydew => Color.FromArgb(240, 255,240);
		public static Color HookersGreen => Color.FromArgb(73, 121,107);
		public static Color HoopoeYellow => Color.FromArgb(249, 197,147);
		public static Color HorneroBrown => Color.FromArgb(245, 197,143);
		public static Color HortenseBlue => Color.FromArgb(35,  77,119);
		public static Color HortenseViolet => Color.FromArgb(162, 103,186);
		public static Color HostaGold => Color.FromArgb(225, 221,120);
		public static Color HotPink => Color.FromArgb(255, 105,180);
		public static Color HumanLiver => Color.FromArgb(119,  50, 34);
		public static Color HumilisViolet => Color.FromArgb(217, 148,218);
		public static Color HunterGreen => Color.FromArgb(53,  94, 59);
		public static Color HunterOrange => Color.FromArgb(255, 121, 0);
		public static Color HyacinthBlue => Color.FromArgb(76,  67,123);
		public static Color HyacinthViolet => Color.FromArgb(116,  41,129);
		public static Color HydrangeaPink => Color.FromArgb(235, 196,191);
		public static Color HydrangeaRed => Color.FromArgb(154,  88, 85);
		public static Color HyssopViolet => Color.FromArgb(136, 110,152);
		/// <summary>
		/// IKB sorts before IceBlue because K (75) is lower than c (99).
		/// </summary>
		public static Color IKB => Color.FromArgb(35,  29,197);
		public static Color IceBlue => Color.FromArgb(153, 255,255);
		public static Color IcyBlue => Color.FromArgb(240, 248,255);
		/// <summary>
		/// ImperialDye (102,2,60) is one of six names for this triple. ImperialPurple,
		/// PhoenicianPurple, RoyalPurple, TyrianPurple and TyrianRed return the same colour.
		/// </summary>
		public static Color ImperialDye => Color.FromArgb(102,  2, 60);
		public static Color ImperialPurple => Color.FromArgb(102,  2, 60);
		public static Color ImperialRed => Color.FromArgb(237,  41, 57);
		public static Color ImperialYellow => Color.FromArgb(250,218, 94);
		public static Color Independence => Color.FromArgb(76,  81,109);
		public static Color IndiaGreen => Color.FromArgb(10, 137,  1);
		/// <summary>
		/// IndiaSaffron (255,153,52) is repeated as Kesari.
		/// </summary>
		public static Color IndiaSaffron => Color.FromArgb(255, 153, 52);
		public static Color IndianLake => Color.FromArgb(154,  65, 94);
		public static Color IndianPurple => Color.FromArgb(94,  56, 60);
		public static Color IndianRed => Color.FromArgb(118,  40, 23);
		public static Color Indigo => Color.FromArgb(33,  57, 95);
		public static Color IndigoDye => Color.FromArgb(9,  31,146);
		public static Color IndulgenceBlue => Color.FromArgb(85,  79,175);
		public static Color IndulinBlue => Color.FromArgb(57,  57,102);
		public static Color InternationalKleinBlue => Color.FromArgb(34,  29,194);
		public static Color InternationalOrange => Color.FromArgb(255,  80, 0);
		public static Color InvisibleGreen => Color.FromArgb(51,  91, 91);
		public static Color IoliteBlue => Color.FromArgb(85,  66,174);
		public static Color IoraYellow => Color.FromArgb(211, 211, 86);
		public static Color IronGrey => Color.FromArgb(75, 75, 66);
		public static Color Irresistible => Color.FromArgb(179,  68,108);
		public static Color Isabelline => Color.FromArgb(244, 240,236);
		public static Color IslamicGreen => Color.FromArgb(0, 106,83);
		public static Color ItalianBlue => Color.FromArgb(1, 163, 200);
		/// <summary>
		/// ItalianBurntSienna (98,48,52) equals TerradiSienaBruciata.
		/// </summary>
		public static Color ItalianBurntSienna => Color.FromArgb(98,  48, 52);
		/// <summary>
		/// ItalianSkyBlue is another (178,255,255) name from the group at BianchiGreen.
		/// </summary>
		public static Color ItalianSkyBlue => Color.FromArgb(178, 255,255);
		public static Color Ivory => Color.FromArgb(255, 255,240);
		public static Color IvyGreen => Color.FromArgb(86, 91, 64);
		public static Color JackFrostGreen => Color.FromArgb(196, 208,161);
		public static Color Jade => Color.FromArgb(86, 175, 86);
		public static Color JapanRose => Color.FromArgb(225, 142,115);
		public static Color JapaneseCarmine => Color.FromArgb(157,  41, 51);
		public static Color JapaneseViolet => Color.FromArgb(91,  50, 86);
		public static Color Jasmine => Color.FromArgb(249, 223, 47);
		public static Color JasperGreen => Color.FromArgb(69, 124,116);
		public static Color JasperPink => Color.FromArgb(250, 145,147);
		public static Color JasperRed => Color.FromArgb(224,  72, 69);
		public static Color JavelGreen => Color.FromArgb(170, 170, 53);
		public static Color JayBackBlue => Color.FromArgb(163, 183,235);
		public static Color JayBlue => Color.FromArgb(71, 120,160);
		public static Color Jet => Color.FromArgb(52,  52, 52);
		public static Color Jonquil => Color.FromArgb(250, 202, 22);
		public static Color JordyBlue => Color.FromArgb(138, 185,241);
		public static Color JouvenceBlue => Color.FromArgb(3, 108,120);
		public static Color JuneBud => Color.FromArgb(189, 218, 87);
		public static Color JungleGreen => Color.FromArgb(0, 75, 73);
		public static Color KaiserBrown => Color.FromArgb(161, 79, 62);
		public static Color KellyGreen => Color.FromArgb(68,148,74);
		public static Color Keppel => Color.FromArgb(58, 176,158);
		/// <summary>
		/// Kesari duplicates IndiaSaffron.
		/// </summary>
		public static Color Kesari => Color.FromArgb(255,153, 52);
		public static Color Khaki => Color.FromArgb(195, 176,145);
		public static Color KildareGreen => Color.FromArgb(181, 186,136);
		public static Color KillarneyGreen => Color.FromArgb(80, 155,115);
		public static Color KingsBlue => Color.FromArgb(94, 164,205);
		public static Color KnautiaViolet => Color.FromArgb(175, 174,237);
		/// <summary>
		/// Kobi comes before Kobicha because a string sorts ahead of any longer string that starts
		/// with it.
		/// </summary>
		public static Color Kobi => Color.FromArgb(231,159, 196);
		public static Color Kobicha => Color.FromArgb(107, 68, 35);
		public static Color KronbergsGreen => Color.FromArgb(127, 122, 83);
		public static Color LaFrancePink => Color.FromArgb(254, 192,195);
		public static Color LactifloraPurple => Color.FromArgb(169, 183,236);
		public static Color LaeliaPink => Color.FromArgb(199, 145,159);
		public static Color LagurusGreen => Color.FromArgb(227, 229,188);
		public static Color LanguidLavender => Color.FromArgb(214, 202,221);
		public static Color LapisLazuli => Color.FromArgb(38,  97,156);
		public static Color LarodaPlum => Color.FromArgb(88, 45, 65);
		/// <summary>
		/// Latte is in the (166,123,91) group with CaféauLait and CoffeeandMilk.
		/// </summary>
		public static Color Latte => Color.FromArgb(166, 123, 91);
		public static Color LaurelGreen => Color.FromArgb(169, 186,157);
		public static Color Lava => Color.FromArgb(207, 16, 32);
		public static Color Lavender => Color.FromArgb(181, 126, 220);
		/// <summary>
		/// LavenderBlue (204,204,255) returns the same value as Periwinkle.
		/// </summary>
		public static Color LavenderBlue => Color.FromArgb(204, 204,255);
		public static Color LavenderBlush => Color.FromArgb(255, 240,245);
		public static Color LavenderMist => Color.FromArgb(230, 230,250);
		public static Color LawnGreen => Color.FromArgb(124,252,  0);
		public static Color LeafGreen => Color.FromArgb(83, 102, 74);
		public static Color LeitchsBlue => Color.FromArgb(1, 106,175);
		public static Color Lemon => Color.FromArgb(253, 217,  6);
		public static Color LemonChiffon => Color.FromArgb(255, 250,205);
		public static Color LemonChrome => Color.FromArgb(234, 197, 49);
		public static Color LettuceGreen => Color.FromArgb(126, 136, 66);
		public static Color LeucophaniteGreen => Color.FromArgb(227, 227,165);
		public static Color Liberty => Color.FromArgb(84, 90,167);
		public static Color LichenGreen => Color.FromArgb(197, 213,207);
		public static Color Lilac => Color.FromArgb(182, 149,192);
		public static Color LilacGrey => Color.FromArgb(203, 194,198);
		public static Color LilyBlack => Color.FromArgb(79, 38, 57);
		public static Color LilyGreen => Color.FromArgb(87, 112,108);
		/// <summary>
		/// Lime (191,255,0) is full green with red at about 75 percent and no blue.
		/// </summary>
		public static Color Lime => Color.FromArgb(191, 255,  0);
		public static Color LincolnGreen => Color.FromArgb(99, 103, 73);
		public static Color Linen => Color.FromArgb(250, 240,230);
		public static Color Lion => Color.FromArgb(202, 155, 99);
		public static Color Liquorice => Color.FromArgb(22,  20, 15);
		public static Color LiseranPurple => Color.FromArgb(177,  59,124);
		public static Color LithoPurple => Color.FromArgb(122,  83,134);
		public static Color Liver => Color.FromArgb(107,  66, 53);
		public static Color LiverChestnut => Color.FromArgb(103,  67, 58);
		public static Color LividBrown => Color.FromArgb(153, 107,107);
		public static Color LividPink => Color.FromArgb(231, 198,200);
		public static Color LividPurple => Color.FromArgb(135,  91,120);
		public static Color LividViolet => Color.FromArgb(124,  88,117);
		public static Color LobeliaViolet => Color.FromArgb(155, 138,164);
		public static Color LumiereBlue => Color.FromArgb(153, 201,200);
		public static Color LumiereGreen => Color.FromArgb(197, 210,135);
		public static Color Lust => Color.FromArgb(230,  32, 32);
		public static Color LyonsBlue => Color.FromArgb(56,  78,193);
		public static Color Madder => Color.FromArgb(165,  0, 33);
		public static Color MadderBlue => Color.FromArgb(111, 111,139);
		public static Color MadderBrown => Color.FromArgb(114,  60, 59);
		public static Color MadderViolet => Color.FromArgb(103,  67,110);
		/// <summary>
		/// Magenta (202,31,123) is the same as MagentaDye, OriginalMagenta and RichMagenta. A
		/// separate magenta triple (255,0,144) belongs to PigmentMagenta, PrintersMagenta and
		/// ProcessMagenta. The full-intensity additive magenta (255,0,255) is RGBMagenta. Choose by
		/// value, not by name.
		/// </summary>
		public static Color Magenta => Color.FromArgb(202,  31,123);
		public static Color MagentaDye => Color.FromArgb(202,  31,123);
		public static Color MagnesitePink => Color.FromArgb(245, 211,191);
		public static Color Magnolia => Color.FromArgb(244, 233,216);
		public static Color Mahogany => Color.FromArgb(192,  64,  0);
		public static Color Maize => Color.FromArgb(251, 236, 93);
		public static Color MaizeYellow => Color.FromArgb(245, 219,165);
		public static Color Malachite => Color.FromArgb(11, 218, 81);
		/// <summary>
		/// Mallow (224,176,255) is repeated as Mauve.
		/// </summary>
		public static Color Mallow => Color.FromArgb(224, 176,255);
		public static Color MallowPink => Color.FromArgb(233, 169,218);
		public static Color MallowPurple => Color.FromArgb(212,  96,166);
		public static Color ManganeseViolet => Color.FromArgb(141,  86,148);
		public static Color Mango => Color.FromArgb(255, 201, 28);
		public static Color Mantis => Color.FromArgb(116, 195,101);
		public static Color MardiGras => Color.FromArgb(136,  0,133);
		public static Color Marengo => Color.FromArgb(76,  88,102);
		public static Color MargueriteYellow => Color.FromArgb(236, 221,200);
		public static Color MarianBlue => Color.FromArgb(225, 235,238);
		public static Color Marigold => Color.FromArgb(234, 162, 33);
		public static Color MarineBlue => Color.FromArgb(11,  86,121);
		public static Color Maroon => Color.FromArgb(86,  7, 12);
		public static Color MarsBrown => Color.FromArgb(117,  79, 65);
		public static Color MarsOrange => Color.FromArgb(214,  80, 34);
		public static Color MarsViolet => Color.FromArgb(103,  69, 76);
		public static Color MarsYellow => Color.FromArgb(205, 113, 5);
		public static Color MartiusYellow => Color.FromArgb(242, 233,168);
		public static Color MassicotYellow => Color.FromArgb(236, 221,178);
		public static Color MathewsBlue => Color.FromArgb(58, 148,186);
		public static Color MathewsPurple => Color.FromArgb(170,  91,158);
		public static Color Mauve => Color.FromArgb(224, 176,255);
		public static Color MauveTaupe => Color.FromArgb(140,  86,107);
		public static Color Mauvette => Color.FromArgb(242, 204,228);
		public static Color MayGreen => Color.FromArgb(76, 145, 65);
		public static Color MayaBlue => Color.FromArgb(115, 194,251);
		public static Color MazarineBlue => Color.FromArgb(132, 182,225);
		public static Color MeadowGreen => Color.FromArgb(55, 109, 86);
		public static Color MedalBronze => Color.FromArgb(120,  84, 47);
		public static Color MediciBlue => Color.FromArgb(111, 141,146);
		/// <summary>
		/// MediumLavenderPink (207,113,175) equals SkyMagenta.
		/// </summary>
		public static Color MediumLavenderPink => Color.FromArgb(207, 113,175);
		public static Color MediumPersianBlue => Color.FromArgb(0, 103,165);
		public static Color MellowApricot => Color.FromArgb(248, 184,120);
		public static Color MellowYellow => Color.FromArgb(248, 222,126);
		public static Color Melon => Color.FromArgb(250,  97,107);
		public static Color MetallicGold => Color.FromArgb(228, 192, 76);
		public static Color MethylBlue => Color.FromArgb(39, 123,201);
		public static Color MexicanPink => Color.FromArgb(228,  0,124);
		public static Color MicroclineGreen => Color.FromArgb(205, 236,227);
		public static Color MidnightBlue => Color.FromArgb(25,  25,112);
		public static Color MidnightGreen => Color.FromArgb(0, 76, 84);
		public static Color MignonetteGreen => Color.FromArgb(175, 159, 98);
		public static Color MikadoBrown => Color.FromArgb(163, 106, 77);
		public static Color MikadoOrange => Color.FromArgb(253, 143, 43);
		public static Color MikadoYellow => Color.FromArgb(255, 206, 12);
		public static Color MilariteYellow => Color.FromArgb(231, 226,135);
		public static Color MilitarisGreen => Color.FromArgb(158, 191,145);
		public static Color MimiPink => Color.FromArgb(255, 218,233);
		public static Color Mindaro => Color.FromArgb(227, 249,136);
		public static Color MineralGreen => Color.FromArgb(159, 188, 85);
		public static Color MineralGrey => Color.FromArgb(173, 176,167);
		public static Color MineralRed => Color.FromArgb(130,  77, 79);
		public static Color Ming => Color.FromArgb(54, 116,125);
		public static Color MinorBlue => Color.FromArgb(136, 150,221);
		/// <summary>
		/// Mint (106,171,142) is repeated as MintLeaf.
		/// </summary>
		public static Color Mint => Color.FromArgb(106, 171,142);
		public static Color MintCream => Color.FromArgb(245, 255,250);
		public static Color MintGreen => Color.FromArgb(152, 251,152);
		public static Color MintLeaf => Color.FromArgb(106, 171,142);
		public static Color MistyRose => Color.FromArgb(255, 228,225);
		public static Color ModeBeige => Color.FromArgb(150, 113, 23);
		public static Color MonoazoYellow => Color.FromArgb(233, 214,107);
		public static Color MontpellierGreen => Color.FromArgb(90, 153,140);
		public static Color MorganitePink => Color.FromArgb(243, 187,220);
		public static Color MorningBlue => Color.FromArgb(141, 163,153);
		public static Color MoroccoRed => Color.FromArgb(145,  56, 42);
		public static Color MossGreen => Color.FromArgb(121, 134, 82);
		public static Color MotmotBlue => Color.FromArgb(3, 152,166);
		public static Color MotmotGreen => Color.FromArgb(73, 173,125);
		public static Color MoukaitePink => Color.FromArgb(247, 211,197);
		/// <summary>
		/// MountbattenPink (153,122,141) equals PlymouthPink.
		/// </summary>
		public static Color MountbattenPink => Color.FromArgb(153, 122,141);
		public static Color MouseGrey => Color.FromArgb(129, 119,109);
		public static Color Mulberry => Color.FromArgb(96,  47,107);
		public static Color MummyBrown => Color.FromArgb(114,  84, 66);
		public static Color MunsellBlue => Color.FromArgb(0, 147,175);
		public static Color MunsellGreen => Color.FromArgb(0, 168,119);
		public static Color MunsellPurple => Color.FromArgb(159,  0,197);
		public static Color MunsellRed => Color.FromArgb(242,  0, 60);
		public static Color MunsellYellow => Color.FromArgb(239, 204, 0);
		public static Color Mustard => Color.FromArgb(255, 219, 88);
		public static Color MyosotisBlue => Color.FromArgb(151, 202,233);
		public static Color MyrtleGreen => Color.FromArgb(51, 143,103);
		public static Color MythoGreen => Color.FromArgb(159, 175,138);
		public static Color NaphthaleneViolet => Color.FromArgb(112,  73, 94);
		public static Color NaphthaleneYellow => Color.FromArgb(236, 225,184);
		public static Color NaplesYellow => Color.FromArgb(246, 188, 80);
		public static Color NatalBrown => Color.FromArgb(109,  76, 64);
		public static Color NavajoWhite => Color.FromArgb(255, 222,173);
		/// <summary>
		/// NavyBlue (0,0,128) uses blue alone at 128/255, about half intensity. It is darker than
		/// DukeBlue (0,0,156).
		/// </summary>
		public static Color NavyBlue => Color.FromArgb(0, 0,128);
		public static Color NeonGreen => Color.FromArgb(57, 255, 20);
		public static Color NepalRed => Color.FromArgb(173,  49, 49);
		public static Color NeropalinBlue => Color.FromArgb(113, 162,203);
		public static Color NeutralRed => Color.FromArgb(126,  65, 73);
		public static Color NeuviderGreen => Color.FromArgb(180, 209,162);
		public static Color NevaGreen => Color.FromArgb(163, 203, 88);
		public static Color NewYorkPink => Color.FromArgb(215, 131,127);
		public static Color NiagaraGreen => Color.FromArgb(151, 184,170);
		public static Color Nickel => Color.FromArgb(177, 177,172);
		public static Color NickelGreen => Color.FromArgb(79, 106, 88);
		public static Color NightAnilineBlue => Color.FromArgb(59,  56, 87);
		public static Color NightGreen => Color.FromArgb(183, 211, 90);
		public static Color NigrosinBlue => Color.FromArgb(65,  71, 99);
		public static Color NigrosinViolet => Color.FromArgb(104,  67,108);
		public static Color NileBlue => Color.FromArgb(146, 206,207);
		/// <summary>
		/// NonphotoBlue and NonreproBlue both return (164,221,237).
		/// </summary>
		public static Color NonphotoBlue => Color.FromArgb(164, 221,237);
		public static Color NonreproBlue => Color.FromArgb(164, 221,237);
		public static Color NordicBlue => Color.FromArgb(0, 135,189);
		public static Color NordicGreen => Color.FromArgb(0, 159,107);
		public static Color NordicRed => Color.FromArgb(185,  3, 37);
		public static Color NordicYellow => Color.FromArgb(255, 211, 0);
		public static Color NuthatchBlue => Color.FromArgb(162, 184,239);
		public static Color Nyanza => Color.FromArgb(233, 255,219);
		/// <summary>
		/// OSHAOrange sorts before OchraceousBuff because S (83) is lower than c (99). It belongs
		/// to the (255,121,0) group listed at BlazeOrange.
		/// </summary>
		public static Color OSHAOrange => Color.FromArgb(255, 121, 0);
		public static Color OchraceousBuff => Color.FromArgb(248, 176, 98);
		public static Color OchraceousOrange => Color.FromArgb(233, 146, 64);
		public static Color OchraceousSalmon => Color.FromArgb(245, 165,115);
		public static Color OchraceousTawny => Color.FromArgb(199, 130, 68);
		public static Color Ochre => Color.FromArgb(236, 163, 62);
		public static Color OctophyllaGreen => Color.FromArgb(200, 208,156);
		public static Color OdessaPurple => Color.FromArgb(84,  44, 70);
		/// <summary>
		/// OfficeGreen (0,128,0) is repeated as SlytherinGreen.
		/// </summary>
		public static Color OfficeGreen => Color.FromArgb(0, 128, 0);
		public static Color OilGreen => Color.FromArgb(128, 128, 59);
		public static Color OilYellow => Color.FromArgb(166, 158, 52);
		public static Color OldBurgundy => Color.FromArgb(62,  29, 30);
		public static Color OldGold => Color.FromArgb(207, 181, 59);
		public static Color OldHeliotrope => Color.FromArgb(86,  60, 92);
		public static Color OldLace => Color.FromArgb(253, 245,230);
		public static Color OldLavender => Color.FromArgb(121, 104,120);
		public static Color OldMauve => Color.FromArgb(80,  64, 77);
		/// <summary>
		/// OldRose (192,128,129) equals AshesofRose.
		/// </summary>
		public static Color OldRose => Color.FromArgb(192, 128,129);
		public static Color OldSilver => Color.FromArgb(124, 124,121);
		public static Color OlivaceousBlack => Color.FromArgb(73,  69, 60);
		public static Color Olive => Color.FromArgb(134, 126,  54);
		public static Color OliveBuff => Color.FromArgb(216, 194,168);
		public static Color OliveDrab => Color.FromArgb(87,  91, 66);
		public static Color OliveGrey => Color.FromArgb(150, 155,142);
		public static Color OliveLake => Color.FromArgb(180, 150, 75);
		public static Color OliveOcher => Color.FromArgb(215, 174, 77);
		public static Color OliveYellow => Color.FromArgb(191, 175, 80);
		public static Color Olivine => Color.FromArgb(154, 185,115);
		public static Color OlympicBlue => Color.FromArgb(70, 152,211);
		public static Color OnionSkinPink => Color.FromArgb(226, 149,121);
		public static Color OnopordiumPurple => Color.FromArgb(222, 180,227);
		public static Color OntarioViolet => Color.FromArgb(136, 150,199);
		public static Color Onyx => Color.FromArgb(50,  52, 50);
		public static Color OpalineGreen => Color.FromArgb(215, 227,202);
		public static Color OperaMauve => Color.FromArgb(183, 132,167);
		/// <summary>
		/// Orange is (255,127,0), hex #FF7F00: full red with green at about half. Orangepeel
		/// appears after OrangeTawny because the lower-case p (112) sorts after the capital T (84).
		/// </summary>
		public static Color Orange => Color.FromArgb(255, 127,  0);
		public static Color OrangeBuff => Color.FromArgb(255, 190,104);
		public static Color OrangeChrome => Color.FromArgb(255, 117, 17);
		public static Color OrangeCitrine => Color.FromArgb(154, 110, 39);
		public static Color OrangeRufous => Color.FromArgb(207, 93, 23);
		public static Color OrangeTawny => Color.FromArgb(203, 109, 81);
		public static Color Orangepeel => Color.FromArgb(255, 160, 0);
		public static Color Orchid => Color.FromArgb(218, 112,214);
		public static Color OrientBlue => Color.FromArgb(85, 135,163);
		public static Color OrientPink => Color.FromArgb(255, 194,174);
		public static Color OrientalGreen => Color.FromArgb(95, 168,114);
		public static Color OriginalMagenta => Color.FromArgb(202,  31,123);
		public static Color OuralGreen => Color.FromArgb(217, 224,205);
		public static Color Oxblood => Color.FromArgb(106,  15, 22);
		public static Color OxfordBlue => Color.FromArgb(0, 33, 71);
		public static Color OxideBlue => Color.FromArgb(4, 130,195);
		/// <summary>
		/// PRUBlue is the first P name because R (82) sorts before any lower-case letter. It
		/// duplicates AirSuperiorityBlue at (114,160,193).
		/// </summary>
		public static Color PRUBlue => Color.FromArgb(114, 160,193);
		public static Color PakistanGreen => Color.FromArgb(0, 99, 0);
		public static Color PalatinatePurple => Color.FromArgb(124,  50,125);
		public static Color PallidMethylBlue => Color.FromArgb(205, 218,230);
		public static Color Pansy => Color.FromArgb(56,  23, 77);
		public static Color PansyPurple => Color.FromArgb(120,  24, 74);
		public static Color PansyViolet => Color.FromArgb(108,  56,107);
		/// <summary>
		/// PaoloVeroneseGreen (0,155,125) has the same value as TransparentOxideofChromium.
		/// </summary>
		public static Color PaoloVeroneseGreen => Color.FromArgb(0, 155,125);
		public static Color PapayaWhip => Color.FromArgb(255, 239,213);
		public static Color Parchment => Color.FromArgb(241, 233,210);
		public static Color Paris => Color.FromArgb(22,  92,148);
		public static Color ParisBlue => Color.FromArgb(11,  17,105);
		public static Color ParisGreen => Color.FromArgb(147, 197,146);
		public static Color Parisian => Color.FromArgb(11,  17,105);
		public static Color ParrotGreen => Color.FromArgb(114, 115, 65);
		public static Color ParrotletGreen => Color.FromArgb(208, 206,142);
		public static Color ParulaBlue => Color.FromArgb(113, 146,166);
		public static Color PastelPink => Color.FromArgb(222, 165,164);
		public static Color PatentBlue => Color.FromArgb(0, 85,109);
		public static Color Patriarch => Color.FromArgb(128,  0,128);
		public static Color PaynesGrey => Color.FromArgb(83, 104,120);
		public static Color PeaGreen => Color.FromArgb(144, 161,131);
		public static Color Peach => Color.FromArgb(255, 229,180);
		public static Color PeachPuff => Color.FromArgb(255, 218,185);
		public static Color PeachRed => Color.FromArgb(254, 110,84);
		public static Color PeacockBlue => Color.FromArgb(15,109,140);
		public static Color PeacockGreen => Color.FromArgb(123, 157,100);
		public static Color Pear => Color.FromArgb(201, 218, 40);
		public static Color Pearl => Color.FromArgb(241, 237,225);
		public static Color PearlBlue => Color.FromArgb(195, 192,204);
		public static Color PearlGrey => Color.FromArgb(198, 196,195);
		public static Color PecanBrown => Color.FromArgb(177, 109, 84);
		public static Color PerfectionPurple => Color.FromArgb(203, 133,214);
		public static Color PerillaPurple => Color.FromArgb(128,  76, 93);
		public static Color Periwinkle => Color.FromArgb(204, 204,255);
		public static Color PersianBlue => Color.FromArgb(28,  57,187);
		public static Color PersianGreen => Color.FromArgb(0, 166,147);
		/// <summary>
		/// PersianIndigo (50,18,122) is repeated as Regimental.
		/// </summary>
		public static Color PersianIndigo => Color.FromArgb(50,  18,122);
		public static Color PersianLilac => Color.FromArgb(218, 140,156);
		public static Color PersianPink => Color.FromArgb(247, 127,190);
		public static Color PersianRed => Color.FromArgb(200,  29, 17);
		public static Color PersianRose => Color.FromArgb(254,  40,162);
		/// <summary>
		/// Persianorange comes after PersianRose because the lower-case o (111) sorts after the
		/// capital R (82).
		/// </summary>
		public static Color Persianorange => Color.FromArgb(217, 144, 88);
		public static Color Persimmon => Color.FromArgb(236, 88,   0);
		/// <summary>
		/// Peru and PeruvianBrown on the next line both return (205,133,63).
		/// </summary>
		public static Color Peru => Color.FromArgb(205, 133, 63);
		public static Color PeruvianBrown => Color.FromArgb(205, 133, 63);
		public static Color PetuniaViolet => Color.FromArgb(171, 85,154);
		public static Color PhenylBlue => Color.FromArgb(71, 95,190);
		public static Color PhloxPink => Color.FromArgb(225, 180,221);
		public static Color PhloxPurple => Color.FromArgb(135,  0,116);
		public static Color PhoenicianPurple => Color.FromArgb(102,  2, 60);
		public static Color PhosgeniteYellow => Color.FromArgb(165, 145, 74);
		/// <summary>
		/// PhthaloBlue and PhthalocyanineBlue both return (0,15,137).
		/// </summary>
		public static Color PhthaloBlue => Color.FromArgb(0, 15,137);
		public static Color PhthaloGreen => Color.FromArgb(19, 129,102);
		public static Color PhthalocyanineBlue => Color.FromArgb(0, 15,137);
		public static Color PhyteumaPurple => Color.FromArgb(81,  77,150);
		public static Color PicricYellow => Color.FromArgb(242, 228,122);
		public static Color PictonBlue => Color.FromArgb(69, 177,232);
		public static Color PictorialCarmine => Color.FromArgb(195,  11, 78);
		/// <summary>
		/// Several Pigment entries mirror other names. PigmentBlue equals CMYKBlue, PigmentCyan
		/// equals Cyan, PigmentGreen equals Green_CMYK, PigmentRed equals Red and CMYKRed, and
		/// PigmentYellow equals Yellow.
		/// </summary>
		public static Color PigmentBlue => Color.FromArgb(51,  51,153);
		public static Color PigmentCyan => Color.FromArgb(0, 183,235);
		public static Color PigmentGreen => Color.FromArgb(22, 161, 64);
		public static Color PigmentMagenta => Color.FromArgb(255,  0,144);
		public static Color PigmentRed => Color.FromArgb(237,  28,36);
		public static Color PigmentYellow => Color.FromArgb(254, 236,  4);
		public static Color PinardYellow => Color.FromArgb(249, 225,142);
		public static Color PineGreen => Color.FromArgb(59, 120, 97);
		public static Color Pink => Color.FromArgb(255, 200,214);
		public static Color PinkLace => Color.FromArgb(255, 221,244);
		public static Color Pistachio => Color.FromArgb(147, 197,114);
		public static Color PittaGreen => Color.FromArgb(150, 218,167);
		public static Color Platinum => Color.FromArgb(229, 228,226);
		public static Color PleromaViolet => Color.FromArgb(130,  79,147);
		/// <summary>
		/// The space before the comma in 8 , is ignored by the compiler. The green argument is
		/// simply 8.
		/// </summary>
		public static Color Plum => Color.FromArgb(75,  8 , 63);
		public static Color PlumbagoBlue => Color.FromArgb(189, 178,193);
		public static Color PlumbagoGrey => Color.FromArgb(144, 134,146);
		public static Color PlumbagoSlate => Color.FromArgb(97,  90,104);
		public static Color Plumbeous => Color.FromArgb(147, 149,159);
		public static Color PlumbeousBlack => Color.FromArgb(63,  61, 64);
		public static Color PlymouthPink => Color.FromArgb(153, 122,141);
		public static Color PoisGreen => Color.FromArgb(123, 132, 93);
		public static Color PomegranatePurple => Color.FromArgb(178,  46, 71);
		public static Color PompandPower => Color.FromArgb(134,  96,142);
		public static Color PompeianRed => Color.FromArgb(152,  73, 71);
		public static Color PoppyGreen => Color.FromArgb(104, 168,119);
		public static Color Popstar => Color.FromArgb(190,  79, 98);
		public static Color PorcelainBlue => Color.FromArgb(97, 147,156);
		public static Color PorcelainGreen => Color.FromArgb(72,  128,128);
		public static Color PortlandOrange => Color.FromArgb(255,  90, 54);
		public static Color PowderBlue => Color.FromArgb(158, 185,212);
		public static Color PratensePurple => Color.FromArgb(151, 152,225);
		public static Color PrimleyBlue => Color.FromArgb(196, 204,231);
		public static Color PrimroseYellow => Color.FromArgb(235, 222,169);
		public static Color PrimulineYellow => Color.FromArgb(236, 181, 64);
		/// <summary>
		/// PrintersMagenta and ProcessMagenta match PigmentMagenta at (255,0,144). PrintersYellow
		/// and ProcessYellow match Yellow at (254,236,4).
		/// </summary>
		public static Color PrintersMagenta => Color.FromArgb(255,  0,144);
		public static Color PrintersYellow => Color.FromArgb(254, 236,  4);
		public static Color ProcessCyan => Color.FromArgb(0, 183,235);
		public static Color ProcessMagenta => Color.FromArgb(255,  0,144);
		public static Color ProcessYellow => Color.FromArgb(254, 236,  4);
		public static Color ProutsBrown => Color.FromArgb(109,  77, 58);
		public static Color PrunePurple => Color.FromArgb(79,  42, 76);
		/// <summary>
		/// PrussianBlue is in the (11,17,105) group listed at BerlinBlue.
		/// </summary>
		public static Color PrussianBlue => Color.FromArgb(11,  17,105);
		public static Color PrussianGreen => Color.FromArgb(32, 129,124);
		public static Color PrussianRed => Color.FromArgb(140,  84, 80);
		public static Color Puce => Color.FromArgb(114,  47, 55);
		/// <summary>
		/// Puce_MP (169,92,104) is a different colour from Puce (114,47,55) on the line above. The
		/// suffix marks a separate entry, not an alias.
		/// </summary>
		public static Color Puce_MP => Color.FromArgb(169,  92,104);
		public static Color Pumpkin => Color.FromArgb(255, 117, 24);
		public static Color PuritanGrey => Color.FromArgb(171, 186,190);
		public static Color Purple => Color.FromArgb(125,  0,155);
		public static Color PurpleNavy => Color.FromArgb(78,  81,128);
		public static Color PurpleOchre => Color.FromArgb(159, 139,158);
		public static Color Purpura => Color.FromArgb(154,  78,174);
		public static Color PygmyBrown => Color.FromArgb(237, 181,139);
		public static Color PyriteYellow => Color.FromArgb(181, 157, 57);
		public static Color PyromorphiteGreen => Color.FromArgb(108, 119, 77);
		public static Color QuakerDrab => Color.FromArgb(134, 124,122);
		public static Color QueenBlue => Color.FromArgb(67, 107,149);
		public static Color QueenPink => Color.FromArgb(232, 204,215);
		public static Color QueenoftheNightPurple => Color.FromArgb(69,  49, 87);
		public static Color QuinacridoneMagenta => Color.FromArgb(165,  35, 83);
		/// <summary>
		/// The six RGB entries use only the levels 0 and 255. Blue, green and red each stand alone
		/// at full intensity. Cyan, magenta and yellow each combine two full channels; for example
		/// RGBYellow is red 255 plus green 255 with blue 0. They are the saturated additive colours
		/// that Blue, Red, Green and Yellow in this list are not.
		/// </summary>
		public static Color RGBBlue => Color.FromArgb(0, 0,255);
		public static Color RGBCyan => Color.FromArgb(0, 255,255);
		public static Color RGBGreen => Color.FromArgb(0, 255, 0);
		public static Color RGBMagenta => Color.FromArgb(255,  0,255);
		public static Color RGBRed => Color.FromArgb(255,  0, 0);
		public static Color RGBYellow => Color.FromArgb(255, 255, 0);
		public static Color RainetteGreen => Color.FromArgb(157, 151, 82);
		public static Color RaisinBlack => Color.FromArgb(36,  33, 36);
		public static Color RaisinPurple => Color.FromArgb(111,  55, 95);
		public static Color Rajah => Color.FromArgb(251,  171, 96);
		public static Color RamierBlue => Color.FromArgb(134, 121,143);
		public static Color Raspberry => Color.FromArgb(227,  11, 92);
		public static Color RaspberryGlace => Color.FromArgb(145,  95,109);
		/// <summary>
		/// RaspberryGloss (145,95,109) has the same value as RaspberryGlace on the line above.
		/// </summary>
		public static Color RaspberryGloss => Color.FromArgb(145,  95,109);
		public static Color RaspberryRose => Color.FromArgb(194,  86,125);
		public static Color RawSienna => Color.FromArgb(150,  84, 52);
		public static Color RawUmber => Color.FromArgb(82,  53, 26);
		/// <summary>
		/// Red (237,28,36) is not pure red. It matches CMYKRed and PigmentRed, while RGBRed gives
		/// (255,0,0).
		/// </summary>
		public static Color Red => Color.FromArgb(237,  28, 36);
		public static Color RedDevil => Color.FromArgb(134,  1, 17);
		public static Color RedOchre => Color.FromArgb(175,  53, 2);
		public static Color Redberry => Color.FromArgb(142,  0, 71);
		/// <summary>
		/// Redpurple sorts after Redberry because p (112) is higher than b (98).
		/// </summary>
		public static Color Redpurple => Color.FromArgb(228,  0, 120);
		public static Color Redwood => Color.FromArgb(150,  57, 46);
		public static Color ReedYellow => Color.FromArgb(222,205,135);
		public static Color Regimental => Color.FromArgb(50,  18,122);
		public static Color RejaneGreen => Color.FromArgb(158, 182,147);
		public static Color ResedaGreen => Color.FromArgb(88, 114, 69);
		public static Color ReseneTawnyPort => Color.FromArgb(105,  37, 69);
		public static Color ResolutionBlue => Color.FromArgb(0, 35,135);
		public static Color RhodaminePurple => Color.FromArgb(192,  52,139);
		public static Color RhodocrositePink => Color.FromArgb(253, 143,180);
		public static Color RhodonitePink => Color.FromArgb(224, 145,155);
		public static Color RichCarmine => Color.FromArgb(215,  0, 64);
		public static Color RichLilac => Color.FromArgb(182, 102,210);
		public static Color RichMagenta => Color.FromArgb(202,  31, 123);
		/// <summary>
		/// The Ridgway entries form one run because of their shared prefix. A new Ridgway name must
		/// be placed among them by ordinal comparison of the letters after the prefix.
		/// </summary>
		public static Color RidgwayAppleGreen => Color.FromArgb(168, 186,102);
		public static Color RidgwayAuburn => Color.FromArgb(118,  75, 55);
		public static Color RidgwayBerlin => Color.FromArgb(41,  83,118);
		public static Color RidgwayCarmine => Color.FromArgb(147,  37, 45);
		public static Color RidgwayCarnelian => Color.FromArgb(239, 115, 79);
		public static Color RidgwayCerulean => Color.FromArgb(5, 147,206);
		public static Color RidgwayChamois => Color.FromArgb(219, 176,114);
		public static Color RidgwayChartreuse => Color.FromArgb(226, 215,152);
		public static Color RidgwayChestnut => Color.FromArgb(119,  61, 43);
		public static Color RidgwayCitrine => Color.FromArgb(136, 114, 52);
		public static Color RidgwayEmerald => Color.FromArgb(127, 211,127);
		public static Color RidgwayFawn => Color.FromArgb(177, 134,112);
		public static Color RidgwayForestGreen => Color.FromArgb(92, 115, 66);
		public static Color RidgwayIsabella => Color.FromArgb(174, 130, 80);
		public static Color RidgwayJadeGreen => Color.FromArgb(114, 118, 69);
		public static Color RidgwayLemon => Color.FromArgb(242, 225,104);
		public static Color RidgwayLimeGreen => Color.FromArgb(205, 189, 96);
		public static Color RidgwayMahogany => Color.FromArgb(128,  62, 43);
		public static Color RidgwayMalachite => Color.FromArgb(164, 195,143);
		public static Color RidgwayMyrtleGreen => Color.FromArgb(12,  92,101);
		public static Color RidgwayOlive => Color.FromArgb(102,  94, 54);
		public static Color RidgwayOrange => Color.FromArgb(255, 147, 11);
		public static Color RidgwayPhlox => Color.FromArgb(217,  96,189);
		public static Color RidgwayRose => Color.FromArgb(205,  47, 81);
		public static Color RidgwayRosePink => Color.FromArgb(253, 194,219);
		public static Color RidgwayRoyal => Color.FromArgb(93,  77,157);
		public static Color RidgwayRufous => Color.FromArgb(236, 122, 81);
		public static Color RidgwayRusset => Color.FromArgb(136,  84, 56);
		public static Color RidgwaySalmon => Color.FromArgb(254, 172,132);
		public static Color RidgwayScarlet => Color.FromArgb(241,  82, 48);
		public static Color RidgwayTurquoise => Color.FromArgb(141, 219,207);
		public static Color RifleGreen => Color.FromArgb(49,  54, 43);
		public static Color RiflemanYellow => Color.FromArgb(219, 225,134);
		public static Color RinnemannsGreen => Color.FromArgb(116, 149, 95);
		public static Color RivageGreen => Color.FromArgb(177, 214,137);
		/// <summary>
		/// RobinEggBlue (150,222,209) equals EggshellBlue.
		/// </summary>
		public static Color RobinEggBlue => Color.FromArgb(150, 222,209);
		public static Color RocellinPurple => Color.FromArgb(209, 125,140);
		public static Color RocketMetallic => Color.FromArgb(138, 127,141);
		/// <summary>
		/// Rojo (230,0,38) is repeated as SpanishRed.
		/// </summary>
		public static Color Rojo => Color.FromArgb(230,  0, 38);
		public static Color RomanGreen => Color.FromArgb(104, 101, 53);
		public static Color RomanSilver => Color.FromArgb(131, 137,150);
		public static Color RoodsBlue => Color.FromArgb(47,  88,158);
		public static Color RoodsBrown => Color.FromArgb(141,  95, 78);
		public static Color RoodsLavender => Color.FromArgb(171, 170,180);
		public static Color RoodsViolet => Color.FromArgb(118,  55, 98);
		public static Color RosasiteGreen => Color.FromArgb(113, 140, 79);
		public static Color RoscoeaPurple => Color.FromArgb(196, 126,202);
		public static Color Rose => Color.FromArgb(255,  0,127);
		public static Color RoseBonbon => Color.FromArgb(249,  66,158);
		public static Color RoseDoree => Color.FromArgb(253,  93, 96);
		public static Color RoseEbony => Color.FromArgb(103,  72, 70);
		public static Color RosePink => Color.FromArgb(232, 137,207);
		public static Color RosePompadour => Color.FromArgb(219, 133,179);
		public static Color RoseQuartz => Color.FromArgb(170, 152,169);
		public static Color RoseTaupe => Color.FromArgb(144,  93, 93);
		public static Color RoseVale => Color.FromArgb(171,  78, 82);
		public static Color Rosewood => Color.FromArgb(101,  0, 11);
		public static Color RoslynBlue => Color.FromArgb(78,  64,115);
		public static Color RosolanePurple => Color.FromArgb(176,  75,121);
		public static Color RosolenePink => Color.FromArgb(249, 188,208);
		public static Color RossoCorsa => Color.FromArgb(196,  1, 1);
		public static Color RosyBrown => Color.FromArgb(188, 143,143);
		public static Color Rouge => Color.FromArgb(162,  59,108);
		public static Color RoughTanzaniteViolet => Color.FromArgb(205, 202,241);
		/// <summary>
		/// RoyalBlue here is the dark (0,35,105), with no red and blue at about 41 percent.
		/// </summary>
		public static Color RoyalBlue => Color.FromArgb(0, 35,105);
		public static Color RoyalPurple => Color.FromArgb(102,  2, 60);
		public static Color RoyalYellow => Color.FromArgb(250, 218, 94);
		public static Color Ruber => Color.FromArgb(206,  70,118);
		public static Color Ruby => Color.FromArgb(179,  0, 13);
		public static Color RubyRed => Color.FromArgb(155,  17, 30);
		public static Color Rufous => Color.FromArgb(168,  67,  7);
		public static Color RupestrisGreen => Color.FromArgb(201, 212,161);
		public static Color Russet => Color.FromArgb(128,  70, 27);
		public static Color RussianBlue => Color.FromArgb(152, 178,195);
		public static Color RussianGreen => Color.FromArgb(103, 146,103);
		public static Color RussianViolet => Color.FromArgb(50,  23, 77);
		public static Color Rust => Color.FromArgb(168,  61,  3);
		public static Color RutileYellow => Color.FromArgb(254, 203,111);
		/// <summary>
		/// SGBUSGreen sorts before SaccardosOlive because G (71) is lower than a (97).
		/// </summary>
		public static Color SGBUSGreen => Color.FromArgb(85, 221, 51);
		public static Color SaccardosOlive => Color.FromArgb(127, 107, 72);
		public static Color SaccardosSlate => Color.FromArgb(55,  75, 87);
		public static Color SaccardosUmber => Color.FromArgb(135, 101, 72);
		public static Color SaccardosViolet => Color.FromArgb(166, 110,156);
		public static Color SafetyOrange => Color.FromArgb(255, 121, 0);
		public static Color SafetyYellow => Color.FromArgb(238, 210,  2);
		public static Color Saffron => Color.FromArgb(244, 196, 49);
		public static Color SafranoPink => Color.FromArgb(253, 199,186);
		public static Color SageGreen => Color.FromArgb(114, 132,109);
		public static Color SailorBlue => Color.FromArgb(86,  95,160);
		public static Color Salmon => Color.FromArgb(248, 143,120);
		public static Color SalmonBuff => Color.FromArgb(243, 188,160);
		public static Color SalmonOrange => Color.FromArgb(253, 151, 67);
		public static Color SalviaBlue => Color.FromArgb(101, 150,218);
		/// <summary>
		/// Sand (194,178,128) equals Beach, and SandDune on the next line equals Drab. SandyTaupe
		/// (145,109,23) matches TaupeSand.
		/// </summary>
		public static Color Sand => Color.FromArgb(194, 178,128);
		public static Color SandDune => Color.FromArgb(150, 113, 23);
		public static Color SandyBrown => Color.FromArgb(244, 164, 96);
		public static Color SandyTaupe => Color.FromArgb(145, 109, 23);
		public static Color SanfordsBrown => Color.FromArgb(175,  81, 42);
		public static Color SapayoaGreen => Color.FromArgb(226, 230,162);
		public static Color Sapphire => Color.FromArgb(15,  82,186);
		public static Color SapphireBlue => Color.FromArgb(0, 78,159);
		public static Color SatinSheenGold => Color.FromArgb(203, 161, 53);
		public static Color SayalBrown => Color.FromArgb(180, 118, 79);
		public static Color ScabiosaPurple => Color.FromArgb(83,  72,124);
		public static Color Scarlet => Color.FromArgb(231, 29, 0);
		/// <summary>
		/// SchaussPink (255,145,175) returns the same value as BakerMillerPink.
		/// </summary>
		public static Color SchaussPink => Color.FromArgb(255, 145,175);
		public static Color ScheelesGreen => Color.FromArgb(154, 171, 79);
		public static Color SchoenfeldsPurple => Color.FromArgb(149,  65,119);
		public static Color SchoolBusYellow => Color.FromArgb(255, 209, 56);
		/// <summary>
		/// SchönbrunnYellow is placed after SchoolBusYellow because ö (code point 246) sorts above
		/// every ASCII letter, including o (111). Typing it needs the umlaut.
		/// </summary>
		public static Color SchönbrunnYellow => Color.FromArgb(240, 208,119);
		public static Color SeaFoamGreen => Color.FromArgb(228, 223,197);
		public static Color SeaGreen => Color.FromArgb(76,  170,106);
		public static Color SealBrown => Color.FromArgb(70,  50, 30);
		public static Color Seashell => Color.FromArgb(255, 245,238);
		public static Color SeashellPink => Color.FromArgb(237, 202,189);
		public static Color SelectiveYellow => Color.FromArgb(255, 180,  0);
		public static Color SenarmontiteBuff => Color.FromArgb(243, 215,191);
		public static Color Sepia => Color.FromArgb(112,  66, 20);
		public static Color SerpentineGreen => Color.FromArgb(145, 137, 71);
		public static Color ShamrockGreen => Color.FromArgb(0, 158,96);
		public static Color ShellPink => Color.FromArgb(255, 211,199);
		public static Color ShockingPink => Color.FromArgb(252,  15,192);
		public static Color ShrimpPink => Color.FromArgb(254, 195,185);
		public static Color SideriteGreen => Color.FromArgb(108,  94, 52);
		public static Color SidneyPink => Color.FromArgb(253, 197,174);
		public static Color Sienna => Color.FromArgb(136,  45, 23);
		public static Color Silver => Color.FromArgb(180, 188,192);
		public static Color SilverChalice => Color.FromArgb(172, 172,172);
		public static Color SilverPink => Color.FromArgb(196, 174,173);
		public static Color SilverSand => Color.FromArgb(191, 193,194);
		/// <summary>
		/// Sinoper and Sinopia both return (203,65,11).
		/// </summary>
		public static Color Sinoper => Color.FromArgb(203, 65, 11);
		public static Color Sinopia => Color.FromArgb(203, 65, 11);
		public static Color Skobeloff => Color.FromArgb(0, 122,116);
		public static Color SkobeloffGreen => Color.FromArgb(11, 143,124);
		/// <summary>
		/// SkyBlue (0,170,228) equals SpanishSkyBlue.
		/// </summary>
		public static Color SkyBlue => Color.FromArgb(0, 170,228);
		public static Color SkyGrey => Color.FromArgb(177, 186,197);
		public static Color SkyMagenta => Color.FromArgb(207, 113,175);
		public static Color Slate => Color.FromArgb(76,  79, 91);
		public static Color SlateBlue => Color.FromArgb(94, 105,130);
		public static Color SlateGrey => Color.FromArgb(129, 135,139);
		public static Color SlatePurple => Color.FromArgb(113,  83,100);
		public static Color SleepyToucanYellow => Color.FromArgb(226, 227, 91);
		/// <summary>
		/// SlytherinGreen duplicates OfficeGreen at (0,128,0).
		/// </summary>
		public static Color SlytherinGreen => Color.FromArgb(0, 128,  0);
		public static Color SmaltBlue => Color.FromArgb(77,  86,158);
		public static Color SmithsoniteBlue => Color.FromArgb(112, 210,187);
		public static Color Smitten => Color.FromArgb(200,  65,134);
		public static Color SmokeGrey => Color.FromArgb(179, 172,161);
		/// <summary>
		/// SmoothFig (83,72,124) is the same as ScabiosaPurple.
		/// </summary>
		public static Color SmoothFig => Color.FromArgb(83,  72,124);
		public static Color Snow => Color.FromArgb(255, 250,250);
		public static Color SnuffBrown => Color.FromArgb(144,  98, 72);
		public static Color SodaliteBlue => Color.FromArgb(130, 164,232);
		public static Color SolidPink => Color.FromArgb(137,  56, 67);
		public static Color SootBrown => Color.FromArgb(67,  45, 30);
		public static Color SootyBlack => Color.FromArgb(68,  60, 60);
		public static Color SorghumBrown => Color.FromArgb(142, 100, 91);
		public static Color SorrentoGreen => Color.FromArgb(4, 100,106);
		public static Color SpaceCadet => Color.FromArgb(29,  41, 81);
		public static Color SpanishBistre => Color.FromArgb(128, 117, 90);
		public static Color SpanishBlue => Color.FromArgb(0, 112,187);
		public static Color SpanishCarmine => Color.FromArgb(209,  0, 71);
		public static Color SpanishCrimson => Color.FromArgb(229,  26, 76);
		public static Color SpanishGreen => Color.FromArgb(0, 145, 80);
		public static Color SpanishGrey => Color.FromArgb(152, 152,152);
		public static Color SpanishOrange => Color.FromArgb(232,  97, 0);
		public static Color SpanishPink => Color.FromArgb(247, 191,190);
		public static Color SpanishRed => Color.FromArgb(230,  0, 38);
		public static Color SpanishSkyBlue => Color.FromArgb(0, 170,228);
		public static Color SpanishViolet => Color.FromArgb(76,  40,130);
		public static Color SpanishViridian => Color.FromArgb(0, 127, 92);
		public static Color SpectrumBlue => Color.FromArgb(52, 109,201);
		public static Color SpectrumRed => Color.FromArgb(220,  36, 41);
		public static Color SpectrumViolet => Color.FromArgb(99,  61,168);
		public static Color SpinachGreen => Color.FromArgb(93, 112, 67);
		public static Color SpinelPink => Color.FromArgb(240, 105,137);
		public static Color SpinelRed => Color.FromArgb(195,  83,109);
		public static Color SpringBud => Color.FromArgb(201, 220,135);
		/// <summary>
		/// SpringGreen (167,252,0) is repeated as TraditionalSpringGreen.
		/// </summary>
		public static Color SpringGreen => Color.FromArgb(167, 252,  0);
		public static Color SquillBlue => Color.FromArgb(111, 171,206);
		public static Color StarCommandBlue => Color.FromArgb(0, 123,184);
		public static Color SteelBlue => Color.FromArgb(70, 130,180);
		public static Color StildeGrainYellow => Color.FromArgb(250,  220,  86);
		public static Color StiltRed => Color.FromArgb(247, 104,100);
		public static Color StoloniferaPurple => Color.FromArgb(208,  87,175);
		public static Color StoneGreen => Color.FromArgb(104, 144,114);
		public static Color StormGrey => Color.FromArgb(118, 135,119);
		public static Color Straw => Color.FromArgb(228, 209,84);
		public static Color StrawberryPink => Color.FromArgb(255, 135,103);
		public static Color StrontianYellow => Color.FromArgb(234, 216, 88);
		public static Color SudanBrown => Color.FromArgb(151,  86, 35);
		public static Color SulphateGreen => Color.FromArgb(6, 159,139);
		public static Color SulphineYellow => Color.FromArgb(188, 152, 57);
		public static Color SulphurYellow => Color.FromArgb(236, 230,181);
		public static Color SunbirdGreen => Color.FromArgb(2, 114,93);
		public static Color Sunray => Color.FromArgb(227, 168, 87);
		public static Color Sunset => Color.FromArgb(250, 214,165);
		public static Color SunsetPurple => Color.FromArgb(90,  72,174);
		public static Color SuperbBlue => Color.FromArgb(4, 86,108);
		public static Color SwampLanternYellow => Color.FromArgb(205, 200, 88);
		public static Color SyntheticUltramarine => Color.FromArgb(38,  0,255);
		public static Color Tan => Color.FromArgb(181, 108, 20);
		public static Color TanagerYellow => Color.FromArgb(221, 225,119);
		public static Color TangBlue => Color.FromArgb(0, 89,207);
		public static Color Tangelo => Color.FromArgb(249,  77, 0);
		public static Color Tangerine => Color.FromArgb(242, 133, 0);
		public static Color Tango => Color.FromArgb(228, 113,122);
		/// <summary>
		/// TangoPink equals Tango on the line above at (228,113,122).
		/// </summary>
		public static Color TangoPink => Color.FromArgb(228, 113,122);
		public static Color Taupe => Color.FromArgb(72,  60, 50);
		public static Color TaupeBrown => Color.FromArgb(103,  76, 71);
		public static Color TaupeGrey => Color.FromArgb(139, 133,137);
		public static Color TaupeSand => Color.FromArgb(145, 109, 23);
		public static Color Tawny => Color.FromArgb(174, 104, 56);
		public static Color TawnyBirch => Color.FromArgb(168, 124,109);
		public static Color TawnyOlive => Color.FromArgb(130, 102, 68);
		public static Color TawnyPort => Color.FromArgb(100,  58, 72);
		public static Color TeaGreen => Color.FromArgb(208, 240,192);
		public static Color TeaRosePink => Color.FromArgb(243, 177,177);
		public static Color Teal => Color.FromArgb(49, 120,115);
		public static Color TealBlue => Color.FromArgb(54, 117,136);
		public static Color TearoseOrange => Color.FromArgb(246, 127,112);
		public static Color Telemagenta => Color.FromArgb(207,  52,118);
		public static Color TerraRosa => Color.FromArgb(112,  40, 21);
		public static Color Terracotta => Color.FromArgb(190, 101, 22);
		public static Color TerradiSienaBruciata => Color.FromArgb(98,  48, 52);
		public static Color TerradiSienaNaturale => Color.FromArgb(150,  84, 52);
		public static Color TerreVerte => Color.FromArgb(87, 141,128);
		public static Color Testaceous => Color.FromArgb(189, 119, 92);
		public static Color Thistle => Color.FromArgb(158,  79,136);
		public static Color ThomsoniteRed => Color.FromArgb(236, 110,112);
		public static Color ThulianPink => Color.FromArgb(221, 130,171);
		/// <summary>
		/// ThulitePink and ThulianPink both return (221,130,171).
		/// </summary>
		public static Color ThulitePink => Color.FromArgb(221, 130,171);
		public static Color TiberGreen => Color.FromArgb(194, 215,172);
		public static Color TilleulBuff => Color.FromArgb(231, 205,193);
		public static Color ToadflaxYellow => Color.FromArgb(227, 222,182);
		public static Color Tomato => Color.FromArgb(255,  99, 71);
		public static Color TourmalinePink => Color.FromArgb(199, 127,144);
		public static Color TraditionalChartreuse => Color.FromArgb(223,255,  0);
		public static Color TraditionalSpringGreen => Color.FromArgb(167, 252,  0);
		public static Color TragopanPurple => Color.FromArgb(86,  80,180);
		/// <summary>
		/// Despite the word Transparent in its name, this entry uses the same three-argument call
		/// as every other entry. It is as opaque as the rest and equals PaoloVeroneseGreen.
		/// </summary>
		public static Color TransparentOxideofChromium => Color.FromArgb(0, 155,125);
		public static Color TremoliteGreen => Color.FromArgb(217, 233,217);
		public static Color TropicalIndigo => Color.FromArgb(150, 131,236);
		public static Color TuracoGreen => Color.FromArgb(171, 179, 82);
		public static Color TurkeyRed => Color.FromArgb(190,  0, 50);
		public static Color Turquoise => Color.FromArgb(64, 224,208);
		public static Color TurtleGreen => Color.FromArgb(138, 154, 91);
		public static Color Tuscan => Color.FromArgb(241, 200,145);
		public static Color TuscanBrown => Color.FromArgb(111,  78, 55);
		public static Color TuscanRed => Color.FromArgb(124,  48, 48);
		public static Color TuscanTan => Color.FromArgb(214, 172,118);
		public static Color TweediaGreen => Color.FromArgb(210, 210,172);
		public static Color TyrianBlue => Color.FromArgb(96, 121,152);
		public static Color TyrianPink => Color.FromArgb(233, 101,159);
		/// <summary>
		/// TyrianPurple and TyrianRed are both in the (102,2,60) group listed at ImperialDye.
		/// </summary>
		public static Color TyrianPurple => Color.FromArgb(102,  2, 60);
		public static Color TyrianRed => Color.FromArgb(102,  2, 60);
		public static Color TyrianRose => Color.FromArgb(193,  48, 95);
		public static Color TyroliteGreen => Color.FromArgb(21, 180,159);
		public static Color UltramarineAsh => Color.FromArgb(86, 126,183);
		public static Color UltramarineNatural => Color.FromArgb(42,  96,194);
		public static Color Umber => Color.FromArgb(99,  81, 71);
		public static Color UnbleachedSilk => Color.FromArgb(255, 221,202);
		public static Color UnitedNationsBlue => Color.FromArgb(57, 123,206);
		public static Color VanderpoelsBlue => Color.FromArgb(85, 143,204);
		public static Color VanderpoelsGreen => Color.FromArgb(106, 199,127);
		public static Color VanderpoelsViolet => Color.FromArgb(117, 108,148);
		public static Color VandykeBrown => Color.FromArgb(97,  66, 53);
		public static Color VandykeRed => Color.FromArgb(114,  54, 60);
		public static Color VangaBlue => Color.FromArgb(74, 174,230);
		public static Color Vanilla => Color.FromArgb(244, 230,173);
		public static Color VanillaIce => Color.FromArgb(243, 217,223);
		public static Color Vanillin => Color.FromArgb(209, 190,168);
		public static Color VarisciteGreen => Color.FromArgb(154, 204,179);
		public static Color VarleysGreen => Color.FromArgb(81,  98, 67);
		public static Color VarleysGrey => Color.FromArgb(124, 117,134);
		public static Color VegasGold => Color.FromArgb(197, 179, 88);
		public static Color VenetianBlue => Color.FromArgb(90, 147,197);
		public static Color VenetianPink => Color.FromArgb(250, 193,191);
		public static Color VenetianRed => Color.FromArgb(131,  25, 3);
		public static Color VeniceGreen => Color.FromArgb(82, 205,186);
		public static Color VerbenaViolet => Color.FromArgb(162, 162,185);
		public static Color Verdigris => Color.FromArgb(65, 177,163);
		/// <summary>
		/// Vermilion (227,66,52) is the same as Cinnabar.
		/// </summary>
		public static Color Vermilion => Color.FromArgb(227,  66, 52);
		public static Color VernoniaPurple => Color.FromArgb(148,  83, 94);
		public static Color VeronaBrown => Color.FromArgb(140,  96, 77);
		public static Color VetiverGreen => Color.FromArgb(149, 152,112);
		public static Color ViciaBlue => Color.FromArgb(137, 150,221);
		public static Color VictoriaLake => Color.FromArgb(102,  53, 52);
		public static Color Vinaceous => Color.FromArgb(230, 146,150);
		public static Color VinaceousCinnamon => Color.FromArgb(222, 149,107);
		public static Color VinaceousFawn => Color.FromArgb(203, 152,134);
		public static Color VinaceousGrey => Color.FromArgb(162, 145,153);
		public static Color VinaceousLavender => Color.FromArgb(209, 183,192);
		public static Color VinaceousLilac => Color.FromArgb(188, 133,147);
		public static Color VinaceousPink => Color.FromArgb(238, 179,159);
		public static Color VinaceousPurple => Color.FromArgb(136,  83, 99);
		public static Color VinaceousRufous => Color.FromArgb(199,  83, 54);
		public static Color VinaceousRusset => Color.FromArgb(179, 102, 83);
		public static Color VinaceousSlate => Color.FromArgb(102,  81, 89);
		public static Color VinaceousTawny => Color.FromArgb(180, 116, 94);
		public static Color Violet => Color.FromArgb(112,  39,198);
		public static Color VioletFlax => Color.FromArgb(164, 188,237);
		public static Color VioletGrey => Color.FromArgb(130, 126,135);
		public static Color VioletPlumbeous => Color.FromArgb(131, 133,150);
		public static Color VioletSlate => Color.FromArgb(88,  85, 97);
		public static Color VioletUltramarine => Color.FromArgb(89,  64,154);
		public static Color VireoYellow => Color.FromArgb(234, 227,114);
		public static Color Viridian => Color.FromArgb(64, 130,109);
		public static Color ViridineGreen => Color.FromArgb(217, 228,155);
		public static Color ViridineYellow => Color.FromArgb(181, 208, 95);
		public static Color VividBurgundy => Color.FromArgb(159,  29, 53);
		public static Color VividGreen => Color.FromArgb(13, 166,117);
		/// <summary>
		/// VividOrange is the last name in the (255,121,0) group from BlazeOrange.
		/// </summary>
		public static Color VividOrange => Color.FromArgb(255, 121, 0);
		public static Color VividViolet => Color.FromArgb(159,  0,255);
		public static Color WalkersLowBlue => Color.FromArgb(150, 152,225);
		public static Color WallGreen => Color.FromArgb(4, 109,105);
		public static Color WalnutBrown => Color.FromArgb(114,  67, 42);
		public static Color WanLavender => Color.FromArgb(197, 202,226);
		public static Color WanPlum => Color.FromArgb(206, 209,243);
		public static Color WanPurplePearl => Color.FromArgb(173, 183,238);
		public static Color WarblerGreen => Color.FromArgb(125, 113, 49);
		public static Color WaterGreen => Color.FromArgb(197, 207,170);
		public static Color WaxYellow => Color.FromArgb(226, 181, 62);
		public static Color WedgewoodBlue => Color.FromArgb(187, 201,238);
		public static Color Wenge => Color.FromArgb(95,  65, 61);
		public static Color Wheat => Color.FromArgb(240, 224,156);
		/// <summary>
		/// White puts every channel at 255, the top of the range. WhiteSmoke on the next line is a
		/// near-white at 245 per channel, about 96 percent.
		/// </summary>
		public static Color White => Color.FromArgb(255, 255,255);
		public static Color WhiteSmoke => Color.FromArgb(245, 245,245);
		public static Color WindsorBlue => Color.FromArgb(96, 108,152);
		public static Color WindsorTan => Color.FromArgb(173,  99, 48);
		public static Color Wine => Color.FromArgb(125,  33, 56);
		public static Color WineDregs => Color.FromArgb(103,  49, 71);
		public static Color WinterGreen => Color.FromArgb(100, 140,103);
		public static Color Wisteria => Color.FromArgb(140, 130,182);
		public static Color WitheriteGreen => Color.FromArgb(227, 226,192);
		public static Color WoodBrown => Color.FromArgb(193, 154,107);
		public static Color XanthineOrange => Color.FromArgb(201,  99, 25);
		public static Color XeranthemumPurple => Color.FromArgb(208, 147,213);
		/// <summary>
		/// YInMnBlue sorts before YaleBlue because I (73) is lower than a (97).
		/// </summary>
		public static Color YInMnBlue => Color.FromArgb(46,  80,144);
		public static Color YaleBlue => Color.FromArgb(0, 53,107);
		/// <summary>
		/// Yellow (254,236,4) matches PigmentYellow, PrintersYellow, ProcessYellow and
		/// CanaryYellow. The full-intensity additive yellow is RGBYellow (255,255,0).
		/// </summary>
		public static Color Yellow => Color.FromArgb(254, 236,  4);
		public static Color YewGreen => Color.FromArgb(78,  87, 61);
		public static Color YvetteViolet => Color.FromArgb(84,  66, 92);
		public static Color Zaffre => Color.FromArgb(0, 20,168);
		public static Color ZincOrange => Color.FromArgb(224, 129, 61);
		public static Color ZinnwalditeGreen => Color.FromArgb(117, 103, 68);
		/// <summary>
		/// Zomp closes the list. Under ordinal order, a new name beginning with a lower-case or
		/// accented letter would sort after it rather than among the capitals.
		/// </summary>
		public static Color Zomp => Color.FromArgb(57, 167,142);
	}
}
