using Eto.Drawing;

namespace Grasshopper2.Eto.Drawing
{
    /// <summary>
    /// Provides a list of standard colours and their preferred hexadecimal notation.
    /// </summary>
    public static partial class StandardColours
    {
        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Carnelian. - #ef734f
        /// </summary>
        public static Color RidgwayCarnelian
        {
            // The three arguments are red, green and blue, in that order. No alpha is passed, so
            // Eto's default alpha of 255 makes the colour fully opaque. Each hex pair in the
            // summary is one channel: ef = 239, 73 = 115, 4f = 79.
            get { return Color.FromArgb (239, 115, 79); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Cerulean. - #0593ce
        /// </summary>
        public static Color RidgwayCerulean
        {
            // The hex pairs convert as 05 = 5, 93 = 147 and ce = 206. If a channel is edited,
            // update the summary as well, because nothing checks that the two agree.
            get { return Color.FromArgb (5, 147, 206); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Chamois. - #dbb072
        /// </summary>
        public static Color RidgwayChamois
        {
            // Every getter builds a new value on each call, so a caller that changes its copy
            // never affects later reads. Here db = 219, b0 = 176 and 72 = 114.
            get { return Color.FromArgb (219, 176, 114); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Chartreuse. - #e2d798
        /// </summary>
        public static Color RidgwayChartreuse
        {
            // Each channel must lie between 0 and 255. Here e2 = 226, d7 = 215 and 98 = 152.
            get { return Color.FromArgb (226, 215, 152); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Chestnut. - #773d2b
        /// </summary>
        public static Color RidgwayChestnut
        {
            // 77 = 119, 3d = 61 and 2b = 43. Within 16 of a channel, Mahogany (128, 62, 43) is a
            // near neighbour.
            get { return Color.FromArgb (119, 61, 43); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Citrine. - #887234
        /// </summary>
        public static Color RidgwayCitrine
        {
            // 88 = 136, 72 = 114 and 34 = 52. RidgwayRusset shares the red of 136 but has
            // different green and blue.
            get { return Color.FromArgb (136, 114, 52); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Emerald. - #7fd37f
        /// </summary>
        public static Color RidgwayEmerald
        {
            // 7f = 127 and d3 = 211. Red and blue are both 127, so this colour is symmetric about
            // green.
            get { return Color.FromArgb (127, 211, 127); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Fawn. - #b18670
        /// </summary>
        public static Color RidgwayFawn
        {
            // b1 = 177, 86 = 134 and 70 = 112. The same 177 also appears as the red of
            // RivageGreen.
            get { return Color.FromArgb (177, 134, 112); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Forest Green. - #5c7342
        /// </summary>
        public static Color RidgwayForestGreen
        {
            // 5c = 92, 73 = 115 and 42 = 66.
            get { return Color.FromArgb (92, 115, 66); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Isabella. - #ae8250
        /// </summary>
        public static Color RidgwayIsabella
        {
            // ae = 174, 82 = 130 and 50 = 80.
            get { return Color.FromArgb (174, 130, 80); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Jade Green. - #727645
        /// </summary>
        public static Color RidgwayJadeGreen
        {
            // 72 = 114, 76 = 118 and 45 = 69.
            get { return Color.FromArgb (114, 118, 69); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Lemon. - #f2e168
        /// </summary>
        public static Color RidgwayLemon
        {
            // f2 = 242, e1 = 225 and 68 = 104.
            get { return Color.FromArgb (242, 225, 104); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Lime Green. - #cdbd60
        /// </summary>
        public static Color RidgwayLimeGreen
        {
            // cd = 205, bd = 189 and 60 = 96. RidgwayRose also starts with a red of 205.
            get { return Color.FromArgb (205, 189, 96); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Mahogany. - #803e2b
        /// </summary>
        public static Color RidgwayMahogany
        {
            // 80 = 128, 3e = 62 and 2b = 43. Blue is the same 43 as RidgwayChestnut.
            get { return Color.FromArgb (128, 62, 43); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Malachite. - #a4c38f
        /// </summary>
        public static Color RidgwayMalachite
        {
            // a4 = 164, c3 = 195 and 8f = 143.
            get { return Color.FromArgb (164, 195, 143); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Myrtle Green. - #0c5c65
        /// </summary>
        public static Color RidgwayMyrtleGreen
        {
            // 0c = 12, 5c = 92 and 65 = 101.
            get { return Color.FromArgb (12, 92, 101); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Olive. - #665e36
        /// </summary>
        public static Color RidgwayOlive
        {
            // 66 = 102, 5e = 94 and 36 = 54.
            get { return Color.FromArgb (102, 94, 54); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Orange. - #ff930b
        /// </summary>
        public static Color RidgwayOrange
        {
            // ff = 255, 93 = 147 and 0b = 11. Red is at the top of the range, so it cannot be
            // raised any further.
            get { return Color.FromArgb (255, 147, 11); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Phlox. - #d960bd
        /// </summary>
        public static Color RidgwayPhlox
        {
            // d9 = 217, 60 = 96 and bd = 189.
            get { return Color.FromArgb (217, 96, 189); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Rose. - #cd2f51
        /// </summary>
        public static Color RidgwayRose
        {
            // cd = 205, 2f = 47 and 51 = 81.
            get { return Color.FromArgb (205, 47, 81); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Rose Pink. - #fdc2db
        /// </summary>
        public static Color RidgwayRosePink
        {
            // fd = 253, c2 = 194 and db = 219.
            get { return Color.FromArgb (253, 194, 219); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Royal. - #5d4d9d
        /// </summary>
        public static Color RidgwayRoyal
        {
            // 5d = 93, 4d = 77 and 9d = 157.
            get { return Color.FromArgb (93, 77, 157); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Rufous. - #ec7a51
        /// </summary>
        public static Color RidgwayRufous
        {
            // This is a different value from Rufous (168, 67, 7). The two names do not share a
            // colour. Here ec = 236, 7a = 122 and 51 = 81.
            get { return Color.FromArgb (236, 122, 81); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Russet. - #885438
        /// </summary>
        public static Color RidgwayRusset
        {
            // This differs from Russet (128, 70, 27). Here 88 = 136, 54 = 84 and 38 = 56.
            get { return Color.FromArgb (136, 84, 56); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Salmon. - #feac84
        /// </summary>
        public static Color RidgwaySalmon
        {
            // This differs from Salmon (248, 143, 120). Here fe = 254, ac = 172 and 84 = 132.
            get { return Color.FromArgb (254, 172, 132); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Scarlet. - #f15230
        /// </summary>
        public static Color RidgwayScarlet
        {
            // This differs from Scarlet (231, 29, 0). Here f1 = 241, 52 = 82 and 30 = 48.
            get { return Color.FromArgb (241, 82, 48); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ridgway&quot;s Turquoise. - #8ddbcf
        /// </summary>
        public static Color RidgwayTurquoise
        {
            // 8d = 141, db = 219 and cf = 207.
            get { return Color.FromArgb (141, 219, 207); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rifle Green. - #31362b
        /// </summary>
        public static Color RifleGreen
        {
            // 31 = 49, 36 = 54 and 2b = 43.
            get { return Color.FromArgb (49, 54, 43); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rifleman Yellow. - #d9e186
        /// </summary>
        public static Color RiflemanYellow
        {
            get { return Color.FromArgb (219, 225, 134); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rinnemann&quot;s Green. - #74955f
        /// </summary>
        public static Color RinnemannsGreen
        {
            get { return Color.FromArgb (116, 149, 95); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rivage Green. - #b1d689
        /// </summary>
        public static Color RivageGreen
        {
            get { return Color.FromArgb (177, 214, 137); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Robin Egg Blue. - #96ded1
        /// </summary>
        public static Color RobinEggBlue
        {
            get { return Color.FromArgb (150, 222, 209); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rocellin Purple. - #d17d8c
        /// </summary>
        public static Color RocellinPurple
        {
            get { return Color.FromArgb (209, 125, 140); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rocket Metallic. - #8a7f8d
        /// </summary>
        public static Color RocketMetallic
        {
            get { return Color.FromArgb (138, 127, 141); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rojo. - #e60026
        /// </summary>
        public static Color Rojo
        {
            // Rojo and SpanishRed both return 230, 0, 38 (#e60026). A reverse lookup from colour
            // to name will see two matches for this value.
            get { return Color.FromArgb (230, 0, 38); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Roman Green. - #686535
        /// </summary>
        public static Color RomanGreen
        {
            get { return Color.FromArgb (104, 101, 53); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Roman Silver. - #838996
        /// </summary>
        public static Color RomanSilver
        {
            get { return Color.FromArgb (131, 137, 150); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rood&quot;s Blue. - #2f589e
        /// </summary>
        public static Color RoodsBlue
        {
            get { return Color.FromArgb (47, 88, 158); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rood&quot;s Brown. - #8d5f4e
        /// </summary>
        public static Color RoodsBrown
        {
            get { return Color.FromArgb (141, 95, 78); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rood&quot;s Lavender. - #abaab4
        /// </summary>
        public static Color RoodsLavender
        {
            get { return Color.FromArgb (171, 170, 180); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rood&quot;s Violet. - #763762
        /// </summary>
        public static Color RoodsViolet
        {
            get { return Color.FromArgb (118, 55, 98); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rosasite Green. - #718c4f
        /// </summary>
        public static Color RosasiteGreen
        {
            get { return Color.FromArgb (113, 140, 79); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Roscoea Purple. - #c47eca
        /// </summary>
        public static Color RoscoeaPurple
        {
            get { return Color.FromArgb (196, 126, 202); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose. - #ff007f
        /// </summary>
        public static Color Rose
        {
            // ff = 255, 00 = 0 and 7f = 127. Green at 0 and red at 255 sit at the two ends of the
            // allowed range.
            get { return Color.FromArgb (255, 0, 127); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose Bonbon. - #f9429e
        /// </summary>
        public static Color RoseBonbon
        {
            get { return Color.FromArgb (249, 66, 158); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose Doree. - #fd5d60
        /// </summary>
        public static Color RoseDoree
        {
            get { return Color.FromArgb (253, 93, 96); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose Ebony. - #674846
        /// </summary>
        public static Color RoseEbony
        {
            get { return Color.FromArgb (103, 72, 70); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose Pink. - #e889cf
        /// </summary>
        public static Color RosePink
        {
            get { return Color.FromArgb (232, 137, 207); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose Pompadour. - #db85b3
        /// </summary>
        public static Color RosePompadour
        {
            get { return Color.FromArgb (219, 133, 179); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose Quartz. - #aa98a9
        /// </summary>
        public static Color RoseQuartz
        {
            get { return Color.FromArgb (170, 152, 169); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose Taupe. - #905d5d
        /// </summary>
        public static Color RoseTaupe
        {
            get { return Color.FromArgb (144, 93, 93); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rose Vale. - #ab4e52
        /// </summary>
        public static Color RoseVale
        {
            get { return Color.FromArgb (171, 78, 82); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rosewood. - #65000b
        /// </summary>
        public static Color Rosewood
        {
            // 65 = 101, 00 = 0 and 0b = 11.
            get { return Color.FromArgb (101, 0, 11); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Roslyn Blue. - #4e4073
        /// </summary>
        public static Color RoslynBlue
        {
            get { return Color.FromArgb (78, 64, 115); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rosolane Purple. - #b04b79
        /// </summary>
        public static Color RosolanePurple
        {
            get { return Color.FromArgb (176, 75, 121); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rosolene Pink. - #f9bcd0
        /// </summary>
        public static Color RosolenePink
        {
            get { return Color.FromArgb (249, 188, 208); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rosso Corsa. - #c40101
        /// </summary>
        public static Color RossoCorsa
        {
            // c4 = 196, 01 = 1 and 01 = 1. Green and blue are both 1, not 0.
            get { return Color.FromArgb (196, 1, 1); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rosy Brown. - #bc8f8f
        /// </summary>
        public static Color RosyBrown
        {
            // bc = 188, 8f = 143 and 8f = 143. Green and blue are equal.
            get { return Color.FromArgb (188, 143, 143); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rouge. - #a23b6c
        /// </summary>
        public static Color Rouge
        {
            get { return Color.FromArgb (162, 59, 108); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rough Tanzanite Violet. - #cdcaf1
        /// </summary>
        public static Color RoughTanzaniteViolet
        {
            get { return Color.FromArgb (205, 202, 241); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Royal Blue. - #002369
        /// </summary>
        public static Color RoyalBlue
        {
            // 00 = 0, 23 = 35 and 69 = 105.
            get { return Color.FromArgb (0, 35, 105); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Royal Purple. - #66023c
        /// </summary>
        public static Color RoyalPurple
        {
            get { return Color.FromArgb (102, 2, 60); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Royal Yellow. - #fada5e
        /// </summary>
        public static Color RoyalYellow
        {
            get { return Color.FromArgb (250, 218, 94); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ruber. - #ce4676
        /// </summary>
        public static Color Ruber
        {
            get { return Color.FromArgb (206, 70, 118); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ruby. - #b3000d
        /// </summary>
        public static Color Ruby
        {
            // b3 = 179, 00 = 0 and 0d = 13.
            get { return Color.FromArgb (179, 0, 13); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Ruby Red. - #9b111e
        /// </summary>
        public static Color RubyRed
        {
            get { return Color.FromArgb (155, 17, 30); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rufous. - #a84307
        /// </summary>
        public static Color Rufous
        {
            get { return Color.FromArgb (168, 67, 7); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rupestris Green. - #c9d4a1
        /// </summary>
        public static Color RupestrisGreen
        {
            get { return Color.FromArgb (201, 212, 161); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Russet. - #80461b
        /// </summary>
        public static Color Russet
        {
            get { return Color.FromArgb (128, 70, 27); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Russian Blue. - #98b2c3
        /// </summary>
        public static Color RussianBlue
        {
            get { return Color.FromArgb (152, 178, 195); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Russian Green. - #679267
        /// </summary>
        public static Color RussianGreen
        {
            get { return Color.FromArgb (103, 146, 103); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Russian Violet. - #32174d
        /// </summary>
        public static Color RussianViolet
        {
            get { return Color.FromArgb (50, 23, 77); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rust. - #a83d03
        /// </summary>
        public static Color Rust
        {
            get { return Color.FromArgb (168, 61, 3); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Rutile Yellow. - #fecb6f
        /// </summary>
        public static Color RutileYellow
        {
            get { return Color.FromArgb (254, 203, 111); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents SGBUS Green. - #55dd33
        /// </summary>
        public static Color SGBUSGreen
        {
            get { return Color.FromArgb (85, 221, 51); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Saccardo&quot;s Olive. - #7f6b48
        /// </summary>
        public static Color SaccardosOlive
        {
            get { return Color.FromArgb (127, 107, 72); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Saccardo&quot;s Slate. - #374b57
        /// </summary>
        public static Color SaccardosSlate
        {
            get { return Color.FromArgb (55, 75, 87); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Saccardo&quot;s Umber. - #876548
        /// </summary>
        public static Color SaccardosUmber
        {
            get { return Color.FromArgb (135, 101, 72); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Saccardo&quot;s Violet. - #a66e9c
        /// </summary>
        public static Color SaccardosViolet
        {
            get { return Color.FromArgb (166, 110, 156); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Safety Orange. - #ff7900
        /// </summary>
        public static Color SafetyOrange
        {
            // ff = 255, 79 = 121 and 00 = 0.
            get { return Color.FromArgb (255, 121, 0); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Safety Yellow. - #eed202
        /// </summary>
        public static Color SafetyYellow
        {
            // ee = 238, d2 = 210 and 02 = 2.
            get { return Color.FromArgb (238, 210, 2); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Saffron. - #f4c431
        /// </summary>
        public static Color Saffron
        {
            get { return Color.FromArgb (244, 196, 49); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Safrano Pink. - #fdc7ba
        /// </summary>
        public static Color SafranoPink
        {
            get { return Color.FromArgb (253, 199, 186); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sage Green. - #72846d
        /// </summary>
        public static Color SageGreen
        {
            get { return Color.FromArgb (114, 132, 109); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sailor Blue. - #565fa0
        /// </summary>
        public static Color SailorBlue
        {
            get { return Color.FromArgb (86, 95, 160); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Salmon. - #f88f78
        /// </summary>
        public static Color Salmon
        {
            get { return Color.FromArgb (248, 143, 120); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Salmon Buff. - #f3bca0
        /// </summary>
        public static Color SalmonBuff
        {
            get { return Color.FromArgb (243, 188, 160); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Salmon Orange. - #fd9743
        /// </summary>
        public static Color SalmonOrange
        {
            get { return Color.FromArgb (253, 151, 67); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Salvia Blue. - #6596da
        /// </summary>
        public static Color SalviaBlue
        {
            get { return Color.FromArgb (101, 150, 218); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sand. - #c2b280
        /// </summary>
        public static Color Sand
        {
            get { return Color.FromArgb (194, 178, 128); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sand Dune. - #967117
        /// </summary>
        public static Color SandDune
        {
            get { return Color.FromArgb (150, 113, 23); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sandy Brown. - #f4a460
        /// </summary>
        public static Color SandyBrown
        {
            get { return Color.FromArgb (244, 164, 96); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sandy Taupe. - #916d17
        /// </summary>
        public static Color SandyTaupe
        {
            get { return Color.FromArgb (145, 109, 23); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sanford&quot;s Brown. - #af512a
        /// </summary>
        public static Color SanfordsBrown
        {
            get { return Color.FromArgb (175, 81, 42); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sapayoa Green. - #e2e6a2
        /// </summary>
        public static Color SapayoaGreen
        {
            get { return Color.FromArgb (226, 230, 162); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sapphire. - #0f52ba
        /// </summary>
        public static Color Sapphire
        {
            get { return Color.FromArgb (15, 82, 186); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sapphire Blue. - #004e9f
        /// </summary>
        public static Color SapphireBlue
        {
            get { return Color.FromArgb (0, 78, 159); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Satin Sheen Gold. - #cba135
        /// </summary>
        public static Color SatinSheenGold
        {
            get { return Color.FromArgb (203, 161, 53); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sayal Brown. - #b4764f
        /// </summary>
        public static Color SayalBrown
        {
            get { return Color.FromArgb (180, 118, 79); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Scabiosa Purple. - #53487c
        /// </summary>
        public static Color ScabiosaPurple
        {
            // ScabiosaPurple and SmoothFig both return 83, 72, 124 (#53487c). They compare equal
            // even though their names differ.
            get { return Color.FromArgb (83, 72, 124); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Scarlet. - #e71d00
        /// </summary>
        public static Color Scarlet
        {
            get { return Color.FromArgb (231, 29, 0); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Schauss Pink. - #ff91af
        /// </summary>
        public static Color SchaussPink
        {
            get { return Color.FromArgb (255, 145, 175); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Scheele&quot;s Green. - #9aab4f
        /// </summary>
        public static Color ScheelesGreen
        {
            get { return Color.FromArgb (154, 171, 79); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Schoenfeld&quot;s Purple. - #954177
        /// </summary>
        public static Color SchoenfeldsPurple
        {
            get { return Color.FromArgb (149, 65, 119); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents School Bus Yellow. - #ffd138
        /// </summary>
        public static Color SchoolBusYellow
        {
            get { return Color.FromArgb (255, 209, 56); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Schönbrunn Yellow. - #f0d077
        /// </summary>
        public static Color SchönbrunnYellow
        {
            // The identifier uses a non-ASCII letter, which is legal in C#. Tools or callers that
            // only accept ASCII names have to reach this colour through reflection or another
            // name.
            get { return Color.FromArgb (240, 208, 119); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sea Foam Green. - #e4dfc5
        /// </summary>
        public static Color SeaFoamGreen
        {
            get { return Color.FromArgb (228, 223, 197); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sea Green. - #4caa6a
        /// </summary>
        public static Color SeaGreen
        {
            get { return Color.FromArgb (76, 170, 106); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Seal Brown. - #46321e
        /// </summary>
        public static Color SealBrown
        {
            // 46 = 70, 32 = 50 and 1e = 30. The channels fall in even steps of 20.
            get { return Color.FromArgb (70, 50, 30); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Seashell. - #fff5ee
        /// </summary>
        public static Color Seashell
        {
            // ff = 255, f5 = 245 and ee = 238.
            get { return Color.FromArgb (255, 245, 238); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Seashell Pink. - #edcabd
        /// </summary>
        public static Color SeashellPink
        {
            get { return Color.FromArgb (237, 202, 189); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Selective Yellow. - #ffb400
        /// </summary>
        public static Color SelectiveYellow
        {
            // ff = 255, b4 = 180 and 00 = 0.
            get { return Color.FromArgb (255, 180, 0); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Senarmontite Buff. - #f3d7bf
        /// </summary>
        public static Color SenarmontiteBuff
        {
            get { return Color.FromArgb (243, 215, 191); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sepia. - #704214
        /// </summary>
        public static Color Sepia
        {
            get { return Color.FromArgb (112, 66, 20); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Serpentine Green. - #918947
        /// </summary>
        public static Color SerpentineGreen
        {
            get { return Color.FromArgb (145, 137, 71); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Shamrock Green. - #009e60
        /// </summary>
        public static Color ShamrockGreen
        {
            get { return Color.FromArgb (0, 158, 96); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Shell Pink. - #ffd3c7
        /// </summary>
        public static Color ShellPink
        {
            get { return Color.FromArgb (255, 211, 199); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Shocking Pink. - #fc0fc0
        /// </summary>
        public static Color ShockingPink
        {
            get { return Color.FromArgb (252, 15, 192); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Shrimp Pink. - #fec3b9
        /// </summary>
        public static Color ShrimpPink
        {
            get { return Color.FromArgb (254, 195, 185); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Siderite Green. - #6c5e34
        /// </summary>
        public static Color SideriteGreen
        {
            get { return Color.FromArgb (108, 94, 52); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sidney Pink. - #fdc5ae
        /// </summary>
        public static Color SidneyPink
        {
            get { return Color.FromArgb (253, 197, 174); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sienna. - #882d17
        /// </summary>
        public static Color Sienna
        {
            get { return Color.FromArgb (136, 45, 23); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Silver. - #b4bcc0
        /// </summary>
        public static Color Silver
        {
            get { return Color.FromArgb (180, 188, 192); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Silver Chalice. - #acacac
        /// </summary>
        public static Color SilverChalice
        {
            // All three channels are ac = 172, so this is a pure grey. Keep them equal if the
            // colour must stay neutral.
            get { return Color.FromArgb (172, 172, 172); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Silver Pink. - #c4aead
        /// </summary>
        public static Color SilverPink
        {
            get { return Color.FromArgb (196, 174, 173); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Silver Sand. - #bfc1c2
        /// </summary>
        public static Color SilverSand
        {
            get { return Color.FromArgb (191, 193, 194); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sinoper. - #cb410b
        /// </summary>
        public static Color Sinoper
        {
            // Sinoper and Sinopia return the same channels, 203, 65, 11 (#cb410b). Code that tells
            // colours apart by value cannot tell these two names apart, so a lookup from value
            // back to name has to settle on one of them.
            get { return Color.FromArgb (203, 65, 11); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sinopia. - #cb410b
        /// </summary>
        public static Color Sinopia
        {
            // This is the same value as Sinoper, 203, 65, 11. Changing one of the two does not
            // change the other, so keep them in step by hand if they are meant to stay equal.
            get { return Color.FromArgb (203, 65, 11); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Skobeloff. - #007a74
        /// </summary>
        public static Color Skobeloff
        {
            get { return Color.FromArgb (0, 122, 116); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Skobeloff Green. - #0b8f7c
        /// </summary>
        public static Color SkobeloffGreen
        {
            get { return Color.FromArgb (11, 143, 124); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sky Blue. - #00aae4
        /// </summary>
        public static Color SkyBlue
        {
            // SkyBlue and SpanishSkyBlue both return 0, 170, 228 (#00aae4). Comparing by value
            // treats them as one colour.
            get { return Color.FromArgb (0, 170, 228); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sky Grey. - #b1bac5
        /// </summary>
        public static Color SkyGrey
        {
            get { return Color.FromArgb (177, 186, 197); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sky Magenta. - #cf71af
        /// </summary>
        public static Color SkyMagenta
        {
            get { return Color.FromArgb (207, 113, 175); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Slate. - #4c4f5b
        /// </summary>
        public static Color Slate
        {
            get { return Color.FromArgb (76, 79, 91); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Slate Blue. - #5e6982
        /// </summary>
        public static Color SlateBlue
        {
            get { return Color.FromArgb (94, 105, 130); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Slate Grey. - #81878b
        /// </summary>
        public static Color SlateGrey
        {
            get { return Color.FromArgb (129, 135, 139); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Slate Purple. - #715364
        /// </summary>
        public static Color SlatePurple
        {
            get { return Color.FromArgb (113, 83, 100); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sleepy Toucan Yellow. - #e2e35b
        /// </summary>
        public static Color SleepyToucanYellow
        {
            get { return Color.FromArgb (226, 227, 91); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Slytherin Green. - #008000
        /// </summary>
        public static Color SlytherinGreen
        {
            // 00 = 0, 80 = 128 and 00 = 0, so only the green channel is set.
            get { return Color.FromArgb (0, 128, 0); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Smalt Blue. - #4d569e
        /// </summary>
        public static Color SmaltBlue
        {
            get { return Color.FromArgb (77, 86, 158); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Smithsonite Blue. - #70d2bb
        /// </summary>
        public static Color SmithsoniteBlue
        {
            get { return Color.FromArgb (112, 210, 187); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Smitten. - #c84186
        /// </summary>
        public static Color Smitten
        {
            get { return Color.FromArgb (200, 65, 134); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Smoke Grey. - #b3aca1
        /// </summary>
        public static Color SmokeGrey
        {
            get { return Color.FromArgb (179, 172, 161); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Smooth Fig. - #53487c
        /// </summary>
        public static Color SmoothFig
        {
            // This is the same value as ScabiosaPurple, 83, 72, 124, so value-based lookups cannot
            // tell the two apart.
            get { return Color.FromArgb (83, 72, 124); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Snow. - #fffafa
        /// </summary>
        public static Color Snow
        {
            // ff = 255, fa = 250 and fa = 250.
            get { return Color.FromArgb (255, 250, 250); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Snuff Brown. - #906248
        /// </summary>
        public static Color SnuffBrown
        {
            get { return Color.FromArgb (144, 98, 72); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sodalite Blue. - #82a4e8
        /// </summary>
        public static Color SodaliteBlue
        {
            get { return Color.FromArgb (130, 164, 232); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Solid Pink. - #893843
        /// </summary>
        public static Color SolidPink
        {
            get { return Color.FromArgb (137, 56, 67); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Soot Brown. - #432d1e
        /// </summary>
        public static Color SootBrown
        {
            get { return Color.FromArgb (67, 45, 30); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sooty Black. - #443c3c
        /// </summary>
        public static Color SootyBlack
        {
            get { return Color.FromArgb (68, 60, 60); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sorghum Brown. - #8e645b
        /// </summary>
        public static Color SorghumBrown
        {
            get { return Color.FromArgb (142, 100, 91); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sorrento Green. - #04646a
        /// </summary>
        public static Color SorrentoGreen
        {
            get { return Color.FromArgb (4, 100, 106); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Space Cadet. - #1d2951
        /// </summary>
        public static Color SpaceCadet
        {
            get { return Color.FromArgb (29, 41, 81); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Bistre. - #80755a
        /// </summary>
        public static Color SpanishBistre
        {
            get { return Color.FromArgb (128, 117, 90); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Blue. - #0070bb
        /// </summary>
        public static Color SpanishBlue
        {
            get { return Color.FromArgb (0, 112, 187); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Carmine. - #d10047
        /// </summary>
        public static Color SpanishCarmine
        {
            get { return Color.FromArgb (209, 0, 71); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Crimson. - #e51a4c
        /// </summary>
        public static Color SpanishCrimson
        {
            get { return Color.FromArgb (229, 26, 76); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Green. - #009150
        /// </summary>
        public static Color SpanishGreen
        {
            get { return Color.FromArgb (0, 145, 80); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Grey. - #989898
        /// </summary>
        public static Color SpanishGrey
        {
            // All three channels are 98 = 152, so this is a pure grey.
            get { return Color.FromArgb (152, 152, 152); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Orange. - #e86100
        /// </summary>
        public static Color SpanishOrange
        {
            get { return Color.FromArgb (232, 97, 0); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Pink. - #f7bfbe
        /// </summary>
        public static Color SpanishPink
        {
            get { return Color.FromArgb (247, 191, 190); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Red. - #e60026
        /// </summary>
        public static Color SpanishRed
        {
            // This is the same value as Rojo, 230, 0, 38. Each property builds its own Color, so
            // editing one of the two leaves the other unchanged.
            get { return Color.FromArgb (230, 0, 38); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Sky Blue. - #00aae4
        /// </summary>
        public static Color SpanishSkyBlue
        {
            // This matches SkyBlue exactly, 0, 170, 228. Keep the two in step by hand if they are
            // meant to stay equal.
            get { return Color.FromArgb (0, 170, 228); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Violet. - #4c2882
        /// </summary>
        public static Color SpanishViolet
        {
            get { return Color.FromArgb (76, 40, 130); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spanish Viridian. - #007f5c
        /// </summary>
        public static Color SpanishViridian
        {
            get { return Color.FromArgb (0, 127, 92); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spectrum Blue. - #346dc9
        /// </summary>
        public static Color SpectrumBlue
        {
            get { return Color.FromArgb (52, 109, 201); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spectrum Red. - #dc2429
        /// </summary>
        public static Color SpectrumRed
        {
            get { return Color.FromArgb (220, 36, 41); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spectrum Violet. - #633da8
        /// </summary>
        public static Color SpectrumViolet
        {
            get { return Color.FromArgb (99, 61, 168); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spinach Green. - #5d7043
        /// </summary>
        public static Color SpinachGreen
        {
            get { return Color.FromArgb (93, 112, 67); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spinel Pink. - #f06989
        /// </summary>
        public static Color SpinelPink
        {
            get { return Color.FromArgb (240, 105, 137); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spinel Red. - #c3536d
        /// </summary>
        public static Color SpinelRed
        {
            get { return Color.FromArgb (195, 83, 109); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spring Bud. - #c9dc87
        /// </summary>
        public static Color SpringBud
        {
            get { return Color.FromArgb (201, 220, 135); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Spring Green. - #a7fc00
        /// </summary>
        public static Color SpringGreen
        {
            // a7 = 167, fc = 252 and 00 = 0.
            get { return Color.FromArgb (167, 252, 0); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Squill Blue. - #6fabce
        /// </summary>
        public static Color SquillBlue
        {
            get { return Color.FromArgb (111, 171, 206); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Star Command Blue. - #007bb8
        /// </summary>
        public static Color StarCommandBlue
        {
            get { return Color.FromArgb (0, 123, 184); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Steel Blue. - #4682b4
        /// </summary>
        public static Color SteelBlue
        {
            // 46 = 70, 82 = 130 and b4 = 180.
            get { return Color.FromArgb (70, 130, 180); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Stil de grain Yellow. - #fadc56
        /// </summary>
        public static Color StildeGrainYellow
        {
            // The property name writes "de" in lower case and "Grain" in upper case, while the
            // summary writes "Stil de grain". Callers must use the property spelling. Here fa =
            // 250, dc = 220 and 56 = 86.
            get { return Color.FromArgb (250, 220, 86); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Stil Red. - #f76864
        /// </summary>
        public static Color StiltRed
        {
            // The property name is StiltRed and the summary names the colour Stil Red. Callers
            // bind to the property name, so renaming it breaks their code even though the colour
            // stays the same.
            get { return Color.FromArgb (247, 104, 100); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Stolonifera Purple. - #d057af
        /// </summary>
        public static Color StoloniferaPurple
        {
            get { return Color.FromArgb (208, 87, 175); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Stone Green. - #689072
        /// </summary>
        public static Color StoneGreen
        {
            get { return Color.FromArgb (104, 144, 114); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Storm Grey. - #768777
        /// </summary>
        public static Color StormGrey
        {
            get { return Color.FromArgb (118, 135, 119); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Straw. - #e4d154
        /// </summary>
        public static Color Straw
        {
            get { return Color.FromArgb (228, 209, 84); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Strawberry Pink. - #ff8767
        /// </summary>
        public static Color StrawberryPink
        {
            get { return Color.FromArgb (255, 135, 103); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Strontian Yellow. - #ead858
        /// </summary>
        public static Color StrontianYellow
        {
            get { return Color.FromArgb (234, 216, 88); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sudan Brown. - #975623
        /// </summary>
        public static Color SudanBrown
        {
            get { return Color.FromArgb (151, 86, 35); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sulphate Green. - #069f8b
        /// </summary>
        public static Color SulphateGreen
        {
            get { return Color.FromArgb (6, 159, 139); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sulphine Yellow. - #bc9839
        /// </summary>
        public static Color SulphineYellow
        {
            get { return Color.FromArgb (188, 152, 57); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sulphur Yellow. - #ece6b5
        /// </summary>
        public static Color SulphurYellow
        {
            get { return Color.FromArgb (236, 230, 181); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sunbird Green. - #02725d
        /// </summary>
        public static Color SunbirdGreen
        {
            get { return Color.FromArgb (2, 114, 93); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sunray. - #e3a857
        /// </summary>
        public static Color Sunray
        {
            get { return Color.FromArgb (227, 168, 87); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sunset. - #fad6a5
        /// </summary>
        public static Color Sunset
        {
            get { return Color.FromArgb (250, 214, 165); }
        }

        /// <summary>
        /// Gets a new instance of a colour which represents Sunset Purple. - #5a48ae
        /// </summary>
        public static Color SunsetPurple
        {
            // This is the last entry. The properties run in alphabetical order by name, so a new
            // colour goes where its name sorts, which keeps the list easy to search by eye. Here
            // 5a = 90, 48 = 72 and ae = 174.
            get { return Color.FromArgb (90, 72, 174); }
        }
    }
}
