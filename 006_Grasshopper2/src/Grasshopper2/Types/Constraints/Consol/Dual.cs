using System;
using System.Globalization;

namespace Grasshopper2.Types.Constraints.Consol {
  /// <summary>
  /// A value together with its derivative with respect to one parameter. Arithmetic
  /// carries both parts, so a quantity built from others -- a distance between two
  /// points, say -- differentiates itself, with no finite differencing.
  /// </summary>
  readonly struct Dual {
    /// <summary>
    /// The value.
    /// </summary>
    public readonly double Value;

    /// <summary>
    /// The derivative, with respect to the parameter it traces.
    /// </summary>
    public readonly double Derivative;

    /// <summary>
    /// A value together with its derivative.
    /// </summary>
    public Dual(double value, double derivative) {
      Value = value;
      Derivative = derivative;
    }

    /// <summary>
    /// A constant, with a zero derivative.
    /// </summary>
    public static implicit operator Dual(double value) {
      return new Dual(value, 0);
    }

    public static Dual operator -(Dual a) {
      return new Dual(-a.Value, -a.Derivative);
    }

    public static Dual operator +(Dual a, Dual b) {
      return new Dual(a.Value + b.Value, a.Derivative + b.Derivative);
    }

    public static Dual operator -(Dual a, Dual b) {
      return new Dual(a.Value - b.Value, a.Derivative - b.Derivative);
    }

    public static Dual operator *(Dual a, Dual b) {
      // Product rule: (a·b)' = a'·b + a·b'.
      return new Dual(a.Value * b.Value, a.Derivative * b.Value + a.Value * b.Derivative);
    }

    public static Dual operator /(Dual a, Dual b) {
      double value = a.Value / b.Value;
      // Quotient rule rewritten with the value: (a/b)' = (a' − (a/b)·b') / b, sparing one
      // division.
      return new Dual(value, (a.Derivative - value * b.Derivative) / b.Value);
    }

    /// <summary>
    /// The square root; a constant stays constant, even at zero.
    /// </summary>
    public static Dual Sqrt(Dual a) {
      double value = Math.Sqrt(a.Value);
      // At zero the root's derivative divides by zero; a constant argument is kept at derivative 0
      // rather than NaN, while a varying one at zero still gives an infinite derivative.
      return new Dual(value, a.Derivative == 0 ? 0 : a.Derivative / (2 * value));
    }

    /// <summary>
    /// The sine; its derivative is the cosine of the angle.
    /// </summary>
    public static Dual Sin(Dual a) {
      return new Dual(Math.Sin(a.Value), a.Derivative * Math.Cos(a.Value));
    }

    /// <summary>
    /// The cosine; its derivative is the negated sine.
    /// </summary>
    public static Dual Cos(Dual a) {
      return new Dual(Math.Cos(a.Value), -a.Derivative * Math.Sin(a.Value));
    }

    /// <summary>
    /// The absolute value; its derivative flips sign together with a negative value.
    /// </summary>
    public static Dual Abs(Dual a) {
      // At exactly zero the positive branch is taken, so the derivative passes through unchanged.
      return a.Value < 0 ? -a : a;
    }

    /// <summary>
    /// The arctangent.
    /// </summary>
    public static Dual Atan(Dual a) {
      return new Dual(Math.Atan(a.Value), a.Derivative / (1 + a.Value * a.Value));
    }

    /// <summary>
    /// The angle of the vector (x, y) from the +X axis, from -π to π; its derivative
    /// is zero at the origin.
    /// </summary>
    public static Dual Atan2(Dual y, Dual x) {
      double norm = (x.Value * x.Value) + (y.Value * y.Value);
      // d/dt atan2(y, x) = (x·y' − y·x') / (x² + y²); at the origin this is undefined and is set
      // to 0.
      double derivative = norm > 0 ? ((x.Value * y.Derivative) - (y.Value * x.Derivative)) / norm : 0;
      return new Dual(Math.Atan2(y.Value, x.Value), derivative);
    }

    /// <summary>
    /// The pair as text, value and derivative.
    /// </summary>
    public override string ToString() {
      return string.Format(CultureInfo.InvariantCulture, "{0} (∂ {1})", Value, Derivative);
    }
  }

  /// <summary>
  /// A vector in the plane of <see cref="Dual"/> quantities, so the arithmetic here
  /// differentiates itself.
  /// </summary>
  readonly struct DualVector {
    public readonly Dual X;
    public readonly Dual Y;

    public DualVector(Dual x, Dual y) {
      X = x;
      Y = y;
    }

    /// <summary>
    /// The zero vector, with zero derivatives.
    /// </summary>
    public static DualVector Zero {
      get { return new DualVector(0, 0); }
    }

    public static DualVector operator -(DualVector a) => new DualVector(-a.X, -a.Y);
    public static DualVector operator +(DualVector a, DualVector b) => new DualVector(a.X + b.X, a.Y + b.Y);
    public static DualVector operator -(DualVector a, DualVector b) => new DualVector(a.X - b.X, a.Y - b.Y);

    public static DualVector operator *(Dual factor, DualVector a) => new DualVector(factor * a.X, factor * a.Y);
    /// <summary>
    /// Both scalings multiply the factor first, so the product is the same either way round.
    /// </summary>
    public static DualVector operator *(DualVector a, Dual factor) => new DualVector(factor * a.X, factor * a.Y);

    public static DualVector operator /(DualVector a, Dual divisor) => new DualVector(a.X / divisor, a.Y / divisor);

    /// <summary>
    /// The scalar product, projecting one quantity along another.
    /// </summary>
    public static Dual Dot(DualVector a, DualVector b) => (a.X * b.X) + (a.Y * b.Y);

    /// <summary>
    /// The cross, signed and in the plane, its sense turning with the arguments.
    /// </summary>
    public static Dual Cross(DualVector a, DualVector b) => (a.X * b.Y) - (a.Y * b.X);

    /// <summary>
    /// The squared length; its derivative is finite even at the origin, where the
    /// length itself has none.
    /// </summary>
    public Dual SquaredLength {
      get { return (X * X) + (Y * Y); }
    }

    /// <summary>
    /// The length.
    /// </summary>
    public Dual Length {
      get { return Dual.Sqrt(SquaredLength); }
    }

    /// <summary>
    /// The perpendicular, a quarter turn about the origin.
    /// </summary>
    public DualVector Perp() => new DualVector(-Y, X);

    /// <summary>
    /// The unit vector along.
    /// </summary>
    public DualVector Unit() => this / Length;

    /// <summary>
    /// Turned about the origin by an angle, carrying its rate.
    /// </summary>
    public DualVector Rotate(double angle) {
      // The angle is a plain double, so it contributes no derivative; only the vector's own rates
      // turn with it.
      double cos = Math.Cos(angle), sin = Math.Sin(angle);
      return new DualVector((cos * X) - (sin * Y), (sin * X) + (cos * Y));
    }

    /// <summary>
    /// The signed angle from the first to the second, free of wrap
    /// -- unlike comparing the two angles of a vector from the +X axis.
    /// </summary>
    public static Dual Angle(DualVector a, DualVector b) {
      // Atan2 of cross and dot gives the angle from a to b in −π to π directly: for a = (1, 0) and
      // b = (0, 1), cross 1 and dot 0 give π/2.
      return Dual.Atan2(Cross(a, b), Dot(a, b));
    }
  }

  /// <summary>
  /// A circle or a line as one implicit function about an origin,
  /// A·|p − origin|² + B·(p − origin) + D, on <see cref="Dual"/> quantities.
  /// </summary>
  readonly struct GeneralisedCircle {
    public readonly DualVector Origin;
    public readonly Dual A;
    public readonly DualVector B;
    public readonly Dual D;

    public GeneralisedCircle(DualVector origin, Dual a, DualVector b, Dual d) {
      Origin = origin;
      A = a;
      B = b;
      D = d;
    }

    /// <summary>
    /// The function's value at a point.
    /// </summary>
    public Dual Evaluate(DualVector point) {
      var offset = point - Origin;
      return (A * offset.SquaredLength) + DualVector.Dot(B, offset) + D;
    }

    /// <summary>
    /// The same function, written about another origin.
    /// </summary>
    public GeneralisedCircle MoveOrigin(DualVector origin) {
      var shift = origin - Origin;
      // Expanding A·|q + s|² + B·(q + s) + D with s the shift gives the new linear term B + 2A·s
      // and constant A·|s|² + B·s + D.
      return new GeneralisedCircle(origin, A, B + (2.0 * A * shift), (A * shift.SquaredLength) + DualVector.Dot(B, shift) + D);
    }

    /// <summary>
    /// The inner product of two generalised circles, taken about the first's origin.
    /// </summary>
    public static Dual Product(GeneralisedCircle a, GeneralisedCircle b) {
      var moved = b.MoveOrigin(a.Origin);
      // Both circles are brought to one origin so their coefficients combine term by term.
      return DualVector.Dot(a.B, moved.B) - (2.0 * ((a.A * moved.D) + (moved.A * a.D)));
    }
  }
}
