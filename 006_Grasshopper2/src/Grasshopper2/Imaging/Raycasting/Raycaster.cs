/*
 * Stores the canvas size, the ordered shapes with their shaders, a bucket grid for fast hit tests
 * and a column-major pixel map. The other partial files cast rays against this state and run the
 * sampling passes.
 */
using System;
using System.Linq;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.Imaging.Raycasting
{
  public sealed partial class Raycaster : IObjectStack
  {
    public const int MaxSize = 1024 * 16;
    private readonly ShapeShaderPair[] _objects;
    private readonly RaycasterBuckets _buckets;
    private volatile bool _running;
    private volatile RaycasterSettings _settings;
    /// <summary>
    /// Indexed [x][y]. The constructor only allocates columns, and ComputeImage creates the Pixel
    /// objects.
    /// </summary>
    private readonly Pixel[][] _map;

    public Raycaster(int width, int height, System.Collections.Generic.IEnumerable<ShapeShaderPair> objects)
      : this(width, height, null, objects)
    {
    }

    public Raycaster(int width, int height, ColourShader background, System.Collections.Generic.IEnumerable<ShapeShaderPair> objects)
    {
      if (width <= 0)
        throw new ArgumentException("Width must be a strictly positive number.");
      if (height <= 0)
        throw new ArgumentException("Height must be a strictly positive number.");
      if (width > MaxSize)
        throw new ArgumentException($"Width may not exceed {MaxSize} pixels.");
      if (height > MaxSize)
        throw new ArgumentException($"Height may not exceed {MaxSize} pixels.");
      if (objects == null)
        throw new ArgumentNullException(nameof(objects));

      Width = width;
      Height = height;
      Background = background;

      _map = new Pixel[width][];
      for (int i = 0; i < width; i++)
      {
        _map[i] = new Pixel[height];
      }

      _objects = objects.ToArray();
      // Gives about ten buckets along the longer side: 1920 by 1080 gives size 192, and tiny maps
      // fall back to 1.
      int bucketSize = Math.Max(1, Math.Max(width, height) / 10);
      _buckets = new RaycasterBuckets(width, height, bucketSize, _objects);
    }

    public int Width
    {
      get;
    }

    public int Height
    {
      get;
    }

    public ColourShader Background
    {
      get;
    } // May be null.

    /// <summary>
    /// Later objects are drawn on top, since hit tests scan downward from the ray index.
    /// </summary>
    public ShapeShaderPair this[int index] => _objects[index];
  }
}
