/*
 * Supplies the surface operations that SurfaceAssistant needs for Rhino extrusions. Bounds,
 * closedness, planarity and Brep conversion go to the extrusion's own methods. Planar fitting
 * borrows SurfaceSurfaceAssistant's deviation measure. Explode works face by face on a Brep built
 * with kinky faces split.
 */
using System;

using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.Assistants {

  public sealed class ExtrusionSurfaceAssistant : SurfaceAssistant<Extrusion> {

    #region implement assistant

    public override BoundingBox BoundingBox(Extrusion instance)
      => instance.GetBoundingBox(true);

    /// <summary>
    /// Closedness is read from IsSolid, not from a closed-direction test on the surface.
    /// </summary>
    public override bool IsClosed(Extrusion instance)
      => instance.IsSolid;

    public override bool IsPlanar(Extrusion instance, double tolerance)
      => instance.IsPlanar(tolerance);

    public override void IsPlanar(Extrusion instance, out Plane plane, out double deviation) {
      // TryGetPlane runs with a loose tolerance of 1000.0 so that a fitting plane is found, and
      // the real fit is then reported as the deviation. When no plane is found, the outputs are
      // Plane.Unset and NaN.
      if (instance.TryGetPlane(out plane, 1000.0)) {
        deviation = SurfaceSurfaceAssistant.PlaneDeviation(instance, plane);
      }
      else {
        plane = Plane.Unset;
        deviation = Double.NaN;
      }
    }

    public override Brep ConvertToBrep(Extrusion instance)
      => instance.ToBrep(true);

    #endregion

    static bool ToUV(Extrusion surface, SurfaceLocus locus, out double u, out double v, out int f) {
      u = 0;
      v = 0;
      f = -1;
      switch (locus.Kind) {
        case SurfaceLocusKind.Perimeter:
          break;
        case SurfaceLocusKind.Coordinate:
          break;
      }
      u = 0;
      v = 0;
      f = -1;
      return false;
    }

    public override Point3d EvaluatePosition(Extrusion instance, SurfaceLocus parameter) {
      return Point3d.Unset;
    }

    public override Vector3d EvaluateNormal(Extrusion instance, SurfaceLocus parameter) {
      return Vector3d.Unset;
    }

    public override Plane EvaluateTangent(Extrusion instance, SurfaceLocus parameter) {
      return Plane.Unset;
    }

    public override bool EvaluateUV(Extrusion instance, SurfaceLocus parameter, out Vector3d u, out Vector3d v) {
      u = Vector3d.Unset;
      v = Vector3d.Unset;
      return false;
    }

    public override object[] Explode(Extrusion instance) {
      // Every face of the converted Brep becomes its own single-face Brep. For example, a capped
      // extrusion of a rectangle gives four sides and two caps, which is six pieces.
      Brep brep = instance.ToBrep(true);
      var result = new Brep[brep.Faces.Count];
      for (int i = 0; i < brep.Faces.Count; i++) {
        result[i] = brep.Faces[i].ToBrep();
      }
      return result;
    }

    public override object[] Slice(Extrusion instance, Plane plane, double tolerance) {
      return new object[0];
    }

    public override object FlipDirection(Extrusion instance) {
      // Reverse(1) flips the second parameter direction, which turns the normal around. The result
      // is the new surface that Reverse returns.
      return instance.Reverse(1);
    }

  }

}
