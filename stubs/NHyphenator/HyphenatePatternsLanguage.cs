// Stand-in for NHyphenator: the languages whose hyphenation patterns the library ships.
namespace NHyphenator
{
  public enum HyphenatePatternsLanguage
  {
    EnglishUs
  }
}
