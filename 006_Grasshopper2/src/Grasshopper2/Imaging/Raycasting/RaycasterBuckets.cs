/*
 * Splits the canvas into square cells and, for each cell, records which shapes overlap it and
 * whether only partially. Raycaster.FirstObjectBelow finds the cell under a point and calls
 * NextIndex repeatedly, lowering the start index each time, to walk its members from the top down.
 * Members that fully cover the cell count as hits without a per-point test. The grid is built
 * column by column through a ParallelProcess.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging.Raycasting
{
  public sealed class Bucket
  {
    private readonly int[] _indices;
    private readonly bool[] _partial;

    public Bucket(Box box, ShapeShaderPair[] shapes)
    {
      // Grid cells never trigger this because RaycasterBuckets requires a strictly positive size.
      if (box.IsEmpty)
        throw new ArgumentException("Bucket bounding box may not be empty.");

      Box = box;

      // Pull all shapes coincident with this bucket.
      var indices = new List<int>(100);
      var partial = new List<bool>(100);
      for (int i = 0; i < shapes.Length; i++)
      {
        Overlap overlap = shapes[i].Shape.Overlap(box);
        if (overlap == Overlap.None)
          continue;

        indices.Add(i);
        // Indices stay ascending because i only grows, which the binary search in NextIndex relies
        // on.
        partial.Add(overlap == Overlap.Partial);
      }

      _indices = indices.ToArray();
      _partial = partial.ToArray();
    }

    public Box Box
    {
      get;
    }

    public int Count => _indices.Length;

    public int ObjectIndexAt(int index)
    {
      return _indices[index];
    }

    public bool ObjectPartialAt(int index)
    {
      return _partial[index];
    }

    public bool NextIndex(double x, double y, int startIndex, out int index, out bool partial)
    {
      index = -1;
      partial = false;
      // No member lies at or below the start index.
      if (_indices.Length == 0 || startIndex < _indices[0])
        return false;

      // We search for the exact index, or if it doesn't exist, the previous one.
      index = Array.BinarySearch(_indices, startIndex);
      // A miss returns the complement of the insertion point. For members {2, 5, 9} and start 7
      // that is ~2, giving position 1 and object 5.
      if (index < 0)
        index = ~index - 1;

      if (index < 0)
        return false;

      partial = _partial[index];
      index = _indices[index];
      return true;
    }
  }

  public sealed class RaycasterBuckets
  {
    private readonly Bucket[][] _buckets;

    public RaycasterBuckets(int width, int height, int size, ShapeShaderPair[] shapes)
    {
      if (width <= 0)
        throw new ArgumentException("Width must be a strictly positive number.");
      if (height <= 0)
        throw new ArgumentException("Height must be a strictly positive number.");
      if (size <= 0)
        throw new ArgumentException("Size must be a strictly positive number.");

      int x = width / size;
      int y = height / size;

      // Round up so the grid covers the whole canvas: width 1000 with size 96 gives 11 columns,
      // and X1 becomes 1056.
      if (x * size < width)
        x++;
      if (y * size < height)
        y++;

      Size = size;
      XCount = x;
      YCount = y;

      // Each task builds one grid column of YCount buckets, so results are indexed [column][row].
      var active = new ParallelBucketProcess(y, size, shapes);
      _buckets = active.Perform(0.ArrayTo(XCount));
    }

    public int XCount
    {
      get;
    }

    public int YCount
    {
      get;
    }

    public int Size
    {
      get;
    }

    public int X0 => 0;

    public int X1 => Size * XCount;

    public int Y0 => 0;

    public int Y1 => Size * YCount;

    public Bucket BucketAt(double x, double y)
    {
      // The cast truncates toward zero, so points less than one Size left of or above the canvas
      // still map to the first column or row.
      int i = (int)(x / Size);
      if (i < 0 || i >= XCount)
        return null;

      int j = (int)(y / Size);
      if (j < 0 || j >= YCount)
        return null;

      return _buckets[i][j];
    }

    public IEnumerable<Bucket> Buckets
    {
      get
      {
        for (int i = 0; i < XCount; i++)
        {
          for (int j = 0; j < YCount; j++)
            yield return _buckets[i][j];
        }
      }
    }

    private class ParallelBucketProcess : ParallelProcess<Bucket[], int>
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
        double u0 = column * _size;
        double u1 = u0 + _size;

        Bucket[] buckets = new Bucket[_count];
        for (int line = 0; line < _count; line++)
        {
          double v0 = line * _size;
          double v1 = v0 + _size;

          var box = new Imaging.Raycasting.Box(u0, u1, v0, v1);
          buckets[line] = new Bucket(box, _shapes);
        }

        return buckets;
      }
    }
  }
}
