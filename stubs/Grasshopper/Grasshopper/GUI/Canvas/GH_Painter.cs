// Stand-in for the older node editor's SDK: draws wires and other items on a canvas (nothing is drawn).
namespace Grasshopper.GUI.Canvas
{
  public class GH_Painter
  {
  }
}
