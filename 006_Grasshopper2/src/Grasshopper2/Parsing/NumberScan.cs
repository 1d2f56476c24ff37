/*
 * A mutable struct holding a scanned number's length, integral and fractional parts and notation,
 * next to an enum of numeric kinds.
 */
using System.Numerics;

namespace Grasshopper2.Parsing
{
  internal struct NumberScan
  {
    public int Length;
    public bool IsIntegral;
    public BigInteger Integral;
    public double Fractional;
    public NumberNotation Notation;
  }

  internal enum NumericKind
  {
    Integer,
    Real,
    Complex,
    Angle,
  }
}
