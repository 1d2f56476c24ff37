// Stand-in for the older node editor's SDK: a one-dimensional domain as it is stored in archives.
namespace GH_IO.Types
{
  public struct GH_Interval1D
  {
    public double a;
    public double b;

    public GH_Interval1D(double a, double b)
    {
      this.a = a;
      this.b = b;
    }
  }
}
