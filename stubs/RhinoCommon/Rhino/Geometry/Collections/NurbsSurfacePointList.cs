// Stand-in for the host SDK: Rhino.Geometry.Collections.NurbsSurfacePointList, the control point grid
// of a NurbsSurface, read and written in place.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Collections
{
  public sealed class NurbsSurfacePointList : IEnumerable<ControlPoint>
  {
    readonly NurbsSurface _surface;
    internal NurbsSurfacePointList(NurbsSurface surface) { _surface = surface; }

    public int CountU => _surface._countU;
    public int CountV => _surface._countV;
    public int Count => CountU * CountV;

    public ControlPoint GetControlPoint(int u, int v) => new ControlPoint(_surface.Location(u, v), _surface.Weight(u, v));
    public bool SetControlPoint(int u, int v, ControlPoint cp) { _surface.SetCV(u, v, cp.Location, cp.Weight); return true; }
    public bool SetControlPoint(int u, int v, Point3d cp) { _surface.SetCV(u, v, cp, _surface.Weight(u, v)); return true; }
    public bool GetPoint(int u, int v, out Point3d point) { point = _surface.Location(u, v); return true; }
    public bool SetPoint(int u, int v, Point3d point) => SetControlPoint(u, v, point);
    public bool SetPoint(int u, int v, double x, double y, double z) => SetControlPoint(u, v, new Point3d(x, y, z));
    public bool SetPoint(int u, int v, Point3d point, double weight) { _surface.SetCV(u, v, point, weight); return true; }
    public double GetWeight(int u, int v) => _surface.Weight(u, v);
    public bool SetWeight(int u, int v, double weight) { _surface.SetCV(u, v, _surface.Location(u, v), weight); return true; }

    public Point2d GetGrevillePoint(int u, int v)
    {
      double Greville(double[] k, int p, int i) { double s = 0; for (int j = 0; j < p; j++) s += k[i + j]; return s / p; }
      return new Point2d(Greville(_surface._knotsU, _surface.Degree(0), u), Greville(_surface._knotsV, _surface.Degree(1), v));
    }

    public IEnumerator<ControlPoint> GetEnumerator()
    {
      for (int u = 0; u < CountU; u++)
        for (int v = 0; v < CountV; v++)
          yield return GetControlPoint(u, v);
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
