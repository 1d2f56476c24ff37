// Stand-in for the host SDK: Rhino.Geometry.CurveBooleanRegions, the result of a planar curve boolean.
// Curve.CreateBooleanRegions is a plain stand-in that returns null, so no instance is ever made.
namespace Rhino.Geometry
{
  public class CurveBooleanRegions : System.IDisposable
  {
    CurveBooleanRegions() { }
    public int RegionCount => 0;
    public int PointCount => 0;
    public int BoundaryCount(int regionIndex) => 0;
    public int SegmentCount(int regionIndex, int boundaryIndex) => 0;
    public Curve[] RegionCurves(int regionIndex) => new Curve[0];
    public int RegionPointIndex(int pointIndex) => -1;
    public int SegmentDetails(int regionIndex, int boundaryIndex, int segmentIndex, out Interval subDomain, out bool reversed)
    { subDomain = Interval.Unset; reversed = false; return -1; }
    public void Dispose() { }
  }
}
