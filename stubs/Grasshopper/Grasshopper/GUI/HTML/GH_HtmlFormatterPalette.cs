// Stand-in for the older node editor's SDK: the colour schemes of a help page's remarks.
namespace Grasshopper.GUI.HTML
{
  public enum GH_HtmlFormatterPalette
  {
    Main,
    Relative,
    Default,
    Grey,
  }
}
