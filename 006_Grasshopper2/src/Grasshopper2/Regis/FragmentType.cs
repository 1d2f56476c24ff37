/*
 * Twenty-four fragment kinds. None is zero, then come literal and category kinds, six start
 * anchors and six end anchors, then language, casing and brackets.
 */
namespace Grasshopper2.Regis
{
  public enum FragmentType
  {
    None,
    Literal,
    Any,
    One,
    Number,
    WhiteSpace,
    Letter,
    Punctuation,
    Symbol,
    StartOfText,
    StartOfParagraph,
    StartOfLine,
    StartOfSentence,
    StartOfClause,
    StartOfWord,
    EndOfText,
    EndOfParagraph,
    EndOfLine,
    EndOfSentence,
    EndOfClause,
    EndOfWord,
    Language,
    Casing,
    Brackets,
  }
}
