/*
 * Supplies a fixed palette of named, fully opaque colours as static read-only properties on a
 * static class, so callers read them as StandardColours.Name without creating an instance. Each
 * property is expression-bodied, so every read calls Eto's Color.FromArgb with four integer
 * literals and returns a fresh Color value. Nothing is cached, and no field or other state is
 * shared between properties, so reads can happen in any order and from any caller. The arguments
 * follow Eto's FromArgb overload (red, green, blue, then alpha), and every alpha here is 255.
 * Several names resolve to identical components, and the names run in ordinal, case-sensitive
 * order.
 */
namespace Grasshopper2.Eto.Drawing;

public static partial class StandardColours
{
  /// <summary>
  /// Eto's FromArgb takes red, green and blue before alpha, despite the alpha-first order its name
  /// suggests. The trailing 255 is therefore alpha, and 192, 128 and 129 are the red, green and
  /// blue channels. All four parameters are plain integers, so writing the arguments alpha-first
  /// still compiles but silently yields a different, partly transparent colour.
  /// </summary>
  public static global::Eto.Drawing.Color OldRose => global::Eto.Drawing.Color.FromArgb(192, 128, 129, 255);
  public static global::Eto.Drawing.Color OldSilver => global::Eto.Drawing.Color.FromArgb(124, 124, 121, 255);
  /// <summary>
  /// Low, close channel values such as 73, 69 and 60 give a near-black with a slight warm cast. The
  /// literals are used exactly as written, with no clamping or adjustment anywhere in the property.
  /// </summary>
  public static global::Eto.Drawing.Color OlivaceousBlack => global::Eto.Drawing.Color.FromArgb(73, 69, 60, 255);
  public static global::Eto.Drawing.Color Olive => global::Eto.Drawing.Color.FromArgb(134, 126, 54, 255);
  public static global::Eto.Drawing.Color OliveBuff => global::Eto.Drawing.Color.FromArgb(216, 194, 168, 255);
  public static global::Eto.Drawing.Color OliveDrab => global::Eto.Drawing.Color.FromArgb(87, 91, 66, 255);
  public static global::Eto.Drawing.Color OliveGrey => global::Eto.Drawing.Color.FromArgb(150, 155, 142, 255);
  public static global::Eto.Drawing.Color OliveLake => global::Eto.Drawing.Color.FromArgb(180, 150, 75, 255);
  public static global::Eto.Drawing.Color OliveOcher => global::Eto.Drawing.Color.FromArgb(215, 174, 77, 255);
  public static global::Eto.Drawing.Color OliveYellow => global::Eto.Drawing.Color.FromArgb(191, 175, 80, 255);
  public static global::Eto.Drawing.Color Olivine => global::Eto.Drawing.Color.FromArgb(154, 185, 115, 255);
  public static global::Eto.Drawing.Color OlympicBlue => global::Eto.Drawing.Color.FromArgb(70, 152, 211, 255);
  public static global::Eto.Drawing.Color OnionSkinPink => global::Eto.Drawing.Color.FromArgb(226, 149, 121, 255);
  public static global::Eto.Drawing.Color OnopordiumPurple => global::Eto.Drawing.Color.FromArgb(222, 180, 227, 255);
  public static global::Eto.Drawing.Color OntarioViolet => global::Eto.Drawing.Color.FromArgb(136, 150, 199, 255);
  public static global::Eto.Drawing.Color Onyx => global::Eto.Drawing.Color.FromArgb(50, 52, 50, 255);
  public static global::Eto.Drawing.Color OpalineGreen => global::Eto.Drawing.Color.FromArgb(215, 227, 202, 255);
  public static global::Eto.Drawing.Color OperaMauve => global::Eto.Drawing.Color.FromArgb(183, 132, 167, 255);
  /// <summary>
  /// Eto turns each integer channel into a float by dividing it by 255. Orange becomes red 1.0,
  /// green 127/255 ≈ 0.498 and blue 0.0. Every literal in this list lies between 0 and 255, so
  /// every resulting channel stays within 0 to 1.
  /// </summary>
  public static global::Eto.Drawing.Color Orange => global::Eto.Drawing.Color.FromArgb(255, 127, 0, 255);
  public static global::Eto.Drawing.Color OrangeBuff => global::Eto.Drawing.Color.FromArgb(255, 190, 104, 255);
  public static global::Eto.Drawing.Color OrangeChrome => global::Eto.Drawing.Color.FromArgb(255, 117, 17, 255);
  public static global::Eto.Drawing.Color OrangeCitrine => global::Eto.Drawing.Color.FromArgb(154, 110, 39, 255);
  public static global::Eto.Drawing.Color OrangeRufous => global::Eto.Drawing.Color.FromArgb(207, 93, 23, 255);
  public static global::Eto.Drawing.Color OrangeTawny => global::Eto.Drawing.Color.FromArgb(203, 109, 81, 255);
  /// <summary>
  /// Names sort by ordinal character codes, where every uppercase letter precedes every lowercase
  /// one. Orangepeel, with 'p' (112) at that position, therefore comes after OrangeTawny, with 'T'
  /// (84). A new entry placed by case-insensitive order would break this sequence.
  /// </summary>
  public static global::Eto.Drawing.Color Orangepeel => global::Eto.Drawing.Color.FromArgb(255, 160, 0, 255);
  public static global::Eto.Drawing.Color Orchid => global::Eto.Drawing.Color.FromArgb(218, 112, 214, 255);
  public static global::Eto.Drawing.Color OrientBlue => global::Eto.Drawing.Color.FromArgb(85, 135, 163, 255);
  public static global::Eto.Drawing.Color OrientPink => global::Eto.Drawing.Color.FromArgb(255, 194, 174, 255);
  public static global::Eto.Drawing.Color OrientalGreen => global::Eto.Drawing.Color.FromArgb(95, 168, 114, 255);
  /// <summary>
  /// OriginalMagenta holds 202, 31, 123, the same triple RichMagenta carries further down. Editing
  /// either one leaves the other as it is.
  /// </summary>
  public static global::Eto.Drawing.Color OriginalMagenta => global::Eto.Drawing.Color.FromArgb(202, 31, 123, 255);
  public static global::Eto.Drawing.Color OuralGreen => global::Eto.Drawing.Color.FromArgb(217, 224, 205, 255);
  public static global::Eto.Drawing.Color Oxblood => global::Eto.Drawing.Color.FromArgb(106, 15, 22, 255);
  /// <summary>
  /// A zero channel is valid input to FromArgb. After Eto's conversion, OxfordBlue becomes red 0.0,
  /// green 33/255 ≈ 0.129 and blue 71/255 ≈ 0.278.
  /// </summary>
  public static global::Eto.Drawing.Color OxfordBlue => global::Eto.Drawing.Color.FromArgb(0, 33, 71, 255);
  public static global::Eto.Drawing.Color OxideBlue => global::Eto.Drawing.Color.FromArgb(4, 130, 195, 255);
  /// <summary>
  /// PRUBlue precedes PakistanGreen for the same ordinal reason: its second character 'R' (82)
  /// sorts before 'a' (97). The identifier is used exactly as written, so callers must match its
  /// capitalisation.
  /// </summary>
  public static global::Eto.Drawing.Color PRUBlue => global::Eto.Drawing.Color.FromArgb(114, 160, 193, 255);
  public static global::Eto.Drawing.Color PakistanGreen => global::Eto.Drawing.Color.FromArgb(0, 99, 0, 255);
  public static global::Eto.Drawing.Color PalatinatePurple => global::Eto.Drawing.Color.FromArgb(124, 50, 125, 255);
  public static global::Eto.Drawing.Color PallidMethylBlue => global::Eto.Drawing.Color.FromArgb(205, 218, 230, 255);
  public static global::Eto.Drawing.Color Pansy => global::Eto.Drawing.Color.FromArgb(56, 23, 77, 255);
  public static global::Eto.Drawing.Color PansyPurple => global::Eto.Drawing.Color.FromArgb(120, 24, 74, 255);
  public static global::Eto.Drawing.Color PansyViolet => global::Eto.Drawing.Color.FromArgb(108, 56, 107, 255);
  public static global::Eto.Drawing.Color PaoloVeroneseGreen => global::Eto.Drawing.Color.FromArgb(0, 155, 125, 255);
  public static global::Eto.Drawing.Color PapayaWhip => global::Eto.Drawing.Color.FromArgb(255, 239, 213, 255);
  public static global::Eto.Drawing.Color Parchment => global::Eto.Drawing.Color.FromArgb(241, 233, 210, 255);
  public static global::Eto.Drawing.Color Paris => global::Eto.Drawing.Color.FromArgb(22, 92, 148, 255);
  /// <summary>
  /// ParisBlue and Parisian both hold 11, 17, 105, and PrussianBlue further down holds the same
  /// triple. Each property builds its own value from its own literals, so changing one leaves the
  /// other two unchanged. A change meant for all three has to be made in each of them.
  /// </summary>
  public static global::Eto.Drawing.Color ParisBlue => global::Eto.Drawing.Color.FromArgb(11, 17, 105, 255);
  public static global::Eto.Drawing.Color ParisGreen => global::Eto.Drawing.Color.FromArgb(147, 197, 146, 255);
  public static global::Eto.Drawing.Color Parisian => global::Eto.Drawing.Color.FromArgb(11, 17, 105, 255);
  public static global::Eto.Drawing.Color ParrotGreen => global::Eto.Drawing.Color.FromArgb(114, 115, 65, 255);
  public static global::Eto.Drawing.Color ParrotletGreen => global::Eto.Drawing.Color.FromArgb(208, 206, 142, 255);
  public static global::Eto.Drawing.Color ParulaBlue => global::Eto.Drawing.Color.FromArgb(113, 146, 166, 255);
  public static global::Eto.Drawing.Color PastelPink => global::Eto.Drawing.Color.FromArgb(222, 165, 164, 255);
  public static global::Eto.Drawing.Color PatentBlue => global::Eto.Drawing.Color.FromArgb(0, 85, 109, 255);
  public static global::Eto.Drawing.Color Patriarch => global::Eto.Drawing.Color.FromArgb(128, 0, 128, 255);
  public static global::Eto.Drawing.Color PaynesGrey => global::Eto.Drawing.Color.FromArgb(83, 104, 120, 255);
  public static global::Eto.Drawing.Color PeaGreen => global::Eto.Drawing.Color.FromArgb(144, 161, 131, 255);
  public static global::Eto.Drawing.Color Peach => global::Eto.Drawing.Color.FromArgb(255, 229, 180, 255);
  public static global::Eto.Drawing.Color PeachPuff => global::Eto.Drawing.Color.FromArgb(255, 218, 185, 255);
  public static global::Eto.Drawing.Color PeachRed => global::Eto.Drawing.Color.FromArgb(254, 110, 84, 255);
  public static global::Eto.Drawing.Color PeacockBlue => global::Eto.Drawing.Color.FromArgb(15, 109, 140, 255);
  public static global::Eto.Drawing.Color PeacockGreen => global::Eto.Drawing.Color.FromArgb(123, 157, 100, 255);
  public static global::Eto.Drawing.Color Pear => global::Eto.Drawing.Color.FromArgb(201, 218, 40, 255);
  public static global::Eto.Drawing.Color Pearl => global::Eto.Drawing.Color.FromArgb(241, 237, 225, 255);
  public static global::Eto.Drawing.Color PearlBlue => global::Eto.Drawing.Color.FromArgb(195, 192, 204, 255);
  public static global::Eto.Drawing.Color PearlGrey => global::Eto.Drawing.Color.FromArgb(198, 196, 195, 255);
  public static global::Eto.Drawing.Color PecanBrown => global::Eto.Drawing.Color.FromArgb(177, 109, 84, 255);
  public static global::Eto.Drawing.Color PerfectionPurple => global::Eto.Drawing.Color.FromArgb(203, 133, 214, 255);
  public static global::Eto.Drawing.Color PerillaPurple => global::Eto.Drawing.Color.FromArgb(128, 76, 93, 255);
  /// <summary>
  /// Periwinkle pairs a full blue channel (255) with equal red and green (204). Its red and green
  /// floats are both exactly 0.8 after division by 255.
  /// </summary>
  public static global::Eto.Drawing.Color Periwinkle => global::Eto.Drawing.Color.FromArgb(204, 204, 255, 255);
  public static global::Eto.Drawing.Color PersianBlue => global::Eto.Drawing.Color.FromArgb(28, 57, 187, 255);
  public static global::Eto.Drawing.Color PersianGreen => global::Eto.Drawing.Color.FromArgb(0, 166, 147, 255);
  public static global::Eto.Drawing.Color PersianIndigo => global::Eto.Drawing.Color.FromArgb(50, 18, 122, 255);
  public static global::Eto.Drawing.Color PersianLilac => global::Eto.Drawing.Color.FromArgb(218, 140, 156, 255);
  public static global::Eto.Drawing.Color PersianPink => global::Eto.Drawing.Color.FromArgb(247, 127, 190, 255);
  public static global::Eto.Drawing.Color PersianRed => global::Eto.Drawing.Color.FromArgb(200, 29, 17, 255);
  public static global::Eto.Drawing.Color PersianRose => global::Eto.Drawing.Color.FromArgb(254, 40, 162, 255);
  public static global::Eto.Drawing.Color Persianorange => global::Eto.Drawing.Color.FromArgb(217, 144, 88, 255);
  public static global::Eto.Drawing.Color Persimmon => global::Eto.Drawing.Color.FromArgb(236, 88, 0, 255);
  /// <summary>
  /// Peru and PeruvianBrown carry the same 205, 133, 63 triple. Code that tells colours apart by
  /// their components cannot distinguish these two names.
  /// </summary>
  public static global::Eto.Drawing.Color Peru => global::Eto.Drawing.Color.FromArgb(205, 133, 63, 255);
  public static global::Eto.Drawing.Color PeruvianBrown => global::Eto.Drawing.Color.FromArgb(205, 133, 63, 255);
  public static global::Eto.Drawing.Color PetuniaViolet => global::Eto.Drawing.Color.FromArgb(171, 85, 154, 255);
  public static global::Eto.Drawing.Color PhenylBlue => global::Eto.Drawing.Color.FromArgb(71, 95, 190, 255);
  public static global::Eto.Drawing.Color PhloxPink => global::Eto.Drawing.Color.FromArgb(225, 180, 221, 255);
  public static global::Eto.Drawing.Color PhloxPurple => global::Eto.Drawing.Color.FromArgb(135, 0, 116, 255);
  public static global::Eto.Drawing.Color PhoenicianPurple => global::Eto.Drawing.Color.FromArgb(102, 2, 60, 255);
  public static global::Eto.Drawing.Color PhosgeniteYellow => global::Eto.Drawing.Color.FromArgb(165, 145, 74, 255);
  /// <summary>
  /// PhthaloBlue and PhthalocyanineBlue, two lines down, share 0, 15, 137. An edit to one does not
  /// carry over to the other.
  /// </summary>
  public static global::Eto.Drawing.Color PhthaloBlue => global::Eto.Drawing.Color.FromArgb(0, 15, 137, 255);
  public static global::Eto.Drawing.Color PhthaloGreen => global::Eto.Drawing.Color.FromArgb(19, 129, 102, 255);
  public static global::Eto.Drawing.Color PhthalocyanineBlue => global::Eto.Drawing.Color.FromArgb(0, 15, 137, 255);
  public static global::Eto.Drawing.Color PhyteumaPurple => global::Eto.Drawing.Color.FromArgb(81, 77, 150, 255);
  public static global::Eto.Drawing.Color PicricYellow => global::Eto.Drawing.Color.FromArgb(242, 228, 122, 255);
  public static global::Eto.Drawing.Color PictonBlue => global::Eto.Drawing.Color.FromArgb(69, 177, 232, 255);
  public static global::Eto.Drawing.Color PictorialCarmine => global::Eto.Drawing.Color.FromArgb(195, 11, 78, 255);
  public static global::Eto.Drawing.Color PigmentBlue => global::Eto.Drawing.Color.FromArgb(51, 51, 153, 255);
  /// <summary>
  /// PigmentCyan matches ProcessCyan (0, 183, 235). PigmentMagenta matches PrintersMagenta and
  /// ProcessMagenta (255, 0, 144). PigmentYellow matches PrintersYellow and ProcessYellow (254,
  /// 236, 4). That gives two names for the cyan and three each for the magenta and the yellow.
  /// </summary>
  public static global::Eto.Drawing.Color PigmentCyan => global::Eto.Drawing.Color.FromArgb(0, 183, 235, 255);
  public static global::Eto.Drawing.Color PigmentGreen => global::Eto.Drawing.Color.FromArgb(22, 161, 64, 255);
  public static global::Eto.Drawing.Color PigmentMagenta => global::Eto.Drawing.Color.FromArgb(255, 0, 144, 255);
  /// <summary>
  /// PigmentRed holds the same 237, 28, 36 as Red further down. Neither is the pure 255, 0, 0
  /// channel maximum; that value is exposed as RGBRed.
  /// </summary>
  public static global::Eto.Drawing.Color PigmentRed => global::Eto.Drawing.Color.FromArgb(237, 28, 36, 255);
  public static global::Eto.Drawing.Color PigmentYellow => global::Eto.Drawing.Color.FromArgb(254, 236, 4, 255);
  public static global::Eto.Drawing.Color PinardYellow => global::Eto.Drawing.Color.FromArgb(249, 225, 142, 255);
  public static global::Eto.Drawing.Color PineGreen => global::Eto.Drawing.Color.FromArgb(59, 120, 97, 255);
  public static global::Eto.Drawing.Color Pink => global::Eto.Drawing.Color.FromArgb(255, 200, 214, 255);
  public static global::Eto.Drawing.Color PinkLace => global::Eto.Drawing.Color.FromArgb(255, 221, 244, 255);
  public static global::Eto.Drawing.Color Pistachio => global::Eto.Drawing.Color.FromArgb(147, 197, 114, 255);
  public static global::Eto.Drawing.Color PittaGreen => global::Eto.Drawing.Color.FromArgb(150, 218, 167, 255);
  public static global::Eto.Drawing.Color Platinum => global::Eto.Drawing.Color.FromArgb(229, 228, 226, 255);
  public static global::Eto.Drawing.Color PleromaViolet => global::Eto.Drawing.Color.FromArgb(130, 79, 147, 255);
  public static global::Eto.Drawing.Color Plum => global::Eto.Drawing.Color.FromArgb(75, 8, 63, 255);
  public static global::Eto.Drawing.Color PlumbagoBlue => global::Eto.Drawing.Color.FromArgb(189, 178, 193, 255);
  public static global::Eto.Drawing.Color PlumbagoGrey => global::Eto.Drawing.Color.FromArgb(144, 134, 146, 255);
  public static global::Eto.Drawing.Color PlumbagoSlate => global::Eto.Drawing.Color.FromArgb(97, 90, 104, 255);
  public static global::Eto.Drawing.Color Plumbeous => global::Eto.Drawing.Color.FromArgb(147, 149, 159, 255);
  public static global::Eto.Drawing.Color PlumbeousBlack => global::Eto.Drawing.Color.FromArgb(63, 61, 64, 255);
  public static global::Eto.Drawing.Color PlymouthPink => global::Eto.Drawing.Color.FromArgb(153, 122, 141, 255);
  public static global::Eto.Drawing.Color PoisGreen => global::Eto.Drawing.Color.FromArgb(123, 132, 93, 255);
  public static global::Eto.Drawing.Color PomegranatePurple => global::Eto.Drawing.Color.FromArgb(178, 46, 71, 255);
  public static global::Eto.Drawing.Color PompandPower => global::Eto.Drawing.Color.FromArgb(134, 96, 142, 255);
  public static global::Eto.Drawing.Color PompeianRed => global::Eto.Drawing.Color.FromArgb(152, 73, 71, 255);
  public static global::Eto.Drawing.Color PoppyGreen => global::Eto.Drawing.Color.FromArgb(104, 168, 119, 255);
  public static global::Eto.Drawing.Color Popstar => global::Eto.Drawing.Color.FromArgb(190, 79, 98, 255);
  public static global::Eto.Drawing.Color PorcelainBlue => global::Eto.Drawing.Color.FromArgb(97, 147, 156, 255);
  public static global::Eto.Drawing.Color PorcelainGreen => global::Eto.Drawing.Color.FromArgb(72, 128, 128, 255);
  public static global::Eto.Drawing.Color PortlandOrange => global::Eto.Drawing.Color.FromArgb(255, 90, 54, 255);
  public static global::Eto.Drawing.Color PowderBlue => global::Eto.Drawing.Color.FromArgb(158, 185, 212, 255);
  public static global::Eto.Drawing.Color PratensePurple => global::Eto.Drawing.Color.FromArgb(151, 152, 225, 255);
  public static global::Eto.Drawing.Color PrimleyBlue => global::Eto.Drawing.Color.FromArgb(196, 204, 231, 255);
  public static global::Eto.Drawing.Color PrimroseYellow => global::Eto.Drawing.Color.FromArgb(235, 222, 169, 255);
  public static global::Eto.Drawing.Color PrimulineYellow => global::Eto.Drawing.Color.FromArgb(236, 181, 64, 255);
  public static global::Eto.Drawing.Color PrintersMagenta => global::Eto.Drawing.Color.FromArgb(255, 0, 144, 255);
  public static global::Eto.Drawing.Color PrintersYellow => global::Eto.Drawing.Color.FromArgb(254, 236, 4, 255);
  public static global::Eto.Drawing.Color ProcessCyan => global::Eto.Drawing.Color.FromArgb(0, 183, 235, 255);
  public static global::Eto.Drawing.Color ProcessMagenta => global::Eto.Drawing.Color.FromArgb(255, 0, 144, 255);
  public static global::Eto.Drawing.Color ProcessYellow => global::Eto.Drawing.Color.FromArgb(254, 236, 4, 255);
  public static global::Eto.Drawing.Color ProutsBrown => global::Eto.Drawing.Color.FromArgb(109, 77, 58, 255);
  public static global::Eto.Drawing.Color PrunePurple => global::Eto.Drawing.Color.FromArgb(79, 42, 76, 255);
  /// <summary>
  /// PrussianBlue is the third name for 11, 17, 105, alongside ParisBlue and Parisian above.
  /// </summary>
  public static global::Eto.Drawing.Color PrussianBlue => global::Eto.Drawing.Color.FromArgb(11, 17, 105, 255);
  public static global::Eto.Drawing.Color PrussianGreen => global::Eto.Drawing.Color.FromArgb(32, 129, 124, 255);
  public static global::Eto.Drawing.Color PrussianRed => global::Eto.Drawing.Color.FromArgb(140, 84, 80, 255);
  public static global::Eto.Drawing.Color Puce => global::Eto.Drawing.Color.FromArgb(114, 47, 55, 255);
  /// <summary>
  /// Puce_MP keeps the underscore in its identifier. Ordinal order puts it directly after Puce,
  /// because Puce is its prefix, and Pumpkin follows it because 'm' sorts after 'c'. Its
  /// components, 169, 92, 104, differ from Puce's 114, 47, 55.
  /// </summary>
  public static global::Eto.Drawing.Color Puce_MP => global::Eto.Drawing.Color.FromArgb(169, 92, 104, 255);
  public static global::Eto.Drawing.Color Pumpkin => global::Eto.Drawing.Color.FromArgb(255, 117, 24, 255);
  public static global::Eto.Drawing.Color PuritanGrey => global::Eto.Drawing.Color.FromArgb(171, 186, 190, 255);
  /// <summary>
  /// Purple here is 125, 0, 155, not the 128, 0, 128 of Patriarch above. The two names give
  /// different colours and are not interchangeable.
  /// </summary>
  public static global::Eto.Drawing.Color Purple => global::Eto.Drawing.Color.FromArgb(125, 0, 155, 255);
  public static global::Eto.Drawing.Color PurpleNavy => global::Eto.Drawing.Color.FromArgb(78, 81, 128, 255);
  public static global::Eto.Drawing.Color PurpleOchre => global::Eto.Drawing.Color.FromArgb(159, 139, 158, 255);
  public static global::Eto.Drawing.Color Purpura => global::Eto.Drawing.Color.FromArgb(154, 78, 174, 255);
  public static global::Eto.Drawing.Color PygmyBrown => global::Eto.Drawing.Color.FromArgb(237, 181, 139, 255);
  public static global::Eto.Drawing.Color PyriteYellow => global::Eto.Drawing.Color.FromArgb(181, 157, 57, 255);
  public static global::Eto.Drawing.Color PyromorphiteGreen => global::Eto.Drawing.Color.FromArgb(108, 119, 77, 255);
  public static global::Eto.Drawing.Color QuakerDrab => global::Eto.Drawing.Color.FromArgb(134, 124, 122, 255);
  public static global::Eto.Drawing.Color QueenBlue => global::Eto.Drawing.Color.FromArgb(67, 107, 149, 255);
  public static global::Eto.Drawing.Color QueenPink => global::Eto.Drawing.Color.FromArgb(232, 204, 215, 255);
  /// <summary>
  /// QueenoftheNightPurple follows QueenPink because uppercase 'P' (80) sorts before lowercase 'o'
  /// (111) in ordinal order.
  /// </summary>
  public static global::Eto.Drawing.Color QueenoftheNightPurple => global::Eto.Drawing.Color.FromArgb(69, 49, 87, 255);
  public static global::Eto.Drawing.Color QuinacridoneMagenta => global::Eto.Drawing.Color.FromArgb(165, 35, 83, 255);
  /// <summary>
  /// The six RGB entries use only the channel extremes 0 and 255. One full channel gives blue,
  /// green or red, and two full channels give cyan, magenta or yellow. For example, RGBCyan has red
  /// 0, green 255 and blue 255, which Eto stores as 0.0, 1.0 and 1.0.
  /// </summary>
  public static global::Eto.Drawing.Color RGBBlue => global::Eto.Drawing.Color.FromArgb(0, 0, 255, 255);
  public static global::Eto.Drawing.Color RGBCyan => global::Eto.Drawing.Color.FromArgb(0, 255, 255, 255);
  public static global::Eto.Drawing.Color RGBGreen => global::Eto.Drawing.Color.FromArgb(0, 255, 0, 255);
  public static global::Eto.Drawing.Color RGBMagenta => global::Eto.Drawing.Color.FromArgb(255, 0, 255, 255);
  public static global::Eto.Drawing.Color RGBRed => global::Eto.Drawing.Color.FromArgb(255, 0, 0, 255);
  public static global::Eto.Drawing.Color RGBYellow => global::Eto.Drawing.Color.FromArgb(255, 255, 0, 255);
  /// <summary>
  /// RainetteGreen follows RGBYellow because, at the second character, 'G' (71) precedes 'a' (97).
  /// </summary>
  public static global::Eto.Drawing.Color RainetteGreen => global::Eto.Drawing.Color.FromArgb(157, 151, 82, 255);
  public static global::Eto.Drawing.Color RaisinBlack => global::Eto.Drawing.Color.FromArgb(36, 33, 36, 255);
  public static global::Eto.Drawing.Color RaisinPurple => global::Eto.Drawing.Color.FromArgb(111, 55, 95, 255);
  public static global::Eto.Drawing.Color Rajah => global::Eto.Drawing.Color.FromArgb(251, 171, 96, 255);
  public static global::Eto.Drawing.Color RamierBlue => global::Eto.Drawing.Color.FromArgb(134, 121, 143, 255);
  public static global::Eto.Drawing.Color Raspberry => global::Eto.Drawing.Color.FromArgb(227, 11, 92, 255);
  public static global::Eto.Drawing.Color RaspberryGlace => global::Eto.Drawing.Color.FromArgb(145, 95, 109, 255);
  /// <summary>
  /// RaspberryGloss repeats RaspberryGlace's 145, 95, 109 exactly.
  /// </summary>
  public static global::Eto.Drawing.Color RaspberryGloss => global::Eto.Drawing.Color.FromArgb(145, 95, 109, 255);
  public static global::Eto.Drawing.Color RaspberryRose => global::Eto.Drawing.Color.FromArgb(194, 86, 125, 255);
  public static global::Eto.Drawing.Color RawSienna => global::Eto.Drawing.Color.FromArgb(150, 84, 52, 255);
  public static global::Eto.Drawing.Color RawUmber => global::Eto.Drawing.Color.FromArgb(82, 53, 26, 255);
  /// <summary>
  /// Red resolves to 237, 28, 36, the same triple as PigmentRed. Code needing full-intensity red
  /// with no green or blue should read RGBRed instead.
  /// </summary>
  public static global::Eto.Drawing.Color Red => global::Eto.Drawing.Color.FromArgb(237, 28, 36, 255);
  public static global::Eto.Drawing.Color RedDevil => global::Eto.Drawing.Color.FromArgb(134, 1, 17, 255);
  public static global::Eto.Drawing.Color RedOchre => global::Eto.Drawing.Color.FromArgb(175, 53, 2, 255);
  public static global::Eto.Drawing.Color Redberry => global::Eto.Drawing.Color.FromArgb(142, 0, 71, 255);
  public static global::Eto.Drawing.Color Redpurple => global::Eto.Drawing.Color.FromArgb(228, 0, 120, 255);
  public static global::Eto.Drawing.Color Redwood => global::Eto.Drawing.Color.FromArgb(150, 57, 46, 255);
  public static global::Eto.Drawing.Color ReedYellow => global::Eto.Drawing.Color.FromArgb(222, 205, 135, 255);
  /// <summary>
  /// Regimental holds 50, 18, 122, identical to PersianIndigo. Each still builds its own value, so
  /// the two can be edited independently.
  /// </summary>
  public static global::Eto.Drawing.Color Regimental => global::Eto.Drawing.Color.FromArgb(50, 18, 122, 255);
  public static global::Eto.Drawing.Color RejaneGreen => global::Eto.Drawing.Color.FromArgb(158, 182, 147, 255);
  public static global::Eto.Drawing.Color ResedaGreen => global::Eto.Drawing.Color.FromArgb(88, 114, 69, 255);
  public static global::Eto.Drawing.Color ReseneTawnyPort => global::Eto.Drawing.Color.FromArgb(105, 37, 69, 255);
  public static global::Eto.Drawing.Color ResolutionBlue => global::Eto.Drawing.Color.FromArgb(0, 35, 135, 255);
  public static global::Eto.Drawing.Color RhodaminePurple => global::Eto.Drawing.Color.FromArgb(192, 52, 139, 255);
  public static global::Eto.Drawing.Color RhodocrositePink => global::Eto.Drawing.Color.FromArgb(253, 143, 180, 255);
  public static global::Eto.Drawing.Color RhodonitePink => global::Eto.Drawing.Color.FromArgb(224, 145, 155, 255);
  public static global::Eto.Drawing.Color RichCarmine => global::Eto.Drawing.Color.FromArgb(215, 0, 64, 255);
  public static global::Eto.Drawing.Color RichLilac => global::Eto.Drawing.Color.FromArgb(182, 102, 210, 255);
  /// <summary>
  /// RichMagenta repeats OriginalMagenta's 202, 31, 123.
  /// </summary>
  public static global::Eto.Drawing.Color RichMagenta => global::Eto.Drawing.Color.FromArgb(202, 31, 123, 255);
  public static global::Eto.Drawing.Color RidgwayAppleGreen => global::Eto.Drawing.Color.FromArgb(168, 186, 102, 255);
  public static global::Eto.Drawing.Color RidgwayAuburn => global::Eto.Drawing.Color.FromArgb(118, 75, 55, 255);
  public static global::Eto.Drawing.Color RidgwayBerlin => global::Eto.Drawing.Color.FromArgb(41, 83, 118, 255);
  /// <summary>
  /// Every property in this class body ends with alpha 255, so each colour is fully opaque. These
  /// properties have no setter and return only their literal components, so a caller wanting
  /// transparency has to derive a new Color from the returned value.
  /// </summary>
  public static global::Eto.Drawing.Color RidgwayCarmine => global::Eto.Drawing.Color.FromArgb(147, 37, 45, 255);
}
