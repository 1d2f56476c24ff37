/*
 * Numbering styles that pair a digit system with a start index of zero or one; Roman has only a
 * one-based form.
 */
namespace Grasshopper2.Extensions
{
  public enum NumeralSystem
  {
    ArabicZeroBased,
    ArabicOneBased,
    RomanOneBased,
    HexadecimalZeroBased,
    HexadecimalOneBased,
  }
}
