using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a discrete convolution kernel used to create blur and
  /// high pass filters.
  /// </summary>
  [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Too many child classes to seal.")]
  public sealed class ConvolutionKernel
  {
    /// <summary>
    /// Stored as [x][y]: the outer array holds Width columns, each of Height weights. Code that
    /// reads this field directly must use the same order.
    /// </summary>
    internal readonly float[][] _kernel;

    /// <summary>
    /// Total sum of weights in this kernel.
    /// </summary>
    public float Total { get; }

    /// <summary>
    /// Inverse of total sum of weights in this kernel.
    /// </summary>
    public float Inverse { get; }

    /// <summary>
    /// The width of this kernel.
    /// </summary>
    public int Width { get; }

    /// <summary>
    /// The height of this kernel.
    /// </summary>
    public int Height { get; }

    /// <summary>
    /// The horizontal radius of this kernel.
    /// </summary>
    public int RadiusX { get; }

    /// <summary>
    /// The vertical radius of this kernel.
    /// </summary>
    public int RadiusY { get; }

    /// <summary>
    /// Accesses the weight at a specified index.
    /// </summary>
    public float this[int x, int y] => _kernel[x][y];

    /// <summary>
    /// Construct a new convolution kernel.
    /// </summary>
    /// <param name="kernel">Matrix of real numbers.</param>
    /// <param name="normalise">If <c>true</c>, weights will be divided by the total sum of weights.</param>
    private ConvolutionKernel(float[][] kernel, bool normalise)
    {
      if (kernel == null) throw new ArgumentNullException(nameof(kernel));
      if (kernel.Length == 0) throw new ArgumentException("Kernel must have a width of at least 1.");
      if (kernel[0].Length == 0) throw new ArgumentException("Kernel must have a height of at least 1.");
      // A jagged array can hold columns of different length, so every column is checked against
      // the first to keep the grid rectangular.
      for (int i = 1; i < kernel.Length; i++)
      {
        if (kernel[i].Length != kernel[0].Length) throw new ArgumentException("Kernel must be rectangular.");
      }

      _kernel = kernel;
      Width = kernel.Length;
      Height = kernel[0].Length;
      // Odd sizes guarantee a single centre cell. Width 5 gives RadiusX 2, so the kernel reaches
      // two cells on either side.
      if (Width % 2 == 0) throw new ArgumentException("Kernel must have an odd number of columns.");
      if (Height % 2 == 0) throw new ArgumentException("Kernel must have an odd number of rows.");

      RadiusX = (Width - 1) / 2;
      RadiusY = (Height - 1) / 2;
      // Normalising rescales the given array in place, which is why every factory passes a freshly
      // built or copied array.
      if (normalise)
      {
        _kernel.Normalise();
        Total = 1.0f;
        Inverse = 1.0f;
      }
      else
      {
        Total = 0.0f;
        for (int x = 0; x < Width; x++)
        {
          for (int y = 0; y < Height; y++)
          {
            Total += kernel[x][y];
          }
        }

        // Zero-sum kernels such as the edge detectors and Sobel operators would otherwise divide
        // by zero. An Inverse of 1 leaves their output unscaled.
        if (Total.Equals(0.0f))
        {
          Inverse = 1.0f;
        }
        else
        {
          Inverse = 1.0f / Total;
        }
      }
    }

    /// <summary>
    /// Constructs a new convolution kernel. Kernel must be a rectangular grid 
    /// with an odd number of columns and rows.
    /// </summary>
    /// <param name="kernel">Weights.</param>
    public static ConvolutionKernel Create(float[][] kernel)
    {
      // Each column is copied, so later edits to the caller's arrays cannot alter this kernel.
      float[][] copy = new float[kernel.Length][];
      for (int i = 0; i < kernel.Length; i++)
      {
        copy[i] = kernel[i].Duplicate();
      }

      return new ConvolutionKernel(copy, normalise: false);
    }

    /// <summary>
    /// Construct a new convolution kernel.
    /// </summary>
    public static ConvolutionKernel Create(int width, int height, params float[] values)
    {
      // A matching product still fails in the constructor when either size is even or zero.
      if (width * height != values.Length)
      {
        throw new ArgumentException("Number of values must be width*height.");
      }

      float[][] kernel = ArrayEx.Create(0.0f, width, height);
      int index = 0;
      // Values arrive row by row but are stored as [x][y]. For width 3, values[4] lands in
      // kernel[1][1], the centre.
      for (int y = 0; y < height; y++)
      {
        for (int x = 0; x < width; x++)
        {
          kernel[x][y] = values[index++];
        }
      }

      return new ConvolutionKernel(kernel, normalise: false);
    }

    /// <summary>
    /// Create an identity kernel.
    /// </summary>
    public static ConvolutionKernel CreateIdentity()
    {
      // A single centre weight of 1 gives Total 1, so convolving returns the input unchanged.
      float[][] values = ArrayEx.Create(0.0f, 3, 3);
      values[1][1] = 1.0f;
      return new ConvolutionKernel(values, normalise: false);
    }

    /// <summary>
    /// Construct a new convolution kernel that acts as vertical Sobel operator.
    /// </summary>
    public static ConvolutionKernel CreateSobelVertical(SobelOperator @operator)
    {
      float[][] kernel = new float[3][];
      kernel[0] = new float[3];
      kernel[1] = new float[3];
      kernel[2] = new float[3];

      // Weights sit in column x = 0 (positive) and column x = 2 (negative), so the response is the
      // difference between the first and last columns. Both variants sum to zero, giving Total 0
      // and Inverse 1. The adjusted variant lowers the corner weights to 0.6.
      switch (@operator)
      {
        case SobelOperator.Standard:
          kernel[0][0] = 1.0f; kernel[0][1] = 2.0f; kernel[0][2] = 1.0f;
          kernel[2][0] = -1.0f; kernel[2][1] = -2.0f; kernel[2][2] = -1.0f;
          break;

        case SobelOperator.Adjusted:
          kernel[0][0] = 0.6f; kernel[0][1] = 2.0f; kernel[0][2] = 0.6f;
          kernel[2][0] = -0.6f; kernel[2][1] = -2.0f; kernel[2][2] = -0.6f;
          break;

        default:
          throw new ArgumentException("Unrecognised sobel operator: " + @operator);
      }

      return new ConvolutionKernel(kernel, normalise: false);
    }

    /// <summary>
    /// Construct a new convolution kernel that acts as a horizontal Sobel operator.
    /// </summary>
    public static ConvolutionKernel CreateSobelHorizontal(SobelOperator @operator)
    {
      float[][] kernel = new float[3][];
      kernel[0] = new float[3];
      kernel[1] = new float[3];
      kernel[2] = new float[3];

      // Weights sit in row y = 0 (positive) and row y = 2 (negative), so the response is the
      // difference between the first and last rows. Total is 0.
      switch (@operator)
      {
        case SobelOperator.Standard:
          kernel[0][0] = 1.0f; kernel[1][0] = 2.0f; kernel[2][0] = 1.0f;
          kernel[0][2] = -1.0f; kernel[1][2] = -2.0f; kernel[2][2] = -1.0f;
          break;

        case SobelOperator.Adjusted:
          kernel[0][0] = 0.6f; kernel[1][0] = 2.0f; kernel[2][0] = 0.6f;
          kernel[0][2] = -0.6f; kernel[1][2] = -2.0f; kernel[2][2] = -0.6f;
          break;

        default:
          throw new ArgumentException("Unrecognised sobel operator: " + @operator);
      }

      return new ConvolutionKernel(kernel, normalise: false);
    }

    /// <summary>
    /// Construct a new convolution kernel whose area of effect is given by a rectangle.
    /// </summary>
    /// <param name="radiusX">Horizontal radius. The total width of this blur will
    /// be 2*radiusX+1.</param>
    /// <param name="radiusY">Vertical blur. The total height of this blur will
    /// be 2*radiusY+1.</param>
    public static ConvolutionKernel CreateBlockBlur(int radiusX, int radiusY)
    {
      // Every cell starts at 1, and normalising divides by the cell count. Radii 1 and 1 give a 3
      // by 3 grid of 1/9 each.
      if (radiusX < 0 || radiusY < 0) throw new ArgumentException("Blur radii may not be negative.");
      return new ConvolutionKernel(ArrayEx.Create(1.0f, radiusX * 2 + 1, radiusY * 2 + 1), normalise: true);
    }

    /// <summary>
    /// Construct a new convolution kernel whose area of effect is given by a disc.
    /// </summary>
    public static ConvolutionKernel CreateDiscBlur(int radius)
    {
      if (radius < 0) throw new ArgumentException("Blur radii may not be negative.");

      // Cell centres sit at index + 0.5, and the origin is the centre of the middle cell. A cell
      // is kept while its centre lies within radius + 0.5. Radius 1 therefore keeps the full 3 by
      // 3 grid, since its corners lie at about 1.41.
      PointF origin = new PointF(radius + 0.5f, radius + 0.5f);
      float[][] data = ArrayEx.Create(1.0f, radius * 2 + 1, radius * 2 + 1);
      for (int x = 0; x < data.Length; x++)
      {
        for (int y = 0; y < data[0].Length; y++)
        {
          PointF location = new PointF(x + 0.5f, y + 0.5f);
          if (origin.Distance(location) > radius + 0.5f)
          {
            data[x][y] = 0.0f;
          }
        }
      }

      return new ConvolutionKernel(data, normalise: true);
    }

    /// <summary>
    /// Construct a new convolution kernel whose blurring profile is conical.
    /// </summary>
    public static ConvolutionKernel CreateConeBlur(int radius)
    {
      if (radius < 0) throw new ArgumentException("Blur radii may not be negative.");

      PointF origin = new PointF(radius + 0.5f, radius + 0.5f);
      float[][] data = ArrayEx.Create(1.0f, radius * 2 + 1, radius * 2 + 1);
      for (int x = 0; x < data.Length; x++)
      {
        for (int y = 0; y < data[0].Length; y++)
        {
          PointF location = new PointF(x + 0.5f, y + 0.5f);
          // The weight drops linearly from 1 at the centre to 0 at distance radius. For radius 2 a
          // direct neighbour gets 0.5, while the edge midpoints at distance 2 and the corners get
          // 0, so the effective footprint is narrower than the grid.
          float linear = radius == 0 ? 1.0f : 1.0f - origin.Distance(location) / radius;
          data[x][y] = Math.Max(0.0f, linear);
        }
      }

      return new ConvolutionKernel(data, normalise: true);
    }

    /// <summary>
    /// Construct a new convolution kernel that acts as a standard Gaussian blur.
    /// </summary>
    /// <remarks>https://en.wikipedia.org/wiki/Kernel_%28image_processing%29</remarks>
    public static ConvolutionKernel CreateGaussianBlur() => Create(3, 3,
      0.0625f, 0.125f, 0.0625f,
      0.125f, 0.25f, 0.125f,
      0.0625f, 0.125f, 0.0625f
    );

    /// <summary>
    /// Create a new convolution kernel that can be used to detect orthogonal 
    /// edges. This kernel is unnormalised, so it is likely to introduce an 
    /// offset in the final image.
    /// </summary>
    /// <remarks>https://en.wikipedia.org/wiki/Kernel_%28image_processing%29</remarks>
    public static ConvolutionKernel CreateEdgeDetectOrthogonal() => Create(3, 3,
      +0.0f, +1.0f, +0.0f,
      +1.0f, -4.0f, +1.0f,
      +0.0f, +1.0f, +0.0f
    );

    /// <summary>
    /// Construct a new convolution kernel that can be used to detect radial 
    /// edges. This kernel is unnormalised, so it is likely to introduce an 
    /// offset in the final image.
    /// </summary>
    public static ConvolutionKernel CreateEdgeDetectRadial()
    {
      // The eight -1 weights cancel the centre +8, so Total is 0 and Inverse stays 1.
      float[][] data = new float[3][];
      data[0] = new[] { -1.0f, -1.0f, -1.0f };
      data[1] = new[] { -1.0f, +8.0f, -1.0f };
      data[2] = new[] { -1.0f, -1.0f, -1.0f };
      return new ConvolutionKernel(data, normalise: false);
    }

    /// <summary>
    /// Create a new convolution kernel that sharpens an image by removing a 
    /// blurred version of the image.
    /// </summary>
    /// <remarks>https://en.wikipedia.org/wiki/Kernel_%28image_processing%29</remarks>
    public static ConvolutionKernel CreateSharpen() => Create(3, 3,
      +0.0f, -1.0f, +0.0f,
      -1.0f, +5.0f, -1.0f,
      +0.0f, -1.0f, +0.0f
    );

    /// <summary>
    /// Creates a new convolution kernel that sharpens an image by removing a 
    /// blurred version of the image.
    /// </summary>
    /// <remarks>https://es.wikipedia.org/wiki/Unsharp_masking</remarks>
    public static ConvolutionKernel CreateUnsharp()
    {
      // The binomial 5 by 5 pattern sums to 256. Replacing its centre 36 with -476 gives a sum of
      // -256, which the coefficient of -1/256 turns into a Total of 1.
      const float coefficient = (1.0f / 256.0f) * -1.0f;
      return Create(5, 5,
        coefficient * 1.0f, coefficient * 4.0f, coefficient * 6.0f, coefficient * 4.0f, coefficient * 1.0f,
        coefficient * 4.0f, coefficient * 16.0f, coefficient * 24.0f, coefficient * 16.0f, coefficient * 4.0f,
        coefficient * 6.0f, coefficient * 24.0f, coefficient * -476.0f, coefficient * 24.0f, coefficient * 6.0f,
        coefficient * 4.0f, coefficient * 16.0f, coefficient * 24.0f, coefficient * 16.0f, coefficient * 4.0f,
        coefficient * 1.0f, coefficient * 4.0f, coefficient * 6.0f, coefficient * 4.0f, coefficient * 1.0f);
    }

    /// <summary>
    /// Create a new convolution kernel that embosses an image.
    /// </summary>
    /// <remarks>https://en.wikipedia.org/wiki/Kernel_%28image_processing%29</remarks>
    public static ConvolutionKernel CreateEmboss() => Create(3, 3,
      -2.0f, -1.0f, +0.0f,
      -1.0f, +1.0f, +1.0f,
      +0.0f, +1.0f, +2.0f
    );

    /// <summary>
    /// Construct a new convolution kernel that approximates simple Laplacian 
    /// edge detection in the case where there is no diagonal propagation.
    /// </summary>
    public static ConvolutionKernel CreateLaplacian() => Create(3, 3,
      +0.05f, +0.2f, +0.05f,
      +0.2f, -1.0000f, +0.2f,
      +0.05f, +0.2f, +0.05f
    );

    /// <summary>
    /// Produce a new convolution kernel where the kernel is normalised.
    /// </summary>
    public ConvolutionKernel Normalise()
    {
      // ReSharper disable once CompareOfFloatsByEqualityOperator
      if (Total == 1.0f) return this;

      // Only an exact Total of 1 returns this instance. Anything else is copied first, because
      // normalising rewrites the array in place and this kernel must stay unchanged.
      float[][] data = new float[_kernel.Length][];
      for (int i = 0; i < _kernel.Length; i++)
      {
        data[i] = _kernel[i].Duplicate();
      }

      return new ConvolutionKernel(data, normalise: true);
    }

    /// <summary>
    /// Creates a multi-line string that represent the rows in this
    /// convolution kernel. Example:
    /// [0.00, 0.00, -0.00]
    /// [1.00, 0.00, 0.05]
    /// [2.00, 0.00, 0.00]
    /// </summary>
    /// <returns>A string description.</returns>
    public override string ToString()
    {
      StringBuilder text = new StringBuilder();
      // Rows are printed with y outermost, matching the order in which Create(width, height,
      // values) reads its values.
      for (int y = 0; y < Height; y++)
      {
        string[] values = new string[Width];
        for (int x = 0; x < Width; x++)
        {
          values[x] = $"{_kernel[x][y]:0.00}";
        }

        text.AppendLine($"[{string.Join(", ", values)}]");
      }

      return text.ToString();
    }
  }
}
