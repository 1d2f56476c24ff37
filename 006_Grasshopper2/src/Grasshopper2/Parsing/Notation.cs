namespace Grasshopper2.Parsing
{
  using System;
  using Grasshopper2.Types;

  /// <summary>
  /// Bit flags for the text notations a parser accepts. Bits 17 to 19 and 22 to 29 are not
  /// assigned.
  /// </summary>
  [Flags]
  public enum Notation
  {
    None        = 0,

    Null        = 1 <<  0,
    Text        = 1 <<  1,
    Boolean     = 1 <<  2,
    Integer     = 1 <<  3,
    Decimal     = 1 <<  4,
    Angle       = 1 <<  5,
    Complex     = 1 <<  6,
    TimeSpan    = 1 <<  7,
    DateTime    = 1 <<  8,
    Guid        = 1 <<  9,
    Point       = 1 << 10,
    Vector      = 1 << 11,
    Plane       = 1 << 12,
    Interval    = 1 << 13,
    Colour      = 1 << 14,
    Gradient    = 1 << 15,
    Function    = 1 << 16,

    List        = 1 << 20,
    Range       = 1 << 21,

    Constructor = 1 << 30,

    Sets        = List | Range,
    /// <summary>
    /// Native covers bits 0 to 16, every single-value literal form.
    /// </summary>
    Native      = Null | Text | Boolean | Integer | Decimal | Angle | Complex | TimeSpan | DateTime |
                  Guid | Point | Vector | Plane | Interval | Colour | Gradient | Function,
    /// <summary>
    /// SingleValue adds Constructor syntax but leaves out List and Range.
    /// </summary>
    SingleValue = Native | Constructor,
    /// <summary>
    /// All sets every defined flag. It is not the same as a full mask.
    /// </summary>
    All         = Native | Sets | Constructor,
  }

  /// <summary>
  /// <para>Provides 32 bits of formatting metadata specifically for grasshopper native types. All text constructor strings
  /// will be written as a set of Notation flags.</para>
  /// </summary>
  [Flags]
  public enum NumberNotation
  {
    /// <summary>
    /// <para>No notation applies. May be combined with Constant for NaN and Infinity.</para>
    /// <para><c>15.0</c></para>
    /// </summary>
    None = 0,

    /// <summary>
    /// <para>Numbers are always written using a minimum of 1 digit whenever the value is not integral.</para>
    /// <para><c>15.0</c></para>
    /// </summary>
    Digits            = 1 << 0,

    /// <summary>
    /// <para>Thousands are separated every three digits.</para>
    /// </summary>
    Grouped           = 1 << 1,

    /// <summary>
    /// <para>Decimal separator is included whenever there is a value after the fraction.</para>
    /// <para><c>15.0</c></para>
    /// </summary>
    Separator         = 1 << 2,

    /// <summary>
    /// <para>Within an Imaginary number, the coefficient is omitted when it is equal to 1.</para>
    /// <para><c>50i</c></para>
    /// </summary>
    Implied           = 1 << 3,

    /// <summary>
    /// <para>Fraction portion is also included.</para>
    /// <para><c>15/10</c></para>
    /// </summary>
    Fraction          = 1 << 4,

    /// <summary>
    /// <para>Fraction portion is also cancelled.</para>
    /// <para><c>3/2</c></para>
    /// </summary>
    Truncated         = 1 << 5,

    /// <summary>
    /// <para>Mantissa and exponent is also included.</para>
    /// <para><c>15.0E+0</c></para>
    /// </summary>
    Scientific        = 1 << 6,

    /// <summary>
    /// <para>Exponent is also included.</para>
    /// <para><c>15.0E+0</c></para>
    /// </summary>
    Exponent          = 1 << 7,

    /// <summary>
    /// <para>Exponent is formatted as a superscript glyph.</para>
    /// <para><c>15.0×10⁺⁰</c></para>
    /// </summary>
    Superscript       = 1 << 8,

    /// <summary>
    /// Constant goes with None for NaN and Infinity, as noted on None. Bits 9 and 10 are not
    /// assigned.
    /// </summary>
    Constant          = 1 << 11,

    Multiplier        = 1 << 12,

    /// <summary>
    /// <para>Numbers are written in base 16 using alphanumeric, such as <c>FF</c>.</para>
    /// </summary>
    Hexadecimal       = 1 << 13,
  }
}
