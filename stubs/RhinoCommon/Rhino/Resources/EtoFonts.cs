// Stand-in for the host SDK: Rhino.Resources.EtoFonts, the fonts of the host's Eto user interface
// (the platform's system fonts here).
using Eto.Drawing;

namespace Rhino.Resources
{
  public static class EtoFonts
  {
    public static Font NormalFont => SystemFonts.Default();
    public static Font BoldHeadingFont => SystemFonts.Bold(SystemFonts.Default().Size + 2);
    public static Font SmallFont => SystemFonts.Default(SystemFonts.Default().Size - 2);
    public static Font SmallBoldFont => SystemFonts.Bold(SystemFonts.Default().Size - 2);
  }
}
