/*
 * Supplies a fixed palette of named colours as static read-only properties, with names running
 * from Khaki through OldMauve in ordinal (character-code) order. Each property is built once by
 * Eto's Color.FromArgb from three 0–255 integers in red, green, blue order, with no alpha
 * argument, so the overload's default alpha applies. Initializers run when the static class is
 * first touched, and every later read returns the stored value. Nothing here reads other members
 * or keeps mutable state, so the only contract for callers is the name and its three channel
 * values.
 */
using Eto.Drawing;

namespace Grasshopper2.Eto.Drawing;

public static partial class StandardColours
{
    /// <summary>
    /// Each entry follows this pattern: a getter-only auto-property whose initializer runs once,
    /// with no setter, so no code can replace the value afterwards. For Khaki the channels are red
    /// 195, green 176 and blue 145, which is the hex triple C3B091 (195 = 0xC3, 176 = 0xB0, 145 =
    /// 0x91). Eto keeps channels as floats, so red becomes 195 / 255 ≈ 0.765.
    /// </summary>
    public static Color Khaki { get; } = Color.FromArgb(195, 176, 145);
    public static Color KildareGreen { get; } = Color.FromArgb(181, 186, 136);
    public static Color KillarneyGreen { get; } = Color.FromArgb(80, 155, 115);
    public static Color KingsBlue { get; } = Color.FromArgb(94, 164, 205);
    public static Color KnautiaViolet { get; } = Color.FromArgb(175, 174, 237);
    public static Color Kobi { get; } = Color.FromArgb(231, 159, 196);
    public static Color Kobicha { get; } = Color.FromArgb(107, 68, 35);
    public static Color KronbergsGreen { get; } = Color.FromArgb(127, 122, 83);
    /// <summary>
    /// LaFrancePink comes before LactifloraPurple because the order is ordinal: uppercase F (code
    /// 70) sorts ahead of lowercase c (code 99). A case-insensitive sort would swap them. New names
    /// keep the existing sequence only if they are placed by the same ordinal comparison.
    /// </summary>
    public static Color LaFrancePink { get; } = Color.FromArgb(254, 192, 195);
    public static Color LactifloraPurple { get; } = Color.FromArgb(169, 183, 236);
    public static Color LaeliaPink { get; } = Color.FromArgb(199, 145, 159);
    public static Color LagurusGreen { get; } = Color.FromArgb(227, 229, 188);
    public static Color LanguidLavender { get; } = Color.FromArgb(214, 202, 221);
    public static Color LapisLazuli { get; } = Color.FromArgb(38, 97, 156);
    public static Color LarodaPlum { get; } = Color.FromArgb(88, 45, 65);
    public static Color Latte { get; } = Color.FromArgb(166, 123, 91);
    public static Color LaurelGreen { get; } = Color.FromArgb(169, 186, 157);
    public static Color Lava { get; } = Color.FromArgb(207, 16, 32);
    public static Color Lavender { get; } = Color.FromArgb(181, 126, 220);
    /// <summary>
    /// Red and green are equal at 204 and blue is at its maximum of 255. Blue therefore dominates,
    /// at 204 / 255 = 0.8 for the other two channels.
    /// </summary>
    public static Color LavenderBlue { get; } = Color.FromArgb(204, 204, 255);
    public static Color LavenderBlush { get; } = Color.FromArgb(255, 240, 245);
    public static Color LavenderMist { get; } = Color.FromArgb(230, 230, 250);
    /// <summary>
    /// Green is near its top at 252 and blue is 0. Any value outside 0–255 passed to FromArgb here
    /// would not map onto the float 0–1 range the other entries use.
    /// </summary>
    public static Color LawnGreen { get; } = Color.FromArgb(124, 252, 0);
    public static Color LeafGreen { get; } = Color.FromArgb(83, 102, 74);
    public static Color LeitchsBlue { get; } = Color.FromArgb(1, 106, 175);
    public static Color Lemon { get; } = Color.FromArgb(253, 217, 6);
    public static Color LemonChiffon { get; } = Color.FromArgb(255, 250, 205);
    public static Color LemonChrome { get; } = Color.FromArgb(234, 197, 49);
    public static Color LettuceGreen { get; } = Color.FromArgb(126, 136, 66);
    public static Color LeucophaniteGreen { get; } = Color.FromArgb(227, 227, 165);
    public static Color Liberty { get; } = Color.FromArgb(84, 90, 167);
    public static Color LichenGreen { get; } = Color.FromArgb(197, 213, 207);
    public static Color Lilac { get; } = Color.FromArgb(182, 149, 192);
    public static Color LilacGrey { get; } = Color.FromArgb(203, 194, 198);
    public static Color LilyBlack { get; } = Color.FromArgb(79, 38, 57);
    public static Color LilyGreen { get; } = Color.FromArgb(87, 112, 108);
    /// <summary>
    /// The name does not imply pure green. Red is 191 and green 255, so callers must use these
    /// channel values, not expectations drawn from the name.
    /// </summary>
    public static Color Lime { get; } = Color.FromArgb(191, 255, 0);
    public static Color LincolnGreen { get; } = Color.FromArgb(99, 103, 73);
    public static Color Linen { get; } = Color.FromArgb(250, 240, 230);
    public static Color Lion { get; } = Color.FromArgb(202, 155, 99);
    public static Color Liquorice { get; } = Color.FromArgb(22, 20, 15);
    public static Color LiseranPurple { get; } = Color.FromArgb(177, 59, 124);
    public static Color LithoPurple { get; } = Color.FromArgb(122, 83, 134);
    public static Color Liver { get; } = Color.FromArgb(107, 66, 53);
    public static Color LiverChestnut { get; } = Color.FromArgb(103, 67, 58);
    public static Color LividBrown { get; } = Color.FromArgb(153, 107, 107);
    public static Color LividPink { get; } = Color.FromArgb(231, 198, 200);
    public static Color LividPurple { get; } = Color.FromArgb(135, 91, 120);
    public static Color LividViolet { get; } = Color.FromArgb(124, 88, 117);
    public static Color LobeliaViolet { get; } = Color.FromArgb(155, 138, 164);
    public static Color LumiereBlue { get; } = Color.FromArgb(153, 201, 200);
    public static Color LumiereGreen { get; } = Color.FromArgb(197, 210, 135);
    public static Color Lust { get; } = Color.FromArgb(230, 32, 32);
    public static Color LyonsBlue { get; } = Color.FromArgb(56, 78, 193);
    /// <summary>
    /// A zero channel is allowed. Madder has green 0, so its float green component is exactly 0.
    /// </summary>
    public static Color Madder { get; } = Color.FromArgb(165, 0, 33);
    public static Color MadderBlue { get; } = Color.FromArgb(111, 111, 139);
    public static Color MadderBrown { get; } = Color.FromArgb(114, 60, 59);
    public static Color MadderViolet { get; } = Color.FromArgb(103, 67, 110);
    /// <summary>
    /// Magenta and MagentaDye below hold identical components (202, 31, 123). Eto's Color is a
    /// struct compared by value, so an equality test cannot tell the two apart, and mapping a
    /// colour back to a name finds both. The same holds for Mallow and Mauve, Mint and MintLeaf,
    /// and NonphotoBlue and NonreproBlue.
    /// </summary>
    public static Color Magenta { get; } = Color.FromArgb(202, 31, 123);
    public static Color MagentaDye { get; } = Color.FromArgb(202, 31, 123);
    public static Color MagnesitePink { get; } = Color.FromArgb(245, 211, 191);
    public static Color Magnolia { get; } = Color.FromArgb(244, 233, 216);
    public static Color Mahogany { get; } = Color.FromArgb(192, 64, 0);
    public static Color Maize { get; } = Color.FromArgb(251, 236, 93);
    public static Color MaizeYellow { get; } = Color.FromArgb(245, 219, 165);
    public static Color Malachite { get; } = Color.FromArgb(11, 218, 81);
    /// <summary>
    /// Mallow is (224, 176, 255), the same value as Mauve further down. Changing one does not
    /// change the other, because each property has its own initializer.
    /// </summary>
    public static Color Mallow { get; } = Color.FromArgb(224, 176, 255);
    public static Color MallowPink { get; } = Color.FromArgb(233, 169, 218);
    public static Color MallowPurple { get; } = Color.FromArgb(212, 96, 166);
    public static Color ManganeseViolet { get; } = Color.FromArgb(141, 86, 148);
    public static Color Mango { get; } = Color.FromArgb(255, 201, 28);
    public static Color Mantis { get; } = Color.FromArgb(116, 195, 101);
    public static Color MardiGras { get; } = Color.FromArgb(136, 0, 133);
    public static Color Marengo { get; } = Color.FromArgb(76, 88, 102);
    public static Color MargueriteYellow { get; } = Color.FromArgb(236, 221, 200);
    public static Color MarianBlue { get; } = Color.FromArgb(225, 235, 238);
    public static Color Marigold { get; } = Color.FromArgb(234, 162, 33);
    public static Color MarineBlue { get; } = Color.FromArgb(11, 86, 121);
    public static Color Maroon { get; } = Color.FromArgb(86, 7, 12);
    public static Color MarsBrown { get; } = Color.FromArgb(117, 79, 65);
    public static Color MarsOrange { get; } = Color.FromArgb(214, 80, 34);
    public static Color MarsViolet { get; } = Color.FromArgb(103, 69, 76);
    public static Color MarsYellow { get; } = Color.FromArgb(205, 113, 5);
    public static Color MartiusYellow { get; } = Color.FromArgb(242, 233, 168);
    public static Color MassicotYellow { get; } = Color.FromArgb(236, 221, 178);
    public static Color MathewsBlue { get; } = Color.FromArgb(58, 148, 186);
    public static Color MathewsPurple { get; } = Color.FromArgb(170, 91, 158);
    /// <summary>
    /// Mauve repeats Mallow's channels, so it sorts into a different place yet compares equal to
    /// Mallow.
    /// </summary>
    public static Color Mauve { get; } = Color.FromArgb(224, 176, 255);
    public static Color MauveTaupe { get; } = Color.FromArgb(140, 86, 107);
    public static Color Mauvette { get; } = Color.FromArgb(242, 204, 228);
    public static Color MayGreen { get; } = Color.FromArgb(76, 145, 65);
    public static Color MayaBlue { get; } = Color.FromArgb(115, 194, 251);
    public static Color MazarineBlue { get; } = Color.FromArgb(132, 182, 225);
    public static Color MeadowGreen { get; } = Color.FromArgb(55, 109, 86);
    public static Color MedalBronze { get; } = Color.FromArgb(120, 84, 47);
    public static Color MediciBlue { get; } = Color.FromArgb(111, 141, 146);
    /// <summary>
    /// MediumLavenderPink follows MediciBlue because, after the shared "Medi", c (99) sorts before
    /// u (117).
    /// </summary>
    public static Color MediumLavenderPink { get; } = Color.FromArgb(207, 113, 175);
    public static Color MediumPersianBlue { get; } = Color.FromArgb(0, 103, 165);
    public static Color MellowApricot { get; } = Color.FromArgb(248, 184, 120);
    public static Color MellowYellow { get; } = Color.FromArgb(248, 222, 126);
    public static Color Melon { get; } = Color.FromArgb(250, 97, 107);
    public static Color MetallicGold { get; } = Color.FromArgb(228, 192, 76);
    public static Color MethylBlue { get; } = Color.FromArgb(39, 123, 201);
    public static Color MexicanPink { get; } = Color.FromArgb(228, 0, 124);
    public static Color MicroclineGreen { get; } = Color.FromArgb(205, 236, 227);
    /// <summary>
    /// Red and green are both 25 and blue is 112. In float terms that is about 0.098, 0.098 and
    /// 0.439.
    /// </summary>
    public static Color MidnightBlue { get; } = Color.FromArgb(25, 25, 112);
    public static Color MidnightGreen { get; } = Color.FromArgb(0, 76, 84);
    public static Color MignonetteGreen { get; } = Color.FromArgb(175, 159, 98);
    public static Color MikadoBrown { get; } = Color.FromArgb(163, 106, 77);
    public static Color MikadoOrange { get; } = Color.FromArgb(253, 143, 43);
    public static Color MikadoYellow { get; } = Color.FromArgb(255, 206, 12);
    public static Color MilariteYellow { get; } = Color.FromArgb(231, 226, 135);
    public static Color MilitarisGreen { get; } = Color.FromArgb(158, 191, 145);
    public static Color MimiPink { get; } = Color.FromArgb(255, 218, 233);
    public static Color Mindaro { get; } = Color.FromArgb(227, 249, 136);
    public static Color MineralGreen { get; } = Color.FromArgb(159, 188, 85);
    public static Color MineralGrey { get; } = Color.FromArgb(173, 176, 167);
    public static Color MineralRed { get; } = Color.FromArgb(130, 77, 79);
    public static Color Ming { get; } = Color.FromArgb(54, 116, 125);
    public static Color MinorBlue { get; } = Color.FromArgb(136, 150, 221);
    /// <summary>
    /// Mint and MintLeaf (three lines below) both use (106, 171, 142). Lookups by value return
    /// either name.
    /// </summary>
    public static Color Mint { get; } = Color.FromArgb(106, 171, 142);
    public static Color MintCream { get; } = Color.FromArgb(245, 255, 250);
    public static Color MintGreen { get; } = Color.FromArgb(152, 251, 152);
    public static Color MintLeaf { get; } = Color.FromArgb(106, 171, 142);
    public static Color MistyRose { get; } = Color.FromArgb(255, 228, 225);
    public static Color ModeBeige { get; } = Color.FromArgb(150, 113, 23);
    public static Color MonoazoYellow { get; } = Color.FromArgb(233, 214, 107);
    public static Color MontpellierGreen { get; } = Color.FromArgb(90, 153, 140);
    public static Color MorganitePink { get; } = Color.FromArgb(243, 187, 220);
    public static Color MorningBlue { get; } = Color.FromArgb(141, 163, 153);
    public static Color MoroccoRed { get; } = Color.FromArgb(145, 56, 42);
    public static Color MossGreen { get; } = Color.FromArgb(121, 134, 82);
    public static Color MotmotBlue { get; } = Color.FromArgb(3, 152, 166);
    public static Color MotmotGreen { get; } = Color.FromArgb(73, 173, 125);
    public static Color MoukaitePink { get; } = Color.FromArgb(247, 211, 197);
    public static Color MountbattenPink { get; } = Color.FromArgb(153, 122, 141);
    public static Color MouseGrey { get; } = Color.FromArgb(129, 119, 109);
    public static Color Mulberry { get; } = Color.FromArgb(96, 47, 107);
    public static Color MummyBrown { get; } = Color.FromArgb(114, 84, 66);
    public static Color MunsellBlue { get; } = Color.FromArgb(0, 147, 175);
    public static Color MunsellGreen { get; } = Color.FromArgb(0, 168, 119);
    public static Color MunsellPurple { get; } = Color.FromArgb(159, 0, 197);
    public static Color MunsellRed { get; } = Color.FromArgb(242, 0, 60);
    public static Color MunsellYellow { get; } = Color.FromArgb(239, 204, 0);
    public static Color Mustard { get; } = Color.FromArgb(255, 219, 88);
    public static Color MyosotisBlue { get; } = Color.FromArgb(151, 202, 233);
    public static Color MyrtleGreen { get; } = Color.FromArgb(51, 143, 103);
    public static Color MythoGreen { get; } = Color.FromArgb(159, 175, 138);
    public static Color NaphthaleneViolet { get; } = Color.FromArgb(112, 73, 94);
    public static Color NaphthaleneYellow { get; } = Color.FromArgb(236, 225, 184);
    public static Color NaplesYellow { get; } = Color.FromArgb(246, 188, 80);
    public static Color NatalBrown { get; } = Color.FromArgb(109, 76, 64);
    public static Color NavajoWhite { get; } = Color.FromArgb(255, 222, 173);
    /// <summary>
    /// Only blue is set, at 128, which is just over half of 255 (128 / 255 ≈ 0.502). Red and green
    /// are 0.
    /// </summary>
    public static Color NavyBlue { get; } = Color.FromArgb(0, 0, 128);
    public static Color NeonGreen { get; } = Color.FromArgb(57, 255, 20);
    public static Color NepalRed { get; } = Color.FromArgb(173, 49, 49);
    public static Color NeropalinBlue { get; } = Color.FromArgb(113, 162, 203);
    public static Color NeutralRed { get; } = Color.FromArgb(126, 65, 73);
    public static Color NeuviderGreen { get; } = Color.FromArgb(180, 209, 162);
    public static Color NevaGreen { get; } = Color.FromArgb(163, 203, 88);
    public static Color NewYorkPink { get; } = Color.FromArgb(215, 131, 127);
    public static Color NiagaraGreen { get; } = Color.FromArgb(151, 184, 170);
    public static Color Nickel { get; } = Color.FromArgb(177, 177, 172);
    public static Color NickelGreen { get; } = Color.FromArgb(79, 106, 88);
    public static Color NightAnilineBlue { get; } = Color.FromArgb(59, 56, 87);
    public static Color NightGreen { get; } = Color.FromArgb(183, 211, 90);
    public static Color NigrosinBlue { get; } = Color.FromArgb(65, 71, 99);
    public static Color NigrosinViolet { get; } = Color.FromArgb(104, 67, 108);
    public static Color NileBlue { get; } = Color.FromArgb(146, 206, 207);
    /// <summary>
    /// NonphotoBlue and NonreproBlue on the next line share (164, 221, 237). They differ only in
    /// name, so value comparisons treat them as one colour.
    /// </summary>
    public static Color NonphotoBlue { get; } = Color.FromArgb(164, 221, 237);
    public static Color NonreproBlue { get; } = Color.FromArgb(164, 221, 237);
    public static Color NordicBlue { get; } = Color.FromArgb(0, 135, 189);
    public static Color NordicGreen { get; } = Color.FromArgb(0, 159, 107);
    public static Color NordicRed { get; } = Color.FromArgb(185, 3, 37);
    public static Color NordicYellow { get; } = Color.FromArgb(255, 211, 0);
    public static Color NuthatchBlue { get; } = Color.FromArgb(162, 184, 239);
    public static Color Nyanza { get; } = Color.FromArgb(233, 255, 219);
    /// <summary>
    /// OSHAOrange precedes OchraceousBuff because uppercase S (code 83) is less than lowercase c
    /// (code 99) in ordinal order. An all-caps prefix therefore sorts before mixed-case names
    /// sharing the same first letter.
    /// </summary>
    public static Color OSHAOrange { get; } = Color.FromArgb(255, 121, 0);
    public static Color OchraceousBuff { get; } = Color.FromArgb(248, 176, 98);
    public static Color OchraceousOrange { get; } = Color.FromArgb(233, 146, 64);
    public static Color OchraceousSalmon { get; } = Color.FromArgb(245, 165, 115);
    public static Color OchraceousTawny { get; } = Color.FromArgb(199, 130, 68);
    public static Color Ochre { get; } = Color.FromArgb(236, 163, 62);
    public static Color OctophyllaGreen { get; } = Color.FromArgb(200, 208, 156);
    public static Color OdessaPurple { get; } = Color.FromArgb(84, 44, 70);
    /// <summary>
    /// Green alone is 128, about 0.502 after FromArgb divides by 255. Red and blue are 0.
    /// </summary>
    public static Color OfficeGreen { get; } = Color.FromArgb(0, 128, 0);
    public static Color OilGreen { get; } = Color.FromArgb(128, 128, 59);
    public static Color OilYellow { get; } = Color.FromArgb(166, 158, 52);
    /// <summary>
    /// The Old-prefixed names continue the ordinal sequence: B, G, H, La-c, La-v, M. OldLace
    /// precedes OldLavender because c comes before v.
    /// </summary>
    public static Color OldBurgundy { get; } = Color.FromArgb(62, 29, 30);
    public static Color OldGold { get; } = Color.FromArgb(207, 181, 59);
    public static Color OldHeliotrope { get; } = Color.FromArgb(86, 60, 92);
    public static Color OldLace { get; } = Color.FromArgb(253, 245, 230);
    public static Color OldLavender { get; } = Color.FromArgb(121, 104, 120);
    /// <summary>
    /// OldMauve is the final entry in the sequence. A name sorting after it in ordinal order goes
    /// below this line to keep the ordering intact.
    /// </summary>
    public static Color OldMauve { get; } = Color.FromArgb(80, 64, 77);
}
