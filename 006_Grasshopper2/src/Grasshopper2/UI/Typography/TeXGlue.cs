using System;

namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// A glue element is an object that can be stretched from a specified ideal value to an upper and lower limit.
  /// </summary>
  public sealed class TeXGlue: ITeXElement
  {
    /// <summary>
    /// Zero cardinal infinity, the first class of infinite stretch.
    /// </summary>
    public const double Aleph0 = double.MaxValue;

    /// <summary>
    /// One cardinal infinity, the second class of infinite stretch.
    /// </summary>
    public const double Aleph1 = double.PositiveInfinity;

    /// <summary>
    /// Creates a piece of glue with an ideal width and the amounts by which it may shrink and stretch.
    /// NaN values are not allowed.
    /// </summary>
    public TeXGlue(double width = 0.0, double shrink = 0.0, double stretch = 0.0) {
      // NaN is rejected because it would poison every width sum and comparison during line
      // fitting; infinities are allowed.
      if (double.IsNaN(width)) {
        throw new ArgumentException("Ideal width may not be a NaN value.");
      }
      if (double.IsNaN(shrink)) {
        throw new ArgumentException("Shrinkability may not be a NaN value.");
      }
      if (double.IsNaN(stretch)) {
        throw new ArgumentException("Stretchability may not be a NaN value.");
      }

      Width = width;
      Shrink = shrink;
      Stretch = stretch;
    }
    /// <summary>
    /// The centre value of the piece of glue.
    /// </summary>
    public double Width {
      get;
    }

    /// <summary>
    /// Amount by which the glue can shrink below its ideal width.
    /// </summary>
    public double Shrink {
      get;
    }

    /// <summary>
    /// Amount by which the glue can stretch beyond its ideal width.
    /// </summary>
    public double Stretch {
      get;
    }

    /// <summary>
    /// Convenience: the lowest width this glue might hold.
    /// </summary>
    public double MinimumWidth {
      get {
        // A negative shrink would otherwise raise the minimum, so the ideal width acts as a floor
        // here.
        return Math.Min(Width, Width - Shrink);
      }
    }

    /// <summary>
    /// Convenience: the greatest width this glue might hold.
    /// </summary>
    public double MaximumWidth {
      get {
        return Math.Max(Width, Width + Stretch);
      }
    }

    /// <summary>
    /// Convenience: is this glue able to change size at all, as it has a non-zero shrink value?
    /// </summary>
    public bool CanShrink {
      get {
        return !Shrink.Equals(0.0);
      }
    }

    /// <summary>
    /// Convenience: is this glue able to change size at all, as it has a non-zero stretch value?
    /// </summary>
    public bool CanStretch {
      get {
        return !Stretch.Equals(0.0);
      }
    }

    /// <summary>
    /// If the glue has infinite stretch, return its cardinal number.
    /// This is effectively its "class position" in the list of candidate glue,
    /// and it will be either added on to the front of the glue queue or end of the glue queue accordingly.
    /// -1 means the stretch is not infinite, and is not ordered at all.
    /// </summary>
    public int InfiniteStretchClass {
      get {
        // Infinity is tested before MaxValue, giving class 1 and class 0 respectively.
        if (double.IsPositiveInfinity(Stretch)) {
          return 1;
        }

        if (Aleph0.Equals(Stretch)) {
          return 0;
        }

        return -1;
      }
    }

    /// <summary>
    /// Always returns TeXType.Glue.
    /// </summary>
    public TeXType Type {
      get {
        return TeXType.Glue;
      }
    }

    /// <summary>
    /// String representation of the glue piece.
    /// </summary>
    public override string ToString() {
      switch (InfiniteStretchClass) {
        case 0:
          return $"({Width - Shrink:0.#} < {Width:0.#} < Aleph₀)";
        case 1:
          return $"({Width - Shrink:0.#} < {Width:0.#} < Aleph₁)";
        // InfiniteStretchClass never returns 2, so this case is never reached.
        case 2:
          return $"({Width - Shrink:0.#} < {Width:0.#} < Aleph₂)";
        default:
          return $"({Width - Shrink:0.#} < {Width:0.#} < {Width + Stretch:0.#})";
      }
    }
  }
}
