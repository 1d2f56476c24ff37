/*
 * Bundles a fixed set of AssetPart values into one shape that can be saved, measured and flattened
 * into a single coloured Rhino mesh. The parts array is set once at construction and read by every
 * member. The bounding box and the XY bounding circle are computed lazily from the parts' meshes
 * and cached in fields. ToMesh filters parts by season and gives each selected part one colour,
 * chosen from the colouring style and the palette.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  public sealed class Asset
  {
    #region fields and properties
    private readonly AssetPart[] _parts;

    private Circle? _cir;
    /// <summary>
    /// Starts as BoundingBox.Empty, which is invalid, so the first BoundingBox read fills it. An
    /// asset with no vertices stays invalid and is recomputed on every read.
    /// </summary>
    private BoundingBox _box = BoundingBox.Empty;
    #endregion

    #region construction and casting
    public Asset(params AssetPart[] parts) => _parts = parts.Duplicate();
    public Asset(AssetPart[] firstParts, params AssetPart[] secondParts) => _parts = firstParts.Append(secondParts);

    /// <summary>
    /// Reads the layout Write produces: an Int32 version, which must be 1, then a part count and
    /// that many parts. Any other version throws.
    /// </summary>
    public Asset(BinaryReader reader)
    {
      int version = reader.ReadInt32();
      if (version == 1)
      {
        _parts = new AssetPart[reader.ReadInt32()];
        for (int i = 0; i < _parts.Length; i++)
          _parts[i] = new AssetPart(reader);
        return;
      }

      throw new Exception($"Unsupported asset version: {version}.");
    }
    #endregion

    public void Write(BinaryWriter writer)
    {
      writer.Write(1);
      writer.Write(_parts.Length);
      for (int i = 0; i < _parts.Length; i++)
      _parts[i].Write(writer);
    }

    public IEnumerable<AssetPart> Partials
    {
      get
      {
        for (int i = 0; i < _parts.Length; i++)
          yield return _parts[i];
      }
    }

    public BoundingBox BoundingBox
    {
      get
      {
        var box = _box;
        if (!box.IsValid)
        {
          box = BoundingBox.Empty;
          foreach (AssetPart part in _parts)
            box.Union(part.Mesh.BoundingBox);
          _box = box;
        }

        return box;
      }
    }

    public Circle BoundingCircle
    {
      get
      {
        var c = _cir;
        if (!c.HasValue)
        {
          // Vertices are projected onto the XY plane by dropping Z, so the circle encloses only
          // the footprint.
          List<Point2d> points = new();
          foreach (AssetPart part in _parts)
          {
            foreach (Point3f vertex in part.Mesh.Vertices)
              points.Add(new Point2d(vertex.X, vertex.Y));
          }

          // If no circle can be fitted, a unit circle at the origin is cached instead, so the
          // property still returns a value.
          if (Circle.TrySmallestEnclosingCircle(points, 0.001, out Circle cir, out _))
            _cir = cir;
          else
            _cir = new Circle(Point3d.Origin, 1.0);
        }

        return _cir.Value;
      }
    }

    public Mesh ToMesh(AssetSeason season, AssetPalette palette, AssetColouring style)
    {
      var mesh = new Mesh();
      for (int i = 0; i < _parts.Length; i++)
      {
        AssetPart part = _parts[i];
        // HasFlag is true when every bit of season is also set in the part's season, so a zero
        // season selects every part.
        if (part.Season.HasFlag(season))
        {
          Color colour;
          switch (style)
          {
            case AssetColouring.Light:
              colour = new Color(0.95f, 0.95f, 0.95f, 1.0f);
              break;
            case AssetColouring.Drab:
              colour = new Color(0.6f, 0.6f, 0.6f, 1.0f);
              break;
            case AssetColouring.Dark:
              colour = new Color(0.05f, 0.05f, 0.05f, 1.0f);
              break;
            case AssetColouring.Grey:
              // The palette is resolved twice, first from the part's colours and its index and
              // then from that result. Grey keeps only the luminance of the final colour, as an
              // equal RGB grey.
              float luminance = palette.Resolve(palette.Resolve(part.Colours, i)).GetLuminance();
              colour = new Color(luminance, luminance, luminance, 1.0f);
              break;
            default:
              colour = palette.Resolve(palette.Resolve(part.Colours, i));
              break;
          }

          part.Mesh.AppendToMesh(mesh, colour);
        }
      }

      return mesh;
    }
  }
}
