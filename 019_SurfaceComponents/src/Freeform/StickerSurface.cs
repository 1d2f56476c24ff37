/*
 * Sticks a rectangular patch onto a target surface. Process builds a tangent frame at the locus
 * and turns it by the direction input. It then grows a centred grid of samples ring by ring,
 * extrapolating each sample from neighbours already placed and flattening it onto the surface's
 * local tangent plane. Finally it fits a degree 3 surface through the samples and trims off the
 * outermost ring. The local functions at the end share the sample array `cv`, the incremented
 * counts and the step size with the body, so they only work once those are set.
 */
#region Usings

using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Assistants;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

#endregion

namespace SurfaceComponents.Freeform;

/// <summary>
/// Grasshopper2 component that can sticker another surface to a locus on the target surface.
/// </summary>
[IoId("00000000-c8aa-4e2f-a884-8ca19e9cfbc1")]
[Author("J.Doe")]
public sealed class StickerSurface : Component
{
  #region Initialisation

  /// <summary>
  /// Create the Sticker Surface component.
  /// </summary>
  public StickerSurface() : base(new Nomen("Sticker Surface", "Stick an elastic rectangular patch to another surface.", "Surface", "Freeform", 1))
  {
  }
  
  /// <summary>
  /// Deserialise the Sticker Surface component.
  /// <param name="reader">Reader</param>
  /// </summary>
  public StickerSurface(IReader reader) : base(reader)
  {
  }
  #endregion
  
  #region Overrides
  
  /// <summary>
  /// Add Sticker Surface inputs.
  /// </summary>
  /// <param name="inputs"></param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddSurface("Surface", "Sf", "Target surface.").Set(new Sphere(Plane.WorldXY, 5.0));
    inputs.AddSurfaceLocus("Locus", "Lc", "Locus on target surface for centre of sticker.").Set(SurfaceLocus.Unset);
    inputs.AddInteger("U Count", "Nu", "Number of samples along the target surface U direction.", new UiInteger(5, 1, 100));
    inputs.AddInteger("V Count", "Nv", "Number of samples along the target surface V direction.", new UiInteger(5, 1, 100));
    inputs.AddNumber("Step size", "Ss", "Step size between adjacent samples.").Set(0.5);
    inputs.AddGeneric("Direction", "Dr", "Primary direction vector or rotational angle with respect to the target surface U direction.").Set(Angle.FromDegrees(0.0));
  }
  
  /// <summary>
  /// Add Sticker Surface outputs.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddSurface("Sticker", "St", "Sticker surface.");
  }

  /// <summary>
  /// Sticker Surface processing.
  /// </summary>
  /// <param name="access">Access for Inputs and Outputs.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItemWithSurfaceAssistant(0, out var surface, out var assistant);
    access.GetItem(1, out SurfaceLocus locus);
    access.GetItem(2, out int uCount);
    access.GetItem(3, out int vCount);
    access.GetItem(4, out double stepSize);
    access.GetItem(5, out object dirObj);
    // The tangent frame at the locus becomes the centre sample, and its X and Y axes give the
    // initial grid directions.
    var plane = assistant.EvaluateTangent(surface, locus);
    // Manage directional input
    if (dirObj is Vector3d dirV)
    {
      var dir = dirV;
      dir.Transform(Transform.PlanarProjection(plane));
      // A vector along the surface normal projects to almost nothing; the code then raises the
      // warning and keeps the frame unrotated.
      if (dir.IsTiny(1e-32))
        access.AddWarning("Invalid Input","The direction vector may not be perpendicular to the surface.");
      else
      {
        // ClosestParameter gives the vector's coordinates along the frame's own axes, so Atan2
        // yields its angle from X; a vector along the frame's Y axis gives u = 0, v > 0 and an
        // angle of π/2.
        plane.ClosestParameter(plane.Origin + dir, out var u, out var v);
        var angle = Math.Atan2(v, u);
        if (Math.Abs(angle) > 1e-12)
          plane.Rotate(angle, plane.ZAxis);
      }
    }
    else if (dirObj is Angle dirA)
    {
      if (dirA.Radians != 0.0)
        plane.Rotate(dirA.Radians, plane.ZAxis);
    }
    else
      access.AddWarning("Invalid Input","The directional input must either be a vector or an angle.");
    // Build matrix of points
    uCount += 1; vCount += 1; // Nu, Nv represent the number of extra rows/cols, so plus one for actual count
    // After the increment the grid runs from -uCount to +uCount around the centre; a U Count of 5
    // becomes 6 and gives 13 samples along U.
    var Nu = 1 + (2 * uCount);
    var Nv = 1 + (2 * vCount);
    var cv = new Point3d[Nu * Nv];
    cv.SetAll(Point3d.Origin);
    SetPointAt(0, 0, plane.Origin);
    SetPointAt(-1, 0, plane.PointAt(-stepSize, 0.0));
    SetPointAt(1, 0, plane.PointAt(stepSize, 0.0));
    SetPointAt(0, -1, plane.PointAt(0.0, -stepSize));
    SetPointAt(0, 1, plane.PointAt(0.0, stepSize));
    // Each diagonal neighbour sits on the bisector of its two axial neighbours, so all eight
    // samples around the centre exist before growth starts.
    ApproximateDiagonal(-1, -1, PointAt(0, 0), PointAt(-1, 0), PointAt(0, -1));
    ApproximateDiagonal(-1, 1, PointAt(0, 0), PointAt(-1, 0), PointAt(0, 1));
    ApproximateDiagonal(1, -1, PointAt(0, 0), PointAt(1, 0), PointAt(0, -1));
    ApproximateDiagonal(1, 1, PointAt(0, 0), PointAt(1, 0), PointAt(0, 1));

    // Each pass adds the ring at distance grow + 1, but rows grow only while grow < vCount and
    // columns only while grow < uCount. With uCount 2 and vCount 4, the first pass completes ring
    // 2 and the next two passes add only rows ±3 and ±4.
    for (var grow = 1; grow < Math.Max(uCount, vCount); grow++)
    {
      // Bottom and Top
      if (grow < vCount)
      {
        // The range is clamped to the grid and stops at ±grow because the corner samples of the
        // new ring are placed separately below.
        for (var u = Math.Max(-grow, -uCount); u <= Math.Min(grow, uCount); u++)
        {
          ApproximateAxial(u, -grow - 1, PointAt(u, -grow), PointAt(u, -grow + 1));
          ApproximateAxial(u, grow + 1, PointAt(u, grow), PointAt(u, grow - 1));
        }
      }
      // Left and Right
      if (grow < uCount)
      {
        for (var v = Math.Max(-grow, -vCount); v <= Math.Min(grow, vCount); v++)
        {
          ApproximateAxial(-grow - 1, v, PointAt(-grow, v), PointAt(-grow + 1, v));
          ApproximateAxial(grow + 1, v, PointAt(grow, v), PointAt(grow - 1, v));
        }
      }
      // Corners
      if (grow < uCount && grow < vCount)
      {
        // Bottom Left
        ApproximateDiagonal(-grow - 1, -grow - 1, PointAt(-grow, -grow), PointAt(-grow - 1, -grow), PointAt(-grow, -grow - 1));
        // Bottom Right
        ApproximateDiagonal(grow + 1, -grow - 1, PointAt(grow, -grow), PointAt(grow + 1, -grow), PointAt(grow, -grow - 1));
        // Top Right
        ApproximateDiagonal(grow + 1, grow + 1, PointAt(grow, grow), PointAt(grow + 1, grow), PointAt(grow, grow + 1));
        // Top Left
        ApproximateDiagonal(-grow - 1, grow + 1, PointAt(-grow, grow), PointAt(-grow - 1, grow), PointAt(-grow, grow + 1));
      }
    }

    var grid = Rhino.Geometry.NurbsSurface.CreateFromPoints(cv, Nu, Nv, 3, 3);

    // Each round evaluates the surface at every control point's Greville parameter and measures
    // the gap to that point's target sample. It then moves each control point by its whole gap,
    // stopping when the largest gap is below 1e-8 or after 128 rounds.
    for (var rounds = 0; rounds < 128; rounds++)
    {
      var maxShift = 0.0;
      var displacement = new Vector3d[grid.Points.CountU, grid.Points.CountV];
      for (var u = 0; u < grid.Points.CountU; u++)
      {
        for (var v = 0; v < grid.Points.CountV; v++)
        {
          var greville = grid.Points.GetGrevillePoint(u, v);
          var gridPt = ((Surface)grid).PointAt(greville.X, greville.Y);
          var deltaV = cv[SplineIndexAt(u, v)] - gridPt;
          displacement[u, v] = deltaV;
          maxShift = Math.Max(maxShift, deltaV.Length);
        }
      }
      
      for (var u = 0; u < grid.Points.CountU; u++)
      {
        for (var v = 0; v < grid.Points.CountV; v++)
        {
          var cpt = grid.Points.GetControlPoint(u, v);
          cpt.Location += displacement[u, v];
          grid.Points.SetControlPoint(u, v, cpt);
        }
      }
      if (maxShift < 1e-8) break;
    }
    
    // The Greville parameters of the second and second-to-last control points are where the fitted
    // surface passes the samples one ring in from the edge, so splitting there removes the extra
    // ring added by the count increment.
    var minU = grid.Points.GetGrevillePoint(1, 1);
    var minUV = minU.X;
    var minVV = minU.Y;
    var maxUV = grid.Points.GetGrevillePoint(grid.Points.CountU - 2, grid.Points.CountV - 2);
    var maxUU = maxUV.X;
    var maxVU = maxUV.Y;
    Surface patch = grid;
    // Direction 0 is U and 1 is V; index 1 keeps the piece above the parameter and index 0 the
    // piece below, leaving the middle.
    patch = patch.Split(0, minUV)[1];
    patch = patch.Split(0, maxUU)[0];
    patch = patch.Split(1, minVV)[1];
    patch = patch.Split(1, maxVU)[0];
    access.SetItem(0, patch);
    return;
    
    // Maps centred indices onto the flat array; with uCount and vCount both 6, (0, 0) lands at 6 +
    // 6 * 13 = 84, the middle of 169 slots.
    int IndexAt(int ui, int vi)
    {
      // Shift from a centred index into the 1D array.
      ui += uCount;
      vi += vCount;
      return vi + ui * Nv;
    }
    
    int SplineIndexAt(int ui, int vi)
    {
      return vi + ui * Nv;
    }

    Point3d PointAt(int ui, int vi)
    {
      return cv[IndexAt(ui, vi)];
    }
    
    void SetPointAt(int ui, int vi, Point3d point)
    {
      // Flattens the point onto the tangent plane at its nearest surface parameter, so samples lie
      // on local tangent planes rather than exactly on the surface; if that plane is invalid, the
      // surface point is used instead.
      var cs = assistant.FindClosestParameter(surface, point);
      var p = assistant.EvaluateTangent(surface, cs);
      if (p.IsValid)
        point = p.ClosestPoint(point);
      else
        point = assistant.EvaluatePosition(surface, cs);
      cv[IndexAt(ui, vi)] = point;
    }

    // Step times √2 is the diagonal of a square of side step; perpendicular offsets of length 0.5
    // put the sample about 0.707 from o.
    void ApproximateDiagonal(int ui, int vi, Point3d o, Point3d u, Point3d v)
    {
      var T = u - o;
      var S = v - o;
      var A = T + S;
      A.Unitize();
      A *= stepSize * Math.Sqrt(2);
      SetPointAt(ui, vi, o + A);
    }

    // Continues the line from remote through adj by one step.
    void ApproximateAxial(int ui, int vi, Point3d adj, Point3d remote)
    {
      var T = adj - remote;
      T.Unitize();
      T *= stepSize;
      SetPointAt(ui, vi, adj + T);
    }
  }
  #endregion
}
