/*
 * Holds a grid of doubles indexed column first, either as one constant value with no backing array
 * or as jagged columns in Map. Factories, arithmetic operators and methods return new maps and
 * fold the constant case into a single value instead of visiting pixels. Per-pixel work is handed
 * to operator and parallel process classes that run one column at a time. NaN and infinity counts
 * and the minimum and maximum are computed on first read and cached in private fields. Conversion
 * methods turn values into colours through a gradient, for colour maps and bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parallel;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Represents an immutable, two-dimensional matrix of floating point numbers.
  /// Number maps may either be 'constant', which means that each pixel has the
  /// same number, or they may have unique pixels.
  /// </summary>
  public sealed partial class NumberMap
  {
    #region declarations

    /// <summary>
    /// Column-major storage: Map[x] is column x and Map[x][y] is the value at row y, so the outer
    /// length is Width. The constant constructor leaves it null, so code that reads it must check
    /// IsConstant first. Several methods reuse these column arrays in new maps rather than copying
    /// them.
    /// </summary>
    internal readonly double[][] Map;

    /// <summary>
    /// Cached counts filled together by DetermineNaNs; -1 means not yet computed, and
    /// IsNaNCountKnown tests only the NaN count for that.
    /// </summary>
    private long _nanCount = -1;
    private long _negCount = -1;
    private long _posCount = -1;

    /// <summary>
    /// Cached extremes from DetermineMinMax; NaN means unknown, so a map whose values are all NaN
    /// keeps reading as unknown.
    /// </summary>
    private double _min = double.NaN;
    private double _max = double.NaN;

    #endregion

    #region constructors

    /// <summary>
    /// Builds a constant map: every pixel reads as constant and Map stays null, so memory does not
    /// grow with the size. For example new NumberMap(4000, 3000, 0.5) stores only the size, the
    /// value and a flag.
    /// </summary>
    public NumberMap(int width, int height, double constant)
    {
      if (width <= 0)
        throw new ArgumentException("Width may not be zero or negative.");

      if (height <= 0)
        throw new ArgumentException("Height may not be zero or negative.");

      Width = width;
      Height = height;
      Constant = constant;
      IsConstant = true;
    }

    /// <summary>
    /// This constructor will verify that all columns have the same length.
    /// If this is not the case, an exception will be thrown. If you are
    /// certain all arrays have an equal length, there are some less
    /// safe but quicker constructor overloads.
    /// </summary>
    public NumberMap(double[][] map, bool copy)
    {
      if (map == null)
        throw new ArgumentNullException(nameof(map));

      // With copy false, the caller's array becomes this map's storage as it is. Duplicate runs
      // before validation, so the checks below apply to the array actually kept.
      if (copy)
        map = map.Duplicate();

      Width = map.Length;
      if (Width == 0)
        throw new ArgumentException("Map width has to be larger than zero.");

      // Height is taken from column 0 and the loop below checks each later column against it, so
      // columns of lengths 2 and 1 are rejected.
      Height = map[0].Length;
      if (Height == 0)
        throw new ArgumentException("Map height has to be larger than zero.");

      for (int i = 1; i < map.Length; i++)
        if (map[i].Length != Height)
          throw new ArgumentException("Map height needs to be identical for all columns.");

      IsConstant = false;
      Map = map;
    }

    /// <summary>
    /// Unchecked constructor for arrays built inside this class: it assumes at least one column and
    /// equal column lengths, and keeps the array without copying. IsConstant stays false and
    /// Constant stays zero.
    /// </summary>
    internal NumberMap(double[][] map)
    {
      Map = map;
      Width = map.Length;
      Height = map[0].Length;
    }

    #endregion

    #region static methods

    /// <summary>
    /// Allocates a zero-filled width by height array, lets ParallelShader fill it one column per
    /// call with shader results, then wraps it through the unchecked constructor. Arguments are
    /// checked before anything is allocated.
    /// </summary>
    public static NumberMap CreateFromDelegate(int width, int height, NumberMapShader shader)
    {
      if (width <= 0)
        throw new ArgumentException("Width may not be zero or negative.");

      if (height <= 0)
        throw new ArgumentException("Height may not be zero or negative.");

      if (shader == null)
        throw new ArgumentNullException(nameof(shader));

      var map = ArrayEx.Create(0.0, width, height);
      var process = new ParallelShader(map, shader);
      process.Perform(0.ArrayTo(width));

      return new NumberMap(map);
    }

    public static NumberMap CreateFromShapes(int width, int height, double backgroundElevation, IEnumerable<IShaderGeometry> shapes)
    {
      // The sequence is materialised once so it can be counted and handed to GeometryShader; with
      // no shapes the result is a constant map at the background elevation and no shader runs.
      var list = shapes.ToArray();
      if (list.Length == 0)
        return new NumberMap(width, height, backgroundElevation);

      var shader = new GeometryShader(backgroundElevation, list);
      return CreateFromDelegate(width, height, shader.Evaluate);
    }

    /// <summary>
    /// Compares this map's size with every given map and throws on the first mismatch; an empty
    /// argument list passes.
    /// </summary>
    internal void ThrowOnSizeDiscrepancy(params NumberMap[] maps)
    {
      for (int i = 0; i < maps.Length; i++)
        if (Width != maps[i].Width || Height != maps[i].Height)
          throw new ArgumentException("Maps must be of the same size.");
    }

    #region transforms

    /// <summary>
    /// Move maps hold the negated offset at every pixel, matching the scale and rotate shaders
    /// below, whose values are the mapped coordinate minus the pixel coordinate. Moving by dx = 5
    /// fills every pixel with -5.
    /// </summary>
    public static NumberMap CreateMoveX(int width, int height, double dx)
    {
      return new NumberMap(width, height, -dx);
    }

    public static NumberMap CreateMoveY(int width, int height, double dy)
    {
      return new NumberMap(width, height, -dy);
    }

    public static NumberMap CreateScaleX(int width, int height, double origin, double factor)
    {
      var shader = new ScaleShaderX(origin, factor);
      return CreateFromDelegate(width, height, shader.Apply);
    }

    public static NumberMap CreateScaleY(int width, int height, double origin, double factor)
    {
      var shader = new ScaleShaderY(origin, factor);
      return CreateFromDelegate(width, height, shader.Apply);
    }

    public static NumberMap CreateRotateX(int width, int height, double originX, double originY, double angle)
    {
      var shader = new RotateShaderX(originX, originY, angle);
      return CreateFromDelegate(width, height, shader.Apply);
    }

    public static NumberMap CreateRotateY(int width, int height, double originX, double originY, double angle)
    {
      var shader = new RotateShaderY(originX, originY, angle);
      return CreateFromDelegate(width, height, shader.Apply);
    }

    /// <summary>
    /// Stores the reciprocal of factor so Apply multiplies instead of dividing. Apply returns
    /// origin + (x - origin) / factor - x; with origin 10, factor 2 and x 30 that is 10 + 10 - 30 =
    /// -10.
    /// </summary>
    private sealed class ScaleShaderX
    {
      private readonly double _origin;
      private readonly double _factor;

      public ScaleShaderX(double origin, double factor)
      {
        _origin = origin;
        _factor = 1.0 / factor;
      }

      public double Apply(int x, int y, double u, double v)
      {
        return _origin + ((x - _origin) * _factor) - x;
      }
    }

    /// <summary>
    /// Same as ScaleShaderX but working on the row y, so x does not affect the result.
    /// </summary>
    private sealed class ScaleShaderY
    {
      private readonly double _origin;
      private readonly double _factor;

      public ScaleShaderY(double origin, double factor)
      {
        _origin = origin;
        _factor = 1.0 / factor;
      }

      public double Apply(int x, int y, double u, double v)
      {
        return _origin + ((y - _origin) * _factor) - y;
      }
    }

    /// <summary>
    /// Rotates the pixel about (originX, originY) by angle radians through polar coordinates and
    /// returns the rotated x minus the pixel x. A pixel exactly at the origin returns 0 before
    /// Atan2 is reached. With origin (0,0), angle pi/2 and pixel (10,0): r is 10, a is pi/2, the
    /// cosine is about 0, so the result is about -10.
    /// </summary>
    private sealed class RotateShaderX
    {
      private readonly double _originX;
      private readonly double _originY;
      private readonly double _angle;

      public RotateShaderX(double originX, double originY, double angle)
      {
        _originX = originX;
        _originY = originY;
        _angle = angle;
      }

      public double Apply(int x, int y, double u, double v)
      {
        if (_originX.Equals(x) && _originY.Equals(y))
          return 0;

        double dx = x - _originX;
        double dy = y - _originY;
        double r = Math.Sqrt((dx * dx) + (dy * dy));
        double a = Math.Atan2(dy, dx) + _angle;
        return _originX + (r * Math.Cos(a)) - x;
      }
    }

    /// <summary>
    /// Counterpart of RotateShaderX returning the rotated y minus the pixel y; with origin (0,0),
    /// angle pi/2 and pixel (10,0) it gives about 10 - 0 = 10.
    /// </summary>
    private sealed class RotateShaderY
    {
      private readonly double _originX;
      private readonly double _originY;
      private readonly double _angle;

      public RotateShaderY(double originX, double originY, double angle)
      {
        _originX = originX;
        _originY = originY;
        _angle = angle;
      }

      public double Apply(int x, int y, double u, double v)
      {
        if (_originX.Equals(x) && _originY.Equals(y))
          return 0;

        double dx = x - _originX;
        double dy = y - _originY;
        double r = Math.Sqrt((dx * dx) + (dy * dy));
        double a = Math.Atan2(dy, dx) + _angle;
        return _originY + (r * Math.Sin(a)) - y;
      }
    }

    #endregion

    #region operators

    public static NumberMap operator +(NumberMap map)
    {
      return map;
    }

    /// <summary>
    /// Addition with a number commutes, so this forwards to the map-first overload.
    /// </summary>
    public static NumberMap operator +(double value, NumberMap map)
    {
      return map + value;
    }

    /// <summary>
    /// Adding zero returns this same instance; a constant map only adjusts its constant; otherwise
    /// OperatorAdditionNum visits every pixel.
    /// </summary>
    public static NumberMap operator +(NumberMap map, double value)
    {
      if (value.Equals(0.0))
        return map;
      if (map.IsConstant)
        return new NumberMap(map.Width, map.Height, map.Constant + value);

      var op = new OperatorAdditionNum(map, value);
      return op.Perform();
    }

    /// <summary>
    /// Sizes must match exactly. Constant operands are folded, so a per-pixel pass over two maps
    /// runs only when both hold arrays; a single constant side becomes a scalar addition.
    /// </summary>
    public static NumberMap operator +(NumberMap a, NumberMap b)
    {
      if (a.Width != b.Width)
        throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height)
        throw new ArgumentException("a and b must have the same height.");

      if (a.IsConstant && b.IsConstant)
        return new NumberMap(a.Width, a.Height, a.Constant + b.Constant);
      if (b.IsConstant)
        return a + b.Constant;
      if (a.IsConstant)
        return b + a.Constant;

      var op = new OperatorAdditionMap(a, b);
      return op.Perform();
    }

    /// <summary>
    /// A map plus a kernel means convolution with clipped edges in both directions.
    /// </summary>
    public static NumberMap operator +(NumberMap map, ConvolutionKernel kernel)
    {
      return map.Convolve(SamplerTiling.Clip, SamplerTiling.Clip, kernel);
    }

    public static NumberMap operator -(NumberMap map)
    {
      if (map.IsConstant)
        return new NumberMap(map.Width, map.Height, -map.Constant);

      var op = new OperatorNegate(map);
      return op.Perform();
    }

    public static NumberMap operator -(NumberMap map, double value)
    {
      return map + (-value);
    }

    /// <summary>
    /// Computes value minus each pixel; a constant map is folded into one subtraction, so 10 minus
    /// a constant 3 gives a constant 7.
    /// </summary>
    public static NumberMap operator -(double value, NumberMap map)
    {
      if (map.IsConstant)
        return new NumberMap(map.Width, map.Height, value - map.Constant);

      var op = new OperatorSubtractionFromNum(map, value);
      return op.Perform();
    }

    /// <summary>
    /// Order matters for subtraction, so a constant left side uses the number-minus-map overload
    /// and a constant right side the map-minus-number overload.
    /// </summary>
    public static NumberMap operator -(NumberMap a, NumberMap b)
    {
      if (a.Width != b.Width)
        throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height)
        throw new ArgumentException("a and b must have the same height.");

      if (a.IsConstant && b.IsConstant)
        return new NumberMap(a.Width, a.Height, a.Constant - b.Constant);
      if (a.IsConstant)
        return a.Constant - b;
      if (b.IsConstant)
        return a - b.Constant;

      var op = new OperatorSubtractionMap(a, b);
      return op.Perform();
    }

    public static NumberMap operator *(double factor, NumberMap map)
    {
      return map * factor;
    }

    /// <summary>
    /// Multiplying by zero yields a constant zero map without reading pixels, so NaN or infinite
    /// pixels also become zero; multiplying by one returns the same instance.
    /// </summary>
    public static NumberMap operator *(NumberMap map, double factor)
    {
      if (factor.Equals(0.0))
        return new NumberMap(map.Width, map.Height, 0.0);
      if (factor.Equals(1.0))
        return map;
      if (map.IsConstant)
        return new NumberMap(map.Width, map.Height, map.Constant * factor);

      var op = new OperatorMultiplicationNum(map, factor);
      return op.Perform();
    }

    /// <summary>
    /// A constant left side of 0 or 1 is short-cut here before falling back to scalar
    /// multiplication; a constant right side goes through the scalar operator, which applies the
    /// same short-cuts.
    /// </summary>
    public static NumberMap operator *(NumberMap a, NumberMap b)
    {
      if (a.Width != b.Width)
        throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height)
        throw new ArgumentException("a and b must have the same height.");

      if (a.IsConstant && b.IsConstant)
        return new NumberMap(a.Width, a.Height, a.Constant * b.Constant);
      if (a.IsConstant)
      {
        if (a.Constant.Equals(0.0))
          return new NumberMap(a.Width, a.Height, 0.0);
        if (a.Constant.Equals(1.0))
          return b;
        return b * a.Constant;
      }
      if (b.IsConstant)
        return a * b.Constant;

      var op = new OperatorMultiplicationMap(a, b);
      return op.Perform();
    }

    /// <summary>
    /// Division by a number becomes multiplication by its reciprocal, so dividing by 4 multiplies
    /// by 0.25. A zero divisor gives a constant map of positive infinity regardless of pixel
    /// values.
    /// </summary>
    public static NumberMap operator /(NumberMap map, double value)
    {
      if (value.Equals(1.0))
        return map;
      if (value.Equals(0.0))
        return new NumberMap(map.Width, map.Height, double.PositiveInfinity);
      return map * (1.0 / value);
    }

    /// <summary>
    /// Computes value divided by each pixel, folding a constant map into one division.
    /// </summary>
    public static NumberMap operator /(double value, NumberMap map)
    {
      if (map.IsConstant)
        return new NumberMap(map.Width, map.Height, value / map.Constant);

      var op = new OperatorDivisionNum(map, value);
      return op.Perform();
    }

    /// <summary>
    /// A constant divisor becomes scalar division and so a reciprocal multiplication; a constant
    /// dividend uses the number-over-map overload.
    /// </summary>
    public static NumberMap operator /(NumberMap a, NumberMap b)
    {
      if (a.Width != b.Width)
        throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height)
        throw new ArgumentException("a and b must have the same height.");

      if (a.IsConstant && b.IsConstant)
        return new NumberMap(a.Width, a.Height, a.Constant / b.Constant);
      if (b.IsConstant)
        return a / b.Constant;
      if (a.IsConstant)
        return a.Constant / b;

      var op = new OperatorDivisionMap(a, b);
      return op.Perform();
    }

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// True only for maps made by the constant constructor; array-backed maps report false even
    /// when every value is equal, which AllEqualTo can test.
    /// </summary>
    public bool IsConstant { get; }

    /// <summary>
    /// Meaningful only when IsConstant is true; array-backed maps leave it at zero.
    /// </summary>
    public double Constant { get; }

    /// <summary>
    /// A constant map returns its value for any x and y without range checks; an array-backed map
    /// indexes Map[x][y] and throws for coordinates outside the grid.
    /// </summary>
    public double this[int x, int y]
    {
      get
      {
        if (IsConstant)
          return Constant;

        return Map[x][y];
      }
    }

    private bool IsMinimumKnown => !double.IsNaN(_min);
    private bool IsMaximumKnown => !double.IsNaN(_max);
    private bool IsNaNCountKnown => _nanCount >= 0;

    public int Width { get; }
    public int Height { get; }

    /// <summary>
    /// Multiplied as long so large maps do not overflow int: 50000 by 50000 gives 2,500,000,000,
    /// above int.MaxValue.
    /// </summary>
    public long Count => (long)Width * Height;

    /// <summary>
    /// The first read of any of the count properties runs DetermineNaNs once; later reads use the
    /// cached fields.
    /// </summary>
    public long NanCount
    {
      get
      {
        if (!IsNaNCountKnown)
          DetermineNaNs();
        return _nanCount;
      }
    }

    public long InfinityCount
    {
      get
      {
        if (!IsNaNCountKnown)
          DetermineNaNs();
        return _negCount + _posCount;
      }
    }

    public long NegativeInfinityCount
    {
      get
      {
        if (!IsNaNCountKnown)
          DetermineNaNs();
        return _negCount;
      }
    }

    public long PositiveInfinityCount
    {
      get
      {
        if (!IsNaNCountKnown)
          DetermineNaNs();
        return _posCount;
      }
    }

    /// <summary>
    /// Fills all three count caches in one call so no count property has to scan again.
    /// </summary>
    private void DetermineNaNs()
    {
      if (IsConstant)
      {
        if (double.IsNaN(Constant))
        {
          _negCount = 0;
          _posCount = 0;
          _nanCount = 1;
          return;
        }
        if (double.IsNegativeInfinity(Constant))
        {
          _negCount = 1;
          _posCount = 0;
          _nanCount = 0;
          return;
        }
        if (double.IsPositiveInfinity(Constant))
        {
          _negCount = 0;
          _posCount = 1;
          _nanCount = 0;
          return;
        }

        _negCount = 0;
        _posCount = 0;
        _nanCount = 0;
        return;
      }

      // An array-backed map is scanned once, classing each value as NaN, positive infinity or
      // negative infinity; finite values are not counted. The fields are written together only
      // after the scan.
      int nanCount = 0;
      int negCount = 0;
      int posCount = 0;

      for (int x = 0; x < Width; x++)
        for (int y = 0; y < Height; y++)
          if (double.IsNaN(Map[x][y]))
            nanCount++;
          else if (double.IsInfinity(Map[x][y]))
          {
            if (double.IsPositiveInfinity(Map[x][y]))
              posCount++;
            else
              negCount++;
          }

      _negCount = negCount;
      _posCount = posCount;
      _nanCount = nanCount;
    }

    /// <summary>
    /// Computed on first read by DetermineMinMax, which fills both extremes at once, and then
    /// served from the cache.
    /// </summary>
    public double Minimum
    {
      get
      {
        if (!IsMinimumKnown)
          DetermineMinMax();
        return _min;
      }
    }

    public double Maximum
    {
      get
      {
        if (!IsMaximumKnown)
          DetermineMinMax();
        return _max;
      }
    }

    /// <summary>
    /// A constant map copies its constant into both extremes. Otherwise NaN pixels are skipped, so
    /// for NaN, 2 and -1 the minimum is -1 and the maximum 2; a map holding only NaN keeps NaN
    /// extremes. Reading NanCount here may run DetermineNaNs first.
    /// </summary>
    private void DetermineMinMax()
    {
      if (IsConstant)
      {
        _min = Constant;
        _max = Constant;
        return;
      }

      if (NanCount == Count)
      {
        _min = double.NaN;
        _max = double.NaN;
        return;
      }

      // Starting from the opposite infinities lets the first non-NaN value replace both.
      double min = double.PositiveInfinity;
      double max = double.NegativeInfinity;

      for (int x = 0; x < Width; x++)
        for (int y = 0; y < Height; y++)
          if (!double.IsNaN(Map[x][y]))
          {
            min = Math.Min(min, Map[x][y]);
            max = Math.Max(max, Map[x][y]);
          }

      _min = min;
      _max = max;
    }

    #endregion

    #region conversion

    /// <summary>
    /// A constant map needs one gradient lookup and gives a constant colour map. Otherwise
    /// ParallelGradientMapper writes each pixel's colour into four arrays, one each for R, G, B and
    /// A, which become the colour map's channel maps.
    /// </summary>
    public ColourMap ToColourMap(Gradient gradient)
    {
      if (gradient == null)
        throw new ArgumentNullException(nameof(gradient));

      if (IsConstant)
        return new ColourMap(Width, Height, gradient.ColourAt(Constant));

      var mapR = ArrayEx.Create(0.0, Width, Height);
      var mapG = ArrayEx.Create(0.0, Width, Height);
      var mapB = ArrayEx.Create(0.0, Width, Height);
      var mapA = ArrayEx.Create(0.0, Width, Height);
      var map = new ParallelGradientMapper(Map, mapR, mapG, mapB, mapA, gradient);
      map.Perform(0.ArrayTo(Width));

      return new ColourMap(new NumberMap(mapR), new NumberMap(mapG), new NumberMap(mapB), new NumberMap(mapA));
    }

    /// <summary>
    /// Defaults to 32-bit RGBA pixels.
    /// </summary>
    public Bitmap ToBitmap(Gradient gradient)
    {
      return ToBitmap(gradient, PixelFormat.Format32bppRgba);
    }

    /// <summary>
    /// A constant map clears the whole bitmap to one gradient colour through a Graphics object that
    /// is disposed straight after. Otherwise the bitmap is locked for direct pixel access and
    /// ParallelBlitter sets every pixel column by column; the lock is released when the using block
    /// ends, before the bitmap is returned.
    /// </summary>
    public Bitmap ToBitmap(Gradient gradient, PixelFormat format)
    {
      if (gradient == null)
        throw new ArgumentNullException(nameof(gradient));

      var bitmap = new Bitmap(Width, Height, format);

      if (IsConstant)
      {
        var graphics = new Graphics(bitmap);
        graphics.Clear(gradient.ColourAt(Constant));
        graphics.Dispose();
      }
      else
        using (var data = bitmap.Lock())
        {
          var blit = new ParallelBlitter(data, Map, gradient);
          blit.Perform(0.ArrayTo(Width));
        }

      return bitmap;
    }

    /// <summary>
    /// Per-column worker: each call writes only the pixels of its own column into the locked bitmap
    /// data.
    /// </summary>
    private class ParallelBlitter : ParallelProcess<bool, int>
    {
      private readonly double[][] _map;
      private readonly BitmapData _data;
      private readonly Gradient _gradient;

      public ParallelBlitter(BitmapData data, double[][] map, Gradient gradient)
      {
        _map = map;
        _data = data;
        _gradient = gradient;
      }

      protected override bool Process(int column, System.Threading.CancellationToken token)
      {
        for (int y = 0; y < _map[column].Length; y++)
          _data.SetPixel(column, y, _gradient.ColourAt(_map[column][y]));

        return true;
      }
    }

    /// <summary>
    /// Per-column worker that looks up each value's colour once and splits it into the four channel
    /// arrays at the same coordinate.
    /// </summary>
    private class ParallelGradientMapper : ParallelProcess<bool, int>
    {
      private readonly double[][] _map;
      private readonly double[][] _r;
      private readonly double[][] _g;
      private readonly double[][] _b;
      private readonly double[][] _a;
      private readonly Gradient _gradient;

      public ParallelGradientMapper(double[][] map, double[][] red, double[][] green, double[][] blue, double[][] alpha, Gradient gradient)
      {
        _map = map;
        _r = red;
        _g = green;
        _b = blue;
        _a = alpha;
        _gradient = gradient;
      }

      protected override bool Process(int column, System.Threading.CancellationToken token)
      {
        for (int y = 0; y < _map[column].Length; y++)
        {
          var colour = _gradient.ColourAt(_map[column][y]);

          _r[column][y] = colour.R;
          _g[column][y] = colour.G;
          _b[column][y] = colour.B;
          _a[column][y] = colour.A;
        }

        return true;
      }
    }

    #endregion

    #region classification

    /// <summary>
    /// A constant map succeeds with its constant. Otherwise the first pixel becomes the candidate
    /// and every pixel is compared with it, so value is set even when the method returns false.
    /// </summary>
    public bool AllEqualTo(out double value)
    {
      if (IsConstant)
      {
        value = Constant;
        return true;
      }

      value = Map[0][0];
      return AllEqualTo(value);
    }

    /// <summary>
    /// Comparison uses double.Equals, under which NaN equals NaN, so an all-NaN map matches NaN;
    /// the scan stops at the first differing pixel.
    /// </summary>
    public bool AllEqualTo(double value)
    {
      if (IsConstant)
        return Constant.Equals(value);

      for (int x = 0; x < Width; x++)
        for (int y = 0; y < Height; y++)
          if (!Map[x][y].Equals(value))
            return false;

      return true;
    }

    #endregion

    #region manipulation

    /// <summary>
    /// Gets a rectangular subset of the current map.
    /// </summary>
    /// <param name="x0">The start column to collect (inclusive).</param>
    /// <param name="x1">The end column to collect (exclusive).</param>
    /// <param name="y0">The start row to collect (inclusive).</param>
    /// <param name="y1">The end row to collect (exclusive).</param>
    /// <returns>A number map with size '(x1 - x0, y1 - y0)'.</returns>
    public NumberMap SubMap(int x0, int x1, int y0, int y1)
    {
      // After these checks 0 <= x0 < x1 <= Width and 0 <= y0 < y1 <= Height, so the result is
      // never empty; x0 = 2 and x1 = 5 give width 3.
      if (x0 < 0)
        throw new ArgumentException("'x0' may not be negative.");
      if (y0 < 0)
        throw new ArgumentException("'y0' may not be negative.");

      if (x1 > Width)
        throw new ArgumentException("'x1' may not exceed the width of the map.");
      if (y1 > Height)
        throw new ArgumentException("'y1' may not exceed the height of the map.");

      if (x0 >= x1)
        throw new ArgumentException("'x0' must be smaller than 'x1'.");
      if (y0 >= y1)
        throw new ArgumentException("'y0' must be smaller than 'y1'.");

      if (IsConstant)
        return new NumberMap(x1 - x0, y1 - y0, Constant);

      int width = x1 - x0;
      int height = y1 - y0;

      var value = new double[width][];
      // When the full height is kept, the source column arrays are reused instead of copied; a
      // shorter range copies height values starting at row y0 into a new column.
      for (int x = 0; x < width; x++)
        if (height == Height)
          value[x] = Map[x0 + x];
        else
        {
          value[x] = new double[height];
          System.Array.Copy(Map[x0 + x], y0, value[x], 0, height);
        }

      return new NumberMap(value);
    }

    /// <summary>
    /// A constant map gets a ConstantSampler and an array-backed map a MapSampler, each with the
    /// given tiling for the two directions.
    /// </summary>
    public IMapSampler CreateSampler(SamplerTiling horizontal, SamplerTiling vertical)
    {
      if (IsConstant)
        return new ConstantSampler(this, horizontal, vertical);
      return new MapSampler(this, horizontal, vertical);
    }

    /// <summary>
    /// A non-negative constant map is returned as is, a negative constant becomes its absolute
    /// value, and arrays go through OperatorAbsolute.
    /// </summary>
    public NumberMap Abs()
    {
      if (IsConstant)
      {
        if (Constant >= 0.0)
          return this;
        return new NumberMap(Width, Height, Math.Abs(Constant));
      }

      var op = new OperatorAbsolute(this);
      return op.Perform();
    }

    /// <summary>
    /// Clips from above. Cached extremes are used only if already computed, so this never forces a
    /// scan: a known maximum at or below value returns this, and a known minimum at or above value
    /// makes every pixel value. With a known range 2 to 8, Min(10) returns this and Min(1) gives
    /// constant 1.
    /// </summary>
    public NumberMap Min(double value)
    {
      if (IsMaximumKnown && Maximum <= value)
        return this;
      if (IsMinimumKnown && Minimum >= value)
        return new NumberMap(Width, Height, value);

      if (IsConstant)
        return new NumberMap(Width, Height, Math.Min(Constant, value));

      var op = new OperatorClipNum(this, (double.NegativeInfinity, value));
      return op.Perform();
    }

    /// <summary>
    /// Pixel-wise minimum of two equally sized maps. When this map's known maximum does not exceed
    /// the other's known minimum, every pixel of this map is already the smaller one and it is
    /// returned unchanged.
    /// </summary>
    public NumberMap Min(NumberMap other)
    {
      if (other.Width != Width)
        throw new ArgumentException("Both maps must have the same width.");
      if (other.Height != Height)
        throw new ArgumentException("Both maps must have the same height.");

      if (IsConstant && other.IsConstant)
        return new NumberMap(Width, Height, Math.Min(Constant, other.Constant));
      if (IsMaximumKnown && other.IsMinimumKnown && Maximum <= other.Minimum)
        return this;

      var op = new OperatorMinimumMap(this, other);
      return op.Perform();
    }

    /// <summary>
    /// Clips from below, the mirror of Min(double): a known minimum at or above value returns this,
    /// and a known maximum at or below value yields a constant map of value.
    /// </summary>
    public NumberMap Max(double value)
    {
      if (IsMinimumKnown && Minimum >= value)
        return this;
      if (IsMaximumKnown && Maximum <= value)
        return new NumberMap(Width, Height, value);

      if (IsConstant)
        return new NumberMap(Width, Height, Math.Max(Constant, value));

      var op = new OperatorClipNum(this, (value, double.PositiveInfinity));
      return op.Perform();
    }

    /// <summary>
    /// Pixel-wise maximum; this map is returned when its known minimum is at least the other's
    /// known maximum.
    /// </summary>
    public NumberMap Max(NumberMap other)
    {
      if (other.Width != Width)
        throw new ArgumentException("Both maps must have the same width.");
      if (other.Height != Height)
        throw new ArgumentException("Both maps must have the same height.");

      if (IsConstant && other.IsConstant)
        return new NumberMap(Width, Height, Math.Max(Constant, other.Constant));
      if (IsMinimumKnown && other.IsMaximumKnown && Minimum >= other.Maximum)
        return this;

      var op = new OperatorMaximumMap(this, other);
      return op.Perform();
    }

    /// <summary>
    /// Clamps to the range min to max through the Clip extension for a constant or OperatorClipNum
    /// for arrays.
    /// </summary>
    public NumberMap Clip(double min, double max)
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Constant.Clip(min, max));

      var op = new OperatorClipNum(this, (min, max));
      return op.Perform();
    }

    /// <summary>
    /// Per-pixel clamping against two bound maps of the same size; a single constant result is
    /// produced only when all three maps are constant.
    /// </summary>
    public NumberMap Clip(NumberMap min, NumberMap max)
    {
      if (min.Width != Width)
        throw new ArgumentException("All maps must have the same width.");
      if (min.Height != Height)
        throw new ArgumentException("All maps must have the same height.");

      if (max.Width != Width)
        throw new ArgumentException("All maps must have the same width.");
      if (max.Height != Height)
        throw new ArgumentException("All maps must have the same height.");

      if (IsConstant && min.IsConstant && max.IsConstant)
        return new NumberMap(Width, Height, Constant.Clip(min.Constant, max.Constant));

      var op = new OperatorClipMap(this, (min, max));
      return op.Perform();
    }

    /// <summary>
    /// Adds an independent uniform random offset between minimum and maximum to each pixel. Equal
    /// bounds need no randomness and become a plain addition, and bounds of 0 and 0 return this
    /// map.
    /// </summary>
    public NumberMap AddNoise(Random engine, double minimum, double maximum)
    {
      if (engine == null)
        throw new ArgumentNullException(nameof(engine));

      if (minimum.Equals(0.0) && maximum.Equals(0.0))
        return this;

      if (minimum.Equals(maximum))
      {
        if (IsConstant)
          return new NumberMap(Width, Height, Constant + minimum);
        return this + minimum;
      }

      // Works on a copy so this map's columns are not changed; a constant map is expanded into a
      // full array first.
      double[][] map;
      if (IsConstant)
        map = ArrayEx.Create(Constant, Width, Height);
      else
      {
        map = new double[Width][];
        for (int x = 0; x < Width; x++)
          map[x] = Map[x].Duplicate();
      }

      // Draws one number per pixel in column order from the one engine, so a seeded Random gives
      // repeatable output for the same size. NextDouble gives r in [0, 1), mapped linearly: with
      // minimum -1, maximum 1 and r 0.25 the offset is -0.5.
      for (int x = 0; x < map.Length; x++)
        for (int y = 0; y < map[x].Length; y++)
        {
          double r = engine.NextDouble();
          r = (1.0 - r) * minimum + r * maximum;
          map[x][y] += r;
        }

      return new NumberMap(map);
    }

    /// <summary>
    /// Scalar bounds and wave length are wrapped in constant maps so that only the map-based
    /// overload does the work.
    /// </summary>
    public NumberMap AddPerlinNoise(double dx, double dy, double minimum, double maximum, double waveLength)
    {
      return AddPerlinNoise(dx, dy, new NumberMap(Width, Height, minimum), new NumberMap(Width, Height, maximum), new NumberMap(Width, Height, waveLength));
    }

    public NumberMap AddPerlinNoise(double dx, double dy, NumberMap minimum, NumberMap maximum, double waveLength)
    {
      return AddPerlinNoise(dx, dy, minimum, maximum, new NumberMap(Width, Height, waveLength));
    }

    /// <summary>
    /// When both bounds are the same constant, the noise collapses to adding that constant, or to
    /// nothing when it is zero. Otherwise a constant source is expanded to an array first, and the
    /// per-column results of ParallelPerlinAdder form the new map.
    /// </summary>
    public NumberMap AddPerlinNoise(double dx, double dy, NumberMap minimum, NumberMap maximum, NumberMap waveLength)
    {
      if (minimum.IsConstant && maximum.IsConstant)
      {
        if (minimum.Constant.Equals(maximum.Constant))
        {
          if (minimum.Constant.Equals(0.0))
            return this;
          return this + minimum.Constant;
        }
      }

      NumberMap number = this;
      if (IsConstant)
        number = new NumberMap(ArrayEx.Create(Constant, Width, Height));

      var process = new ParallelPerlinAdder(number, minimum, maximum, dx, dy, waveLength);
      return new NumberMap(process.Perform(0.ArrayTo(Width)));
    }

    /// <summary>
    /// Replaces each pixel by lessThan, equalTo or largerThan by comparing it with threshold. A
    /// constant map is resolved with one comparison: threshold 0.5 and constant 0.2 give lessThan.
    /// When all three outputs are equal the comparison does not matter and a constant map results.
    /// </summary>
    public NumberMap Split(double threshold, double lessThan, double equalTo, double largerThan)
    {
      if (IsConstant)
      {
        if (Constant.Equals(threshold))
          return new NumberMap(Width, Height, equalTo);
        if (Constant < threshold)
          return new NumberMap(Width, Height, lessThan);
        return new NumberMap(Width, Height, largerThan);
      }

      if (equalTo.Equals(lessThan) && equalTo.Equals(largerThan))
        return new NumberMap(Width, Height, equalTo);
      // A cached minimum above the threshold leads straight to a constant largerThan map without a
      // scan; the cache is not computed here.
      if (!double.IsNaN(_min) && _min > threshold)
        return new NumberMap(Width, Height, largerThan);
      if (!double.IsNaN(_min) && _min > threshold)
        return new NumberMap(Width, Height, largerThan);

      var op = new OperatorCategorise(this, (threshold, threshold, lessThan, largerThan, equalTo));
      return op.Perform();
    }

    /// <summary>
    /// A constant map folds into one Math.Pow. Common exponents get dedicated operators: 0 gives
    /// constant 1, 1 returns this map, 2, 3 and 0.5 use the square, cube and root operators, and
    /// any other exponent uses OperatorPowerNum.
    /// </summary>
    public NumberMap Pow(double exponent)
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Pow(Constant, exponent));

      if (exponent.Equals(0.0))
        return new NumberMap(Width, Height, 1.0);
      if (exponent.Equals(1.0))
        return this;
      if (exponent.Equals(2.0))
      {
        var squ = new OperatorSquare(this);
        return squ.Perform();
      }
      if (exponent.Equals(3.0))
      {
        var cub = new OperatorCube(this);
        return cub.Perform();
      }
      if (exponent.Equals(0.5))
      {
        var sqr = new OperatorRoot(this);
        return sqr.Perform();
      }

      var op = new OperatorPowerNum(this, exponent);
      return op.Perform();
    }

    /// <summary>
    /// A constant exponent map reuses the scalar overload and its short-cuts; otherwise each pixel
    /// is raised to the matching exponent pixel.
    /// </summary>
    public NumberMap Pow(NumberMap exponent)
    {
      if (exponent.IsConstant)
        return Pow(exponent.Constant);

      var op = new OperatorPowerMap(this, exponent);
      return op.Perform();
    }

    /// <summary>
    /// Each logarithm folds a constant map into a single Math call and uses one operator per base
    /// for arrays.
    /// </summary>
    public NumberMap Log10()
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Log10(Constant));

      var op = new OperatorBase10Logarithm(this);
      return op.Perform();
    }

    public NumberMap Log()
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Log(Constant));

      var op = new OperatorNaturalLogarithm(this);
      return op.Perform();
    }

    public NumberMap Log(double @base)
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Log(Constant, @base));

      var op = new OperatorBaseNLogarithm(this, @base);
      return op.Perform();
    }

    /// <summary>
    /// Rounds all values in this map.
    /// </summary>
    /// <param name="decimals">Number of decimals (precision) in the result. Valid values range from 0 to 15.</param>
    /// <returns>A new NumberMap instance that represents the rounded values.</returns>
    public NumberMap Round(int decimals)
    {
      // decimals is passed on unchanged; in the constant case Math.Round throws for values outside
      // 0 to 15.
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Round(Constant, decimals));

      var op = new OperatorRoundDigits(this, decimals);
      return op.Perform();
    }

    public NumberMap Posterise(IEnumerable<double> table)
    {
      if (table == null)
        throw new ArgumentNullException(nameof(table));

      // The sequence is copied into an array so the params overload can check and scan it.
      double[] values = table.ToArray();
      return Posterise(values);
    }

    /// <summary>
    /// Snaps each pixel to a value from table. A single entry makes every pixel that entry without
    /// looking at the map.
    /// </summary>
    public NumberMap Posterise(params double[] table)
    {
      if (table == null)
        throw new ArgumentNullException(nameof(table));

      if (table.Length == 0)
        throw new ArgumentException("Table must contain at least one value.");

      if (table.Length == 1)
        return new NumberMap(Width, Height, table[0]);

      if (IsConstant)
      {
        // For a constant map the nearest entry is found directly, and ties keep the earlier entry
        // because the test is strict. Table 0, 0.5, 1 with constant 0.3 gives distances 0.3, 0.2
        // and 0.7, so the result is 0.5.
        double value = table[0];
        double delta = double.MaxValue;
        for (int i = 0; i < table.Length; i++)
        {
          double d = Math.Abs(table[i] - Constant);
          if (d < delta)
          {
            delta = d;
            value = table[i];
          }
        }

        return new NumberMap(Width, Height, value);
      }

      var op = new OperatorPosterise(this, table);
      return op.Perform();
    }

    /// <summary>
    /// Targets the range 0 to 1.
    /// </summary>
    public NumberMap Normalise()
    {
      return Normalise(0, 1);
    }

    public NumberMap Normalise(double min, double max)
    {
      if (IsConstant)
        return new NumberMap(Width, Height, min + ((Constant - min) * (max - min)));

      // Reading Minimum and Maximum computes and caches both extremes, ignoring NaN pixels. A map
      // already spanning exactly min to max, or holding only NaN, is returned unchanged; infinite
      // extremes go to a separate operator, and the rest use OperatorNormalise with the source and
      // target ranges.
      double minSource = Minimum;
      double maxSource = Maximum;

      if (minSource.Equals(min) && maxSource.Equals(max))
        return this;
      if (NanCount == Count)
        return this;

      if (double.IsInfinity(minSource) || double.IsInfinity(maxSource))
      {
        var infOp = new OperatorNormaliseInfinity(this, min, max);
        return infOp.Perform();
      }

      var nrm = new OperatorNormalise(this, minSource, maxSource, min, max);
      return nrm.Perform();
    }

    /// <summary>
    /// A constant map skips sampling: every sample equals the constant, so the result is the
    /// constant scaled by kernel.Total, and a total of 1 returns this map. Array maps are convolved
    /// through a sampler that applies the chosen edge tiling.
    /// </summary>
    public NumberMap Convolve(SamplerTiling horizontal, SamplerTiling vertical, ConvolutionKernel kernel, System.Threading.CancellationToken token = default)
    {
      if (kernel == null)
        throw new ArgumentNullException(nameof(kernel));

      if (IsConstant)
      {
        double fct = kernel.Total;
        if (fct.Equals(1))
          return this;

        return new NumberMap(Width, Height, Constant * fct);
      }

      var sampler = CreateSampler(horizontal, vertical);
      var op = new ParallelConvolutionFilter(this, sampler, kernel);
      return op.Perform(token);
    }

    /// <summary>
    /// Derives red, green and blue channel maps of a normal map from this map's values, scaled by
    /// factor. A constant map has no slope, so each channel is constant at 0.5, 0.5 and 1.
    /// Otherwise NormalMapProcess fills three arrays column by column, and they are wrapped without
    /// copying.
    /// </summary>
    public void ToNormalMap(SamplerTiling horizontal, SamplerTiling vertical, double factor, out NumberMap red, out NumberMap green, out NumberMap blue, System.Threading.CancellationToken token = default)
    {
      if (IsConstant)
      {
        red = new NumberMap(Width, Height, 0.5);
        green = new NumberMap(Width, Height, 0.5);
        blue = new NumberMap(Width, Height, 1.0);
        return;
      }

      var sampler = CreateSampler(horizontal, vertical);

      var op = new NormalMapProcess(Map, factor, sampler);
      op.Perform(0.ArrayTo(Width), token);

      red = new NumberMap(op.RedMap);
      green = new NumberMap(op.GreenMap);
      blue = new NumberMap(op.BlueMap);
    }

    /// <summary>
    /// Per-column worker that reads neighbouring columns and rows through the sampler's ProjectX
    /// and ProjectY, so pixels on the edge get neighbours according to its tiling.
    /// </summary>
    private sealed class NormalMapProcess : ParallelProcess<bool, int>
    {
      private readonly double[][] _map;
      private readonly IMapSampler _sampler;
      private readonly double _factor;

      public NormalMapProcess(double[][] map, double factor, IMapSampler sampler)
      {
        _map = map;
        _factor = factor;
        _sampler = sampler;
        // Output arrays are sized from the source and written one column per call.
        RedMap = ArrayEx.Create(0.0, map.Length, map[0].Length);
        GreenMap = ArrayEx.Create(0.0, map.Length, map[0].Length);
        BlueMap = ArrayEx.Create(0.0, map.Length, map[0].Length);
      }

      public double[][] RedMap { get; }
      public double[][] GreenMap { get; }
      public double[][] BlueMap { get; }

      protected override bool Process(int column, System.Threading.CancellationToken token)
      {
        int height = _map[0].Length;
        double[] cc = _map[column];
        double[] cp = _map[_sampler.ProjectX(column - 1)];
        double[] cn = _map[_sampler.ProjectX(column + 1)];

        for (int y = 0; y < height; y++)
        {
          double ycc = cc[y];
          double ycp = cp[y];
          double ycn = cn[y];
          double pyc = cc[_sampler.ProjectY(y - 1)];
          double nyc = cc[_sampler.ProjectY(y + 1)];

          // rx reduces to factor times (left column minus right column) and ry to factor times
          // (row y-1 minus row y+1). The vector (rx, ry, 1) is normalised and each part mapped
          // from -1..1 to 0..1. With factor 1, left 2, right 0 and equal rows: rx 2, ra 5, scale
          // about 0.447, so red is about 0.947, green 0.5 and blue about 0.724.
          double rx = (_factor * (ycc - ycn - (ycc - ycp)));
          double ry = (_factor * (ycc - pyc - (ycc - nyc)));
          double ra = (rx * rx) + (ry * ry) + 1;

          if (ra.Equals(0))
          {
            RedMap[column][y] = 0.5;
            GreenMap[column][y] = 0.5;
            BlueMap[column][y] = 1.0;
          }
          else
          {
            ra = 1.0 / Math.Sqrt(ra);
            rx *= ra;
            ry *= ra;

            RedMap[column][y] = 0.5 + 0.5 * rx;
            GreenMap[column][y] = 0.5 + 0.5 * ry;
            BlueMap[column][y] = 0.5 + 0.5 * ra;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Applies modifier to each pixel, or once to the constant of a constant map.
    /// </summary>
    public NumberMap Modify(Func<double, double> modifier)
    {
      if (modifier == null)
        throw new ArgumentNullException(nameof(modifier));

      if (IsConstant)
        return new NumberMap(Width, Height, modifier(Constant));

      var op = new OperatorUnaryDelegate(this, modifier);
      return op.Perform();
    }

    /// <summary>
    /// Calls modifier with this map's pixel first and the control map's pixel second; when both
    /// maps are constant it is called once.
    /// </summary>
    public NumberMap Modify(Func<double, double, double> modifier, NumberMap controlMap)
    {
      if (modifier == null)
        throw new ArgumentNullException(nameof(modifier));

      if (IsConstant && controlMap.IsConstant)
        return new NumberMap(Width, Height, modifier(Constant, controlMap.Constant));

      var op = new OperatorBinaryDelegate(this, controlMap, modifier);
      return op.Perform();
    }

    public NumberMap Blend(NumberMap layer, BlendMode blend, double strength)
    {
      return Blend(layer, blend, new NumberMap(Width, Height, strength));
    }

    /// <summary>
    /// Each pixel moves from this map towards the layer blended onto it, by the strength at that
    /// pixel (0 keeps this map, 1 gives the blended value).
    /// </summary>
    public NumberMap Blend(NumberMap layer, BlendMode blend, NumberMap strength)
    {
      // Picks the per-pixel formula; each takes the substrate (this map's value) and the overlay
      // (the layer's value).
      Func<double, double, double> mix = blend switch
      {
        BlendMode.Normal => BlendNormal,
        BlendMode.Addition => BlendAddition,
        BlendMode.Subtraction => BlendSubtraction,
        BlendMode.Multiply => BlendMultiply,
        BlendMode.Screen => BlendScreen,
        BlendMode.Dodge => BlendDodge,
        BlendMode.Burn => BlendBurn,
        BlendMode.Overlay => BlendOverlay,
        BlendMode.Difference => BlendDifference,
        BlendMode.Minimum => BlendMinimum,
        BlendMode.Maximum => BlendMaximum,
        _ => throw new ArgumentOutOfRangeException(nameof(blend))
      };

      // The blend result is mixed back by strength: with this at 0.2, blended at 0.8 and strength
      // 0.5, the pixel becomes 0.2 + 0.6 * 0.5 = 0.5.
      var blended = Modify(mix, layer);
      return this + (blended - this) * strength;
    }

    private static double BlendNormal(double substrate, double overlay)
    {
      return overlay;
    }
    private static double BlendAddition(double substrate, double overlay)
    {
      return substrate + overlay;
    }
    private static double BlendSubtraction(double substrate, double overlay)
    {
      return substrate - overlay;
    }
    private static double BlendMultiply(double substrate, double overlay)
    {
      return substrate * overlay;
    }
    /// <summary>
    /// Screen inverts both inputs, multiplies and inverts back: 0.5 and 0.5 give 1 - 0.25 = 0.75.
    /// </summary>
    private static double BlendScreen(double substrate, double overlay)
    {
      return 1 - ((1 - substrate) * (1 - overlay));
    }
    /// <summary>
    /// Dodge divides by 1 - overlay, so an overlay of 1 gives infinity for a positive substrate.
    /// </summary>
    private static double BlendDodge(double substrate, double overlay)
    {
      return substrate / (1 - overlay);
    }
    /// <summary>
    /// Burn: substrate 0.5 and overlay 0.5 give 1 - 0.5 / 0.5 = 0.
    /// </summary>
    private static double BlendBurn(double substrate, double overlay)
    {
      return 1 - ((1 - substrate) / overlay);
    }
    /// <summary>
    /// Multiplies below 0.5 and screens from 0.5 up, doubling the inputs: 0.25 over 0.5 gives 0.25,
    /// and 0.75 over 0.5 gives 1 - 2 * 0.25 * 0.5 = 0.75.
    /// </summary>
    private static double BlendOverlay(double substrate, double overlay)
    {
      if (substrate < 0.5)
        return 2 * substrate * overlay;
      return 1 - 2 * (1 - substrate) * (1 - overlay);
    }
    private static double BlendDifference(double substrate, double overlay)
    {
      return Math.Abs(substrate - overlay);
    }
    private static double BlendMinimum(double substrate, double overlay)
    {
      return Math.Min(substrate, overlay);
    }
    private static double BlendMaximum(double substrate, double overlay)
    {
      return Math.Max(substrate, overlay);
    }

    /// <summary>
    /// A constant map only swaps Width and Height; arrays go through the Flip extension on the
    /// jagged array.
    /// </summary>
    public NumberMap Flip()
    {
      if (IsConstant)
        return new NumberMap(Height, Width, Constant);

      return new NumberMap(Map.Flip());
    }

    /// <summary>
    /// A constant map looks the same mirrored. Otherwise the column order is reversed without
    /// copying columns: with width 3, new column 0 is old column 2 and column 1 stays in place.
    /// </summary>
    public NumberMap MirrorHorizontal()
    {
      if (IsConstant)
        return this;

      double[][] value = new double[Width][];
      for (int w = Width - 1, i = 0; i <= w; i++)
        value[i] = Map[w - i];

      return new NumberMap(value);
    }

    /// <summary>
    /// Each column is duplicated before being reversed in place, so this map's arrays stay
    /// untouched.
    /// </summary>
    public NumberMap MirrorVertical()
    {
      if (IsConstant)
        return this;

      var value = new double[Width][];
      for (int i = 0; i < Width; i++)
      {
        double[] temp = Map[i].Duplicate();
        System.Array.Reverse(temp);
        value[i] = temp;
      }

      return new NumberMap(value);
    }

    /// <summary>
    /// Shifts the values in this map horizontally (i.e. to the right).
    /// </summary>
    /// <param name="amount">
    /// Value indicating the amount or cells to shift. If this value
    /// is negative, the map is shifted to the left.
    /// </param>
    /// <returns>
    /// A new number map.
    /// </returns>
    public NumberMap ShiftHorizontal(int amount)
    {
      // After wrapping, a constant map or an amount of zero needs no work and this instance is
      // returned.
      amount = Maths.Wrap(amount, 0, Width);

      if (IsConstant || amount == 0)
        return this;

      var value = new double[Width][];
      // Column i receives source column i - amount, wrapped into range, so with amount 1 column 1
      // takes column 0; columns are reused, not copied.
      for (int i = 0; i < Width; i++)
      {
        int ii = Maths.Wrap(i - amount, 0, Width);
        value[i] = Map[ii];
      }

      return new NumberMap(value);
    }

    /// <summary>
    /// Shifts the values in this map vertically (i.e. up).
    /// </summary>
    /// <param name="amount">
    /// Value indicating the amount or cells to shift. If this value
    /// is negative, the map is shifted down.
    /// </param>
    /// <returns>
    /// A new number map.
    /// </returns>
    public NumberMap ShiftVertical(int amount)
    {
      // Wrapped against Height; the per-column shift itself is done by ParallelDownShift.
      amount = Maths.Wrap(amount, 0, Height);

      if (IsConstant || amount == 0)
        return this;

      var process = new ParallelDownShift(amount);
      return new NumberMap(process.Perform(Map));
    }

    public NumberMap DownSample(int blockSize, System.Threading.CancellationToken token = default)
    {
      return DownSample(blockSize, blockSize, token);
    }

    /// <summary>
    /// A constant map checks the block sizes here and shrinks by integer division, never below one
    /// pixel: width 10 with block 3 gives 3, width 2 with block 5 gives 1. Array maps pass the
    /// sizes on to DownSamplingOperator.
    /// </summary>
    public NumberMap DownSample(int blockWidth, int blockHeight, System.Threading.CancellationToken token = default)
    {
      if (IsConstant)
      {
        if (blockWidth <= 0)
          throw new ArgumentException("Width must be strictly positive.");
        if (blockHeight <= 0)
          throw new ArgumentException("Height must be strictly positive.");

        return new NumberMap(Math.Max(1, Width / blockWidth), Math.Max(1, Height / blockHeight), Constant);
      }

      var op = new DownSamplingOperator(this, blockWidth, blockHeight);
      return op.Perform(token);
    }

    /// <summary>
    /// Resamples width first and height second, each pass only when that dimension changes, so an
    /// unchanged size returns this map; the vertical pass works on the horizontally resized map.
    /// </summary>
    public NumberMap Resize(int width, int height, ResizingInterpolation scheme, System.Threading.CancellationToken token = default)
    {
      NumberMap map = this;

      if (width != Width)
      {
        var hor = new HorizontalResampler(map, width, scheme);
        map = hor.Perform(token);
      }

      if (height != Height)
      {
        var ver = new VerticalResampler(map, height, scheme);
        map = ver.Perform(token);
      }

      return map;
    }

    #endregion

    #region filters

    public NumberMap Pixelate(int size)
    {
      return Pixelate(size, size);
    }

    /// <summary>
    /// Block sizes must be positive; a constant map is unchanged by pixelation and returned as is.
    /// </summary>
    public NumberMap Pixelate(int width, int height)
    {
      if (width <= 0)
        throw new ArgumentException("Pixel width may not be negative or zero.");
      if (height <= 0)
        throw new ArgumentException("Pixel height may not be negative or zero.");

      if (IsConstant)
        return this;

      var filter = new FilterPixelate(this, width, height);
      return new NumberMap(filter.Perform(0.ArrayTo(Width)));
    }

    /// <summary>
    /// Seeds are loaded into a spatial tree positioned by Project, and the tree overload does the
    /// work.
    /// </summary>
    public NumberMap Fragment(IEnumerable<PointF> seeds)
    {
      if (IsConstant)
        return this;

      var tree = new SpatialTree<PointF>(Project);
      tree.AddRange(seeds);
      return Fragment(tree);
    }

    /// <summary>
    /// Places a 2D point on the z = 0 plane for the spatial tree.
    /// </summary>
    private static void Project(PointF point, out double x, out double y, out double z)
    {
      x = point.X;
      y = point.Y;
      z = 0.0;
    }

    /// <summary>
    /// Null and empty seed trees are rejected before the constant check, so those rules hold for
    /// constant maps too.
    /// </summary>
    public NumberMap Fragment(SpatialTree<PointF> seeds)
    {
      if (seeds == null)
        throw new ArgumentNullException(nameof(seeds));

      if (seeds.Count == 0)
        throw new ArgumentException("The fragment seed collection needs to contain at least one seed.");

      if (IsConstant)
        return this;

      var filter = new FilterFragment(this, seeds);
      return filter.Perform();
    }

    /// <summary>
    /// A constant map has no edges, so the result is zero everywhere.
    /// </summary>
    public NumberMap Sobel(SamplerTiling horizontal, SamplerTiling vertical, SobelOperator @operator, System.Threading.CancellationToken token = default)
    {
      if (IsConstant)
        return new NumberMap(Width, Height, 0.0);

      var samp = CreateSampler(horizontal, vertical);
      var proc = new ParallelSobelOperator(@operator, samp, Map);
      return new NumberMap(proc.Perform(0.ArrayTo(Width), token));
    }

    /// <summary>
    /// The integer radius becomes a constant radius map of matching size for the map-based
    /// overload.
    /// </summary>
    public NumberMap Median(SamplerTiling horizontal, SamplerTiling vertical, ShapeMaskGeometry geometry, int radius, System.Threading.CancellationToken token = default)
    {
      if (IsConstant)
        return this;

      return Median(horizontal, vertical, geometry, new NumberMap(Width, Height, radius), token);
    }

    /// <summary>
    /// The radius map's size is checked first, so a mismatch throws even for a constant source,
    /// which is otherwise returned unchanged.
    /// </summary>
    public NumberMap Median(SamplerTiling horizontal, SamplerTiling vertical, ShapeMaskGeometry geometry, NumberMap radius, System.Threading.CancellationToken token = default)
    {
      if (radius.Width != Width || radius.Height != Height)
        throw new ArgumentException("Radius map must have the same dimensions as the substrate.");

      if (IsConstant)
        return this;

      var samp = CreateSampler(horizontal, vertical);
      var proc = new ParallelMedian(this, radius, samp, geometry);
      return proc.Perform(token);
    }

    public NumberMap BlurHorizontal(SamplerTiling horizontal, BlurProfileType profile, double radius, System.Threading.CancellationToken token = default)
    {
      return BlurHorizontal(horizontal, profile, new NumberMap(Width, Height, radius), token);
    }

    /// <summary>
    /// Only the horizontal tiling is chosen here; the sampler clips vertically.
    /// </summary>
    public NumberMap BlurHorizontal(SamplerTiling horizontal, BlurProfileType profile, NumberMap radius, System.Threading.CancellationToken token = default)
    {
      if (IsConstant)
        return this;

      var samp = new MapSampler(this, horizontal, SamplerTiling.Clip);
      var proc = new ParallelBlurHorizontal(this, radius, samp, profile);
      return proc.Perform(token);
    }

    public NumberMap BlurVertical(SamplerTiling vertical, BlurProfileType profile, double radius, System.Threading.CancellationToken token = default)
    {
      return BlurVertical(vertical, profile, new NumberMap(Width, Height, radius), token);
    }

    public NumberMap BlurVertical(SamplerTiling vertical, BlurProfileType profile, NumberMap radius, System.Threading.CancellationToken token = default)
    {
      if (IsConstant)
        return this;

      var samp = new MapSampler(this, SamplerTiling.Clip, vertical);
      var proc = new ParallelBlurVertical(this, radius, samp, profile);
      return proc.Perform(token);
    }

    public NumberMap Blur(SamplerTiling horizontal, SamplerTiling vertical, BlurProfileType profile, double radius, System.Threading.CancellationToken token = default)
    {
      return Blur(horizontal, vertical, profile, new NumberMap(Width, Height, radius), token);
    }

    /// <summary>
    /// Separable blur: a vertical pass runs first and its result feeds a horizontal pass with the
    /// same radius map and profile.
    /// </summary>
    public NumberMap Blur(SamplerTiling horizontal, SamplerTiling vertical, BlurProfileType profile, NumberMap radius, System.Threading.CancellationToken token = default)
    {
      if (IsConstant)
        return this;

      var samp = new MapSampler(this, horizontal, vertical);
      var perp = new ParallelBlurVertical(this, radius, samp, profile);
      var proc = new ParallelBlurHorizontal(perp.Perform(token), radius, samp, profile);
      return proc.Perform(token);
    }

    /// <summary>
    /// Per-column worker that calls the shader with pixel coordinates and with u and v running from
    /// 0 at the first pixel to 1 at the last. Width 5 gives a factor of 0.25, so x 4 has u 1; a
    /// single column uses factor 1 and u 0.
    /// </summary>
    private class ParallelShader : ParallelProcess<bool, int>
    {
      private readonly NumberMapShader _shader;
      private readonly double[][] _map;
      private readonly int _height;
      private readonly double _factorX;
      private readonly double _factorY;

      public ParallelShader(double[][] map, NumberMapShader shader)
      {
        _map = map;
        _shader = shader;
        _height = map[0].Length;
        _factorX = 1.0f / Math.Max(1, map.Length - 1);
        _factorY = 1.0f / Math.Max(1, map[0].Length - 1);
      }

      /// <summary>
      /// u depends only on the column, so it is computed once per call.
      /// </summary>
      protected override bool Process(int x, System.Threading.CancellationToken token)
      {
        double u = x * _factorX;
        for (int y = 0; y < _height; y++)
        {
          double v = y * _factorY;
          _map[x][y] = _shader(x, y, u, v);
        }

        return true;
      }
    }

    #endregion
  }
}
