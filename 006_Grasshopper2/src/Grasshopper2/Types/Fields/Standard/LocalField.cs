/*
 * Builds a field from sampled points and values, and answers each query with the value of the
 * nearest sample found through a spatial tree. Scalar samples are also kept as vectors (0,0,s),
 * and vector samples as their lengths, so both kinds of query work for either kind of sample. Only
 * the points and the given kind of values are stored; the other array and the tree are rebuilt on
 * read.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-9e60-4fb8-b3a6-fb030ce71be7")]
  public class LocalField : Field
  {
    private readonly SpatialTree<Point3d> _tree;
    /// <summary>
    /// Supplies the tree with the three coordinates of each point.
    /// </summary>
    private static void Map(Point3d p, out double x, out double y, out double z)
    {
      x = p.X;
      y = p.Y;
      z = p.Z;
    }

    private readonly Point3d[] _points;
    private readonly double[] _scalars;
    private readonly Vector3d[] _vectors;
    public LocalField(Point3d[] points, double[] scalars)
    {
      if (points.Length != scalars.Length)
        throw new ArgumentException("An identical number of points and scalars is required.");


      Type = FieldType.Scalar;
      _points = points.Duplicate();
      _scalars = scalars.Duplicate();
      // Points and values are matched by index, which is why their lengths must agree; the index a
      // tree query returns is used to address both value arrays.
      _vectors = _scalars.Convert(s => new Vector3d(0, 0, s));

      _tree = new SpatialTree<Point3d>(Map);
      _tree.AddRange(_points);
    }

    public LocalField(Point3d[] points, Vector3d[] vectors)
    {
      if (points.Length != vectors.Length)
        throw new ArgumentException("An identical number of points and vectors is required.");

      Type = FieldType.Vector;
      _points = points.Duplicate();
      _vectors = vectors.Duplicate();
      _scalars = _vectors.Convert(v => v.Length);

      _tree = new SpatialTree<Point3d>(Map);
      _tree.AddRange(_points);
    }

    #region IO

    public override void Store(IWriter writer)
    {
      // The type is written first because the reader uses it to decide which value array to read.
      writer.Integer32("Type", (int)Type);
      writer.Point3dArray("Points", _points);
      if (Type == FieldType.Scalar)
      {
        writer.Number64Array("Scalars", _scalars);
      }
      else
      {
        writer.Vector3dArray("Vectors", _vectors);
      }
    }

    public LocalField(IReader reader)
    {
      Type = (FieldType)reader.Integer32("Type");
      _points = reader.Point3dArray("Points");
      if (Type == FieldType.Scalar)
      {
        _scalars = reader.Number64Array("Scalars");
        _vectors = _scalars.Convert(s => new Vector3d(0, 0, s));
      }
      else
      {
        _vectors = reader.Vector3dArray("Vectors");
        _scalars = _vectors.Convert(v => v.Length);
      }

      _tree = new SpatialTree<Point3d>(Map);
      _tree.AddRange(_points);
    }

    #endregion

    public override FieldType Type { get; }
    public override string Name => "Localised Field";

    public override double ScalarAt(Point3d point)
    {
      var index = _tree.NearestItem(point);

      // A negative index from the tree means no nearest sample was found, and the result is then
      // 0.
      return index < 0 ? 0 : _scalars[index];
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var index = _tree.NearestItem(point);

      return index < 0 ? Vector3d.Zero : _vectors[index];
    }
  }
}
