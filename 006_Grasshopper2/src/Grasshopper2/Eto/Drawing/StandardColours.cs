/*
 * Supplies a fixed palette of named, fully opaque colours as static read-only properties on a
 * static partial class, so callers never create an instance. Each property is expression-bodied,
 * so its getter runs on every access and builds the colour afresh through Eto's Color.FromArgb.
 * Eto's argument order is red, green, blue, then alpha. The properties share no state and depend
 * on no call order, so they can be read from anywhere in any sequence. Entries are laid out in
 * ordinal, case-sensitive order of their names, which is why all-capital names precede mixed-case
 * ones with the same first letter.
 */
namespace Grasshopper2.Eto.Drawing
{
  public static partial class StandardColours
  {
    /// <summary>
    /// The four arguments are red, green and blue channels in the 0 to 255 range, followed by
    /// alpha. Alpha is 255 in every entry of this class, so none of these colours blends with what
    /// lies beneath it when drawn. Here red 176, green 188 and blue 110 give hex B0BC6E.
    /// </summary>
    public static global::Eto.Drawing.Color AbsintheGreen => global::Eto.Drawing.Color.FromArgb(176, 188, 110, 255);
    public static global::Eto.Drawing.Color AcajouRed => global::Eto.Drawing.Color.FromArgb(152, 69, 74, 255);
    public static global::Eto.Drawing.Color AcetinBlue => global::Eto.Drawing.Color.FromArgb(79, 84, 112, 255);
    public static global::Eto.Drawing.Color AckermannsGreen => global::Eto.Drawing.Color.FromArgb(75, 136, 104, 255);
    public static global::Eto.Drawing.Color AconiteViolet => global::Eto.Drawing.Color.FromArgb(139, 97, 136, 255);
    public static global::Eto.Drawing.Color AeoniumPurple => global::Eto.Drawing.Color.FromArgb(90, 43, 55, 255);
    /// <summary>
    /// The getter has no backing field, so each read of a property such as this one calls FromArgb
    /// again. Because Eto's Color is a struct, the caller gets its own value. Changing a copy
    /// obtained from here cannot alter what the next read returns.
    /// </summary>
    public static global::Eto.Drawing.Color Aero => global::Eto.Drawing.Color.FromArgb(124, 185, 232, 255);
    public static global::Eto.Drawing.Color AgeratumViolet => global::Eto.Drawing.Color.FromArgb(157, 136, 163, 255);
    /// <summary>
    /// Several names share a stem and differ only by an underscore suffix, such as the three
    /// AirForceBlue variants at this point. Each is an independent property with its own channel
    /// values, and nothing ties them together in code. The suffix is simply part of the identifier,
    /// and callers must spell it exactly.
    /// </summary>
    public static global::Eto.Drawing.Color AirForceBlue_RAF => global::Eto.Drawing.Color.FromArgb(93, 138, 168, 255);
    public static global::Eto.Drawing.Color AirForceBlue_USAF => global::Eto.Drawing.Color.FromArgb(0, 48, 143, 255);
    public static global::Eto.Drawing.Color AirForceBlue_USAFA => global::Eto.Drawing.Color.FromArgb(0, 79, 152, 255);
    public static global::Eto.Drawing.Color AirSuperiorityBlue => global::Eto.Drawing.Color.FromArgb(114, 160, 193, 255);
    public static global::Eto.Drawing.Color Alabaster => global::Eto.Drawing.Color.FromArgb(236, 213, 197, 255);
    /// <summary>
    /// This entry's channel triple, 240, 248, 255, is the same one the CSS colour keyword of the
    /// same name uses. A colour parsed elsewhere from that keyword would therefore carry equal red,
    /// green and blue bytes, assuming the same full alpha.
    /// </summary>
    public static global::Eto.Drawing.Color AliceBlue => global::Eto.Drawing.Color.FromArgb(240, 248, 255, 255);
    public static global::Eto.Drawing.Color AlizarinCrimson => global::Eto.Drawing.Color.FromArgb(181, 27, 57, 255);
    public static global::Eto.Drawing.Color AlizarineBlue => global::Eto.Drawing.Color.FromArgb(59, 77, 117, 255);
    /// <summary>
    /// Names differing by a single letter, like AlizarinCrimson, AlizarineBlue and AlizarinePink,
    /// are distinct members with unrelated values. In ordinal order the shorter stem AlizarinC
    /// sorts first, because 'C' has a lower code than 'e'.
    /// </summary>
    public static global::Eto.Drawing.Color AlizarinePink => global::Eto.Drawing.Color.FromArgb(249, 150, 155, 255);
    public static global::Eto.Drawing.Color Almond => global::Eto.Drawing.Color.FromArgb(238, 225, 204, 255);
    public static global::Eto.Drawing.Color AlunitePink => global::Eto.Drawing.Color.FromArgb(253, 154, 140, 255);
    public static global::Eto.Drawing.Color Amaranth => global::Eto.Drawing.Color.FromArgb(229, 43, 85, 255);
    public static global::Eto.Drawing.Color AmaranthDeepPurple => global::Eto.Drawing.Color.FromArgb(159, 43, 104, 255);
    public static global::Eto.Drawing.Color AmaranthPink => global::Eto.Drawing.Color.FromArgb(241, 156, 187, 255);
    public static global::Eto.Drawing.Color AmaranthPurple => global::Eto.Drawing.Color.FromArgb(171, 39, 79, 255);
    public static global::Eto.Drawing.Color Amazon => global::Eto.Drawing.Color.FromArgb(59, 122, 87, 255);
    public static global::Eto.Drawing.Color Amber => global::Eto.Drawing.Color.FromArgb(253, 186, 0, 255);
    public static global::Eto.Drawing.Color AmberBrown => global::Eto.Drawing.Color.FromArgb(155, 81, 35, 255);
    public static global::Eto.Drawing.Color AmberYellow => global::Eto.Drawing.Color.FromArgb(227, 201, 107, 255);
    public static global::Eto.Drawing.Color AmelloidesBlue => global::Eto.Drawing.Color.FromArgb(193, 208, 241, 255);
    public static global::Eto.Drawing.Color AmericanGreen => global::Eto.Drawing.Color.FromArgb(96, 134, 108, 255);
    public static global::Eto.Drawing.Color Amethyst => global::Eto.Drawing.Color.FromArgb(131, 67, 145, 255);
    public static global::Eto.Drawing.Color AmparoBlue => global::Eto.Drawing.Color.FromArgb(116, 158, 217, 255);
    public static global::Eto.Drawing.Color AmparoPurple => global::Eto.Drawing.Color.FromArgb(175, 112, 189, 255);
    public static global::Eto.Drawing.Color AndoverGreen => global::Eto.Drawing.Color.FromArgb(106, 110, 89, 255);
    public static global::Eto.Drawing.Color AndroidGreen => global::Eto.Drawing.Color.FromArgb(164, 198, 57, 255);
    public static global::Eto.Drawing.Color AngustifoliaBlue => global::Eto.Drawing.Color.FromArgb(137, 179, 238, 255);
    public static global::Eto.Drawing.Color AnilineBlack => global::Eto.Drawing.Color.FromArgb(82, 62, 61, 255);
    public static global::Eto.Drawing.Color AnilineLilac => global::Eto.Drawing.Color.FromArgb(164, 171, 198, 255);
    public static global::Eto.Drawing.Color AnilineYellow => global::Eto.Drawing.Color.FromArgb(205, 152, 8, 255);
    public static global::Eto.Drawing.Color AnthraceneGreen => global::Eto.Drawing.Color.FromArgb(24, 104, 97, 255);
    public static global::Eto.Drawing.Color AnthracenePurple => global::Eto.Drawing.Color.FromArgb(97, 69, 78, 255);
    public static global::Eto.Drawing.Color AnthraceneViolet => global::Eto.Drawing.Color.FromArgb(91, 68, 107, 255);
    public static global::Eto.Drawing.Color AntiflashWhite => global::Eto.Drawing.Color.FromArgb(242, 243, 244, 255);
    public static global::Eto.Drawing.Color AntimonyYellow => global::Eto.Drawing.Color.FromArgb(246, 188, 80, 255);
    public static global::Eto.Drawing.Color AntiqueBronze => global::Eto.Drawing.Color.FromArgb(102, 93, 30, 255);
    public static global::Eto.Drawing.Color AntiqueBrown => global::Eto.Drawing.Color.FromArgb(145, 86, 34, 255);
    public static global::Eto.Drawing.Color AntiqueFuchsia => global::Eto.Drawing.Color.FromArgb(145, 92, 131, 255);
    public static global::Eto.Drawing.Color AntiqueGreen => global::Eto.Drawing.Color.FromArgb(54, 88, 77, 255);
    public static global::Eto.Drawing.Color AntiqueRuby => global::Eto.Drawing.Color.FromArgb(132, 27, 45, 255);
    public static global::Eto.Drawing.Color AntiqueWhite => global::Eto.Drawing.Color.FromArgb(250, 235, 215, 255);
    public static global::Eto.Drawing.Color AntwerpBlue => global::Eto.Drawing.Color.FromArgb(3, 97, 149, 255);
    public static global::Eto.Drawing.Color AphyllaViolet => global::Eto.Drawing.Color.FromArgb(173, 174, 234, 255);
    public static global::Eto.Drawing.Color AppleGreen => global::Eto.Drawing.Color.FromArgb(141, 182, 0, 255);
    public static global::Eto.Drawing.Color Apricot => global::Eto.Drawing.Color.FromArgb(251, 206, 177, 255);
    public static global::Eto.Drawing.Color ApricotBuff => global::Eto.Drawing.Color.FromArgb(255, 164, 110, 255);
    public static global::Eto.Drawing.Color ApricotOrange => global::Eto.Drawing.Color.FromArgb(240, 132, 81, 255);
    public static global::Eto.Drawing.Color ApricotYellow => global::Eto.Drawing.Color.FromArgb(252, 211, 138, 255);
    public static global::Eto.Drawing.Color Aqua => global::Eto.Drawing.Color.FromArgb(156, 215, 220, 255);
    public static global::Eto.Drawing.Color Aquamarine => global::Eto.Drawing.Color.FromArgb(102, 170, 188, 255);
    /// <summary>
    /// AquamarinePigment is not derived from Aquamarine on the line above. It has its own values,
    /// 0, 255, 191, against 102, 170, 188. Similar names in this palette carry no guaranteed
    /// relation between their channels.
    /// </summary>
    public static global::Eto.Drawing.Color AquamarinePigment => global::Eto.Drawing.Color.FromArgb(0, 255, 191, 255);
    public static global::Eto.Drawing.Color ArcticusPink => global::Eto.Drawing.Color.FromArgb(227, 137, 202, 255);
    public static global::Eto.Drawing.Color ArgusBrown => global::Eto.Drawing.Color.FromArgb(122, 70, 44, 255);
    public static global::Eto.Drawing.Color ArgylePurple => global::Eto.Drawing.Color.FromArgb(181, 133, 157, 255);
    public static global::Eto.Drawing.Color ArmyBrown => global::Eto.Drawing.Color.FromArgb(148, 103, 90, 255);
    public static global::Eto.Drawing.Color ArmyGreen => global::Eto.Drawing.Color.FromArgb(75, 83, 32, 255);
    public static global::Eto.Drawing.Color ArsenoliteYellow => global::Eto.Drawing.Color.FromArgb(253, 195, 56, 255);
    public static global::Eto.Drawing.Color ArtemisiaGreen => global::Eto.Drawing.Color.FromArgb(100, 131, 120, 255);
    public static global::Eto.Drawing.Color Artichoke => global::Eto.Drawing.Color.FromArgb(143, 151, 121, 255);
    public static global::Eto.Drawing.Color ArylideYellow => global::Eto.Drawing.Color.FromArgb(233, 214, 107, 255);
    public static global::Eto.Drawing.Color AshGrey => global::Eto.Drawing.Color.FromArgb(178, 190, 181, 255);
    /// <summary>
    /// Ordinal ordering explains the placement here. AshGrey precedes AshesofRose because uppercase
    /// 'G' (code 71) sorts before lowercase 'e' (code 101), even though a case-insensitive sort
    /// would swap them.
    /// </summary>
    public static global::Eto.Drawing.Color AshesofRose => global::Eto.Drawing.Color.FromArgb(192, 128, 129, 255);
    public static global::Eto.Drawing.Color AsphodelGreen => global::Eto.Drawing.Color.FromArgb(143, 162, 111, 255);
    public static global::Eto.Drawing.Color AsterPurple => global::Eto.Drawing.Color.FromArgb(129, 49, 89, 255);
    public static global::Eto.Drawing.Color AtlapetesGreen => global::Eto.Drawing.Color.FromArgb(209, 209, 131, 255);
    public static global::Eto.Drawing.Color AtrataViolet => global::Eto.Drawing.Color.FromArgb(69, 55, 89, 255);
    public static global::Eto.Drawing.Color Aubergine => global::Eto.Drawing.Color.FromArgb(65, 29, 61, 255);
    public static global::Eto.Drawing.Color Auburn => global::Eto.Drawing.Color.FromArgb(140, 62, 43, 255);
    public static global::Eto.Drawing.Color Aureolin => global::Eto.Drawing.Color.FromArgb(240, 230, 81, 255);
    public static global::Eto.Drawing.Color AuriculaPurple => global::Eto.Drawing.Color.FromArgb(124, 58, 90, 255);
    public static global::Eto.Drawing.Color AutumnalePurple => global::Eto.Drawing.Color.FromArgb(220, 174, 224, 255);
    public static global::Eto.Drawing.Color AvellanaYellow => global::Eto.Drawing.Color.FromArgb(236, 227, 116, 255);
    public static global::Eto.Drawing.Color Avellaneous => global::Eto.Drawing.Color.FromArgb(198, 160, 139, 255);
    public static global::Eto.Drawing.Color Avocado => global::Eto.Drawing.Color.FromArgb(86, 130, 3, 255);
    /// <summary>
    /// As a worked example, red 0, green 127 and blue 255 give hex 007FFF. Eto stores channels as
    /// floats, so this colour reads back with green near 127/255, about 0.498, and blue exactly
    /// 1.0.
    /// </summary>
    public static global::Eto.Drawing.Color Azure => global::Eto.Drawing.Color.FromArgb(0, 127, 255, 255);
    public static global::Eto.Drawing.Color AzuriteBlue => global::Eto.Drawing.Color.FromArgb(66, 64, 106, 255);
    /// <summary>
    /// The value 0, 66, 37 appears again further down under BritishRacingGreen. Both getters build
    /// colours from identical component values, so a component-wise comparison of the two results
    /// finds them equal. Editing one entry does not update the other.
    /// </summary>
    public static global::Eto.Drawing.Color BRG => global::Eto.Drawing.Color.FromArgb(0, 66, 37, 255);
    public static global::Eto.Drawing.Color BabyBlue => global::Eto.Drawing.Color.FromArgb(137, 207, 240, 255);
    public static global::Eto.Drawing.Color BabyBlueEyes => global::Eto.Drawing.Color.FromArgb(161, 202, 241, 255);
    public static global::Eto.Drawing.Color BabyPink => global::Eto.Drawing.Color.FromArgb(244, 194, 194, 255);
    public static global::Eto.Drawing.Color BachelorsButtonBlue => global::Eto.Drawing.Color.FromArgb(140, 158, 233, 255);
    public static global::Eto.Drawing.Color Badious => global::Eto.Drawing.Color.FromArgb(149, 69, 53, 255);
    public static global::Eto.Drawing.Color BakerMillerPink => global::Eto.Drawing.Color.FromArgb(255, 145, 175, 255);
    public static global::Eto.Drawing.Color BantryBayPink => global::Eto.Drawing.Color.FromArgb(241, 101, 152, 255);
    public static global::Eto.Drawing.Color BariumYellow => global::Eto.Drawing.Color.FromArgb(233, 223, 168, 255);
    public static global::Eto.Drawing.Color BarnRed => global::Eto.Drawing.Color.FromArgb(124, 10, 2, 255);
    public static global::Eto.Drawing.Color BarytaYellow => global::Eto.Drawing.Color.FromArgb(239, 221, 163, 255);
    public static global::Eto.Drawing.Color BattleshipGrey => global::Eto.Drawing.Color.FromArgb(132, 132, 130, 255);
    public static global::Eto.Drawing.Color Bay => global::Eto.Drawing.Color.FromArgb(101, 60, 48, 255);
    public static global::Eto.Drawing.Color Beach => global::Eto.Drawing.Color.FromArgb(194, 178, 128, 255);
    public static global::Eto.Drawing.Color BeauBlue => global::Eto.Drawing.Color.FromArgb(188, 212, 230, 255);
    public static global::Eto.Drawing.Color Beaver => global::Eto.Drawing.Color.FromArgb(102, 64, 43, 255);
    public static global::Eto.Drawing.Color BegoniaRose => global::Eto.Drawing.Color.FromArgb(253, 110, 113, 255);
    public static global::Eto.Drawing.Color Beige => global::Eto.Drawing.Color.FromArgb(241, 231, 200, 255);
    public static global::Eto.Drawing.Color BenzoBrown => global::Eto.Drawing.Color.FromArgb(130, 109, 101, 255);
    public static global::Eto.Drawing.Color BenzolGreen => global::Eto.Drawing.Color.FromArgb(10, 153, 167, 255);
    public static global::Eto.Drawing.Color BerlinBlue => global::Eto.Drawing.Color.FromArgb(11, 17, 105, 255);
    public static global::Eto.Drawing.Color BerylBlue => global::Eto.Drawing.Color.FromArgb(176, 213, 220, 255);
    public static global::Eto.Drawing.Color BerylGreen => global::Eto.Drawing.Color.FromArgb(81, 195, 193, 255);
    /// <summary>
    /// A channel value of 255 is the upper limit of the accepted range. In this entry green and
    /// blue sit at that limit while red is 178, giving hex B2FFFF.
    /// </summary>
    public static global::Eto.Drawing.Color BianchiGreen => global::Eto.Drawing.Color.FromArgb(178, 255, 255, 255);
    public static global::Eto.Drawing.Color BiceGreen => global::Eto.Drawing.Color.FromArgb(118, 141, 99, 255);
    public static global::Eto.Drawing.Color BiscayGreen => global::Eto.Drawing.Color.FromArgb(141, 150, 84, 255);
    public static global::Eto.Drawing.Color BishopsViolet => global::Eto.Drawing.Color.FromArgb(160, 100, 136, 255);
    public static global::Eto.Drawing.Color Bistre => global::Eto.Drawing.Color.FromArgb(67, 45, 30, 255);
    public static global::Eto.Drawing.Color BistreBrown => global::Eto.Drawing.Color.FromArgb(172, 140, 64, 255);
    public static global::Eto.Drawing.Color BitterLemon => global::Eto.Drawing.Color.FromArgb(202, 224, 13, 255);
    public static global::Eto.Drawing.Color BittersweetOrange => global::Eto.Drawing.Color.FromArgb(252, 134, 68, 255);
    public static global::Eto.Drawing.Color BittersweetPink => global::Eto.Drawing.Color.FromArgb(254, 145, 105, 255);
    /// <summary>
    /// This entry is the only one here with all three colour channels at zero. Alpha is still 255,
    /// so the result is opaque black and not a transparent colour.
    /// </summary>
    public static global::Eto.Drawing.Color Black => global::Eto.Drawing.Color.FromArgb(0, 0, 0, 255);
    public static global::Eto.Drawing.Color BlackBean => global::Eto.Drawing.Color.FromArgb(61, 12, 2, 255);
    /// <summary>
    /// The channels 75, 54, 33 are repeated verbatim by CaféNoir below. Either property yields a
    /// colour with the same components.
    /// </summary>
    public static global::Eto.Drawing.Color BlackCoffee => global::Eto.Drawing.Color.FromArgb(75, 54, 33, 255);
    public static global::Eto.Drawing.Color BlackOlive => global::Eto.Drawing.Color.FromArgb(59, 60, 54, 255);
    public static global::Eto.Drawing.Color BlancsBlue => global::Eto.Drawing.Color.FromArgb(52, 112, 165, 255);
    public static global::Eto.Drawing.Color BlancsViolet => global::Eto.Drawing.Color.FromArgb(95, 75, 124, 255);
    /// <summary>
    /// The orange 255, 121, 0 is duplicated by CaltransOrange further down. The two are separate
    /// getters with no link between them, so each must be edited on its own.
    /// </summary>
    public static global::Eto.Drawing.Color BlazeOrange => global::Eto.Drawing.Color.FromArgb(255, 121, 0, 255);
    public static global::Eto.Drawing.Color BleudeFrance => global::Eto.Drawing.Color.FromArgb(49, 140, 231, 255);
    public static global::Eto.Drawing.Color BloodRed => global::Eto.Drawing.Color.FromArgb(102, 0, 0, 255);
    /// <summary>
    /// The property named Blue resolves to 0, 107, 188, which is hex 006BBC, and not to a colour
    /// whose blue channel is saturated. Code comparing against this member gets exactly these
    /// components.
    /// </summary>
    public static global::Eto.Drawing.Color Blue => global::Eto.Drawing.Color.FromArgb(0, 107, 188, 255);
    public static global::Eto.Drawing.Color Blush => global::Eto.Drawing.Color.FromArgb(220, 90, 135, 255);
    public static global::Eto.Drawing.Color Bole => global::Eto.Drawing.Color.FromArgb(112, 40, 21, 255);
    public static global::Eto.Drawing.Color BondiBlue => global::Eto.Drawing.Color.FromArgb(0, 149, 182, 255);
    public static global::Eto.Drawing.Color Bone => global::Eto.Drawing.Color.FromArgb(227, 217, 197, 255);
    public static global::Eto.Drawing.Color BoneBrown => global::Eto.Drawing.Color.FromArgb(90, 71, 65, 255);
    public static global::Eto.Drawing.Color Bordeaux => global::Eto.Drawing.Color.FromArgb(109, 42, 56, 255);
    public static global::Eto.Drawing.Color BottleGreen => global::Eto.Drawing.Color.FromArgb(31, 86, 68, 255);
    public static global::Eto.Drawing.Color BougainvilleaPink => global::Eto.Drawing.Color.FromArgb(179, 59, 152, 255);
    public static global::Eto.Drawing.Color BradleysBlue => global::Eto.Drawing.Color.FromArgb(67, 107, 199, 255);
    public static global::Eto.Drawing.Color BradleysViolet => global::Eto.Drawing.Color.FromArgb(125, 85, 151, 255);
    public static global::Eto.Drawing.Color BraunherzPurple => global::Eto.Drawing.Color.FromArgb(199, 203, 234, 255);
    public static global::Eto.Drawing.Color BrazilRed => global::Eto.Drawing.Color.FromArgb(180, 55, 42, 255);
    public static global::Eto.Drawing.Color BremenBlue => global::Eto.Drawing.Color.FromArgb(112, 194, 205, 255);
    public static global::Eto.Drawing.Color BrickRed => global::Eto.Drawing.Color.FromArgb(164, 70, 55, 255);
    /// <summary>
    /// This line matches BRG above component for component, 0, 66, 37. Ordinal sorting places BRG
    /// among the early B names and this entry later, so the two duplicates are far apart in the
    /// listing.
    /// </summary>
    public static global::Eto.Drawing.Color BritishRacingGreen => global::Eto.Drawing.Color.FromArgb(0, 66, 37, 255);
    public static global::Eto.Drawing.Color Bronze => global::Eto.Drawing.Color.FromArgb(205, 127, 50, 255);
    public static global::Eto.Drawing.Color Brown => global::Eto.Drawing.Color.FromArgb(134, 70, 22, 255);
    public static global::Eto.Drawing.Color BrownOchre => global::Eto.Drawing.Color.FromArgb(87, 48, 5, 255);
    public static global::Eto.Drawing.Color BrugmansiaYellow => global::Eto.Drawing.Color.FromArgb(226, 225, 155, 255);
    public static global::Eto.Drawing.Color BrunswickGreen => global::Eto.Drawing.Color.FromArgb(27, 77, 38, 255);
    public static global::Eto.Drawing.Color BrunswickRed => global::Eto.Drawing.Color.FromArgb(88, 45, 57, 255);
    public static global::Eto.Drawing.Color BrusselsBrown => global::Eto.Drawing.Color.FromArgb(107, 72, 45, 255);
    public static global::Eto.Drawing.Color Bubbles => global::Eto.Drawing.Color.FromArgb(231, 254, 255, 255);
    public static global::Eto.Drawing.Color BuckthornBrown => global::Eto.Drawing.Color.FromArgb(186, 127, 70, 255);
    public static global::Eto.Drawing.Color BudGreen => global::Eto.Drawing.Color.FromArgb(163, 209, 130, 255);
    public static global::Eto.Drawing.Color Buff => global::Eto.Drawing.Color.FromArgb(224, 171, 118, 255);
    public static global::Eto.Drawing.Color BuffPink => global::Eto.Drawing.Color.FromArgb(240, 178, 153, 255);
    public static global::Eto.Drawing.Color BuffYellow => global::Eto.Drawing.Color.FromArgb(254, 206, 126, 255);
    public static global::Eto.Drawing.Color BuffyBrown => global::Eto.Drawing.Color.FromArgb(158, 122, 94, 255);
    public static global::Eto.Drawing.Color BuffyCitrine => global::Eto.Drawing.Color.FromArgb(164, 131, 77, 255);
    public static global::Eto.Drawing.Color BuffyOlive => global::Eto.Drawing.Color.FromArgb(139, 119, 85, 255);
    public static global::Eto.Drawing.Color BulbocodiumPurple => global::Eto.Drawing.Color.FromArgb(214, 146, 212, 255);
    public static global::Eto.Drawing.Color Burgundy => global::Eto.Drawing.Color.FromArgb(144, 0, 32, 255);
    public static global::Eto.Drawing.Color BurnBlue => global::Eto.Drawing.Color.FromArgb(183, 194, 216, 255);
    public static global::Eto.Drawing.Color BurntLake => global::Eto.Drawing.Color.FromArgb(91, 49, 48, 255);
    public static global::Eto.Drawing.Color BurntOrange => global::Eto.Drawing.Color.FromArgb(210, 86, 0, 255);
    public static global::Eto.Drawing.Color BurntSienna => global::Eto.Drawing.Color.FromArgb(233, 116, 81, 255);
    public static global::Eto.Drawing.Color BurntUmber => global::Eto.Drawing.Color.FromArgb(138, 51, 36, 255);
    public static global::Eto.Drawing.Color Butterscotch => global::Eto.Drawing.Color.FromArgb(226, 163, 76, 255);
    public static global::Eto.Drawing.Color Byzantine => global::Eto.Drawing.Color.FromArgb(189, 51, 164, 255);
    public static global::Eto.Drawing.Color ByzantineBlue => global::Eto.Drawing.Color.FromArgb(52, 87, 213, 255);
    public static global::Eto.Drawing.Color Byzantium => global::Eto.Drawing.Color.FromArgb(112, 41, 99, 255);
    /// <summary>
    /// CMYKBlue and CMYKRed come before CacaoBrown because the second character 'M' (code 77) is
    /// lower than 'a' (code 97) under ordinal comparison. The same rule put BRG ahead of BabyBlue.
    /// </summary>
    public static global::Eto.Drawing.Color CMYKBlue => global::Eto.Drawing.Color.FromArgb(51, 51, 153, 255);
    public static global::Eto.Drawing.Color CMYKRed => global::Eto.Drawing.Color.FromArgb(237, 28, 36, 255);
    public static global::Eto.Drawing.Color CacaoBrown => global::Eto.Drawing.Color.FromArgb(178, 114, 92, 255);
    public static global::Eto.Drawing.Color Cadet => global::Eto.Drawing.Color.FromArgb(83, 104, 114, 255);
    public static global::Eto.Drawing.Color CadetBlue => global::Eto.Drawing.Color.FromArgb(95, 158, 160, 255);
    public static global::Eto.Drawing.Color CadetGrey => global::Eto.Drawing.Color.FromArgb(145, 163, 176, 255);
    public static global::Eto.Drawing.Color CadmiumOrange => global::Eto.Drawing.Color.FromArgb(254, 132, 0, 255);
    public static global::Eto.Drawing.Color CadmiumYellow => global::Eto.Drawing.Color.FromArgb(250, 162, 1, 255);
    /// <summary>
    /// The identifier contains a non-ASCII letter, which C# allows in names. Callers must use that
    /// exact character to reach the property. Its values repeat BlackCoffee, 75, 54, 33.
    /// </summary>
    public static global::Eto.Drawing.Color CaféNoir => global::Eto.Drawing.Color.FromArgb(75, 54, 33, 255);
    /// <summary>
    /// CaféauLait follows CaféNoir because uppercase 'N' sorts before lowercase 'a' in ordinal
    /// order. The shared prefix, including the accented letter, compares equal up to that point.
    /// </summary>
    public static global::Eto.Drawing.Color CaféauLait => global::Eto.Drawing.Color.FromArgb(166, 123, 91, 255);
    public static global::Eto.Drawing.Color CalamineBlue => global::Eto.Drawing.Color.FromArgb(118, 196, 209, 255);
    public static global::Eto.Drawing.Color CallaGreen => global::Eto.Drawing.Color.FromArgb(102, 111, 58, 255);
    public static global::Eto.Drawing.Color CallisteGreen => global::Eto.Drawing.Color.FromArgb(168, 172, 65, 255);
    /// <summary>
    /// The values 255, 121, 0 repeat BlazeOrange, so the two properties produce colours with
    /// identical components even though their names share no stem.
    /// </summary>
    public static global::Eto.Drawing.Color CaltransOrange => global::Eto.Drawing.Color.FromArgb(255, 121, 0, 255);
    public static global::Eto.Drawing.Color CambridgeBlue => global::Eto.Drawing.Color.FromArgb(163, 193, 173, 255);
    public static global::Eto.Drawing.Color Camel => global::Eto.Drawing.Color.FromArgb(174, 155, 130, 255);
    public static global::Eto.Drawing.Color CameoBrown => global::Eto.Drawing.Color.FromArgb(142, 92, 77, 255);
    public static global::Eto.Drawing.Color CameoPink => global::Eto.Drawing.Color.FromArgb(239, 187, 204, 255);
    public static global::Eto.Drawing.Color CampanulaBlue => global::Eto.Drawing.Color.FromArgb(135, 156, 215, 255);
    public static global::Eto.Drawing.Color CanaryYellow => global::Eto.Drawing.Color.FromArgb(254, 236, 4, 255);
    public static global::Eto.Drawing.Color CandyAppleRed => global::Eto.Drawing.Color.FromArgb(200, 0, 6, 255);
    public static global::Eto.Drawing.Color CandyPink => global::Eto.Drawing.Color.FromArgb(231, 121, 121, 255);
    public static global::Eto.Drawing.Color CapitoYellow => global::Eto.Drawing.Color.FromArgb(213, 219, 83, 255);
    public static global::Eto.Drawing.Color Capri => global::Eto.Drawing.Color.FromArgb(0, 94, 131, 255);
    /// <summary>
    /// The listing ends here with the last entry in ordinal order. Every property in the class
    /// follows the same pattern: one FromArgb call with alpha fixed at 255, and no validation or
    /// clamping in this code.
    /// </summary>
    public static global::Eto.Drawing.Color CapucineBuff => global::Eto.Drawing.Color.FromArgb(254, 194, 151, 255);
  }
}
