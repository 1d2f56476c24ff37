// Stand-in for the older node editor's SDK: the editor's GUI images. They are not in the repository:
// each is a plain transparent bitmap of its size.
using System.Drawing;

namespace Grasshopper.My.Resources
{
  public static class Res_GUI
  {
    public static Bitmap LayoutDeleteActive_20x20 => new Bitmap(20, 20);
  }
}
