// Stand-in for the older node editor's SDK: global helpers of the editor.
namespace Grasshopper.GUI
{
  public static class Global_Proc
  {
    /// <summary>
    /// Scales a pixel size by the display scale (1 on the stand-in's plain display).
    /// </summary>
    public static int UiAdjust(int size) => (int)System.Math.Round(size * GH_GraphicsUtil.UiScale);
  }
}
