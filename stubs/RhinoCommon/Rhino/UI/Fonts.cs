// Stand-in for the host SDK: Rhino.UI.Fonts, the fonts of the host's Windows Forms user interface.
using System.Drawing;

namespace Rhino.UI
{
  public static class Fonts
  {
    // The message box font at the size Windows gives it (9 pt); Mono's SystemFonts give 11 pt.
    public static Font NormalFont { get; } = new Font((SystemFonts.MessageBoxFont ?? SystemFonts.DefaultFont).FontFamily, 9f);

    public static Font BoldHeadingFont { get; } = new Font(NormalFont.FontFamily, NormalFont.Size * 1.2f, FontStyle.Bold);

    public static Font HeadingFont { get; } = new Font(NormalFont.FontFamily, NormalFont.Size * 1.2f);

    public static Font TitleFont { get; } = new Font(NormalFont.FontFamily, NormalFont.Size * 1.6f, FontStyle.Bold);

    public static Font SmallFont { get; } = new Font(NormalFont.FontFamily, NormalFont.Size * 0.85f);
  }
}
