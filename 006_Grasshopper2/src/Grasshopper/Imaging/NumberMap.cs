using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Geometry.SpatialTree;
using Grasshopper.Imaging.Shaders;
using Grasshopper.Parallel;

namespace Grasshopper.Imaging
{
  /// <summary>
  /// Represents a map of real values.
  /// </summary>
  public sealed partial class NumberMap
  {
    #region Properties

    /// <summary>
    /// Column-major storage: Map[x][y], so each inner array is one column of Height values. Null
    /// when the map is constant; every member that reads it must check IsConstant first.
    /// </summary>
    internal readonly double[][] Map;

    /// <summary>
    /// Lazily computed statistics. A negative count or a NaN extreme means "not yet computed"; the
    /// caches are never reset, so the backing array must not change after construction.
    /// </summary>
    private long _nanCount = -1;
    private long _negCount = -1;
    private long _posCount = -1;
    private double _min = Double.NaN, _max = Double.NaN;

    #endregion

    #region (de)constructors

    /// <summary>
    /// Initialises a new constant value map.
    /// </summary>
    /// <param name="width">Width of the map.</param>
    /// <param name="height">Height of the map.</param>
    /// <param name="constant">Constant value of the map.</param>
    public NumberMap(int width, int height, double constant)
    {
      // Width and Height are fixed here and Map stays null; all values come from Constant.
      if (width <= 0) throw new ArgumentException("Width may not be zero or negative.");
      if (height <= 0) throw new ArgumentException("Height may not be zero or negative.");

      Width = width;
      Height = height;
      Constant = constant;

      IsConstant = true;
    }

    /// <summary>
    /// Initialises a new non-constant value map given a value array.
    /// </summary>
    /// <param name="map">Map values, first dimension represents X axis.</param>
    /// <param name="copy">True if internal array should be a duplicate of the array input.</param>
    public NumberMap(double[][] map, bool copy)
    {
      if (map == null) throw new ArgumentNullException(nameof(map));
      // Without copy the instance keeps the caller's array, and later writes by the caller would
      // make the cached statistics stale.
      if (copy) map = map.Duplicate();

      Width = map.Length;
      // Height is read from map[0] before this check only because Width was verified first;
      // reordering would throw IndexOutOfRange on an empty array.
      if (Width == 0) throw new ArgumentException("Map width has to be larger than zero.");
      Height = map[0].Length;
      if (Height == 0) throw new ArgumentException("Map height has to be larger than zero.");

      // Every column must match column 0, since indexers and processes assume a rectangular map.
      for (var x = 1; x < map.Length; x++)
        if (map[x].Length != Height)
          throw new ArgumentException("Map height needs to be identical for all columns.");

      // Map may be passed in holding identical values, but such maps still report IsConstant false
      // and take the per-cell paths.
      IsConstant = false;

      Map = map;
    }

    /// <summary>
    /// Initialises a new non-constant value map given a value array, without checking anything.
    /// </summary>
    /// <param name="map">Map values, first dimension represents X axis.</param>
    internal NumberMap(double[][] map)
    {
      // Internal fast path: no null, empty or ragged checks, and the array is adopted without a
      // copy. Callers must pass a rectangular, non-empty array that nothing else writes
      // afterwards.
      Map = map;
      Width = map.Length;
      Height = map[0].Length;
    }

    #endregion

    #region static Create

    /// <summary>
    /// Create a new NumberMap given a custom delegate function.
    /// </summary>
    /// <param name="width">Width of the map.</param>
    /// <param name="height">Height of the map.</param>
    /// <param name="shader">Shader to execute.</param>
    public static NumberMap CreateFromDelegate(int width, int height, NumberMapShader shader)
    {
      if (width <= 0) throw new ArgumentException("Width may not be zero or negative.");
      if (height <= 0) throw new ArgumentException("Height may not be zero or negative.");
      if (shader == null) throw new ArgumentNullException(nameof(shader));

      // The buffer is filled column by column in parallel; each task writes only its own column,
      // so no locking is needed.
      var map = ArrayEx.Create(0.0, width, height);
      var process = new ParallelShader(map, shader);
      process.Perform(0.ArrayTo(width));

      return new NumberMap(map);
    }

    /// <summary>
    /// Create a new NumberMap that takes values from a collection of shapes.
    /// </summary>
    /// <param name="width">Width of the map.</param>
    /// <param name="height">Height of the map.</param>
    /// <param name="backgroundElevation">Elevation of the background in case a shape doesn't evaluate at some location.</param>
    /// <param name="shapes">Shape shaders.</param>
    public static NumberMap CreateFromShapes(int width, int height, double backgroundElevation, IEnumerable<IShaderGeometry> shapes)
    {
      // With no shapes the result is a constant background, which avoids allocating a full array.
      var allShapes = shapes.ToArray();
      if (allShapes.Length == 0)
        return new NumberMap(width, height, backgroundElevation);

      var shaders = new GeometryShader(backgroundElevation, allShapes);
      return CreateFromDelegate(width, height, shaders.Evaluate);
    }

    #endregion

    #region (static) Equality

    /// <summary>
    /// Checks only width and height against each given map; an empty params array passes.
    /// </summary>
    internal void ThrowOnSizeDiscrepancy(params NumberMap[] maps)
    {
      for (var i = 0; i < maps.Length; i++)
        if (Width != maps[i].Width || Height != maps[i].Height)
          throw new ArgumentException("Maps must be of the same size.");
    }

    #endregion

    #region (static) Transform

    /// <summary>
    /// Create a new map whose values represents the X-based distance to a given reference X-coordinate.
    /// </summary>
    /// <param name="width">Width of the map.</param>
    /// <param name="height">Height of the map.</param>
    /// <param name="dx">Signed distance from X-coordinate.</param>
    public static NumberMap CreateMoveX(int width, int height, double dx) => new NumberMap(width, height, -dx);

    /// <summary>
    /// Create a new map whose values represents the Y-based distance to a given reference Y-coordinate.
    /// </summary>
    /// <param name="width">Width of the map.</param>
    /// <param name="height">Height of the map.</param>
    /// <param name="dy">Signed distance from Y-coordinate.</param>
    public static NumberMap CreateMoveY(int width, int height, double dy) => new NumberMap(width, height, -dy);

    /// <summary>
    /// Create a new non-constant map for scaling operations along the X axis.
    /// </summary>
    /// <param name="width">Width of the map.</param>
    /// <param name="height">Height of the map.</param>
    /// <param name="origin">Origin of the scale.</param>
    /// <param name="factor">Scaling factor.</param>
    /// <returns></returns>
    public static NumberMap CreateScaleX(int width, int height, double origin, double factor)
    {
      var shader = new ScaleShaderX(origin, factor);
      return CreateFromDelegate(width, height, shader.Apply);
    }

    /// <summary>
    /// Create a new non-constant map for scaling operations along the Y axis.
    /// </summary>
    /// <param name="width">Width of the map.</param>
    /// <param name="height">Height of the map.</param>
    /// <param name="origin">Origin of the scale.</param>
    /// <param name="factor">Scaling factor.</param>
    /// <returns></returns>
    public static NumberMap CreateScaleY(int width, int height, double origin, double factor)
    {
      var shader = new ScaleShaderY(origin, factor);
      return CreateFromDelegate(width, height, shader.Apply);
    }

    /// <summary>
    /// Rotate the map in XY space around a pivot point composed from X-coordinates;.
    /// </summary>
    /// <param name="width">Map width.</param>
    /// <param name="height">Map height.</param>
    /// <param name="originX">Pivot X-coordinate.</param>
    /// <param name="originY">Pivot Y-coordinate.</param>
    /// <param name="angle">Angle of rotation.</param>
    public static NumberMap CreateRotateX(int width, int height, double originX, double originY, double angle)
    {
      var shader = new RotateShaderX(originX, originY, angle);
      return CreateFromDelegate(width, height, shader.Apply);
    }

    /// <summary>
    /// Rotate the map in XY space around a pivot point composed from Y-coordinates.
    /// </summary>
    /// <param name="width">Map width.</param>
    /// <param name="height">Map height.</param>
    /// <param name="originX">Pivot X-coordinate.</param>
    /// <param name="originY">Pivot Y-coordinate.</param>
    /// <param name="angle">Angle of rotation.</param>
    public static NumberMap CreateRotateY(int width, int height, double originX, double originY, double angle)
    {
      var shader = new RotateShaderY(originX, originY, angle);
      return CreateFromDelegate(width, height, shader.Apply);
    }

    #endregion

    #region Operators

    #region Addition

    /// <summary>
    /// No-op.
    /// </summary>
    /// <param name="map"></param>
    public static NumberMap operator +(NumberMap map) => map;

    /// <summary>
    /// Add a scalar value to each value in the map.
    /// </summary>
    /// <param name="value">Scalar value.</param>
    /// <param name="map">Input map.</param>
    public static NumberMap operator +(double value, NumberMap map) => map + value;

    /// <summary>
    /// Add a scalar value to each value in the map.
    /// </summary>
    /// <param name="map">Input map.</param>
    /// <param name="value">Scalar value.</param>
    public static NumberMap operator +(NumberMap map, double value)
    {
      // Adding zero returns the same instance rather than a copy; callers must not assume a fresh
      // object.
      if (value.Equals(0.0)) return map;
      return map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant + value) : new OperatorAdditionNum(map, value).Perform();
    }

    /// <summary>
    /// Add the values of two maps together. 
    /// </summary>
    /// <param name="a">First map.</param>
    /// <param name="b">Second map.</param>
    public static NumberMap operator +(NumberMap a, NumberMap b)
    {
      if (a.Width != b.Width) throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height) throw new ArgumentException("a and b must have the same height.");

      // Constant-with-constant stays constant. A zero constant returns the other operand itself,
      // and a non-zero constant reuses the scalar path.
      if (a.IsConstant && b.IsConstant) return new NumberMap(a.Width, a.Height, a.Constant + b.Constant);
      if (b.IsConstant && b.Constant.Equals(0.0)) return a;
      if (a.IsConstant)
      {
        if (a.Constant.Equals(0.0)) return b;
        return b + a.Constant;
      }

      return new OperatorAdditionMap(a, b).Perform();
    }

    /// <summary>
    /// Convolute a map using a kernel.
    /// </summary>
    /// <param name="map">Input map.</param>
    /// <param name="kernel">Kernel filter operator.</param>
    public static NumberMap operator +(NumberMap map, ConvolutionKernel kernel) => map.Convolve(SamplerTiling.Clip, SamplerTiling.Clip, kernel);

    #endregion

    #region Subtraction

    /// <summary>
    /// Negate the map.
    /// </summary>
    /// <param name="map">Input map.</param>
    public static NumberMap operator -(NumberMap map)
    {
      return map.IsConstant ? new NumberMap(map.Width, map.Height, -map.Constant) : new OperatorNegate(map).Perform();
    }

    /// <summary>
    /// Subtract a scalar value from each value in the map.
    /// </summary>
    /// <param name="map">Input map.</param>
    /// <param name="value">Scalar value.</param>
    public static NumberMap operator -(NumberMap map, double value) => map + (-value);

    /// <summary>
    /// Subtract values in the map from a scalar value.
    /// </summary>
    /// <param name="value">Scalar value.</param>
    /// <param name="map">Input map.</param>
    public static NumberMap operator -(double value, NumberMap map)
    {
      // Needed separately from unary minus and addition, because value - map is not map - value.
      return map.IsConstant ? new NumberMap(map.Width, map.Height, value - map.Constant) : new OperatorSubtractionFromNum(map, value).Perform();
    }

    /// <summary>
    /// Subtract the values of the second map from the first map. 
    /// </summary>
    /// <param name="a">First map.</param>
    /// <param name="b">Second map.</param>
    public static NumberMap operator -(NumberMap a, NumberMap b)
    {
      if (a.Width != b.Width) throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height) throw new ArgumentException("a and b must have the same height.");

      if (a.IsConstant && b.IsConstant) return new NumberMap(a.Width, a.Height, a.Constant - b.Constant);
      // Routed through scalar-minus-map so a constant left side never has to be expanded into an
      // array.
      if (a.IsConstant) return a.Constant - b;
      if (b.IsConstant && b.Constant.Equals(0.0)) return a;

      return new OperatorSubtractionMap(a, b).Perform();
    }

    #endregion

    #region Multiplication

    /// <summary>
    /// Multiply a scalar with all values in a map.
    /// </summary>
    /// <param name="factor">Scalar.</param>
    /// <param name="map">Input map.</param>
    public static NumberMap operator *(double factor, NumberMap map) => map * factor;

    /// <summary>
    /// Multiply a scalar with all values in a map.
    /// </summary>
    /// <param name="map">Input map.</param>
    /// <param name="factor">Scalar multiplication factor.</param>
    public static NumberMap operator *(NumberMap map, double factor)
    {
      // A zero factor returns constant zero without looking at the cells. NaN or Infinity cells
      // would give NaN under real multiplication, but here they become 0.
      if (factor.Equals(0.0)) return new NumberMap(map.Width, map.Height, 0.0);
      if (factor.Equals(1.0)) return map;

      return map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant * factor) : new OperatorMultiplicationNum(map, factor).Perform();
    }

    /// <summary>
    /// Multiply two maps, value-wise together.
    /// </summary>
    /// <param name="a">First map.</param>
    /// <param name="b">Second map.</param>
    public static NumberMap operator *(NumberMap a, NumberMap b)
    {
      if (a.Width != b.Width) throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height) throw new ArgumentException("a and b must have the same height.");

      if (a.IsConstant && b.IsConstant) return new NumberMap(a.Width, a.Height, a.Constant * b.Constant);
      if (a.IsConstant)
      {
        if (a.Constant.Equals(0.0)) return new NumberMap(a.Width, a.Height, 0.0);
        if (a.Constant.Equals(1.0)) return b;
        return b * a.Constant;
      }
      if (b.IsConstant)
      {
        // If the factor is neither 0 nor 1, a constant b falls through to the per-cell map
        // operator rather than the scalar path.
        if (b.Constant.Equals(0.0)) return new NumberMap(a.Width, a.Height, 0.0);
        if (b.Constant.Equals(1.0)) return a;
      }

      return new OperatorMultiplicationMap(a, b).Perform();
    }


    /// <summary>
    /// Divide all values in a map by a scalar.
    /// </summary>
    /// <param name="map">Input map.</param>
    /// <param name="value">Scalar value.</param>
    public static NumberMap operator /(NumberMap map, double value)
    {
      if (value.Equals(1.0)) return map;
      // Division by zero gives +Infinity everywhere regardless of sign or NaN in the map, unlike
      // IEEE per-cell division.
      if (value.Equals(0.0)) return new NumberMap(map.Width, map.Height, double.PositiveInfinity);
      // Done as multiplication by the reciprocal, so results can differ from true division in the
      // last bit. For example, value = 4 multiplies by 0.25.
      return map * (1.0 / value);
    }

    /// <summary>
    /// Divide a scalar by all values in a map.
    /// </summary>
    /// <param name="value">Scalar value.</param>
    /// <param name="map">Input map.</param>
    public static NumberMap operator /(double value, NumberMap map)
    {
      return map.IsConstant ? new NumberMap(map.Width, map.Height, value / map.Constant) : new OperatorDivisionNum(map, value).Perform();
    }

    /// <summary>
    /// Divide two maps value-wise.
    /// </summary>
    /// <param name="a">First map (nominator).</param>
    /// <param name="b">Second map (divisor).</param>
    public static NumberMap operator /(NumberMap a, NumberMap b)
    {
      if (a.Width != b.Width) throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height) throw new ArgumentException("a and b must have the same height.");

      if (a.IsConstant && b.IsConstant) return new NumberMap(a.Width, a.Height, a.Constant / b.Constant);
      // Only a constant divisor of 1 is short-cut; a constant numerator still runs the per-cell
      // operator.
      if (b.IsConstant && b.Constant.Equals(1.0)) return a;

      return new OperatorDivisionMap(a, b).Perform();
    }

    #endregion

    #endregion

    #region Basic Properties

    /// <summary>
    /// True if the map is constant, i.e. it only has one value.
    /// </summary>
    public bool IsConstant { get; }

    /// <summary>
    /// Constant value of the map. Only valid if IsConstant is true.
    /// </summary>
    public double Constant { get; }

    #endregion

    #region Access

    /// <summary>
    /// Retrieve a value from the map.
    /// </summary>
    /// <param name="x">X-coordinate in map space[0, Width).</param>
    /// <param name="y">Y-coordinate in map space [0, Height).</param>
    public double this[int x, int y] => IsConstant ? Constant : Map[x][y];

    #endregion

    #region Statistics

    /// <summary>
    /// NaN serves as the "unknown" marker for _min and _max. A map whose non-NaN cells cannot be
    /// found (all NaN) therefore recomputes on every access.
    /// </summary>
    private bool IsMinimumKnown => !double.IsNaN(_min);

    private bool IsMaximumKnown => !double.IsNaN(_max);

    private bool IsNaNCountKnown => _nanCount >= 0;

    /// <summary>
    /// Width of the map.
    /// </summary>
    public int Width { get; }

    /// <summary>
    /// Height of the map.
    /// </summary>
    public int Height { get; }

    /// <summary>
    /// Number of cells in the map.
    /// </summary>
    public long Count => (long)Width * (long)Height;

    /// <summary>
    /// Number of cells in the map that hold NaN values.
    /// </summary>
    public long NanCount
    {
      get
      {
        if (!IsNaNCountKnown) DetermineNaNs();
        return _nanCount;
      }
    }

    /// <summary>
    /// Number of cells in the map that hold Infinity values, positive and negative.
    /// </summary>
    public long InfinityCount
    {
      get
      {
        if (!IsNaNCountKnown) DetermineNaNs();
        return _negCount + _posCount;
      }
    }

    /// <summary>
    /// Number of cells in the map that hold NegativeInfinity values.
    /// </summary>
    public long NegativeInfinityCount
    {
      get
      {
        if (!IsNaNCountKnown) DetermineNaNs();
        return _negCount;
      }
    }

    /// <summary>
    /// Number of cells in the map that hold PositiveInfinity values.
    /// </summary>
    public long PositiveInfinityCount
    {
      get
      {
        if (!IsNaNCountKnown) DetermineNaNs();
        return _posCount;
      }
    }

    /// <summary>
    /// For constant maps the counts are stored as 0 or 1 (a flag), not multiplied by Count.
    /// NanCount then disagrees with Count for a constant NaN map whose size is larger than 1.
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
        }
        else if (double.IsNegativeInfinity(Constant))
        {
          _negCount = 1;
          _posCount = 0;
          _nanCount = 0;
        }
        else if (double.IsPositiveInfinity(Constant))
        {
          _negCount = 0;
          _posCount = 1;
          _nanCount = 0;
        }
        else
        {
          _negCount = 0;
          _posCount = 0;
          _nanCount = 0;
        }

        return;
      }

      // These tallies are int while the fields are long, so maps with more than int.MaxValue
      // special cells would overflow here.
      var nan = 0;
      var neg = 0;
      var pos = 0;

      for (var i = 0; i < Width; i++)
        for (var j = 0; j < Height; j++)
          if (double.IsNaN(Map[i][j])) nan++;
          else if (double.IsInfinity(Map[i][j]))
            if (double.IsPositiveInfinity(Map[i][j])) pos++;
            else neg++;

      _negCount = neg;
      _posCount = pos;
      _nanCount = nan;
    }

    /// <summary>
    /// Retrieve the minimum value of this map.
    /// </summary>
    public double Minimum
    {
      get
      {
        if (!IsMinimumKnown) DetermineMinMax();
        return _min;
      }
    }

    /// <summary>
    /// Retrieve the maximum value of this map.
    /// 
    /// </summary>
    public double Maximum
    {
      get
      {
        if (!IsMaximumKnown) DetermineMinMax();
        return _max;
      }
    }

    private void DetermineMinMax()
    {
      if (IsConstant)
      {
        _min = Constant;
        _max = Constant;
        return;
      }

      // An all-NaN map keeps NaN extremes, which also leaves them in the "unknown" state.
      if (NanCount == Count)
      {
        _min = double.NaN;
        _max = double.NaN;
        return;
      }

      // Seeds are the opposite infinities, so infinite cells are reported as the minimum or
      // maximum; NaN cells are skipped.
      var min = double.PositiveInfinity;
      var max = double.NegativeInfinity;

      for (var x = 0; x < Width; x++)
        for (var y = 0; y < Height; y++)
        {
          if (double.IsNaN(Map[x][y])) continue;
          min = Math.Min(min, Map[x][y]);
          max = Math.Max(max, Map[x][y]);
        }

      _min = min;
      _max = max;
    }

    #endregion

    #region Output

    /// <summary>
    /// Convert the map to a ColourMap.
    /// </summary>
    /// <param name="gradient">Gradient for mapping. Value 0.0 maps to the first gradient color stop and 1.0 maps to the last gradient color stop.</param>
    /// <returns>A new ColourMap.</returns>
    public ColourMap ToColourMap(Types.Colour.Gradient gradient)
    {
      if (gradient == null) throw new ArgumentNullException(nameof(gradient));

      // A constant map samples the gradient only once.
      if (IsConstant)
        return new ColourMap(Width, Height, gradient.ColourAt(Constant));

      // One channel array per colour component. These arrays are filled in parallel by column and
      // then adopted without copying.
      var red = ArrayEx.Create(0.0, Width, Height);
      var gre = ArrayEx.Create(0.0, Width, Height);
      var blu = ArrayEx.Create(0.0, Width, Height);
      var alf = ArrayEx.Create(0.0, Width, Height);
      var process = new ParallelGradientMapper(Map, red, gre, blu, alf, gradient);
      process.Perform(0.ArrayTo(Width));

      return new ColourMap(new NumberMap(red), new NumberMap(gre), new NumberMap(blu), new NumberMap(alf));
    }

    /// <summary>
    /// Blit the map to a bitmap.
    /// </summary>
    /// <param name="gradient">Colour mapping gradient.</param>
    public Bitmap ToBitmap(Types.Colour.Gradient gradient) => ToBitmap(gradient, global::Eto.Drawing.PixelFormat.Format32bppRgba);

    /// <summary>
    /// Blit the map to a bitmap.
    /// </summary>
    /// <param name="gradient">Colour mapping gradient.</param>
    /// <param name="format">Pixel format of the bitmap.</param>
    public Bitmap ToBitmap(Types.Colour.Gradient gradient, PixelFormat format)
    {
      if (gradient == null) throw new ArgumentNullException(nameof(gradient));

      // Create bitmap.
      var bmp = new Bitmap(Width, Height, format);

      // Build constant image for constant numbermaps.
      if (IsConstant)
      {
        // A constant map fills the whole bitmap with one clear call instead of setting pixels one
        // at a time.
        var gfx = new Graphics(bmp);
        gfx.Clear(gradient.ColourAt(Constant));
        gfx.Dispose();
        return bmp;
      }

      // Build colour map.
      using (var data = bmp.Lock())
      {
        // Each parallel task writes a separate column of the locked bitmap data. The lock is
        // released by the using block before the bitmap is returned.
        var p = new ParallelBlitter(data, Map, gradient);
        p.Perform(0.ArrayTo(Width));
      }

      return bmp;
    }

    private sealed class ParallelBlitter : ParallelProcess<bool, int>
    {
      private readonly double[][] _map;
      private readonly BitmapData _data;
      private readonly Types.Colour.Gradient _gradient;

      public ParallelBlitter(BitmapData data, double[][] map, Types.Colour.Gradient gradient)
      {
        _map = map;
        _data = data;
        _gradient = gradient;
      }

      protected override bool Process(int column, System.Threading.CancellationToken token)
      {
        for (var y = 0; y < _map[column].Length; y++)
        {
          _data.SetPixel(column, y, _gradient.ColourAt(_map[column][y]));
        }

        return true;
      }
    }

    private sealed class ParallelGradientMapper : ParallelProcess<bool, int>
    {
      private readonly double[][] _map;
      private readonly double[][] _r;
      private readonly double[][] _g;
      private readonly double[][] _b;
      private readonly double[][] _a;
      private readonly Types.Colour.Gradient _gradient;

      public ParallelGradientMapper(double[][] map, double[][] red, double[][] green, double[][] blue, double[][] alpha, Types.Colour.Gradient gradient)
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
        for (var j = 0; j < _map[column].Length; j++)
        {
          var c = _gradient.ColourAt(_map[column][j]);
          _r[column][j] = c.R;
          _g[column][j] = c.G;
          _b[column][j] = c.B;
          _a[column][j] = c.A;
        }

        return true;
      }
    }

    /// <summary>
    /// Check whether this map has a known constant fill value, i.e. it has the same number at all locations.
    /// </summary>
    /// <param name="value">Evaluated constant, if the map is constant.</param>
    public bool AllEqualTo(out double value)
    {
      if (IsConstant)
      {
        value = Constant;
        return true;
      }

      // Non-constant maps use cell (0,0) as the candidate value and compare every cell against it.
      // Equals treats NaN as equal to NaN, so an all-NaN map returns true.
      value = Map[0][0];
      return AllEqualTo(value);
    }

    /// <summary>
    /// Check whether this is constant and equal to a given value, without causing a traversal of all the cells if the Constant state is unknown.
    /// </summary>
    /// <param name="value">Test value.</param>
    public bool AllEqualTo(double value) => IsConstant ? Constant.Equals(value) : Enumerable.Range(0, Width).All(i => Enumerable.Range(0, Height).All(j => Map[i][j].Equals(value)));

    #endregion

    #region Sub Maps

    /// <summary>
    /// Create a rectangular sub-NumberMap.
    /// </summary>
    /// <param name="x0">Starting X-coordinate, inclusive [0, X1).</param>
    /// <param name="x1">End X-coordinate, exclusive [X0, Width].</param>
    /// <param name="y0">Starting Y-coordinate, inclusive [0, Y1).</param>
    /// <param name="y1">End Y-coordinate, exclusive [Y0, Height].</param>
    public NumberMap SubMap(int x0, int x1, int y0, int y1)
    {
      if (x0 < 0) throw new ArgumentException("'x0' may not be negative.");
      if (y0 < 0) throw new ArgumentException("'y0' may not be negative.");
      if (x1 > Width) throw new ArgumentException("'x1' may not exceed the width of the map.");
      if (y1 > Height) throw new ArgumentException("'y1' may not exceed the height of the map.");
      if (x0 >= x1) throw new ArgumentException("'x0' must be smaller than 'x1'.");
      if (y0 >= y1) throw new ArgumentException("'y0' must be smaller than 'y1'.");

      // The bound checks run before this line, so a constant map still rejects an invalid
      // rectangle.
      if (IsConstant) return new NumberMap(x1 - x0, y1 - y0, Constant);

      // Prepare data.
      var width = x1 - x0;
      var height = y1 - y0;
      var map = new double[width][];
      for (var i = 0; i < width; i++)
      {
        // When the full height is kept, the source column arrays are shared rather than copied, so
        // the sub-map aliases this map's storage.
        if (height == Height) map[i] = Map[x0 + i];
        else
        {
          map[i] = new double[height];
          Array.Copy(Map[x0 + i], y0, map[i], 0, height);
        }
      }

      return new NumberMap(map);
    }

    #endregion

    #region Sampling

    /// <summary>
    /// Create a sampler for this map.
    /// </summary>
    /// <param name="horizontal">Tiling behaviour in the horizontal dimension.</param>
    /// <param name="vertical">Tiling behaviour in the vertical dimension.</param>
    public IMapSampler CreateSampler(SamplerTiling horizontal, SamplerTiling vertical)
    {
      if (IsConstant) return new ConstantSampler(this, horizontal, vertical);

      return new MapSampler(this, horizontal, vertical);
    }

    #endregion

    #region Filters

    /// <summary>
    /// Calculate a map whose values represent the absolute value of the original map.
    /// </summary>
    public NumberMap Abs()
    {
      if (IsConstant)
        return Constant < 0.0 ? new NumberMap(Width, Height, Math.Abs(Constant)) : this;

      return new OperatorAbsolute(this).Perform();
    }

    /// <summary>
    /// Clip the higher values in this map to a given maximum.
    /// </summary>
    /// <param name="value">Maximum value.</param>
    public NumberMap Min(double value)
    {
      // These short-cuts only use statistics that are already cached, so clipping never forces a
      // full min/max scan.
      if (IsMaximumKnown && Maximum <= value) return this;
      // If every value is at or above the cap, the result is the cap itself everywhere. For
      // example, a Minimum of 5 clipped with Min(3) gives constant 3.
      if (IsMinimumKnown && Minimum >= value) return new NumberMap(Width, Height, value);

      if (IsConstant)
        return new NumberMap(Width, Height, Math.Min(Constant, value));

      return new OperatorClipNum(this, (double.NegativeInfinity, value)).Perform();
    }

    /// <summary>
    /// Takes a second map and uses it to clip values from this one.
    /// </summary>
    /// <param name="other">Clipping map.</param>
    public NumberMap Min(NumberMap other)
    {
      if (other.Width != Width) throw new ArgumentException("Both maps must have the same width.");
      if (other.Height != Height) throw new ArgumentException("Both maps must have the same height.");

      if (IsConstant && other.IsConstant) return new NumberMap(Width, Height, Math.Min(Constant, other.Constant));
      // Returns this only when every value is known to be no larger than the other map's minimum;
      // otherwise the operator runs cell by cell.
      if (IsMaximumKnown && other.IsMinimumKnown && Maximum <= other.Minimum) return this;

      return new OperatorMinimumMap(this, other).Perform();
    }

    /// <summary>
    /// Clip the lower values in this map to a given minimum.
    /// </summary>
    /// <param name="value">Minimum value.</param>
    public NumberMap Max(double value)
    {
      if (IsMinimumKnown && Minimum >= value) return this;
      if (IsMaximumKnown && Maximum <= value) return new NumberMap(Width, Height, value);

      if (IsConstant)
        return new NumberMap(Width, Height, Math.Max(Constant, value));

      return new OperatorClipNum(this, (value, double.PositiveInfinity)).Perform();
    }

    /// <summary>
    /// Takes a second map and uses it to clip values from this one.
    /// </summary>
    /// <param name="other">Clipping map.</param>
    public NumberMap Max(NumberMap other)
    {
      if (other.Width != Width) throw new ArgumentException("Both maps must have the same width.");
      if (other.Height != Height) throw new ArgumentException("Both maps must have the same height.");

      if (IsConstant && other.IsConstant) return new NumberMap(Width, Height, Math.Max(Constant, other.Constant));
      if (IsMinimumKnown && other.IsMaximumKnown && Minimum >= other.Maximum) return this;

      return new OperatorMaximumMap(this, other).Perform();
    }

    /// <summary>
    /// Clip all values in this map to a range delimited by minimum and maximum.
    /// 
    /// If a value evaluates to either end of the range, it may be assigned any of the two values.
    /// </summary>
    /// <param name="min">Map minimum value.</param>
    /// <param name="max">Map maximum value.</param>
    public NumberMap Clip(double min, double max)
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Constant.Clip(min, max));

      return new OperatorClipNum(this, (min, max)).Perform();
    }

    /// <summary>
    /// Clip all values in this map to a range whose boundaries are defined by two NumberMaps.
    /// 
    /// If a value evaluates to either end of the range, it may be assigned any of the two values.
    /// </summary>
    /// <param name="min">Minimum value map.</param>
    /// <param name="max">Maximum value map.</param>
    public NumberMap Clip(NumberMap min, NumberMap max)
    {
      if (min.Width != Width) throw new ArgumentException("All maps must have the same width.");
      if (min.Height != Height) throw new ArgumentException("All maps must have the same height.");
      if (max.Width != Width) throw new ArgumentException("All maps must have the same width.");
      if (max.Height != Height) throw new ArgumentException("All maps must have the same height.");

      if (IsConstant && min.IsConstant && max.IsConstant)
        return new NumberMap(Width, Height, Constant.Clip(min.Constant, max.Constant));

      return new OperatorClipMap(this, (min, max)).Perform();
    }

    /// <summary>
    /// Add noise to the number map.
    /// </summary>
    /// <param name="engine">RNG engine.</param>
    /// <param name="minimum">Lowest noise value.</param>
    /// <param name="maximum">Highest noise value.</param>
    public NumberMap AddNoise(Random engine, double minimum, double maximum)
    {
      if (engine == null) throw new ArgumentNullException(nameof(engine));

      // Trivial case, no noise at all.
      if (minimum.Equals(0.0) && maximum.Equals(0.0)) return this;

      // Trivial case, no noise range.
      if (minimum.Equals(maximum))
      {
        if (IsConstant)
          return new NumberMap(Width, Height, Constant + minimum);
        else
          return this + minimum;
      }

      double[][] map;
      if (IsConstant)
      {
        map = ArrayEx.Create(Constant, Width, Height);
      }
      else
      {
        // Each column is duplicated so noise never writes into this map's shared storage.
        map = new double[Width][];
        for (var i = 0; i < Width; i++)
          map[i] = Map[i].Duplicate();
      }

      for (var x = 0; x < map.Length; x++)
        for (var y = 0; y < map[x].Length; y++)
        {
          var next = engine.NextDouble();
          // Linear interpolation from minimum to maximum using a draw in [0,1). For example, with
          // minimum = -1 and maximum = 1, a draw of 0.25 gives -0.5.
          next = (1 - next) * minimum + next * maximum;

          map[x][y] += next;
        }

      return new NumberMap(map);
    }

    /// <summary>
    /// Add Perlin noise to the number map.
    /// </summary>
    /// <param name="dx">Horizontal seed.</param>
    /// <param name="dy">Vertical seed.</param>
    /// <param name="minimum">Lowest noise value.</param>
    /// <param name="maximum">Highest noise value.</param>
    /// <param name="waveLength">Desired period between consequtive octaves. Controls morphology of noise.</param>
    public NumberMap AddPerlinNoise(double dx, double dy, double minimum, double maximum, double waveLength) => AddPerlinNoise(dx, dy, new NumberMap(Width, Height, minimum), new NumberMap(Width, Height, maximum), new NumberMap(Width, Height, waveLength));

    /// <summary>
    /// Add Perlin noise to the number map.
    /// </summary>
    /// <param name="dx">Horizontal seed.</param>
    /// <param name="dy">Vertical seed.</param>
    /// <param name="minimum">Lowest noise value.</param>
    /// <param name="maximum">Highest noise value.</param>
    /// <param name="waveLength">Desired period between consequtive octaves. Controls morphology of noise.</param>
    public NumberMap AddPerlinNoise(double dx, double dy, NumberMap minimum, NumberMap maximum, double waveLength) => AddPerlinNoise(dx, dy, minimum, maximum, new NumberMap(Width, Height, waveLength));

    /// <summary>
    /// Add Perlin noise to the number map.
    /// </summary>
    /// <param name="dx">Horizontal seed.</param>
    /// <param name="dy">Vertical seed.</param>
    /// <param name="minimum">Lowest noise value.</param>
    /// <param name="maximum">Highest noise value.</param>
    /// <param name="waveLength">Desired period between consequtive octaves. Controls morphology of noise.</param>
    public NumberMap AddPerlinNoise(double dx, double dy, NumberMap minimum, NumberMap maximum, NumberMap waveLength)
    {
      // Special case: NoOp.
      if (minimum.IsConstant && maximum.IsConstant && minimum.Constant.Equals(maximum.Constant))
      {
        if (minimum.Constant.Equals(0)) return this;
        return this + minimum.Constant;
      }

      // Ensure we have a generic map.
      var genericMap = this;
      // The Perlin process needs a real array, so a constant map is first expanded to a full
      // array.
      if (IsConstant) genericMap = new NumberMap(ArrayEx.Create(Constant, Width, Height));

      // Execute actual process.
      var parser = new ParallelPerlinAdder(genericMap, minimum, maximum, dx, dy, waveLength);
      var addedMap = parser.Perform(0.ArrayTo(Width));

      return new NumberMap(addedMap);
    }

    /// <summary>
    /// Split the map along valuets, producing the following output:
    ///   value below split: Low output
    ///   value same as split: Equal output
    ///   value above split: High output 
    /// </summary>
    /// <param name="threshold">Split threshold.</param>
    /// <param name="lessThan">Value below threshold.</param>
    /// <param name="equalTo">Value same as threshold.</param>
    /// <param name="largerThan">Value larger than threshold.</param>
    public NumberMap Split(double threshold, double lessThan, double equalTo, double largerThan)
    {
      if (IsConstant)
      {
        if (Constant.Equals(threshold)) return new NumberMap(Width, Height, equalTo);
        else if (Constant < threshold) return new NumberMap(Width, Height, lessThan);
        else return new NumberMap(Width, Height, largerThan);
      }

      // If all three outputs are equal, the result does not depend on the cell values.
      if (equalTo.Equals(lessThan) && equalTo.Equals(largerThan))
        return new NumberMap(Width, Height, equalTo);

      // Reads the cached field directly so no min/max scan is forced. If the minimum is already
      // known to be above the threshold, every cell is in the "larger" category.
      if (!double.IsNaN(_min) && _min > threshold)
        return new NumberMap(Width, Height, largerThan);

      if (!double.IsNaN(_min) && _min > threshold)
        return new NumberMap(Width, Height, largerThan);

      // The threshold is passed twice, as both the lower and upper bound, so only exact equality
      // falls into the middle band.
      var args = (threshold, threshold, lessThan, largerThan, equalTo);
      return new OperatorCategorise(this, args).Perform();
    }

    /// <summary>
    /// Exponentiate values of this map to a given exponent.
    /// </summary>
    /// <param name="exponent">Exponent.</param>
    public NumberMap Pow(double exponent)
    {
      // The constant case is handled before the exponent short-cuts, so Math.Pow's own rules apply
      // to it, for example Pow(NaN, 0) = 1.
      if (IsConstant) return new NumberMap(Width, Height, Math.Pow(Constant, exponent));
      // A zero exponent gives 1 for every cell, NaN cells included.
      if (exponent.Equals(0.0)) return new NumberMap(Width, Height, 1.0);
      if (exponent.Equals(1.0)) return this;

      // Commonly used exponents.
      if (exponent.Equals(2.0)) return new OperatorSquare(this).Perform();
      if (exponent.Equals(3.0)) return new OperatorCube(this).Perform();
      if (exponent.Equals(0.5)) return new OperatorRoot(this).Perform();

      return new OperatorPowerNum(this, exponent).Perform();
    }

    /// <summary>
    /// Exponentiate values of this map to an exponent defined by a second map.
    /// </summary>
    /// <param name="exponent">Exponent.</param>
    public NumberMap Pow(NumberMap exponent)
    {
      if (exponent.IsConstant)
        return this.Pow(exponent.Constant);

      return new OperatorPowerMap(this, exponent).Perform();
    }

    /// <summary>
    /// Calculate logarithm to the base of 10.
    /// </summary>
    public NumberMap Log10()
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Log10(Constant));

      return new OperatorBase10Logarithm(this).Perform();
    }

    /// <summary>
    /// Calculate the natural logarithm.
    /// </summary>
    public NumberMap Log()
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Log(Constant));

      return new OperatorNaturalLogarithm(this).Perform();
    }

    /// <summary>
    /// Calculate a logarithm to a custom base.
    /// </summary>
    /// <param name="base">Base of the logarithm.</param>
    public NumberMap Log(double @base)
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Log(Constant, @base));

      return new OperatorBaseNLogarithm(this, @base).Perform();
    }

    /// <summary>
    /// Round values in the map to the closest number at a specified decimal.
    /// </summary>
    /// <param name="decimals">Decimals to round up to. Should be a value between 0 and 15 under normal circumstances.</param>
    public NumberMap Round(int decimals)
    {
      if (IsConstant)
        return new NumberMap(Width, Height, Math.Round(Constant, decimals));

      return new OperatorRoundDigits(this, decimals).Perform();
    }

    /// <summary>
    /// Quantify all values in this map into a pre-determined set of buckets. Output will have the same number of unique values as the length of the table, ordered in ascending order.
    /// </summary>
    /// <param name="table">Posterise table.</param>
    public NumberMap Posterise(IEnumerable<double> table)
    {
      if (table == null) throw new ArgumentNullException(nameof(table));

      var values = table.ToArray();
      return Posterise(values);
    }

    /// <summary>
    /// Quantify all values in this map into a pre-determined set of buckets. Output will have the same number of unique values as the length of the table, ordered in ascending order.
    /// </summary>
    /// <param name="table">Posterise table.</param>
    public NumberMap Posterise(params double[] table)
    {
      if (table == null) throw new ArgumentNullException(nameof(table));
      if (table.Length == 0) throw new ArgumentException("Table must contain at least one value.");
      // A single-entry table maps every cell to that value, even NaN cells.
      if (table.Length == 1) return new NumberMap(Width, Height, table[0]);

      if (IsConstant)
      {
        var value = table[0];
        var delta = Math.Abs(table[0] - Constant);

        for (var i = 1; i < table.Length; i++)
        {
          var test = Math.Abs(table[i] - Constant);
          // A strict less-than comparison means ties go to the earlier table entry.
          if (test < delta)
          {
            delta = test;
            value = table[i];
          }
        }

        return new NumberMap(Width, Height, value);
      }

      return new OperatorPosterise(this, table).Perform();
    }

    #endregion

    #region Normalisation

    /// <summary>
    /// Convert the values in this map to the [0.0, 1.0] range. Values will be linearly interpolated between the lowest and highest value in the map.
    /// </summary>
    public NumberMap Normalise() => Normalise(0.0, 1.0);

    /// <summary>
    /// Convert the values in this map to the given [newMin, newMax] range. Values will be linearly interpolated between the lowest and highest value in the map.
    /// </summary>
    /// <param name="min">Output minimum.</param>
    /// <param name="max">Output maximum.</param>
    public NumberMap Normalise(double min, double max)
    {
      // A constant map has no range to stretch. The expression is min + (Constant - min) * (max -
      // min); for example, Constant = 3 with the range [0,1] gives 3.
      if (IsConstant)
        return new NumberMap(Width, Height, min + (Constant - min) * (max - min));

      var oldMin = Minimum;
      var oldMax = Maximum;
      // If the map already spans exactly the target range, no pass is made.
      if (oldMin.Equals(min) && oldMax.Equals(max))
        return this;
      if (NanCount == Count)
        return this;

      // Infinite extremes cannot be used as a linear range, so a separate operator handles them.
      if (double.IsInfinity(oldMin) || double.IsInfinity(oldMax))
      {
        var process1 = new OperatorNormaliseInfinity(this, min, max);
        return process1.Perform();
      }

      var process = new OperatorNormalise(this, oldMin, oldMax, min, max);
      return process.Perform();
    }

    #endregion

    #region Matrix filters

    #region Convolution

    /// <summary>
    /// Convolute the map.
    /// </summary>
    /// <param name="horizontal">Treatment of out-of-bound values horizontally.</param>
    /// <param name="vertical">Treatment of out-of-bound values vertically.</param>
    /// <param name="kernel">Convolution kernel.</param>
    public NumberMap Convolve(SamplerTiling horizontal, SamplerTiling vertical, ConvolutionKernel kernel)
    {
      if (kernel == null) throw new ArgumentNullException(nameof(kernel));

      // No-op case: constant sum 1.0 kernel.
      IMapSampler sampler;
      if (IsConstant)
      {
        // Convolving a constant just scales it by the kernel sum, whatever the tiling mode.
        var sum = kernel.Total;
        if (sum.Equals(1.0)) return this;

        return new NumberMap(Width, Height, Constant * sum);
      }

      // Build a sampler.
      sampler = CreateSampler(horizontal, vertical);

      var process = new ParallelConvolutionFilter(this, sampler, kernel);
      return process.Perform();
    }

    /// <summary>
    /// Calculate a normal map from this height map.
    /// </summary>
    /// <param name="horizontal">Treatment of horizontal out-of-bounds samples.</param>
    /// <param name="vertical">Treatment of vertical out-of-bounds samples.</param>
    /// <param name="factor">Fine-tuning factor for normal magnitude.</param>
    /// <param name="red">Output map for red channel (normal X)</param>
    /// <param name="green">Output map for green channel (normal Y) </param>
    /// <param name="blue">Output map for blue channel (normal Z)</param>
    public void ToNormalMap(SamplerTiling horizontal, SamplerTiling vertical, double factor, out NumberMap red, out NumberMap green, out NumberMap blue)
    {
      if (IsConstant)
      {
        // A flat height field points straight up: in the 0.5-centred encoding that is (0,0,1).
        red = new NumberMap(Width, Height, 0.5);
        green = new NumberMap(Width, Height, 0.5);
        blue = new NumberMap(Width, Height, 1.0);
        return;
      }

      var process = new NormalMapProcess(Map, factor, CreateSampler(horizontal, vertical));
      process.Perform(0.ArrayTo(Width));

      red = new NumberMap(process.RedMap);
      green = new NumberMap(process.GreenMap);
      blue = new NumberMap(process.BlueMap);
    }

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
        RedMap = ArrayEx.Create(0.0, map.Length, map[0].Length);
        GreenMap = ArrayEx.Create(0.0, map.Length, map[0].Length);
        BlueMap = ArrayEx.Create(0.0, map.Length, map[0].Length);
      }

      public double[][] RedMap { get; }
      public double[][] GreenMap { get; }
      public double[][] BlueMap { get; }

      protected override bool Process(int column, System.Threading.CancellationToken token)
      {
        var rows = _map[0].Length;
        var center = _map[column];
        // Neighbour columns and rows are resolved through the sampler so edges follow the chosen
        // tiling. The sampler may return the same index at the edge, which gives a zero slope
        // there.
        var left = _map[_sampler.ProjectX(column - 1)];
        var right = _map[_sampler.ProjectX(column + 1)];

        for (var row = 0; row < rows; row++)
        {
          var c = center[row];
          var cl = left[row];
          var cr = right[row];
          var cu = center[_sampler.ProjectY(row - 1)];
          var cd = center[_sampler.ProjectY(row + 1)];

          // The expression reduces to factor * (cl - cr), a central difference. For example, cl =
          // 2 and cr = 4 with factor 1 gives dx = -2.
          var dx = _factor * (c - cr - (c - cl));
          var dy = _factor * (c - cu - (c - cd));
          // The added 1 is the unnormalised Z component, so mag2 is at least 1 for finite input.
          var mag2 = dx * dx + dy * dy + 1;
          if (mag2.Equals(0.0))
          {
            RedMap[column][row] = 0.5;
            GreenMap[column][row] = 0.5;
            BlueMap[column][row] = 1.0;
          }
          else
          {
            // Reciprocal length: the normalised Z equals mag itself. For example, dx = dy = 0
            // gives mag = 1 and blue = 1.0.
            var mag = 1 / Math.Sqrt(mag2);
            dx *= mag;
            dy *= mag;
            RedMap[column][row] = 0.5 + 0.5 * dx;
            GreenMap[column][row] = 0.5 + 0.5 * dy;
            BlueMap[column][row] = 0.5 + 0.5 * mag;
          }
        }

        return true;
      }
    }

    #endregion

    #region Compute

    #region Custom delegate

    /// <summary>
    /// Apply a function to transform this map.
    /// </summary>
    /// <param name="modifier">Unary function.</param>
    public NumberMap Modify(Func<double, double> modifier)
    {
      if (modifier == null) throw new ArgumentNullException(nameof(modifier));

      if (IsConstant)
        return new NumberMap(Width, Height, modifier(Constant));

      var operation = new OperatorUnaryDelegate(this, modifier);
      return operation.Perform();
    }

    /// <summary>
    /// Apply a function to transform this map.
    /// </summary>
    /// <param name="modifier">Binary evaluator.</param>
    /// <param name="controlMap">Control map for evaluator.</param>
    public NumberMap Modify(Func<double, double, double> modifier, NumberMap controlMap)
    {
      if (modifier == null) throw new ArgumentNullException(nameof(modifier));

      // The control map is not checked for size. The fast path is taken only when both maps are
      // constant.
      if (IsConstant && controlMap.IsConstant)
        return new NumberMap(Width, Height, modifier(Constant, controlMap.Constant));

      var operation = new OperatorBinaryDelegate(this, controlMap, modifier);
      return operation.Perform();
    }

    #endregion

    #region Blending

    /// <summary>
    /// Evaluate a blend operation between this and a second map as the base.
    /// </summary>
    /// <param name="layer">Blend layer.</param>
    /// <param name="blend">Blend mode.</param>
    /// <param name="strength">Blend strength, interpolation unit [0.0, 1.0] between base and blend result.</param>
    public NumberMap Blend(NumberMap layer, BlendMode blend, double strength) => Blend(layer, blend, new NumberMap(Width, Height, strength));

    private static double BlendNormal(double substrate, double overlay) => overlay;
    private static double BlendAddition(double substrate, double overlay) => substrate + overlay;
    private static double BlendSubtraction(double substrate, double overlay) => substrate - overlay;
    private static double BlendMultiply(double substrate, double overlay) => substrate * overlay;
    private static double BlendScreen(double substrate, double overlay) => 1 - (1 - substrate) * (1 - overlay);
    private static double BlendDodge(double substrate, double overlay) => substrate / (1 - overlay);
    private static double BlendBurn(double substrate, double overlay) => 1 - (1 - substrate) / overlay;
    private static double BlendOverlay(double substrate, double overlay) => substrate < 0.5 ? 2 * substrate * overlay : 1 - 2 * (1 - substrate) * (1 - overlay);
    private static double BlendDifference(double substrate, double overlay) => Math.Abs(substrate - overlay);
    private static double BlendMinimum(double substrate, double overlay) => Math.Min(substrate, overlay);
    private static double BlendMaximum(double substrate, double overlay) => Math.Max(substrate, overlay);

    #endregion

    #region Transformation

    /// <summary>
    /// Flip the map horizontally and vertically.
    /// e.g. reversing scaline order in raster images.
    /// </summary>
    public NumberMap Flip()
    {
      if (IsConstant)
        return new NumberMap(Height, Width, Constant); // Note: flipped dimensions!

      return new NumberMap(Map.Flip());
    }

    /// <summary>
    /// Create a mirrored image along the vertical axis.
    /// </summary>
    public NumberMap MirrorHorizontal()
    {
      if (IsConstant)
        return this;

      var map = new double[Width][];
      var end = Width - 1;
      for (var x = 0; x <= end; x++)
        map[x] = Map[end - x];

      return new NumberMap(map);
    }

    /// <summary>
    /// Create a mirrored image along the horizontal axis.
    /// </summary>
    public NumberMap MirrorVertical()
    {
      if (IsConstant)
        return this;

      var map = new double[Width][];
      for (var x = 0; x < Width; x++)
      {
        // Columns are copied before being reversed because Array.Reverse works in place and would
        // otherwise change this map.
        var old = Map[x].Duplicate();
        Array.Reverse(old);
        map[x] = old;
      }

      return new NumberMap(map);
    }

    /// <summary>
    /// Exchange horizontal scanlines.
    /// </summary>
    /// <param name="amount">Distance to shift scanlines. Lines shifted out of range appear on the other end.</param>
    public NumberMap ShiftHorizontal(int amount)
    {
      // The amount is wrapped into [0, Width) first, so shifts of Width or any multiple of it
      // return this unchanged.
      amount = Maths.Wrap(amount, 0, Width);
      if (IsConstant || amount == 0)
        return this;

      var map = new double[Width][];
      for (var i = 0; i < Width; i++)
      {
        // Result column i takes source column i - amount, wrapped. For example, Width 4 and amount
        // 1 moves column 3 to position 0. Columns are shared, not copied.
        var src = Maths.Wrap(i - amount, 0, Width);
        map[i] = Map[src];
      }

      return new NumberMap(map);
    }

    /// <summary>
    /// Exchange vertical scanlines.
    /// </summary>
    /// <param name="amount">Distance to shift scanlines. Lines shifted out of range appear on the other end.</param>
    public NumberMap ShiftVertical(int amount)
    {
      amount = Maths.Wrap(amount, 0, Height);
      if (IsConstant || amount == 0)
        return this;

      var process = new ParallelDownShift(amount);
      return new NumberMap(process.Perform(Map));
    }

    #endregion

    #region Down-/Resampling

    /// <summary>
    /// Make a new <see cref="NumberMap"/> that is scaled down by integer steps in width and height.
    /// </summary>
    /// <param name="blockSize">Horizontal and vertical scale factor.</param>
    public NumberMap DownSample(int blockSize) => DownSample(blockSize, blockSize);

    /// <summary>
    /// Make a new <see cref="NumberMap"/> that is scaled down by integer steps in width and height.
    /// </summary>
    /// <param name="blockWidth">Horizontal scale factor.</param>
    /// <param name="blockHeight">Vertical scale factor.</param>
    public NumberMap DownSample(int blockWidth, int blockHeight)
    {
      var process = new DownSamplingOperator(this, blockWidth, blockHeight);
      return process.Perform();
    }

    /// <summary>
    /// Resize the number map to a new width and height.
    /// </summary>
    /// <param name="width">New width.</param>
    /// <param name="height">New height.</param>
    /// <param name="scheme">Resizing scheme.</param>
    public NumberMap Resize(int width, int height, ResizingInterpolation scheme)
    {
      var result = this;

      // Horizontal resampling first.
      if (width != Width)
      {
        var process = new HorizontalResampler(result, width, scheme);
        result = process.Perform();
      }

      // Vertical resampling last.
      if (height != Height)
      {
        var process = new VerticalResampler(result, height, scheme);
        result = process.Perform();
      }

      return result;
    }

    #endregion

    #region Mosaic

    /// <summary>
    /// Make the image look like a mosaic, with square sample blocks replacing the original image.
    /// </summary>
    /// <param name="size">Size of each block. Width and height are equal.</param>
    public NumberMap Pixelate(int size) => Pixelate(size, size);

    /// <summary>
    /// Make the image look like a mosaic, with rectangular sample blocks replacing the original image.
    /// </summary>
    /// <param name="width">Width of each block.</param>
    /// <param name="height">Height of each block.</param>
    public NumberMap Pixelate(int width, int height)
    {
      if (width <= 0) throw new ArgumentException("Pixel width may not be negative or zero.");
      if (height <= 0) throw new ArgumentException("Pixel height may not be negative or zero.");

      if (IsConstant)
        return this;

      var process = new FilterPixelate(this, width, height);
      return new NumberMap(process.Perform(0.ArrayTo(Width)));
    }

    /// <summary>
    /// Make the image look like a mosaic, with individual sample blocks replacing the original image, categorised by their nearest neighbours.
    /// </summary>
    /// <param name="seeds">Pixel block seeds.</param>
    public NumberMap Fragment(IEnumerable<PointF> seeds)
    {
      // A constant map returns before the seeds are enumerated, so a null or empty seed set goes
      // unchecked on this path.
      if (IsConstant) return this;

      var tree = new SpatialTree<PointF>(Project);
      tree.AddRange(seeds);

      return Fragment(tree);
    }

    private static void Project(PointF point, out double x, out double y, out double z)
    {
      x = point.X;
      y = point.Y;
      z = 0;
    }

    /// <summary>
    /// Make the image look like a mosaic, with individual sample blocks replacing the original image, categorised by their nearest neighbours.
    /// </summary>
    /// <param name="seeds">Pixel block seeds.</param>
    public NumberMap Fragment(SpatialTree<PointF> seeds)
    {
      if (seeds == null) throw new ArgumentNullException(nameof(seeds));
      if (seeds.Count == 0) throw new ArgumentException("The fragment seed collection needs to contain at least one seed.");

      if (IsConstant) return this;

      var process = new FilterFragment(this, seeds);
      return process.Perform();
    }

    #endregion

    #region Convolution-based

    /// <summary>
    /// Apply a Sobel operator filter on this map.
    /// </summary>
    /// <param name="horizontal">Treatment of horizontal samples that fall outside of the map's domain.</param>
    /// <param name="vertical">Treatment of vertical samples that fall outside of the map's domain.</param>
    /// <param name="operator">Operator size, determining the number of neighbourhood cells to take into account when calculating the result.</param>
    public NumberMap Sobel(SamplerTiling horizontal, SamplerTiling vertical, SobelOperator @operator)
    {
      // A Sobel gradient of a constant field is zero everywhere.
      if (IsConstant) return new NumberMap(Width, Height, 0.0);

      IMapSampler sampler = CreateSampler(horizontal, vertical);
      var process = new ParallelSobelOperator(@operator, sampler, Map);
      return new NumberMap(process.Perform(0.ArrayTo(Width)));
    }

    #region Median

    /// <summary>
    /// Calculate a median filter for this number map.
    /// </summary>
    /// <param name="horizontal">Treatment of horizontal samples that fall outside of the map's domain.</param>
    /// <param name="vertical">Treatment of vertical samples that fall outside of the map's domain.</param>
    /// <param name="geometry">Shape of the filter. Point mask gives unchanged result.</param>
    /// <param name="radius">Blend radius.</param>
    public NumberMap Median(SamplerTiling horizontal, SamplerTiling vertical, ShapeMaskGeometry geometry, int radius)
    {
      // This returns before the radius map is built. Only the map overload checks dimensions.
      if (IsConstant) return this;
      return Median(horizontal, vertical, geometry, new NumberMap(Width, Height, radius));
    }

    /// <summary>
    /// Calculate a median filter for this number map.
    /// </summary>
    /// <param name="horizontal">Treatment of horizontal samples that fall outside of the map's domain.</param>
    /// <param name="vertical">Treatment of vertical samples that fall outside of the map's domain.</param>
    /// <param name="geometry">Shape of the filter. Point mask gives unchanged result.</param>
    /// <param name="radius">Blend radius.</param>
    public NumberMap Median(SamplerTiling horizontal, SamplerTiling vertical, ShapeMaskGeometry geometry, NumberMap radius)
    {
      if (radius.Width != Width || radius.Height != Height)
        throw new ArgumentException("Radius map must have the same dimensions as the substrate.");

      if (IsConstant)
        return this;

      var sampler = CreateSampler(horizontal, vertical);

      var process = new ParallelMedian(this, radius, sampler, geometry);
      return process.Perform();
    }

    #endregion

    #region Blur

    /// <summary>
    /// Horizontal uni-directional blur.
    /// 
    /// Given the distribution profile is symmetrical around 0.0, the same result as a horizontal bi-directional blur can achieved by setting the radius to double the uni-directional blur.
    /// This is as pure maths: if the profile intercepts the X-axis at -1 and 1, then convoluting the operator on a map will result in the map being smudged over a range of [1, 1] relative to each raw sample.
    /// The curve's shape is defined by the blur kernel profile.
    /// </summary>
    /// <param name="horizontal">Treatment of horizontal samples that fall outside of the map's domain.</param>
    /// <param name="profile">Profile signal shape. This signature determines the shape of the spread, e.g. sinc function: low frequency at extreme picks to give better contrast in the middle of the blur.</param>
    /// <param name="radius">Blur radius.</param>
    public NumberMap BlurHorizontal(SamplerTiling horizontal, BlurProfileType profile, double radius)
        => BlurHorizontal(horizontal, profile, new NumberMap(Width, Height, radius));

    /// <summary>
    /// Horizontal uni-directional blur.
    /// 
    /// Given the distribution profile is symmetrical around 0.0, the same result as a horizontal bi-directional blur can achieved by setting the radius to double the uni-directional blur.
    /// This is as pure maths: if the profile intercepts the X-axis at -1 and 1, then convoluting the operator on a map will result in the map being smudged over a range of [1, 1] relative to each raw sample.
    /// The curve's shape is defined by the blur kernel profile.
    /// </summary>
    /// <param name="horizontal">Treatment of horizontal samples that fall outside of the map's domain.</param>
    /// <param name="profile">Profile signal shape. This signature determines the shape of the spread, e.g. sinc function: low frequency at extreme picks to give better contrast in the middle of the blur.</param>
    /// <param name="radius">Blur radius map.</param>
    public NumberMap BlurHorizontal(SamplerTiling horizontal, BlurProfileType profile, NumberMap radius)
    {
      if (IsConstant) return this;

      // Only the horizontal tiling matters for this pass; the vertical mode is fixed at Clip.
      var sampler = new MapSampler(this, horizontal, SamplerTiling.Clip);

      var process = new ParallelBlurHorizontal(this, radius, sampler, profile);
      return process.Perform();
    }

    /// <summary>
    /// Vertical uni-directional blur.
    /// </summary>
    /// <param name="vertical">Treatment of vertical samples that fall outside of the map's domain.</param>
    /// <param name="profile">Profile signal shape.</param>
    /// <param name="radius">Blur radius.</param>
    /// <seealso cref="NumberMap.BlurHorizontal(SamplerTiling, BlurProfileType, double)"/>
    public NumberMap BlurVertical(SamplerTiling vertical, BlurProfileType profile, double radius)
        => BlurVertical(vertical, profile, new NumberMap(Width, Height, radius));

    /// <summary>
    /// Vertical uni-directional blur.
    /// </summary>
    /// <param name="vertical">Treatment of vertical samples that fall outside of the map's domain.</param>
    /// <param name="profile">Profile signal shape.</param>
    /// <param name="radius">Blur radius map.</param>
    /// <seealso cref="NumberMap.BlurHorizontal(SamplerTiling, BlurProfileType, NumberMap)"/>
    public NumberMap BlurVertical(SamplerTiling vertical, BlurProfileType profile, NumberMap radius)
    {
      if (IsConstant) return this;

      var sampler = new MapSampler(this, SamplerTiling.Clip, vertical);

      var process = new ParallelBlurVertical(this, radius, sampler, profile);
      return process.Perform();
    }

    /// <summary>
    /// Convenience method to call first <see cref="NumberMap.BlurVertical(SamplerTiling, BlurProfileType, NumberMap)"/> and then <see cref="NumberMap.BlurHorizontal(SamplerTiling, BlurProfileType, NumberMap)"/>.
    /// </summary>
    /// <param name="horizontal">Treatment of horizontal out-of-domain samples.</param>
    /// <param name="vertical">Treatment of vertical out-of-domain sampels.</param>
    /// <param name="profile">Blur profile.</param>
    /// <param name="radius">Radial equivalent of blur kernel extent.</param>
    public NumberMap Blur(SamplerTiling horizontal, SamplerTiling vertical, BlurProfileType profile, double radius)
    {
      return Blur(horizontal, vertical, profile, new NumberMap(Width, Height, radius));
    }

    /// <summary>
    /// Convenience method to call first <see cref="NumberMap.BlurVertical(SamplerTiling, BlurProfileType, NumberMap)"/> and then <see cref="NumberMap.BlurHorizontal(SamplerTiling, BlurProfileType, NumberMap)"/>.
    /// </summary>
    /// <param name="horizontal">Treatment of horizontal out-of-domain samples.</param>
    /// <param name="vertical">Treatment of vertical out-of-domain sampels.</param>
    /// <param name="profile">Blur profile.</param>
    /// <param name="radius">Radial equivalent of blur kernel extent.</param>
    public NumberMap Blur(SamplerTiling horizontal, SamplerTiling vertical, BlurProfileType profile, NumberMap radius)
    {
      if (IsConstant) return this;

      var sampler = new MapSampler(this, horizontal, vertical);

      // The single sampler is built on this map, yet it is shared with the horizontal pass, which
      // runs on the vertically blurred result.
      var pVert = new ParallelBlurVertical(this, radius, sampler, profile);
      var pHoriz = new ParallelBlurHorizontal(pVert.Perform(), radius, sampler, profile);

      return pHoriz.Perform();
    }

    #endregion
    #endregion
    #endregion

    #endregion
  }
}
