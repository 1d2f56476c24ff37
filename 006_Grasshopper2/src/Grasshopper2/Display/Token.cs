/*
 * Token kinds produced when splitting calculator text; the trailing comments show the source text
 * each kind matches.
 */
using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display
{
  /// <summary>
  /// List of known calculator tokens.
  /// </summary>
  internal enum Token
  {
    None,
    Comment, // !! ... <\n>
    Whitespace, // ' '
    Literal, // 'foo'
    Numeric, // 123.0
    Identifier, // foo
    RoundOpen, // (
    RoundClose, // )
    SquareOpen, // [
    SquareClose, // ]
    CurlyOpen, // {
    CurlyClose, // }
    Equal, // ==
    Unequal, // !=
    Smaller, // <
    SmallerOrEqual, // <=
    Larger, // >
    LargerOrEqual, // >=
    /// <summary>
    /// One kind covers all five operators, so the operator has to be read from the token's text.
    /// </summary>
    Arithmetic, // + - * / ^
    Punctuation, // ; , :
    /// <summary>
    /// And, Or and Xor each accept both a symbol and a word form.
    /// </summary>
    And, // & and
    Or, // | or
    Xor, // ~ xor
    Arrow, // ->
  }
}
