// Stand-in for the host SDK: Rhino.Geometry.VolumeMassProperties, volume, centroid and moments of inertia
// of closed meshes and breps, integrated over their boundary (divergence theorem) with the quadrature of
// AreaMassProperties: exact for meshes; for breps the error is the change from a coarser quadrature.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  /// <summary>
  /// RhinoCommon's VolumeMassProperties implements IDisposable and wraps a native object. This stub
  /// holds a plain managed array and has no Dispose.
  /// </summary>
  public class VolumeMassProperties
  {
    // volume integrals of 1, x, y, z, x², y², z², xy, yz, zx
    readonly double[] _m;

    VolumeMassProperties(double[] moments, double error) { _m = moments; VolumeError = error; }

    public double Volume => _m[0];
    public double VolumeError { get; }
    public Point3d Centroid => _m[0] == 0 ? Point3d.Unset : new Point3d(_m[1] / _m[0], _m[2] / _m[0], _m[3] / _m[0]);

    static double[] Moments(List<AreaMassProperties.Sample> samples)
    {
      if (samples == null || samples.Count == 0) return null;
      var m = new double[10];
      foreach (var s in samples)
      {
        double x = s.P.X, y = s.P.Y, z = s.P.Z, nx = s.W * s.N.X, ny = s.W * s.N.Y, nz = s.W * s.N.Z;
        m[0] += (x * nx + y * ny + z * nz) / 3;
        m[1] += x * x * nx / 2; m[2] += y * y * ny / 2; m[3] += z * z * nz / 2;
        m[4] += x * x * x * nx / 3; m[5] += y * y * y * ny / 3; m[6] += z * z * z * nz / 3;
        m[7] += x * y * y * ny / 2; m[8] += y * z * z * nz / 2; m[9] += z * x * x * nx / 2;
      }
      // inward-facing boundaries give a negative volume
      if (m[0] < 0) for (int i = 0; i < m.Length; i++) m[i] = -m[i];
      return m;
    }

    public static VolumeMassProperties Compute(Mesh mesh)
    {
      if (mesh == null || !mesh.IsClosed) return null;
      var m = Moments(AreaMassProperties.MeshSamples(mesh));
      return m == null ? null : new VolumeMassProperties(m, 0.0);
    }

    public static VolumeMassProperties Compute(Brep brep)
    {
      if (brep == null || !brep.IsSolid) return null;
      var fine = Moments(AreaMassProperties.BrepSamples(brep, 4));
      var coarse = Moments(AreaMassProperties.BrepSamples(brep, 2));
      return fine == null ? null : new VolumeMassProperties(fine, Math.Abs(fine[0] - coarse[0]));
    }

    public static VolumeMassProperties Compute(Surface surface)
    {
      if (surface == null || !surface.IsSolid) return null;
      var fine = Moments(AreaMassProperties.SurfaceSamples(surface, 4));
      var coarse = Moments(AreaMassProperties.SurfaceSamples(surface, 2));
      return fine == null ? null : new VolumeMassProperties(fine, Math.Abs(fine[0] - coarse[0]));
    }

    /// <summary>
    /// This overload and the Brep one below ignore their four flags and compute every moment
    /// anyway. In RhinoCommon the flags choose which quantities get computed.
    /// </summary>
    public static VolumeMassProperties Compute(Mesh mesh, bool volume, bool firstMoments, bool secondMoments, bool productMoments) => Compute(mesh);
    public static VolumeMassProperties Compute(Brep brep, bool volume, bool firstMoments, bool secondMoments, bool productMoments) => Compute(brep);

    /// <summary>Sum of the weighted integrals (a weight of 1 adds a body, -1 removes it).</summary>
    public static VolumeMassProperties WeightedSum(IEnumerable<VolumeMassProperties> massProperties, IEnumerable<double> weights)
    {
      var list = massProperties?.ToList();
      var w = weights?.ToList();
      if (list == null || w == null || list.Count == 0 || list.Count != w.Count || list.Any(p => p == null)) return null;
      var m = new double[10];
      double error = 0;
      for (int k = 0; k < list.Count; k++)
      {
        for (int i = 0; i < m.Length; i++) m[i] += w[k] * list[k]._m[i];
        error += Math.Abs(w[k]) * list[k].VolumeError;
      }
      return new VolumeMassProperties(m, error);
    }

    /// <summary>Principal moments of inertia about the centroid (unit density) and their axes.</summary>
    public bool CentroidCoordinatesPrincipalMomentsOfInertia(out double x, out Vector3d xAxis, out double y, out Vector3d yAxis, out double z, out Vector3d zAxis)
    {
      x = y = z = 0; xAxis = yAxis = zAxis = Vector3d.Unset;
      var v = _m[0];
      if (v == 0) return false;
      double cx = _m[1] / v, cy = _m[2] / v, cz = _m[3] / v;
      double sxx = _m[4] - v * cx * cx, syy = _m[5] - v * cy * cy, szz = _m[6] - v * cz * cz;
      double sxy = _m[7] - v * cx * cy, syz = _m[8] - v * cy * cz, szx = _m[9] - v * cz * cx;
      var a = new[,] { { syy + szz, -sxy, -szx }, { -sxy, sxx + szz, -syz }, { -szx, -syz, sxx + syy } };
      var e = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
      // cyclic Jacobi rotations of the symmetric inertia tensor
      for (int sweep = 0; sweep < 50; sweep++)
      {
        double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
        if (off <= 1e-15 * (Math.Abs(a[0, 0]) + Math.Abs(a[1, 1]) + Math.Abs(a[2, 2]))) break;
        for (int p = 0; p < 2; p++)
          for (int q = p + 1; q < 3; q++)
          {
            if (a[p, q] == 0) continue;
            double theta = 0.5 * Math.Atan2(2 * a[p, q], a[q, q] - a[p, p]);
            double c = Math.Cos(theta), s = Math.Sin(theta);
            for (int k = 0; k < 3; k++)
            {
              double akp = a[k, p], akq = a[k, q];
              a[k, p] = c * akp - s * akq; a[k, q] = s * akp + c * akq;
            }
            for (int k = 0; k < 3; k++)
            {
              double apk = a[p, k], aqk = a[q, k];
              a[p, k] = c * apk - s * aqk; a[q, k] = s * apk + c * aqk;
            }
            for (int k = 0; k < 3; k++)
            {
              double ekp = e[k, p], ekq = e[k, q];
              e[k, p] = c * ekp - s * ekq; e[k, q] = s * ekp + c * ekq;
            }
          }
      }
      x = a[0, 0]; y = a[1, 1]; z = a[2, 2];
      xAxis = new Vector3d(e[0, 0], e[1, 0], e[2, 0]);
      yAxis = new Vector3d(e[0, 1], e[1, 1], e[2, 1]);
      zAxis = new Vector3d(e[0, 2], e[1, 2], e[2, 2]);
      return true;
    }
  }
}
