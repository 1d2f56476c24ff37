/*
 * Option flags and kinds for splitting text into fragments. Fragmentation chooses comment styles,
 * quote and escape handling, hexadecimal numbers and flexible brackets. BracketShape names the
 * three bracket forms. FragmentKind flags tag each fragment, and composite masks group related
 * kinds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Grasshopper2.Types;

namespace Grasshopper2.Parsing
{
  [Flags]
  public enum Fragmentation
  {
    Baseline = 0,

    // Style:
    CStyleLineComments     = 1 <<  0,
    CStyleBlockComments    = 1 <<  1,
    PythonComments         = 1 <<  2,
    /// <summary>
    /// Bit 3 is not assigned, so LispComments takes bit 4, which is 16.
    /// </summary>
    LispComments           = 1 <<  4,

    // Detail:
    SingleQuotes           = 1 <<  8,
    DoubleQuotes           = 1 <<  9,
    Escapes                = 1 << 10,

    // Complex:
    Hexadecimal            = 1 << 16,

    // Composite:
    AllCStyleComments      = CStyleLineComments | CStyleBlockComments,
    AllQuotes              = SingleQuotes | DoubleQuotes,
    /// <summary>
    /// Default = 1 + 2 + 256 + 512 + 1024 + 65536 = 67331. Python and Lisp comments and flexible
    /// brackets are not part of it.
    /// </summary>
    Default                = AllCStyleComments | AllQuotes | Escapes | Hexadecimal,
    /// <summary>
    /// This refers to FlexibleBrackets, which is declared below it; C# resolves enum constants
    /// regardless of their order. Intervals = 67331 + 16777216 = 16844547.
    /// </summary>
    Intervals              = Default | FlexibleBrackets,
    FlexibleBrackets       = 1 << 24
  }

  public enum BracketShape
  {
    Round,
    Square,
    Curly,
  }

  [Flags]
  public enum FragmentKind
  {
    Head         = 1 <<  0,
    Tail         = 1 <<  1,
    Whitespace   = 1 <<  2,
    LineBreak    = 1 <<  3,
    Comment      = 1 <<  4,
    Number       = 1 <<  5,
    Word         = 1 <<  6,
    Symbol       = 1 <<  7,
    BracketOpen  = 1 <<  8,
    BracketClose = 1 <<  9,
    Literal      = 1 << 10,

    /// <summary>
    /// Terminal = 3, which matches a head or a tail fragment.
    /// </summary>
    Terminal     = Head | Tail,
    /// <summary>
    /// Trivia = 4 + 16 = 20. LineBreak (8) is not included, so a Trivia mask test does not match
    /// line breaks.
    /// </summary>
    Trivia       = Whitespace | Comment,
    /// <summary>
    /// Bracket = 256 + 512 = 768.
    /// </summary>
    Bracket      = BracketOpen | BracketClose,
  }
}
