/*
 * Collects shapefile vertices in order and derives geometry from them: a bounding box, a Rhino
 * polyline, closure tests and a split into parts by start index. Because ESRI_Point is immutable,
 * the per-index elevation and measurement setters replace the stored element rather than editing
 * it.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper2.FileTypes.ESRI
{
  public class ESRI_PointList : List<ESRI_Point>
  {
    public ESRI_PointList()
      : base(32)
    { }

    public ESRI_PointList(int capacity)
      : base(capacity)
    { }

    public BoundingBox BoundingBox
    {
      get
      {
        // Starting from Empty means an empty list yields an empty box.
        BoundingBox bbox = BoundingBox.Empty;
        foreach (ESRI_Point pt in this)
          bbox.Union(pt.Point);
        return (bbox);
      }
    }

    public Polyline ToPolyline()
    {
      Polyline polyline = new Polyline(Count);
      foreach (ESRI_Point pt in this)
        polyline.Add(pt.Point);
      return (polyline);
    }

    public bool HasElevation
    {
      get
      {
        foreach (ESRI_Point pt in this)
        {
          if (pt.HasElevation)
            return (true);
        }
        return (false);
      }
    }

    public void SetElevation(int index, double elevation)
    {
      ESRI_Point pt = this[index];
      // Builds a replacement point that keeps X, Y and the measurement, since the element cannot
      // be edited in place.
      ESRI_Point result = new ESRI_Point(pt.Point.X, pt.Point.Y, elevation, pt.Measurement);
      this[index] = result;
    }

    public bool HasMeasurement
    {
      get
      {
        foreach (ESRI_Point pt in this)
        {
          if (pt.HasMeasurement)
            return (true);
        }
        return (false);
      }
    }

    public void SetMeasurement(int index, double measurement)
    {
      this[index] = this[index].AssignMeasurement(measurement);
    }

    public bool IsClosed
    {
      get
      {
        if (Count < 3)
          return (false);
        Point3d first = this[0].Point;
        Point3d last = this[Count - 1].Point;
        // The 1e-32 tolerance amounts to exact equality of the first and last points.
        return (first.DistanceTo(last) < 1e-32);
      }
    }

    public bool Close()
    {
      if (Count < 3)
        return (false); // Curve too small. Cannot make more closed.
      if (IsClosed)
        return (true); // Curve is already closed.
      // Appends a copy of the first point, so Count grows by one.
      Add(this[0]);
      return (true);
    }

    /// <summary>
    /// Each index in segmentIndices starts a new segment. Index 0 always starts the first segment,
    /// whether listed or not. The segments are returned in point order.
    /// </summary>
    public List<ESRI_PointList> ToSegments(HashSet<int> segmentIndices)
    {
      // Example: Count 5 with segmentIndices {0, 3} gives [p0, p1, p2] and [p3, p4]. Index 0 is
      // skipped by the i > 0 test, indices at or beyond Count are never reached, and an empty list
      // still returns one empty segment.
      List<ESRI_PointList> segments = new List<ESRI_PointList>(segmentIndices.Count);
      ESRI_PointList currentSegment = new ESRI_PointList();
      segments.Add(currentSegment);

      for (int i = 0; i < Count; i++)
      {
        if (i > 0 && segmentIndices.Contains(i))
        {
          currentSegment = new ESRI_PointList();
          segments.Add(currentSegment);
        }

        currentSegment.Add(this[i]);
      }

      return (segments);
    }
  }
}
