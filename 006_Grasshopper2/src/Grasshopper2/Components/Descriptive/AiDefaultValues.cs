/*
 * Fills a parameter with sample data when it has no persistent data and is not marked as allowed
 * to be missing. TryAssign runs these checks and calls AssignCore. AssignCore matches the
 * parameter's value type against a chain of known types. For item access it sets one value; for
 * several types it sets a short sample list otherwise. Unmatched types stay empty, and any
 * exception thrown while assigning is swallowed.
 */
using System;

using Grasshopper2.Parameters;

using Rhino.Geometry;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Random;
using Grasshopper2.Types.Shapes;

namespace Grasshopper2.Components.Descriptive;

internal static class AiDefaultValues
{
  public static void TryAssign(IParameter parameter)
  {
    if (parameter is null) return;

    // Any stored persistent data, meaning a path count above zero, is left untouched.
    if (HasData(parameter)) return;
    // Parameters that may be missing get no default and stay empty.
    if (parameter.Requirement == Requirement.MayBeMissing) return;

    try 
    {
      AssignCore(parameter); 
    }
    catch
    {
      // Failed to assign a default value. Move on.
    }
  }

  static void AssignCore(IParameter parameter)
  {
    // Every access mode other than Item counts as list access and gets the multi-value samples
    // where a type has them.
    var isListAccess = parameter.Access != Access.Item;

    if (parameter is Parameter<bool> b)
    {
      if (isListAccess) b.Set([false, true]);
      else b.Set([false]);
    }
    
    else if (parameter is Parameter<string> s)
    {
      if (isListAccess) s.Set(["Apricot", "Banana", "Cherry", "Lemon", "Lime"]);
      else s.Set(["Apricot"]);
    }
    
    else if (parameter is Parameter<int> i)
    {
      if (isListAccess) i.Set([0, 1, 2, 3, 4]);
      else i.Set([1]);
    }
    
    else if (parameter is Parameter<double> d)
    {
      // The list runs from 0 to 1 in steps of 0.2, giving six values.
      if (isListAccess) d.Set([0.0, 0.2, 0.4, 0.6, 0.8, 1.0]);
      else d.Set([1]);
    }
    
    else if (parameter is Parameter<Angle> a)
    {
      if (isListAccess) a.Set([Angle.FromDegrees(0), Angle.FromDegrees(10), Angle.FromDegrees(20), Angle.FromDegrees(30), Angle.FromDegrees(40)]);
      else a.Set([Angle.FromDegrees(10)]);
    }
    
    else if (parameter is Parameter<Vector3d> v)
    {
      // ~height, azimuth balls on unit sphere.
      if (isListAccess)
      {
        // The sphere sampler returns three parallel coordinate arrays, and these are zipped into
        // one vector per index.
        Maths.PseudoRandom.FibonacciUnitSphere(100, out double[] x, out double[] y, out double[] z);
        var vs = new Vector3d[x.Length];

        for (var j = 0; j < vs.Length; j++) vs[j] = new Vector3d(x[j], y[j], z[j]);
        v.Set(vs);
      }
      else v.Set([Vector3d.ZAxis]);
    }

    else if (parameter is Parameter<Point3d> p)
    {
      if (isListAccess) p.Set(Point3d.CreateNoiseDistribution2D(100, true, 0.0, 0.0, 10.0, 10.0));
      else p.Set([new Point3d(0, 0, 0)]);
    }

    else if (parameter is Parameter<Plane> pl)
      pl.Set([Plane.WorldXY]);

    // GH2.0-specific parameter types
    else if (parameter is Parameter<Colour> c)
    {
      // Each index from the ArrayTo range picks a shade of the teal family, giving a graded colour
      // list.
      if (isListAccess) c.Set(0.ArrayTo(10).Convert(i => Colour.FromEto(OpenColor.Create(OpenColor.Family.Teal, i))));
      else c.Set([Colour.FromEto(OpenColor.Pink8)]);
    }
    
    else if (parameter is Parameter<Gradient> g)
      g.Set([StandardGradients.Matter]);
    
    else if (parameter is Parameter<RandomEngine> rE)
      rE.Set([RandomEngine.Default]);

    // geometry parameter types
    else if (parameter is Parameter<Line> l)
      l.Set([new Line(-10, -10, 0, 10, 10, 0)]);
    
    else if (parameter is Parameter<Circle> cl)
      cl.Set([new Circle(Plane.WorldXY, 10)]);
    
    else if (parameter is Parameter<Arc> ar)
      ar.Set([new Arc(new Circle(Plane.WorldXY, 10), Math.PI)]);
    
    else if (parameter is Parameter<Polyline> pLine)
      pLine.Set([[new (0, 0, 0), new(5, 0, 0), new(5, 5, 0), new(10, 5, 0), new(10, 5, 5)]]);
    
    else if (parameter is Parameter<Rectangle3d> r)
      r.Set([new Rectangle3d(Plane.WorldXY, new Interval(-10, 10), new Interval(-5, 5))]);
    
    else if (parameter is Parameter<Triangle> t)
      t.Set([new Triangle(new(0, 0, 0), new(10, 0, 0), new(5, 10, 0))]);

    else if (parameter is Parameter<Curve> cu)
      cu.Set([new ArcCurve(new Circle(Plane.WorldXY, 10))]);
  }
  
  /// <summary>
  /// Zero paths in the persistent data tree means nothing has been stored yet.
  /// </summary>
  static bool HasData(IParameter p)
    => p.PersistentDataWeak.PathCount > 0;
}
