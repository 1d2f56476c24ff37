// Stand-in for the older node editor's SDK: a point in the plane with a tag (the index of the point
// it was made from).
namespace Grasshopper.Kernel.Geometry
{
  public class Node2
  {
    public double x;
    public double y;
    public int tag;

    public Node2(double x, double y, int tag)
    {
      this.x = x;
      this.y = y;
      this.tag = tag;
    }
  }
}
