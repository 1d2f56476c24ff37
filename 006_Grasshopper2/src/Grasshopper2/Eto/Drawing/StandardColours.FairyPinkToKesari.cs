/*
 * Supplies a set of named, fully opaque colours as static read-only properties of one static
 * class. Each colour is built by Eto's Color.FromArgb from red, green and blue values on the 0 to
 * 255 scale, with alpha fixed at 255. Every property is expression-bodied, so nothing is stored:
 * each read calls FromArgb again and returns the resulting Color. The names in this part run from
 * FairyPink to Kesari in ordinal, case-sensitive order. A few names share identical channel
 * values, so a caller comparing colours for equality cannot tell those pairs apart.
 */
using Eto.Drawing;

namespace Grasshopper2.Eto.Drawing
{
  public static partial class StandardColours
  {
    /// <summary>
    /// Eto's FromArgb takes red, green and blue first and alpha last, despite the method name. Here
    /// red is 253, green 150, blue 185 and alpha 255, which is fully opaque. Eto keeps each channel
    /// as a float from 0 to 1, so red 253 becomes about 0.992.
    /// </summary>
    public static Color FairyPink => Color.FromArgb(253, 150, 185, 255);
    public static Color Fallow => Color.FromArgb(202, 171, 133, 255);
    public static Color FaluRed => Color.FromArgb(128, 24, 24, 255);
    public static Color Fandango => Color.FromArgb(181, 51, 137, 255);
    public static Color FascinatorBlue => Color.FromArgb(196, 214, 238, 255);
    /// <summary>
    /// Same channel values as HollywoodCerise (244, 0, 161), so the two properties return equal
    /// colours. Changing one getter leaves the other as it is.
    /// </summary>
    public static Color FashionFuchsia => Color.FromArgb(244, 0, 161, 255);
    public static Color Fawn => Color.FromArgb(221, 177, 88, 255);
    public static Color Feldgrau => Color.FromArgb(84, 100, 90, 255);
    public static Color FernGreen => Color.FromArgb(79, 121, 66, 255);
    public static Color Ferruginous => Color.FromArgb(204, 93, 64, 255);
    public static Color FieldDrab => Color.FromArgb(108, 84, 30, 255);
    public static Color FireBrick => Color.FromArgb(178, 34, 34, 255);
    public static Color FireEngineRed => Color.FromArgb(206, 32, 41, 255);
    public static Color Flame => Color.FromArgb(226, 88, 34, 255);
    public static Color FlameScarlet => Color.FromArgb(249, 110, 52, 255);
    public static Color Flax => Color.FromArgb(238, 220, 130, 255);
    public static Color FlaxFlowerBlue => Color.FromArgb(129, 164, 228, 255);
    public static Color FleshColor => Color.FromArgb(254, 158, 129, 255);
    public static Color FleshOchre => Color.FromArgb(255, 155, 107, 255);
    public static Color FleshPink => Color.FromArgb(241, 188, 183, 255);
    public static Color FlexuosaBlue => Color.FromArgb(152, 183, 236, 255);
    public static Color Flirt => Color.FromArgb(162, 0, 109, 255);
    public static Color FloralWhite => Color.FromArgb(255, 250, 240, 255);
    public static Color FluorapatitePink => Color.FromArgb(247, 201, 188, 255);
    public static Color FluorescentBlue => Color.FromArgb(90, 255, 234, 255);
    public static Color FluoriteGreen => Color.FromArgb(117, 177, 128, 255);
    public static Color FluoritePurple => Color.FromArgb(208, 181, 229, 255);
    public static Color FluoriteViolet => Color.FromArgb(77, 48, 82, 255);
    public static Color Folly => Color.FromArgb(255, 0, 79, 255);
    public static Color ForestGreen => Color.FromArgb(80, 107, 82, 255);
    public static Color ForgetMeNotBlue => Color.FromArgb(121, 173, 222, 255);
    public static Color FredaPink => Color.FromArgb(227, 139, 201, 255);
    public static Color FrenchBeige => Color.FromArgb(200, 173, 127, 255);
    public static Color FrenchBistre => Color.FromArgb(133, 109, 77, 255);
    public static Color FrenchBlue => Color.FromArgb(0, 114, 187, 255);
    public static Color FrenchElectricBlue => Color.FromArgb(44, 117, 255, 255);
    /// <summary>
    /// FrenchFuchsia and Fuchsia below both use (253, 63, 146), so they compare equal. Editing
    /// either getter does not move the other.
    /// </summary>
    public static Color FrenchFuchsia => Color.FromArgb(253, 63, 146, 255);
    public static Color FrenchGreen => Color.FromArgb(77, 141, 112, 255);
    public static Color FrenchGrey => Color.FromArgb(193, 185, 190, 255);
    public static Color FrenchLilac => Color.FromArgb(123, 85, 131, 255);
    public static Color FrenchLime => Color.FromArgb(158, 253, 56, 255);
    public static Color FrenchMauve => Color.FromArgb(212, 115, 212, 255);
    public static Color FrenchPink => Color.FromArgb(253, 108, 158, 255);
    public static Color FrenchPuce => Color.FromArgb(78, 22, 9, 255);
    public static Color FrenchRaspberry => Color.FromArgb(199, 44, 72, 255);
    public static Color FrenchRose => Color.FromArgb(246, 74, 138, 255);
    public static Color FrenchSkyBlue => Color.FromArgb(119, 181, 254, 255);
    public static Color FrenchViolet => Color.FromArgb(136, 6, 206, 255);
    /// <summary>
    /// Fuchsia follows every French entry because ordinal comparison settles on the second
    /// character, and lowercase u (117) sorts after lowercase r (114).
    /// </summary>
    public static Color Fuchsia => Color.FromArgb(253, 63, 146, 255);
    public static Color Fulvous => Color.FromArgb(221, 128, 0, 255);
    public static Color Fuscous => Color.FromArgb(96, 78, 70, 255);
    public static Color FuscousBlack => Color.FromArgb(86, 74, 70, 255);
    /// <summary>
    /// Gainsboro has equal red, green and blue (220 each), so it is a neutral grey with no hue.
    /// Grey, Gris and Jet below follow the same rule at 128, 152 and 52.
    /// </summary>
    public static Color Gainsboro => Color.FromArgb(220, 220, 220, 255);
    public static Color GaltoniaGreen => Color.FromArgb(222, 225, 192, 255);
    public static Color Gamboge => Color.FromArgb(239, 155, 15, 255);
    public static Color GannetOrange => Color.FromArgb(252, 209, 154, 255);
    public static Color Garnet => Color.FromArgb(140, 0, 0, 255);
    public static Color GarnetBrown => Color.FromArgb(110, 48, 46, 255);
    public static Color GendarmeBlue => Color.FromArgb(55, 101, 141, 255);
    public static Color GenericViridian => Color.FromArgb(0, 127, 102, 255);
    public static Color GentianBlue => Color.FromArgb(92, 105, 173, 255);
    public static Color GeraniumPink => Color.FromArgb(253, 143, 142, 255);
    public static Color GhostWhite => Color.FromArgb(248, 248, 255, 255);
    public static Color GlassGreen => Color.FromArgb(223, 216, 167, 255);
    public static Color Glaucous => Color.FromArgb(96, 130, 182, 255);
    public static Color GlaucumGreen => Color.FromArgb(222, 223, 117, 255);
    public static Color GmeliniteRed => Color.FromArgb(255, 131, 101, 255);
    public static Color GnaphaliumGreen => Color.FromArgb(152, 168, 155, 255);
    /// <summary>
    /// GoGreen precedes GobelinBlue because the ordering compares character codes, and uppercase G
    /// (71) sorts before lowercase b (98). Under this ordinal order, a new name is placed by code
    /// point, not by dictionary order.
    /// </summary>
    public static Color GoGreen => Color.FromArgb(0, 171, 103, 255);
    public static Color GobelinBlue => Color.FromArgb(93, 126, 133, 255);
    public static Color Gold => Color.FromArgb(212, 175, 55, 255);
    public static Color GoldenBrown => Color.FromArgb(153, 101, 21, 255);
    public static Color GoldenPoppy => Color.FromArgb(252, 194, 0, 255);
    public static Color GoldenYellow => Color.FromArgb(255, 223, 0, 255);
    public static Color Goldenrod => Color.FromArgb(218, 165, 32, 255);
    public static Color GouraBlue => Color.FromArgb(209, 226, 245, 255);
    public static Color Grape => Color.FromArgb(47, 33, 64, 255);
    public static Color GrapeGreen => Color.FromArgb(159, 160, 94, 255);
    public static Color GrassGreen => Color.FromArgb(101, 113, 68, 255);
    /// <summary>
    /// Green (21, 172, 42) and Green_CMYK (22, 161, 64) are distinct values despite the shared
    /// stem. Green_CMYK sits after GreenEarth because the underscore (95) has a higher code than
    /// uppercase E (69).
    /// </summary>
    public static Color Green => Color.FromArgb(21, 172, 42, 255);
    public static Color GreenEarth => Color.FromArgb(218, 221, 152, 255);
    public static Color Green_CMYK => Color.FromArgb(22, 161, 64, 255);
    public static Color Grenadine => Color.FromArgb(252, 136, 93, 255);
    public static Color GrenadinePink => Color.FromArgb(253, 152, 119, 255);
    public static Color GrenadineRed => Color.FromArgb(250, 94, 33, 255);
    /// <summary>
    /// Grey puts each channel at 128 of 255, which Eto stores as about 0.502.
    /// </summary>
    public static Color Grey => Color.FromArgb(128, 128, 128, 255);
    public static Color Gris => Color.FromArgb(152, 152, 152, 255);
    public static Color GrossularGreen => Color.FromArgb(205, 202, 114, 255);
    public static Color GuineaGreen => Color.FromArgb(0, 122, 107, 255);
    public static Color GullGrey => Color.FromArgb(182, 185, 189, 255);
    public static Color Gunmetal => Color.FromArgb(110, 110, 107, 255);
    public static Color HaematiteRed => Color.FromArgb(100, 65, 66, 255);
    public static Color HaematoxylinViolet => Color.FromArgb(120, 76, 137, 255);
    public static Color HairBrown => Color.FromArgb(116, 100, 88, 255);
    public static Color HalotrichiteGreen => Color.FromArgb(213, 223, 177, 255);
    public static Color HansaYellow => Color.FromArgb(233, 214, 107, 255);
    public static Color HarknessOrange => Color.FromArgb(251, 207, 164, 255);
    public static Color Harlequin => Color.FromArgb(63, 255, 0, 255);
    public static Color HarvestGold => Color.FromArgb(230, 168, 23, 255);
    public static Color HathiGrey => Color.FromArgb(149, 159, 149, 255);
    public static Color HaysBlue => Color.FromArgb(62, 76, 153, 255);
    public static Color HaysBrown => Color.FromArgb(121, 84, 76, 255);
    public static Color HaysGreen => Color.FromArgb(81, 113, 79, 255);
    public static Color HaysLilac => Color.FromArgb(181, 149, 179, 255);
    public static Color HaysMaroon => Color.FromArgb(91, 56, 60, 255);
    public static Color HaysRusset => Color.FromArgb(151, 73, 63, 255);
    public static Color Hazel => Color.FromArgb(169, 90, 59, 255);
    public static Color Heliotrope => Color.FromArgb(223, 115, 255, 255);
    public static Color HeliotropeGrey => Color.FromArgb(165, 150, 159, 255);
    public static Color HeliotropeSlate => Color.FromArgb(95, 80, 91, 255);
    public static Color HelleboreGreen => Color.FromArgb(93, 101, 64, 255);
    public static Color HelleboreRed => Color.FromArgb(229, 114, 130, 255);
    public static Color HelvetiaBlue => Color.FromArgb(52, 76, 155, 255);
    public static Color HemimorphiteBlue => Color.FromArgb(193, 229, 224, 255);
    public static Color HepaticaBlue => Color.FromArgb(137, 157, 223, 255);
    public static Color HerbstBrokatOrange => Color.FromArgb(255, 173, 127, 255);
    public static Color HermonisYellow => Color.FromArgb(221, 215, 145, 255);
    public static Color HermosaPink => Color.FromArgb(254, 191, 198, 255);
    public static Color HessianBrown => Color.FromArgb(108, 58, 56, 255);
    public static Color HiddeniteGreen => Color.FromArgb(232, 228, 173, 255);
    public static Color HirundinariaGreen => Color.FromArgb(220, 217, 157, 255);
    /// <summary>
    /// Shares (244, 0, 161) with FashionFuchsia above, so the two compare equal.
    /// </summary>
    public static Color HollywoodCerise => Color.FromArgb(244, 0, 161, 255);
    public static Color HoneyYellow => Color.FromArgb(223, 165, 84, 255);
    /// <summary>
    /// Honeydew follows HoneyYellow because uppercase Y (89) sorts before lowercase d (100) in
    /// ordinal comparison.
    /// </summary>
    public static Color Honeydew => Color.FromArgb(240, 255, 240, 255);
    public static Color HookersGreen => Color.FromArgb(73, 121, 107, 255);
    public static Color HoopoeYellow => Color.FromArgb(249, 197, 147, 255);
    public static Color HorneroBrown => Color.FromArgb(245, 197, 143, 255);
    public static Color HortenseBlue => Color.FromArgb(35, 77, 119, 255);
    public static Color HortenseViolet => Color.FromArgb(162, 103, 186, 255);
    public static Color HostaGold => Color.FromArgb(225, 221, 120, 255);
    public static Color HotPink => Color.FromArgb(255, 105, 180, 255);
    public static Color HumanLiver => Color.FromArgb(119, 50, 34, 255);
    public static Color HumilisViolet => Color.FromArgb(217, 148, 218, 255);
    public static Color HunterGreen => Color.FromArgb(53, 94, 59, 255);
    public static Color HunterOrange => Color.FromArgb(255, 121, 0, 255);
    public static Color HyacinthBlue => Color.FromArgb(76, 67, 123, 255);
    public static Color HyacinthViolet => Color.FromArgb(116, 41, 129, 255);
    public static Color HydrangeaPink => Color.FromArgb(235, 196, 191, 255);
    public static Color HydrangeaRed => Color.FromArgb(154, 88, 85, 255);
    public static Color HyssopViolet => Color.FromArgb(136, 110, 152, 255);
    /// <summary>
    /// IKB sits before IceBlue since uppercase K (75) precedes lowercase c (99). Its values (35,
    /// 29, 197) differ from InternationalKleinBlue (34, 29, 194) by one in red and three in blue,
    /// so the two are not equal colours.
    /// </summary>
    public static Color IKB => Color.FromArgb(35, 29, 197, 255);
    public static Color IceBlue => Color.FromArgb(153, 255, 255, 255);
    public static Color IcyBlue => Color.FromArgb(240, 248, 255, 255);
    /// <summary>
    /// ImperialDye and ImperialPurple on the next line carry the same values (102, 2, 60) and
    /// compare equal.
    /// </summary>
    public static Color ImperialDye => Color.FromArgb(102, 2, 60, 255);
    public static Color ImperialPurple => Color.FromArgb(102, 2, 60, 255);
    public static Color ImperialRed => Color.FromArgb(237, 41, 57, 255);
    public static Color ImperialYellow => Color.FromArgb(250, 218, 94, 255);
    public static Color Independence => Color.FromArgb(76, 81, 109, 255);
    public static Color IndiaGreen => Color.FromArgb(10, 137, 1, 255);
    /// <summary>
    /// Same values (255, 153, 52) as Kesari at the end of this list. It is placed before IndianLake
    /// because uppercase S (83) precedes lowercase n (110).
    /// </summary>
    public static Color IndiaSaffron => Color.FromArgb(255, 153, 52, 255);
    public static Color IndianLake => Color.FromArgb(154, 65, 94, 255);
    public static Color IndianPurple => Color.FromArgb(94, 56, 60, 255);
    public static Color IndianRed => Color.FromArgb(118, 40, 23, 255);
    public static Color Indigo => Color.FromArgb(33, 57, 95, 255);
    public static Color IndigoDye => Color.FromArgb(9, 31, 146, 255);
    public static Color IndulgenceBlue => Color.FromArgb(85, 79, 175, 255);
    public static Color IndulinBlue => Color.FromArgb(57, 57, 102, 255);
    /// <summary>
    /// Not equal to IKB above. Swapping one for the other shifts red by one and blue by three, a
    /// difference too small to see but enough to fail an equality test.
    /// </summary>
    public static Color InternationalKleinBlue => Color.FromArgb(34, 29, 194, 255);
    public static Color InternationalOrange => Color.FromArgb(255, 80, 0, 255);
    public static Color InvisibleGreen => Color.FromArgb(51, 91, 91, 255);
    public static Color IoliteBlue => Color.FromArgb(85, 66, 174, 255);
    public static Color IoraYellow => Color.FromArgb(211, 211, 86, 255);
    public static Color IronGrey => Color.FromArgb(75, 75, 66, 255);
    public static Color Irresistible => Color.FromArgb(179, 68, 108, 255);
    public static Color Isabelline => Color.FromArgb(244, 240, 236, 255);
    public static Color IslamicGreen => Color.FromArgb(0, 106, 83, 255);
    public static Color ItalianBlue => Color.FromArgb(1, 163, 200, 255);
    public static Color ItalianBurntSienna => Color.FromArgb(98, 48, 52, 255);
    public static Color ItalianSkyBlue => Color.FromArgb(178, 255, 255, 255);
    public static Color Ivory => Color.FromArgb(255, 255, 240, 255);
    public static Color IvyGreen => Color.FromArgb(86, 91, 64, 255);
    public static Color JackFrostGreen => Color.FromArgb(196, 208, 161, 255);
    public static Color Jade => Color.FromArgb(86, 175, 86, 255);
    /// <summary>
    /// JapanRose precedes JapaneseCarmine because uppercase R (82) sorts before lowercase e (101).
    /// </summary>
    public static Color JapanRose => Color.FromArgb(225, 142, 115, 255);
    public static Color JapaneseCarmine => Color.FromArgb(157, 41, 51, 255);
    public static Color JapaneseViolet => Color.FromArgb(91, 50, 86, 255);
    public static Color Jasmine => Color.FromArgb(249, 223, 47, 255);
    public static Color JasperGreen => Color.FromArgb(69, 124, 116, 255);
    public static Color JasperPink => Color.FromArgb(250, 145, 147, 255);
    public static Color JasperRed => Color.FromArgb(224, 72, 69, 255);
    public static Color JavelGreen => Color.FromArgb(170, 170, 53, 255);
    public static Color JayBackBlue => Color.FromArgb(163, 183, 235, 255);
    public static Color JayBlue => Color.FromArgb(71, 120, 160, 255);
    /// <summary>
    /// Jet is a neutral dark grey, with all three channels at 52 and the usual 255 alpha.
    /// </summary>
    public static Color Jet => Color.FromArgb(52, 52, 52, 255);
    public static Color Jonquil => Color.FromArgb(250, 202, 22, 255);
    public static Color JordyBlue => Color.FromArgb(138, 185, 241, 255);
    public static Color JouvenceBlue => Color.FromArgb(3, 108, 120, 255);
    public static Color JuneBud => Color.FromArgb(189, 218, 87, 255);
    public static Color JungleGreen => Color.FromArgb(0, 75, 73, 255);
    public static Color KaiserBrown => Color.FromArgb(161, 79, 62, 255);
    public static Color KellyGreen => Color.FromArgb(68, 148, 74, 255);
    public static Color Keppel => Color.FromArgb(58, 176, 158, 255);
    /// <summary>
    /// Kesari closes this range of names and repeats IndiaSaffron's values (255, 153, 52). A
    /// reverse lookup from a colour value to a name therefore finds two candidates, and which one
    /// it returns depends only on the search order.
    /// </summary>
    public static Color Kesari => Color.FromArgb(255, 153, 52, 255);
  }
}
