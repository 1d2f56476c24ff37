/*
 * Measures distance and closest-point projection from a 3D point to a fixed list of shapes. Each
 * shape is reduced to one of a few geometry kinds, and a distance delegate and a projection
 * delegate are built for it. The shape, kind and both delegates sit in four parallel arrays
 * indexed alike, which derived fields read through Count, Distance, Project and NearestShape.
 * Storing writes each kind and shape under indexed names, and reading rebuilds the kinds and
 * delegates the same way the main constructor does. Empty slots keep kind None and never win a
 * nearest-shape search.
 */
using System;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
  /// <summary>
  /// Four parallel arrays hold one entry per shape at the same index, and every method that removes
  /// entries must touch all four.
  /// </summary>
  public abstract class ShapeField : Field
  {
    /// <summary>
    /// None marks an empty slot whose delegates stay null.
    /// </summary>
    protected enum ShapeType : int { None, Point, Plane, Line, Arc, Curve, Box, Brep, Mesh };

    private Data.IPear[] _shapes;
    private ShapeType[] _types;
    
    /// <summary>
    /// Each projection returns the closest point on the shape plus a direction: the face normal for
    /// surfaces and meshes, the tangent for curves, or the unit vector towards the query point for
    /// a point.
    /// </summary>
    private Func<Point3d, (Point3d, Vector3d)>[] _project;
    private Func<Point3d, double>[] _distance;
    
    public ShapeField(Data.IPear[] shapes)
    {
      // A null or zero-length array throws, so a constructed field always starts with at least one
      // slot, though it may be empty.
      if (shapes.IsNullOrEmpty())
        throw new ArgumentException("At least a single shape is required.");

      // The stored copy is taken before ResolveTypes runs, and that method replaces circles,
      // surfaces and assistant-converted items inside the copy, so the passed array keeps the
      // shapes as given.
      _shapes = shapes.Duplicate();
      ResolveTypes(_shapes, out _types);
      ResolveMethods(_shapes, _types, out _distance, out _project);
    }

    /// <summary>
    /// Removes every shape whose kind is not listed and returns how many went. For example, kinds
    /// [Point, Mesh, Line] with allowed Point and Line removes index 1 and returns 1.
    /// </summary>
    protected int Filter(params ShapeType[] allowedTypes)
    {
      var removed = 0;

      // The loop walks backwards so that RemoveAt only shifts entries already visited.
      for (var i = _shapes.Length - 1; i >= 0; i--)
      {
        if (allowedTypes.FirstIndexOf(_types[i]) < 0)
        {
          removed++;

          _types = _types.RemoveAt(i);
          _shapes = _shapes.RemoveAt(i);
          _project = _project.RemoveAt(i);
          _distance = _distance.RemoveAt(i);
        }
      }
      
      return removed;
    }
    
    /// <summary>
    /// Writes one kind per slot and may replace the slot's item in place, so the array passed in is
    /// changed.
    /// </summary>
    private static void ResolveTypes(Data.IPear[] pears, out ShapeType[] types)
    {
      types = new ShapeType[pears.Length];

      for (var i = 0; i < pears.Length; i++)
      {
        if (pears[i].IsEmpty)
        {
          types[i] = ShapeType.None;
          continue;
        }
        
        var shape = pears[i].Item;

        switch (shape)
        {
          case Point3d p:
            types[i] = ShapeType.Point;
            break;
          case Plane pl:
            types[i] = ShapeType.Plane;
            break;
          case Line ln:
            types[i] = ShapeType.Line;
            break;
          // A circle becomes a full arc with an angle of 2π, so circles and arcs share one code
          // path and one storage format.
          case Circle c:
            pears[i] = Data.Garden.Pear(new Arc(c, 2.0 * Math.PI), pears[i].Meta);
            types[i] = ShapeType.Arc;
            break;
          case Arc ar:
            types[i] = ShapeType.Arc;
            break;
          case Curve cu:
            types[i] = ShapeType.Curve;
            break;
          case Box bx:
            types[i] = ShapeType.Box;
            break;
          case Brep br:
            types[i] = ShapeType.Brep;
            break;
            
          // Surfaces are turned into breps here, so the later Brep distance and projection code
          // covers them too.
          case Surface su:
            pears[i] = Data.Garden.Pear(su.ToBrep(), pears[i].Meta);
            types[i] = ShapeType.Brep;
            break;
          case Mesh ms:
            types[i] = ShapeType.Mesh;
            break;
          
          // Any other item is first offered to a curve assistant and then to a surface assistant,
          // and it is stored in the converted form. Only an item that neither assistant recognises
          // throws.
          default:
            var curveAssistant = shape.FindCurveAssistant();

            if (curveAssistant != null)
            {
              pears[i] = Data.Garden.Pear(curveAssistant?.ConvertToRhinoCurve(shape), pears[i].Meta);
              types[i] = ShapeType.Curve;
              break;
            }
            
            var surfaceAssistant = shape.FindSurfaceAssistant();

            if (surfaceAssistant != null)
            {
              pears[i] = Data.Garden.Pear(surfaceAssistant?.ConvertToBrep(shape), pears[i].Meta);
              types[i] = ShapeType.Brep;
              break;
            }
            
            throw new ArgumentException("Unrecognised shape type: " + shape.GetType().FriendlyName(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower));
        }
      }
    }
    
    /// <summary>
    /// Each delegate captures its own typed copy of the shape, so later calls skip the type switch.
    /// Slots of kind None get no delegate, which is why Distance and Project check the kind before
    /// invoking.
    /// </summary>
    private static void ResolveMethods(
      Data.IPear[] pears,
      ShapeType[] types,
      out Func<Point3d, double>[] distance,
      out Func<Point3d, (Point3d, Vector3d)>[] project)
    {
      distance = new Func<Point3d, double>[pears.Length];
      project = new Func<Point3d, (Point3d, Vector3d)>[pears.Length];
      
      for (var i = 0; i < pears.Length; i++)
      {
        switch (types[i])
        {
          case ShapeType.None:
            continue;
          case ShapeType.Point:
            var pt = (Point3d) pears[i].Item;
            project[i] = p => Project(pt, p);
            distance[i] = p => pt.DistanceTo(p);
            break;
          case ShapeType.Plane:
            var pl = (Plane) pears[i].Item;
            project[i] = p => Project(pl, p);
            // Plane.DistanceTo is signed by side, so the absolute value is taken.
            distance[i] = p => Math.Abs(pl.DistanceTo(p));
            break;
          case ShapeType.Line:
            var ln = (Line) pears[i].Item;
            project[i] = p => Project(ln, p);
            // The true argument limits the distance to the finite segment, matching Project(Line),
            // which also passes true.
            distance[i] = p => ln.DistanceTo(p, true);
            break;
          case ShapeType.Arc:
            var ar = (Arc) pears[i].Item;
            project[i] = p => Project(ar, p);
            distance[i] = p => ar.ClosestPoint(p).DistanceTo(p);
            break;
          case ShapeType.Curve:
            var cu = (Curve) pears[i].Item;
            project[i] = p => Project(cu, p);
            distance[i] = p =>
            {
              cu.ClosestPoint(p, out double t);
              return cu.PointAt(t).DistanceTo(p);
            };
            break;
          case ShapeType.Box:
            var bx = (Box) pears[i].Item;
            project[i] = p => Project(bx, p);
            // Box distance reuses the face-plane projection, so it measures the distance to
            // whichever face plane is nearest.
            distance[i] = p =>
            {
              var (shape, vector) = Project(bx, p);
              return shape.DistanceTo(p);
            };
            break;
          case ShapeType.Brep:
            var br = (Brep) pears[i].Item;
            project[i] = p => Project(br, p);
            distance[i] = p => br.ClosestPoint(p).DistanceTo(p);
            break;
          case ShapeType.Mesh:
            var ms = (Mesh) pears[i].Item;
            project[i] = p => Project(ms, p);
            distance[i] = p => ms.ClosestPoint(p).DistanceTo(p);
            break;
        }
      }
    }

    private static (Point3d, Vector3d) Project(Point3d shape, Point3d point)
    {
      // The direction points from the stored point towards the query point.
      var v = point - shape;
      v.Unitize();
      return (shape, v);
    }
    
    private static (Point3d, Vector3d) Project(Plane shape, Point3d point)
    {
      return (shape.ClosestPoint(point), shape.Normal);
    }

    private static (Point3d, Vector3d) Project(Line shape, Point3d point)
    {
      return (shape.ClosestPoint(point, true), shape.UnitTangent);
    }
    
    private static (Point3d, Vector3d) Project(Arc shape, Point3d point)
    {
      var t = shape.ClosestParameter(point);
      return (shape.PointAt(t), shape.TangentAt(t));
    }
    
    private static (Point3d, Vector3d) Project(Curve shape, Point3d point)
    {
      shape.ClosestPoint(point, out double t);
      return (shape.PointAt(t), shape.TangentAt(t));
    }
    
    /// <summary>
    /// Tests the six face planes of the box and keeps the one closest to the query point. Each
    /// candidate point lies on the unbounded plane through a face. The axes are rotated in place so
    /// that each ZAxis, with its sign, gives the face's outward normal.
    /// </summary>
    private static (Point3d, Vector3d) Project(Box shape, Point3d point)
    {
      var c = shape.GetCorners();

      var plane = shape.Plane;
      var search = new Maths.MinimumSearch<(Point3d, Vector3d)>();

      // 0-3
      plane.Origin = c[0];
      var pt = plane.ClosestPoint(point);
      search.Consider(pt.DistanceTo(point), (pt, -plane.ZAxis));

      // 4-7
      plane.Origin = c[4];
      pt = plane.ClosestPoint(point);
      search.Consider(pt.DistanceTo(point), (pt, +plane.ZAxis));

      // 0-1
      plane.YAxis = plane.ZAxis;
      plane.ZAxis = Vector3d.CrossProduct(plane.XAxis, plane.YAxis);
      plane.Origin = c[0];
      pt = plane.ClosestPoint(point);
      search.Consider(pt.DistanceTo(point), (pt, +plane.ZAxis));

      // 2-3
      plane.Origin = c[3];
      pt = plane.ClosestPoint(point);
      search.Consider(pt.DistanceTo(point), (pt, -plane.ZAxis));

      // 0-4
      plane.XAxis = plane.ZAxis;
      plane.ZAxis = Vector3d.CrossProduct(plane.XAxis, plane.YAxis);
      plane.Origin = c[0];
      pt = plane.ClosestPoint(point);
      search.Consider(pt.DistanceTo(point), (pt, +plane.ZAxis));

      // 1-2
      plane.Origin = c[1];
      pt = plane.ClosestPoint(point);
      search.Consider(pt.DistanceTo(point), (pt, -plane.ZAxis));
      
      return search.Instance;
    }
    
    private static (Point3d, Vector3d) Project(Brep shape, Point3d point)
    {
      // An infinite maximum distance makes the search always return a hit. The out vector is the
      // normal the brep reports at the hit.
      shape.ClosestPoint(point, out var pt, out var ci, out var u, out var v, double.PositiveInfinity, out var vector);
      
      // If point is on an edge, use face normal
      if (ci.ComponentIndexType == ComponentIndexType.BrepEdge)
      {
        var edge = shape.Edges[ci.Index];
        var face = shape.Faces[edge.AdjacentFaces()[0]];

        face.ClosestPoint(point, out double u0, out double v0);
        vector = face.NormalAt(u0, v0);
      }
      
      return (pt, vector);
    }
    
    private static (Point3d, Vector3d) Project(Mesh shape, Point3d point)
    {
      // The mesh normal is taken at the same mesh point as the returned position, so the two stay
      // consistent on the hit face.
      var mp = shape.ClosestMeshPoint(point, double.PositiveInfinity);
      return (shape.PointAt(mp), shape.NormalAt(mp));
    }

    //--------------------------------------------------------------------------------------------//

    public override void Store(IWriter writer)
    {
      // Layout: a ShapeCount entry, then per index i "Type"/i and "Shape"/i. "Meta"/i is written
      // only when the metadata is not empty, and None slots write the kind alone.
      writer.Integer32("ShapeCount", _shapes.Length);

      for (var i = 0; i < _shapes.Length; i++)
      {
        var nameKey = new Name("Type", i);
        var nameShape = new Name("Shape", i);
        var nameMeta = new Name("Meta", i);
        
        writer.Integer32(nameKey, (int) _types[i]);

        if (!_shapes[i].Meta.IsNullOrEmpty()) { writer.Storable(nameMeta, _shapes[i].Meta); }

        var shape = _shapes[i].Item;

        switch (_types[i])
        {
          case ShapeType.Point:
            writer.Point3d(nameShape, (Point3d) shape);
            break;
          case ShapeType.Plane:
            writer.Plane(nameShape, (Plane) shape);
            break;
          case ShapeType.Line:
            writer.Line(nameShape, (Line) shape);
            break;
          case ShapeType.Arc:
            writer.Arc(nameShape, (Arc) shape);
            break;
          case ShapeType.Curve:
            writer.CommonObject(nameShape, (Curve) shape);
            break;
          case ShapeType.Box:
            writer.Box(nameShape, (Box) shape);
            break;
          case ShapeType.Brep:
            writer.CommonObject(nameShape, (Brep) shape);
            break;
          case ShapeType.Mesh:
            writer.CommonObject(nameShape, (Mesh) shape);
            break;
        }
      }
    }
    
    /// <summary>
    /// Every stored kind is already resolved, so no circles or surfaces come back. The ResolveTypes
    /// call at the end then mainly rebuilds the kinds array before the delegates are recreated.
    /// </summary>
    public ShapeField(IReader reader)
    {
      var shapeCount = reader.Integer32("ShapeCount");
      
      _shapes = new Data.IPear[shapeCount];

      for (var i = 0; i < shapeCount; i++)
      {
        var nameKey = new Name("Type", i);
        var nameShape = new Name("Shape", i);
        var nameMeta = new Name("Meta", i);

        // The kind is cast from an integer, and a value outside the enum reaches the default
        // branch and throws.
        var shapeType = (ShapeType) reader.Integer32(nameKey);
        var meta = reader.Storable<Data.Meta.MetaData>(nameMeta);

        switch (shapeType)
        {
          case ShapeType.Point:
            _shapes[i] = Data.Garden.Pear(reader.Point3d(nameShape), meta);
            break;
          case ShapeType.Plane:
            _shapes[i] = Data.Garden.Pear(reader.Plane(nameShape), meta);
            break;
          case ShapeType.Line:
            _shapes[i] = Data.Garden.Pear(reader.Line(nameShape), meta);
            break;
          case ShapeType.Arc:
            _shapes[i] = Data.Garden.Pear(reader.Arc(nameShape), meta);
            break;
          case ShapeType.Curve:
            _shapes[i] = Data.Garden.Pear((Curve) reader.CommonObject(nameShape), meta);
            break;
          case ShapeType.Box:
            _shapes[i] = Data.Garden.Pear(reader.Box(nameShape), meta);
            break;
          case ShapeType.Brep:
            _shapes[i] = Data.Garden.Pear((Brep) reader.CommonObject(nameShape), meta);
            break;
          case ShapeType.Mesh:
            _shapes[i] = Data.Garden.Pear((Mesh) reader.CommonObject(nameShape), meta);
            break;
          case ShapeType.None:
            _shapes[i] = Data.Pear<object>.Null;
            break;
          default:
            throw new ArgumentException("Unrecognised shape type: " + shapeType);
        }
      }
      
      ResolveTypes(_shapes, out _types);
      ResolveMethods(_shapes, _types, out _distance, out _project);
    }

    //--------------------------------------------------------------------------------------------//

    protected int Count => _shapes.Length;
    
    protected double Distance(int index, Point3d point)
    {
      // Empty slots report +∞, so a strict less-than comparison against an initial +∞ can never
      // select them.
      return _types[index] == ShapeType.None ? double.PositiveInfinity : _distance[index](point);
    }
    
    protected (Point3d, Vector3d) Project(int index, Point3d point)
    {
      return _types[index] == ShapeType.None ? (Point3d.Unset, Vector3d.Unset) : _project[index](point);
    }
    
    /// <summary>
    /// Returns the index of the shape with the smallest distance, or -1 with distance +∞ when every
    /// slot is None. Ties keep the earlier index because the comparison is strict.
    /// </summary>
    protected int NearestShape(Point3d point, out double distance)
    {
      distance = double.PositiveInfinity;
      var retIndex = -1;
      
      for (var i = 0; i < _shapes.Length; i++)
      {
        var shapeDistance = Distance(i, point);
        
        if (shapeDistance < distance)
        {
          // Once the best distance so far is zero or less, the search stops and returns the index
          // found up to then.
          if (distance <= 0.0) return retIndex;
          distance = shapeDistance;
          retIndex = i;
        }
      }
      
      return retIndex;
    }

    /// <summary>
    /// Ranks shapes by the distance to their projected point rather than through the distance
    /// delegates, and also returns that point and its direction. Slots whose projection is not
    /// valid, such as None slots returning Point3d.Unset, are skipped.
    /// </summary>
    protected int NearestShape(Point3d point, out Point3d closestPoint, out Vector3d closestNormal)
    {
      closestPoint = Point3d.Unset;
      closestNormal = Vector3d.Unset;

      var distance = double.PositiveInfinity;
      var retIndex = -1;
      
      for (var i = 0; i < _shapes.Length; i++)
      {
        var (pt, vector) = Project(i, point);
        
        if (!pt.IsValid)
          continue;

        var shapeDistance = pt.DistanceTo(point);
        
        if (shapeDistance < distance)
        {
          if (distance <= 0.0) return retIndex;
          closestPoint = pt;
          closestNormal = vector;
          distance = shapeDistance;
          retIndex = i;
        }
      }
      
      return retIndex;
    }
  }
}
