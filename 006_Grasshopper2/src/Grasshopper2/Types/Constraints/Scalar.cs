/*
 * Immutable number with an error estimate, identified by a Guid; WithValue returns a new instance
 * that keeps the id.
 */
using System;

namespace Grasshopper2.Types.Constraints;

public sealed class Scalar
{
  public readonly Guid Id;
  public readonly double Error;

  public readonly double Value;

  public static Scalar Unset => new Scalar(Guid.Empty, double.NaN, double.NaN);

  #region Constructors
  public static Scalar Create(double value, double error = 0.0)
  {
    return new Scalar(Guid.NewGuid(), value, error);
  }
  #endregion

  #region Methods
  private Scalar(Guid id, double value, double error)
  {
    Id = id;
    Value = value;
    Error = error;
  }

  public static implicit operator Guid(Scalar scalar) => scalar.Id;

  public bool IsValid => !double.IsNaN(Value);

  /// <summary>
  /// A negative or NaN error keeps the old error, since NaN &gt;= 0 is false.
  /// </summary>
  public Scalar WithValue(double value, double error = double.NaN)
  {
    return new Scalar(Id, value, error >= 0 ? error : Error);
  }

  #endregion
}
