/*
 * Maps terminal color codes to Eto brushes for drawing text. It keeps a 16-color palette as two
 * parallel tables (foreground and background), a 256-entry indexed palette, and a way to build a
 * brush directly from RGB. Callers may overwrite palette entries through ApplyBrushes, then fetch
 * brushes through the TryGet methods and the reset, on-dark and on-light properties. The flags
 * DarkBackground and TransparentBackground are shared state read on every lookup and never cached,
 * so setting them changes the next result without rebuilding any table. Black and white are
 * swapped according to DarkBackground both when resolving 16-color brushes and when translating
 * ConsoleColor values.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;

namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// Each instance builds its own tables in field initializers, so ApplyBrushes changes only that
  /// instance. No member takes a lock, so this class does not coordinate a concurrent ApplyBrushes
  /// and lookup on the same instance.
  /// </summary>
  internal class TerminalTheme
  {
    /// <summary>
    /// Foreground brushes for the 16 basic colors, keyed by TerminalColor. Readonly fixes only the
    /// dictionary reference: ApplyBrushes overwrites values in place but never adds or removes
    /// keys. The key set therefore stays fixed, and the indexer reads of White and Black in the
    /// properties below always find their entry.
    /// </summary>
    private readonly Dictionary<TerminalColor, Brush> _16ForgroundTable = new Dictionary<TerminalColor, Brush>
    {
      {TerminalColor.Black, Brushes.Black},
      {TerminalColor.Red, Brushes.DarkRed},
      {TerminalColor.Green, Brushes.DarkGreen},
      {TerminalColor.Yellow, Brushes.Yellow},
      {TerminalColor.Blue, Brushes.DarkBlue},
      {TerminalColor.Magenta, Brushes.DarkMagenta},
      {TerminalColor.Cyan, Brushes.DarkCyan},
      {TerminalColor.White, Brushes.White},
      {TerminalColor.BrightBlack, Brushes.LightGrey},
      {TerminalColor.BrightRed, Brushes.Red},
      {TerminalColor.BrightGreen, Brushes.Green},
      {TerminalColor.BrightYellow, Brushes.Yellow},
      {TerminalColor.BrightBlue, Brushes.Blue},
      {TerminalColor.BrightMagenta, Brushes.Magenta},
      {TerminalColor.BrightCyan, Brushes.Cyan},
      {TerminalColor.BrightWhite, Brushes.GhostWhite}
    };

    /// <summary>
    /// Background counterpart of the foreground table, starting with identical entries. It is a
    /// separate dictionary, but ApplyBrushes writes the same brush into both tables for every key
    /// it accepts.
    /// </summary>
    private readonly Dictionary<TerminalColor, Brush> _16BackgroundTable = new Dictionary<TerminalColor, Brush>
    {
      {TerminalColor.Black, Brushes.Black},
      {TerminalColor.Red, Brushes.DarkRed},
      {TerminalColor.Green, Brushes.DarkGreen},
      {TerminalColor.Yellow, Brushes.Yellow},
      {TerminalColor.Blue, Brushes.DarkBlue},
      {TerminalColor.Magenta, Brushes.DarkMagenta},
      {TerminalColor.Cyan, Brushes.DarkCyan},
      {TerminalColor.White, Brushes.White},
      {TerminalColor.BrightBlack, Brushes.LightGrey},
      {TerminalColor.BrightRed, Brushes.Red},
      {TerminalColor.BrightGreen, Brushes.Green},
      {TerminalColor.BrightYellow, Brushes.Yellow},
      {TerminalColor.BrightBlue, Brushes.Blue},
      {TerminalColor.BrightMagenta, Brushes.Magenta},
      {TerminalColor.BrightCyan, Brushes.Cyan},
      {TerminalColor.BrightWhite, Brushes.GhostWhite}
    };

    /// <summary>
    /// Indexed palette for keys 0 to 255, built with Color.FromArgb(red, green, blue, alpha) at
    /// full alpha 255. Keys 0–15 hold a basic set and 16–231 a 6×6×6 cube whose channels take the
    /// levels 0, 95, 135, 175, 215 and 255. Keys 232–255 hold a gray ramp from 8 to 238 in steps of
    /// 10. In the cube, key = 16 + 36·r + 6·g + b with r, g and b as level positions. For example,
    /// r=1, g=0, b=0 gives 52, which holds (95,0,0), and r=g=b=5 gives 231.
    /// </summary>
    private readonly Dictionary<int, Brush> _256ColorTable = new Dictionary<int, Brush>
    {

      {0, new SolidBrush(Color.FromArgb(0,0,0,255))},
      {1, new SolidBrush(Color.FromArgb(128,0,0,255))},
      {2, new SolidBrush(Color.FromArgb(0,128,0,255))},
      {3, new SolidBrush(Color.FromArgb(128,128,0,255))},
      {4, new SolidBrush(Color.FromArgb(0,0,128,255))},
      {5, new SolidBrush(Color.FromArgb(128,0,128,255))},
      {6, new SolidBrush(Color.FromArgb(0,128,128,255))},
      {7, new SolidBrush(Color.FromArgb(192,192,192,255))},
      {8, new SolidBrush(Color.FromArgb(128,128,128,255))},
      {9, new SolidBrush(Color.FromArgb(255,0,0,255))},
      {10, new SolidBrush(Color.FromArgb(0,255,0,255))},
      {11, new SolidBrush(Color.FromArgb(255,255,0,255))},
      {12, new SolidBrush(Color.FromArgb(0,0,255,255))},
      {13, new SolidBrush(Color.FromArgb(255,0,255,255))},
      {14, new SolidBrush(Color.FromArgb(0,255,255,255))},
      {15, new SolidBrush(Color.FromArgb(255,255,255,255))},
      {16, new SolidBrush(Color.FromArgb(0,0,0,255))},
      {17, new SolidBrush(Color.FromArgb(0,0,95,255))},
      {18, new SolidBrush(Color.FromArgb(0,0,135,255))},
      {19, new SolidBrush(Color.FromArgb(0,0,175,255))},
      {20, new SolidBrush(Color.FromArgb(0,0,215,255))},
      {21, new SolidBrush(Color.FromArgb(0,0,255,255))},
      {22, new SolidBrush(Color.FromArgb(0,95,0,255))},
      {23, new SolidBrush(Color.FromArgb(0,95,95,255))},
      {24, new SolidBrush(Color.FromArgb(0,95,135,255))},
      {25, new SolidBrush(Color.FromArgb(0,95,175,255))},
      {26, new SolidBrush(Color.FromArgb(0,95,215,255))},
      {27, new SolidBrush(Color.FromArgb(0,95,255,255))},
      {28, new SolidBrush(Color.FromArgb(0,135,0,255))},
      {29, new SolidBrush(Color.FromArgb(0,135,95,255))},
      {30, new SolidBrush(Color.FromArgb(0,135,135,255))},
      {31, new SolidBrush(Color.FromArgb(0,135,175,255))},
      {32, new SolidBrush(Color.FromArgb(0,135,215,255))},
      {33, new SolidBrush(Color.FromArgb(0,135,255,255))},
      {34, new SolidBrush(Color.FromArgb(0,175,0,255))},
      {35, new SolidBrush(Color.FromArgb(0,175,95,255))},
      {36, new SolidBrush(Color.FromArgb(0,175,135,255))},
      {37, new SolidBrush(Color.FromArgb(0,175,175,255))},
      {38, new SolidBrush(Color.FromArgb(0,175,215,255))},
      {39, new SolidBrush(Color.FromArgb(0,175,255,255))},
      {40, new SolidBrush(Color.FromArgb(0,215,0,255))},
      {41, new SolidBrush(Color.FromArgb(0,215,95,255))},
      {42, new SolidBrush(Color.FromArgb(0,215,135,255))},
      {43, new SolidBrush(Color.FromArgb(0,215,175,255))},
      {44, new SolidBrush(Color.FromArgb(0,215,215,255))},
      {45, new SolidBrush(Color.FromArgb(0,215,255,255))},
      {46, new SolidBrush(Color.FromArgb(0,255,0,255))},
      {47, new SolidBrush(Color.FromArgb(0,255,95,255))},
      {48, new SolidBrush(Color.FromArgb(0,255,135,255))},
      {49, new SolidBrush(Color.FromArgb(0,255,175,255))},
      {50, new SolidBrush(Color.FromArgb(0,255,215,255))},
      {51, new SolidBrush(Color.FromArgb(0,255,255,255))},
      {52, new SolidBrush(Color.FromArgb(95,0,0,255))},
      {53, new SolidBrush(Color.FromArgb(95,0,95,255))},
      {54, new SolidBrush(Color.FromArgb(95,0,135,255))},
      {55, new SolidBrush(Color.FromArgb(95,0,175,255))},
      {56, new SolidBrush(Color.FromArgb(95,0,215,255))},
      {57, new SolidBrush(Color.FromArgb(95,0,255,255))},
      {58, new SolidBrush(Color.FromArgb(95,95,0,255))},
      {59, new SolidBrush(Color.FromArgb(95,95,95,255))},
      {60, new SolidBrush(Color.FromArgb(95,95,135,255))},
      {61, new SolidBrush(Color.FromArgb(95,95,175,255))},
      {62, new SolidBrush(Color.FromArgb(95,95,215,255))},
      {63, new SolidBrush(Color.FromArgb(95,95,255,255))},
      {64, new SolidBrush(Color.FromArgb(95,135,0,255))},
      {65, new SolidBrush(Color.FromArgb(95,135,95,255))},
      {66, new SolidBrush(Color.FromArgb(95,135,135,255))},
      {67, new SolidBrush(Color.FromArgb(95,135,175,255))},
      {68, new SolidBrush(Color.FromArgb(95,135,215,255))},
      {69, new SolidBrush(Color.FromArgb(95,135,255,255))},
      {70, new SolidBrush(Color.FromArgb(95,175,0,255))},
      {71, new SolidBrush(Color.FromArgb(95,175,95,255))},
      {72, new SolidBrush(Color.FromArgb(95,175,135,255))},
      {73, new SolidBrush(Color.FromArgb(95,175,175,255))},
      {74, new SolidBrush(Color.FromArgb(95,175,215,255))},
      {75, new SolidBrush(Color.FromArgb(95,175,255,255))},
      {76, new SolidBrush(Color.FromArgb(95,215,0,255))},
      {77, new SolidBrush(Color.FromArgb(95,215,95,255))},
      {78, new SolidBrush(Color.FromArgb(95,215,135,255))},
      {79, new SolidBrush(Color.FromArgb(95,215,175,255))},
      {80, new SolidBrush(Color.FromArgb(95,215,215,255))},
      {81, new SolidBrush(Color.FromArgb(95,215,255,255))},
      {82, new SolidBrush(Color.FromArgb(95,255,0,255))},
      {83, new SolidBrush(Color.FromArgb(95,255,95,255))},
      {84, new SolidBrush(Color.FromArgb(95,255,135,255))},
      {85, new SolidBrush(Color.FromArgb(95,255,175,255))},
      {86, new SolidBrush(Color.FromArgb(95,255,215,255))},
      {87, new SolidBrush(Color.FromArgb(95,255,255,255))},
      {88, new SolidBrush(Color.FromArgb(135,0,0,255))},
      {89, new SolidBrush(Color.FromArgb(135,0,95,255))},
      {90, new SolidBrush(Color.FromArgb(135,0,135,255))},
      {91, new SolidBrush(Color.FromArgb(135,0,175,255))},
      {92, new SolidBrush(Color.FromArgb(135,0,215,255))},
      {93, new SolidBrush(Color.FromArgb(135,0,255,255))},
      {94, new SolidBrush(Color.FromArgb(135,95,0,255))},
      {95, new SolidBrush(Color.FromArgb(135,95,95,255))},
      {96, new SolidBrush(Color.FromArgb(135,95,135,255))},
      {97, new SolidBrush(Color.FromArgb(135,95,175,255))},
      {98, new SolidBrush(Color.FromArgb(135,95,215,255))},
      {99, new SolidBrush(Color.FromArgb(135,95,255,255))},
      {100, new SolidBrush(Color.FromArgb(135,135,0,255))},
      {101, new SolidBrush(Color.FromArgb(135,135,95,255))},
      {102, new SolidBrush(Color.FromArgb(135,135,135,255))},
      {103, new SolidBrush(Color.FromArgb(135,135,175,255))},
      {104, new SolidBrush(Color.FromArgb(135,135,215,255))},
      {105, new SolidBrush(Color.FromArgb(135,135,255,255))},
      {106, new SolidBrush(Color.FromArgb(135,175,0,255))},
      {107, new SolidBrush(Color.FromArgb(135,175,95,255))},
      {108, new SolidBrush(Color.FromArgb(135,175,135,255))},
      {109, new SolidBrush(Color.FromArgb(135,175,175,255))},
      {110, new SolidBrush(Color.FromArgb(135,175,215,255))},
      {111, new SolidBrush(Color.FromArgb(135,175,255,255))},
      {112, new SolidBrush(Color.FromArgb(135,215,0,255))},
      {113, new SolidBrush(Color.FromArgb(135,215,95,255))},
      {114, new SolidBrush(Color.FromArgb(135,215,135,255))},
      {115, new SolidBrush(Color.FromArgb(135,215,175,255))},
      {116, new SolidBrush(Color.FromArgb(135,215,215,255))},
      {117, new SolidBrush(Color.FromArgb(135,215,255,255))},
      {118, new SolidBrush(Color.FromArgb(135,255,0,255))},
      {119, new SolidBrush(Color.FromArgb(135,255,95,255))},
      {120, new SolidBrush(Color.FromArgb(135,255,135,255))},
      {121, new SolidBrush(Color.FromArgb(135,255,175,255))},
      {122, new SolidBrush(Color.FromArgb(135,255,215,255))},
      {123, new SolidBrush(Color.FromArgb(135,255,255,255))},
      {124, new SolidBrush(Color.FromArgb(175,0,0,255))},
      {125, new SolidBrush(Color.FromArgb(175,0,95,255))},
      {126, new SolidBrush(Color.FromArgb(175,0,135,255))},
      {127, new SolidBrush(Color.FromArgb(175,0,175,255))},
      {128, new SolidBrush(Color.FromArgb(175,0,215,255))},
      {129, new SolidBrush(Color.FromArgb(175,0,255,255))},
      {130, new SolidBrush(Color.FromArgb(175,95,0,255))},
      {131, new SolidBrush(Color.FromArgb(175,95,95,255))},
      {132, new SolidBrush(Color.FromArgb(175,95,135,255))},
      {133, new SolidBrush(Color.FromArgb(175,95,175,255))},
      {134, new SolidBrush(Color.FromArgb(175,95,215,255))},
      {135, new SolidBrush(Color.FromArgb(175,95,255,255))},
      {136, new SolidBrush(Color.FromArgb(175,135,0,255))},
      {137, new SolidBrush(Color.FromArgb(175,135,95,255))},
      {138, new SolidBrush(Color.FromArgb(175,135,135,255))},
      {139, new SolidBrush(Color.FromArgb(175,135,175,255))},
      {140, new SolidBrush(Color.FromArgb(175,135,215,255))},
      {141, new SolidBrush(Color.FromArgb(175,135,255,255))},
      {142, new SolidBrush(Color.FromArgb(175,175,0,255))},
      {143, new SolidBrush(Color.FromArgb(175,175,95,255))},
      {144, new SolidBrush(Color.FromArgb(175,175,135,255))},
      {145, new SolidBrush(Color.FromArgb(175,175,175,255))},
      {146, new SolidBrush(Color.FromArgb(175,175,215,255))},
      {147, new SolidBrush(Color.FromArgb(175,175,255,255))},
      {148, new SolidBrush(Color.FromArgb(175,215,0,255))},
      {149, new SolidBrush(Color.FromArgb(175,215,95,255))},
      {150, new SolidBrush(Color.FromArgb(175,215,135,255))},
      {151, new SolidBrush(Color.FromArgb(175,215,175,255))},
      {152, new SolidBrush(Color.FromArgb(175,215,215,255))},
      {153, new SolidBrush(Color.FromArgb(175,215,255,255))},
      {154, new SolidBrush(Color.FromArgb(175,255,0,255))},
      {155, new SolidBrush(Color.FromArgb(175,255,95,255))},
      {156, new SolidBrush(Color.FromArgb(175,255,135,255))},
      {157, new SolidBrush(Color.FromArgb(175,255,175,255))},
      {158, new SolidBrush(Color.FromArgb(175,255,215,255))},
      {159, new SolidBrush(Color.FromArgb(175,255,255,255))},
      {160, new SolidBrush(Color.FromArgb(215,0,0,255))},
      {161, new SolidBrush(Color.FromArgb(215,0,95,255))},
      {162, new SolidBrush(Color.FromArgb(215,0,135,255))},
      {163, new SolidBrush(Color.FromArgb(215,0,175,255))},
      {164, new SolidBrush(Color.FromArgb(215,0,215,255))},
      {165, new SolidBrush(Color.FromArgb(215,0,255,255))},
      {166, new SolidBrush(Color.FromArgb(215,95,0,255))},
      {167, new SolidBrush(Color.FromArgb(215,95,95,255))},
      {168, new SolidBrush(Color.FromArgb(215,95,135,255))},
      {169, new SolidBrush(Color.FromArgb(215,95,175,255))},
      {170, new SolidBrush(Color.FromArgb(215,95,215,255))},
      {171, new SolidBrush(Color.FromArgb(215,95,255,255))},
      {172, new SolidBrush(Color.FromArgb(215,135,0,255))},
      {173, new SolidBrush(Color.FromArgb(215,135,95,255))},
      {174, new SolidBrush(Color.FromArgb(215,135,135,255))},
      {175, new SolidBrush(Color.FromArgb(215,135,175,255))},
      {176, new SolidBrush(Color.FromArgb(215,135,215,255))},
      {177, new SolidBrush(Color.FromArgb(215,135,255,255))},
      {178, new SolidBrush(Color.FromArgb(215,175,0,255))},
      {179, new SolidBrush(Color.FromArgb(215,175,95,255))},
      {180, new SolidBrush(Color.FromArgb(215,175,135,255))},
      {181, new SolidBrush(Color.FromArgb(215,175,175,255))},
      {182, new SolidBrush(Color.FromArgb(215,175,215,255))},
      {183, new SolidBrush(Color.FromArgb(215,175,255,255))},
      {184, new SolidBrush(Color.FromArgb(215,215,0,255))},
      {185, new SolidBrush(Color.FromArgb(215,215,95,255))},
      {186, new SolidBrush(Color.FromArgb(215,215,135,255))},
      {187, new SolidBrush(Color.FromArgb(215,215,175,255))},
      {188, new SolidBrush(Color.FromArgb(215,215,215,255))},
      {189, new SolidBrush(Color.FromArgb(215,215,255,255))},
      {190, new SolidBrush(Color.FromArgb(215,255,0,255))},
      {191, new SolidBrush(Color.FromArgb(215,255,95,255))},
      {192, new SolidBrush(Color.FromArgb(215,255,135,255))},
      {193, new SolidBrush(Color.FromArgb(215,255,175,255))},
      {194, new SolidBrush(Color.FromArgb(215,255,215,255))},
      {195, new SolidBrush(Color.FromArgb(215,255,255,255))},
      {196, new SolidBrush(Color.FromArgb(255,0,0,255))},
      {197, new SolidBrush(Color.FromArgb(255,0,95,255))},
      {198, new SolidBrush(Color.FromArgb(255,0,135,255))},
      {199, new SolidBrush(Color.FromArgb(255,0,175,255))},
      {200, new SolidBrush(Color.FromArgb(255,0,215,255))},
      {201, new SolidBrush(Color.FromArgb(255,0,255,255))},
      {202, new SolidBrush(Color.FromArgb(255,95,0,255))},
      {203, new SolidBrush(Color.FromArgb(255,95,95,255))},
      {204, new SolidBrush(Color.FromArgb(255,95,135,255))},
      {205, new SolidBrush(Color.FromArgb(255,95,175,255))},
      {206, new SolidBrush(Color.FromArgb(255,95,215,255))},
      {207, new SolidBrush(Color.FromArgb(255,95,255,255))},
      {208, new SolidBrush(Color.FromArgb(255,135,0,255))},
      {209, new SolidBrush(Color.FromArgb(255,135,95,255))},
      {210, new SolidBrush(Color.FromArgb(255,135,135,255))},
      {211, new SolidBrush(Color.FromArgb(255,135,175,255))},
      {212, new SolidBrush(Color.FromArgb(255,135,215,255))},
      {213, new SolidBrush(Color.FromArgb(255,135,255,255))},
      {214, new SolidBrush(Color.FromArgb(255,175,0,255))},
      {215, new SolidBrush(Color.FromArgb(255,175,95,255))},
      {216, new SolidBrush(Color.FromArgb(255,175,135,255))},
      {217, new SolidBrush(Color.FromArgb(255,175,175,255))},
      {218, new SolidBrush(Color.FromArgb(255,175,215,255))},
      {219, new SolidBrush(Color.FromArgb(255,175,255,255))},
      {220, new SolidBrush(Color.FromArgb(255,215,0,255))},
      {221, new SolidBrush(Color.FromArgb(255,215,95,255))},
      {222, new SolidBrush(Color.FromArgb(255,215,135,255))},
      {223, new SolidBrush(Color.FromArgb(255,215,175,255))},
      {224, new SolidBrush(Color.FromArgb(255,215,215,255))},
      {225, new SolidBrush(Color.FromArgb(255,215,255,255))},
      {226, new SolidBrush(Color.FromArgb(255,255,0,255))},
      {227, new SolidBrush(Color.FromArgb(255,255,95,255))},
      {228, new SolidBrush(Color.FromArgb(255,255,135,255))},
      {229, new SolidBrush(Color.FromArgb(255,255,175,255))},
      {230, new SolidBrush(Color.FromArgb(255,255,215,255))},
      {231, new SolidBrush(Color.FromArgb(255,255,255,255))},
      {232, new SolidBrush(Color.FromArgb(8,8,8,255))},
      {233, new SolidBrush(Color.FromArgb(18,18,18,255))},
      {234, new SolidBrush(Color.FromArgb(28,28,28,255))},
      {235, new SolidBrush(Color.FromArgb(38,38,38,255))},
      {236, new SolidBrush(Color.FromArgb(48,48,48,255))},
      {237, new SolidBrush(Color.FromArgb(58,58,58,255))},
      {238, new SolidBrush(Color.FromArgb(68,68,68,255))},
      {239, new SolidBrush(Color.FromArgb(78,78,78,255))},
      {240, new SolidBrush(Color.FromArgb(88,88,88,255))},
      {241, new SolidBrush(Color.FromArgb(98,98,98,255))},
      {242, new SolidBrush(Color.FromArgb(108,108,108,255))},
      {243, new SolidBrush(Color.FromArgb(118,118,118,255))},
      {244, new SolidBrush(Color.FromArgb(128,128,128,255))},
      {245, new SolidBrush(Color.FromArgb(138,138,138,255))},
      {246, new SolidBrush(Color.FromArgb(148,148,148,255))},
      {247, new SolidBrush(Color.FromArgb(158,158,158,255))},
      {248, new SolidBrush(Color.FromArgb(168,168,168,255))},
      {249, new SolidBrush(Color.FromArgb(178,178,178,255))},
      {250, new SolidBrush(Color.FromArgb(188,188,188,255))},
      {251, new SolidBrush(Color.FromArgb(198,198,198,255))},
      {252, new SolidBrush(Color.FromArgb(208,208,208,255))},
      {253, new SolidBrush(Color.FromArgb(218,218,218,255))},
      {254, new SolidBrush(Color.FromArgb(228,228,228,255))},
      {255, new SolidBrush(Color.FromArgb(238,238,238,255))}
    };

    /// <summary>
    /// When true, GetVisibleColor, GetTerminalColor and the reset brushes flip their black and
    /// white choices. It is read at each call, so nothing needs refreshing after it is set.
    /// </summary>
    public bool DarkBackground{ get; set; }
    /// <summary>
    /// When true, the three background properties return Brushes.Transparent whatever
    /// DarkBackground says. It has no effect on TryGetBackgroundBrush, which always consults the
    /// background table.
    /// </summary>
    public bool TransparentBackground { get; set; }

    /// <summary>
    /// Overwrites palette entries with caller-supplied brushes. With extended set, keys address the
    /// 256-entry table; otherwise they are read as TerminalColor values and applied to both
    /// 16-color tables. In either mode only keys already present are replaced, so unknown keys are
    /// skipped silently and the tables never grow. An empty dictionary changes nothing, and {300:
    /// X} with extended=true is ignored because the table stops at 255.
    /// </summary>
    public void ApplyBrushes(IDictionary<int, Brush> theme, bool extended = false)
    {
      // The flag selects exactly one palette family per call, so updating both the 16-color and
      // the 256-color palettes takes two calls.
      if (extended)
      {
        // Each key is written independently and a dictionary cannot hold the same key twice, so
        // the iteration order of theme has no effect on the result.
        foreach (var item in theme)
        {
          // This test keeps keys outside 0–255, negatives included, from being added as new
          // entries.
          if (_256ColorTable.ContainsKey(item.Key))
            _256ColorTable[item.Key] = item.Value;
        }
      }
      else
      {
        // First pass: fills the foreground table.
        foreach (var item in theme)
        {
          // If color is defined, update it
          if (Enum.IsDefined(typeof(TerminalColor), item.Key))
          {
            // A cast from int to an enum never fails, so the IsDefined test above is what keeps
            // undefined numbers out.
            var color = (TerminalColor)item.Key;
            // If TerminalColor has members beyond the 16 keys, this test stops them from being
            // added, so the table keeps its initial key set.
            if (_16ForgroundTable.ContainsKey(color))
              _16ForgroundTable[color] = item.Value;
          }
        }

        // Second pass: applies the same filtering to the background table, so both tables receive
        // the same brush for every accepted key. Entries not named in theme keep their previous
        // brush in each table.
        foreach (var item in theme)
        {
          // If color is defined, update it
          if (Enum.IsDefined(typeof(TerminalColor), item.Key))
          {
            var color = (TerminalColor)item.Key;
            // Same containment rule as the foreground pass: only an existing entry is replaced.
            if (_16BackgroundTable.ContainsKey(color))
              _16BackgroundTable[color] = item.Value;
          }
        }
      }
    }

    /// <summary>
    /// Resolves a 16-color foreground brush after GetVisibleColor has adjusted black and white for
    /// the current background. Returns false, with brush null, when the resolved color is not one
    /// of the table's keys.
    /// </summary>
    public bool TryGetForgroundBrush(TerminalColor color, out Brush brush)
    {
      // Example: with DarkBackground true, Black resolves to White and yields the White entry.
      // With it false, White resolves to Black and yields the Black entry.
      return _16ForgroundTable.TryGetValue(GetVisibleColor(color), out brush);
    }

    /// <summary>
    /// Uses the same swap and lookup against the background table. TransparentBackground is not
    /// consulted here, unlike in the background properties.
    /// </summary>
    public bool TryGetBackgroundBrush(TerminalColor color, out Brush brush)
    {
      // Because the swap happens before the lookup, a brush stored for Black by ApplyBrushes is
      // never returned for Black while DarkBackground is true.
      return _16BackgroundTable.TryGetValue(GetVisibleColor(color), out brush);
    }

    /// <summary>
    /// The reset foreground follows DarkBackground: the White entry on dark, the Black entry on
    /// light.
    /// </summary>
    public Brush ForgroundResetBrush =>DarkBackground ? _16ForgroundTable[TerminalColor.White] : _16ForgroundTable[TerminalColor.Black];
    /// <summary>
    /// Ignores DarkBackground and returns whatever brush ApplyBrushes last stored for White.
    /// </summary>
    public Brush ForgroundBrushOnDark => _16ForgroundTable[TerminalColor.White];
    /// <summary>
    /// Ignores DarkBackground and returns whatever brush ApplyBrushes last stored for Black.
    /// </summary>
    public Brush ForgroundBrushOnLight => _16ForgroundTable[TerminalColor.Black];
    /// <summary>
    /// TransparentBackground is checked first and wins. Only when it is false does DarkBackground
    /// choose between the White and Black background entries.
    /// </summary>
    public Brush BackgroundResetBrush => TransparentBackground? Brushes.Transparent: DarkBackground ? _16BackgroundTable[TerminalColor.White]: _16BackgroundTable[TerminalColor.Black];
    /// <summary>
    /// Like the reset brush but with the table entry fixed, so only TransparentBackground can
    /// change the result.
    /// </summary>
    public Brush BackgroundBrushOnDark => TransparentBackground ? Brushes.Transparent : _16BackgroundTable[TerminalColor.White];
    public Brush BackgroundBrushOnLight => TransparentBackground ? Brushes.Transparent : _16BackgroundTable[TerminalColor.Black];

    /// <summary>
    /// Swaps only the plain Black and White pair relative to DarkBackground. Bright variants such
    /// as BrightBlack and BrightWhite, and every chromatic color, pass through unchanged.
    /// </summary>
    private TerminalColor GetVisibleColor(TerminalColor color)
    {
      // On a dark background, Black becomes White.
      if (color==TerminalColor.Black&& DarkBackground)
      {
        return TerminalColor.White;
      }
      // On a light background, White becomes Black. The two tests require opposite values of
      // DarkBackground, so a color is swapped at most once per call.
      if (color == TerminalColor.White && !DarkBackground)
      {
        return TerminalColor.Black;
      }
      return color;
    }

    /// <summary>
    /// Looks up the indexed palette. Any index outside 0–255 returns false with brush null, and no
    /// black/white swap is applied, so index 0 always gets its stored brush.
    /// </summary>
    public bool TryGetBrush(int index, out Brush brush)
    {
      return _256ColorTable.TryGetValue(index, out brush);
    }

    /// <summary>
    /// Builds a brush directly from RGB components at full alpha 255. It always returns true and
    /// allocates a new SolidBrush on each call. Being static, it ignores DarkBackground,
    /// TransparentBackground and any palette changes.
    /// </summary>
    public static bool TryGetBrush(int r, int g, int b, out Brush brush)
    {
      brush = new SolidBrush(Color.FromArgb(r,g,b,255));
      return true;
    }

    /// <summary>
    /// Translates a System.ConsoleColor into the 16-color scheme. Dark* console colors map to the
    /// plain TerminalColor members, and the bright console colors map to the Bright* members. Only
    /// Black and White depend on DarkBackground.
    /// </summary>
    public TerminalColor GetTerminalColor(ConsoleColor color)
    {
      switch (color)
      {
        // Example: with DarkBackground true, ConsoleColor.Black becomes TerminalColor.White.
        // Passed on to TryGetForgroundBrush, White is left as is by GetVisibleColor, which swaps
        // White only on a light background, so the White entry is drawn.
        case ConsoleColor.Black:
          return DarkBackground ? TerminalColor.White : TerminalColor.Black;
        // Mirrors the Black case: on a dark background this yields TerminalColor.Black, which
        // GetVisibleColor turns into White during a foreground lookup.
        case ConsoleColor.White:
          return DarkBackground ? TerminalColor.Black : TerminalColor.White;
        case ConsoleColor.DarkBlue:
          return TerminalColor.Blue;
        case ConsoleColor.DarkGreen:
          return TerminalColor.Green;
        case ConsoleColor.DarkCyan:
          return TerminalColor.Cyan;
        case ConsoleColor.DarkRed:
          return TerminalColor.Red;
        case ConsoleColor.DarkMagenta:
          return TerminalColor.Magenta;
        case ConsoleColor.DarkYellow:
          return TerminalColor.Yellow;
        // Gray goes to the plain White member without the DarkBackground check applied to
        // ConsoleColor.White above. DarkGray goes to BrightBlack.
        case ConsoleColor.Gray:
          return TerminalColor.White;
        case ConsoleColor.DarkGray:
          return TerminalColor.BrightBlack;
        case ConsoleColor.Blue:
          return TerminalColor.BrightBlue;
        case ConsoleColor.Green:
          return TerminalColor.BrightGreen;
        case ConsoleColor.Cyan:
          return TerminalColor.BrightCyan;
        case ConsoleColor.Red:
          return TerminalColor.BrightRed;
        case ConsoleColor.Magenta:
          return TerminalColor.BrightMagenta;
        case ConsoleColor.Yellow:
          return TerminalColor.BrightYellow;
       // All sixteen ConsoleColor members are handled above, so this branch is reached only by an
       // integer cast outside the enum. It returns the opposite of the ConsoleColor.Black result:
       // Black on a dark background and White on a light one.
       default:
          return DarkBackground ? TerminalColor.Black : TerminalColor.White;
      }
    }
  }
}
