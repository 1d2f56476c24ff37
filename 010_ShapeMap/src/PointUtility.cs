/*
 * Adapts Utility's array-based point mapping to lists, and for a single point turns the results
 * into a success flag.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace ShapeMap
{
  public class PointUtility
  {
    internal static List<Point3d> MapPointsToTarget(List<Point3d> inputPoints, out List<Vector3d> outputVectors, string guid, bool pull, bool from3dTo2d, double nsDomainMin = 0, double nsDomainMax = 0)
    {
      // The native return code is ignored; the output list lengths are whatever the native call
      // produced.
      Utility.GetMappedPointsOnTarget(guid, inputPoints.ToArray(), out Point3d[] outputPoints, out Vector3d[] outputVectors0, pull, from3dTo2d, nsDomainMin, nsDomainMax);
      outputVectors = new List<Vector3d>(outputVectors0);
      return new List<Point3d>(outputPoints);
    }

    internal static bool MapPointToTarget(Point3d inputPoint, out Point3d pointOnTarget, out Vector3d outputVector, string guid, bool pull, bool from3dTo2d, double nsDomainMin = 0, double nsDomainMax = 0)
    {
      Utility.GetMappedPointOnTarget(guid, inputPoint, out pointOnTarget, out outputVector, pull, from3dTo2d, nsDomainMin, nsDomainMax);
      // GetMappedPointOnTarget leaves the point Unset when the native call reports failure, so
      // this check covers that case as well as an invalid result.
      if (!pointOnTarget.IsValid || pointOnTarget == Point3d.Unset)
      {
        return false;
      }
      // The vector only matters when pulling; it stays Unset if the native call returned no
      // vectors.
      if (pull && !outputVector.IsValid)
      {
        return false;
      }
      return true;
    }
  }
}
