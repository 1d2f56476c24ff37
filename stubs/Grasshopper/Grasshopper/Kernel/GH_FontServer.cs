// Stand-in for the older node editor's SDK: the fonts the editor draws with, and text measuring.
using System.Drawing;
#if WINFORMS
using System.Windows.Forms;
#endif

namespace Grasshopper.Kernel
{
  public static class GH_FontServer
  {
    private static Font s_standard, s_standardBold, s_console;

    public const string FamilyStandard = "Arial";
    public static Font StandardAdjusted => s_standard ??= new Font(FamilyStandard, 8f);
    public static Font Standard => StandardAdjusted;
    public static Font StandardBold => s_standardBold ??= new Font(FamilyStandard, 8f, FontStyle.Bold);
    public static Font Console => s_console ??= new Font(FontFamily.GenericMonospace, 8f);

    public static Font NewFont(FontFamily family, float emSize) => new Font(family, emSize);

#if WINFORMS
    public static int StringWidth(string text, Font font) => TextRenderer.MeasureText(text ?? string.Empty, font).Width;
#endif
  }
}
