/*
 * Divides the image into a grid of square buckets and records, for each one, which shapes overlap
 * it and whether each overlap is partial. Raycaster's FirstObjectBelow asks BucketAt for the
 * bucket under a point and walks that bucket's indices downward with NextIndex, so only shapes
 * near the point are tested. The grid is built once in the constructor, one column of buckets per
 * Process call.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Extensions;
using Grasshopper.Parallel;
using System.Threading;
using Grasshopper.Geometry;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// Index lists come out ascending because shapes are visited in order, which the binary search in
  /// NextIndex relies on.
  /// </summary>
  public sealed class Bucket
  {
    private readonly int[] _indices;
    private readonly bool[] _partial;

    public Bucket(Box box, ShapeShaderPair[] shapes)
    {
      if (box.IsEmpty) throw new ArgumentException("Bucket bounding box may not be empty.");

      Box = box;
      
      var indices = new List<int>(100);
      var partial = new List<bool>(100);

      for (var i = 0; i < shapes.Length; i++)
      {
        var shape = shapes[i];
        var overlap = shape.Shape.Overlap(box);
        if (overlap == Overlap.None) continue;

        indices.Add(i);
        partial.Add(overlap == Overlap.Partial);
      }

      _indices = indices.ToArray();
      _partial = partial.ToArray();
    }

    public Box Box { get; }
    public int Count => _indices.Length;

    public int ObjectIndexAt(int index) => _indices[index];

    public bool ObjectPartialAt(int index) => _partial[index];


    /// <summary>
    /// Finds the largest listed object index not above startIndex: for indices [2, 5, 9],
    /// startIndex 9 gives 9, 7 gives 5, int.MaxValue gives 9, and 1 returns false.
    /// </summary>
    public bool NextIndex(double x, double y, int startIndex, out int index, out bool partial)
    {
      index = -1; partial = false;
      if (_indices.Length == 0 || startIndex < _indices[0]) return false;

      index = Array.BinarySearch(_indices, startIndex);

      if (index < 0)
      {
        // Not found: ~index is the insertion point, so one less is the last entry below
        // startIndex.
        index = ~index - 1;
      }

      if (index < 0) return false;

      partial = _partial[index];
      index = _indices[index];

      return true;
    }
  }
  public sealed class RaycasterBuckets
  {
    #region Processes

    /// <summary>
    /// Builds one column of buckets; column c spans x from c*size to (c+1)*size.
    /// </summary>
    class ParallelBucketProcess : ParallelProcess<Bucket[], int>
    {
      private readonly ShapeShaderPair[] _shapes;
      private readonly int _count;
      private readonly int _size;

      public ParallelBucketProcess(int rowCount, int size, ShapeShaderPair[] shapes)
      {
        _size = size;
        _count = rowCount;
        _shapes = shapes;
      }

      protected override Bucket[] Process(int column, CancellationToken token)
      {
        var x0 = column * _size;
        var x1 = x0 + _size;
        


        var rs = new Bucket[_count];
        for (var i = 0; i < _count; i++)
        {
          var y0 = i * _size;
          var y1 = y0 + _size;

          var box = new Box(x0, x1, y0, y1);
          rs[i] = new Bucket(box, _shapes);
          
        }

        return rs;
      }
    }

    #endregion

    private readonly Bucket[][] _buckets;

    /// <summary>
    /// Instantiate a new raycaster buckets collection.
    /// </summary>
    /// <param name="width">Image width in pixels.</param>
    /// <param name="height">Image height in pixels.</param>
    /// <param name="size">Desired bucket size in pixels.</param>
    /// <param name="shapes">Shapes to bucket.</param>
    public RaycasterBuckets(int width, int height, int size, ShapeShaderPair[] shapes)
    {
      if (width <= 0) throw new ArgumentException("Width must be a strictly positive number.");
      if (height <= 0) throw new ArgumentException("Height must be a strictly positive number.");
      if (size <= 0) throw new ArgumentException("Size must be a strictly positive number.");


      // Bucket counts round up so the grid covers the whole image: width 1000 with size 192 gives
      // 6 columns reaching 1152.
      var xc = width / size;
      var yc = height / size;

      if (xc * size < width) xc++;
      if (yc * size < height) yc++;

      Size = size;
      XCount = xc;
      YCount = yc;

      var bucketProcess = new ParallelBucketProcess(yc, size, shapes);
      _buckets = bucketProcess.Perform(0.ArrayTo(XCount));
    }


    public int XCount { get; }
    
    public int YCount { get; }
    
    public int Size { get; }

    public int X0 => 0;
    public int X1 => Size * XCount;

    public int Y0 => 0;
    public int Y1 => Size * YCount;

    /// <summary>
    /// Returns null for points outside the grid, which sends Raycaster to its linear scan.
    /// </summary>
    public Bucket BucketAt(double x, double y)
    {
      var i = (int)(x / Size); if (i < 0 || i >= XCount) return null;
      var j = (int)(y / Size); if (j < 0 || j >= YCount) return null;

      return _buckets[i][j];
    }

    /// <summary>
    /// Enumerates buckets column by column.
    /// </summary>
    public IEnumerable<Bucket> Buckets
    {
      get
      {
        for (var i = 0; i < XCount; i++)
        for (var j = 0; j < YCount; j++)
          yield return _buckets[i][j];
      }
    }
  }
}
