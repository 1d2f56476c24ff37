// Stand-in for the host SDK: Rhino.Geometry.BrepEdgeFilletDistance (a fillet radius at an edge parameter).
namespace Rhino.Geometry
{
  public struct BrepEdgeFilletDistance
  {
    public BrepEdgeFilletDistance(double edgeParameter, double filletDistance)
    {
      EdgeParameter = edgeParameter;
      FilletDistance = filletDistance;
    }

    public double EdgeParameter { get; set; }
    public double FilletDistance { get; set; }
  }
}
