// Stand-in for the older node editor's SDK: a triangle of a Delaunay triangulation, by node index.
namespace Grasshopper.Kernel.Geometry.Delaunay
{
  public class Face
  {
    public int A;
    public int B;
    public int C;

    public Face(int a, int b, int c)
    {
      A = a;
      B = b;
      C = c;
    }
  }
}
