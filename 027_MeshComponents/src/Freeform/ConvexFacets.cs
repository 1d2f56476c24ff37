/*
 * Builds the 3D convex hull of the input points and outputs each hull facet as a closed polyline,
 * along with the input indices of its corners. Null items are dropped before the hull is built. A
 * list of their original positions lets the facet indices be translated back to input positions.
 * Tolerances come from the absolute and angular tolerance pins. If no facets are returned, the
 * component reports an error and sets no outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Rhino.Geometry;
using Grasshopper2.Parameters.Standard;
using GrasshopperIO;
using Grasshopper2.Types.Numeric;
using System.Collections;
using static Grasshopper2.Maths;

namespace MeshComponents.Freeform {
  [IoId("00000000-45ad-4d9d-812a-ae573608e178")]
  [Author("ObleDor")]
  public sealed class ConvexFacets : Component,IPinCushion {
    public ConvexFacets() : base(new Nomen("Convex Facets", "Create the convex hull of a list of points, and output the hull's facet outlines as polylines.", "Mesh", "Freeform", 2, Rank.Normal, null)) { }
    public ConvexFacets(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      // The default input is 20 Fibonacci sphere points, with each coordinate doubled.
      PseudoRandom.FibonacciUnitSphere(20, out var x, out var y, out var z);
      var points = new Point3d[x.Length];
      for(int i = 0; i < points.Length; i++) { points[i] = new Point3d(2 * x[i], 2 * y[i], 2 * z[i]); }
      inputs.AddPoint("Points", "Pt", "Points to include in the hull.", access: Access.Twig).Set(points);
    }
    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddPolyline("Polylines", "Pl", "Facet outlines.", access: Access.Twig);
      outputs.AddInteger("Indices", "Ix", "Indices of the input points on each facet outline.", access: Access.Tree);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins {
      get {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }
    protected override void Process(IDataAccess access) {
      access.GetTwig(0, out Twig<Point3d> og_points);
      access.GetTolerance(out double abstol);
      access.GetTolerance(out Angle angtol);
      var points = new List<Point3d>(og_points.LeafCount);
      var map = new List<int>(og_points.LeafCount);
      // Keeps only non-null items, and map[k] is the input index of points[k]. For example, a null
      // at index 1 gives map [0,2,3,...].
      for(int i = 0; i < og_points.LeafCount; i++) {
        if(!og_points.NullAt(i)) {
          points.Add(og_points.ItemAt(i));
          map.Add(i);
        }
      }
      Mesh.CreateConvexHull3D(points, out var arrays, abstol, angtol.Radians);
      if(arrays.IsNullOrEmpty()) {
        access.AddError("Missing Hull", "Convex hull could not be constructed.");
        return;
      }
      var polylines = new List<Polyline>();
      var indices = new List<int[]>();
      foreach(var array in arrays) {
        // Rewrites the hull indices in place through map so they address the original twig, so
        // hull index 1 becomes 2. The next loop relies on this to read og_points.
        for(int i = 0; i < array.Length; i++) { array[i] = map[array[i]]; }
        var polyline = new Polyline();
        for(int i = 0; i < array.Length; i++) { polyline.Add(og_points.ItemAt(array[i])); }
        // Repeats the first vertex to close the outline, while the index array keeps each corner
        // only once.
        if(!polyline.IsClosed) { polyline.Add(polyline[0]); }
        indices.Add(array);
        polylines.Add(polyline);
      }
      access.SetTwig(0, polylines.ToArray());
      access.SetTree(1, Garden.TreeFromArrays(indices.ToArray()));
    }
  }
}
