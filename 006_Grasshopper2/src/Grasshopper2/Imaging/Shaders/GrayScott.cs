using System;
using System.Diagnostics.CodeAnalysis;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Implements the Gray-Scott reaction diffusion system.
  /// </summary>
  [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Too many child classes to seal.")]
  public sealed class GrayScott : IReactionDiffusion
  {
    /// <summary>
    /// Velocity <c>a</c> chemicals enter the tank.
    /// </summary>
    public NumberMap FeedRate { get; }

    /// <summary>
    /// Death rate of a <c>b</c> chemicals.
    /// </summary>
    public NumberMap KillRate { get; }

    /// <summary>
    /// Horizontal tiling scheme during convolution.
    /// </summary>
    public SamplerTiling HorizontalTiling { get; }

    /// <summary>
    /// Vertical tiling scheme during convolution.
    /// </summary>
    public SamplerTiling VerticalTiling { get; }

    /// <summary>
    /// Construct a new Gray-Scott reaction.
    /// </summary>
    /// <param name="feedRate">Feed rate map.</param>
    /// <param name="killRate">Kill rate map.</param>
    /// <param name="horizontal">Horizontal pixel sampling mode.</param>
    /// <param name="vertical">Vertical pixel sampling mode.</param>
    public GrayScott(NumberMap feedRate, NumberMap killRate, SamplerTiling horizontal, SamplerTiling vertical)
    {
      if (feedRate == null) throw new ArgumentNullException(nameof(feedRate));
      if (killRate == null) throw new ArgumentNullException(nameof(killRate));
      // The feed and kill maps fix the grid size of the system. Compute rejects concentration
      // fields of any other size.
      if (feedRate.Width != killRate.Width || feedRate.Height != killRate.Height)
      {
        throw new ArgumentException("Feed and death rates must be of equal size.");
      }

      FeedRate = feedRate;
      KillRate = killRate;
      HorizontalTiling = horizontal;
      VerticalTiling = vertical;
    }

    /// <summary>
    /// Compute the Gray-Scott system.
    /// </summary>
    /// <param name="a">Concentration field <c>a</c>. Must be of the 
    /// same dimension as the Gray-Scott system dimensions.</param>
    /// <param name="b">Concentration field <c>b</c>. Must be of the
    /// same dimension as the Gray-Scott system dimensions.</param>
    /// <param name="aPrime">A' result.</param>
    /// <param name="bPrime">B' result.</param>
    /// <param name="timeStep">Time step.</param>
    public void Compute(NumberMap a, NumberMap b, out NumberMap aPrime, out NumberMap bPrime, float timeStep)
    {
      if (a == null) throw new ArgumentNullException(nameof(a));
      if (b == null) throw new ArgumentNullException(nameof(b));

      // A zero or negative step returns the input maps themselves, not copies, and this happens
      // before any size check.
      if (timeStep <= 0.0f)
      {
        // Zero time step. No work is being done here.
        aPrime = a;
        bPrime = b;
        return;
      }

      if (a.Width != b.Width || a.Height != b.Height)
      {
        throw new ArgumentException("A and B must have the same dimensions.");
      }

      if (a.Width != FeedRate.Width || a.Height != FeedRate.Height)
      {
        throw new ArgumentException("A and B must have the same dimensions the Gray-Scott field.");
      }

      // Diffusion uses cone-blur convolutions with the system's tiling: radius 2 for a and radius
      // 1 for b. With dA and dB both 1, the difference in spread comes only from the kernel radii.
      NumberMap laplaceA = a.Convolve(HorizontalTiling, VerticalTiling, ConvolutionKernel.CreateConeBlur(2)) - a;
      NumberMap laplaceB = b.Convolve(HorizontalTiling, VerticalTiling, ConvolutionKernel.CreateConeBlur(1)) - b;
      NumberMap reaction = a * b * b;
      const float dA = 1.0f;
      const float dB = 1.0f;
      // This is one explicit Euler step: a' = a + (dA·La − ab² + F(1 − a))·dt and b' = b + (dB·Lb
      // + ab² − (K + F)·b)·dt. The same reaction term ab² leaves a and enters b.
      aPrime = a + (dA * laplaceA - reaction + FeedRate * (1.0d - a)) * timeStep;
      bPrime = b + (dB * laplaceB + reaction - (KillRate + FeedRate) * b) * timeStep;
    }
  }
}
