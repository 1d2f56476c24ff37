// Stand-in for NHyphenator: the hyphenator. The library applies the language's pattern files; the
// stand-in has none, so it splits each word between its vowel groups instead (one consonant goes to
// the next syllable, of two or more the first stays behind), with the library's limits on word
// length and on the letters before and after a break.
using System.Text;
using NHyphenator.Loaders;

namespace NHyphenator
{
  public class Hyphenator
  {
    private readonly string _hyphenateSymbol;
    private readonly int _minWordLength;
    private readonly int _minLetterCount;
    private readonly bool _hyphenateLastWord;

    public Hyphenator(ResourceHyphenatePatternsLoader loader, string hyphenateSymbol = "\u00AD", int minWordLength = 5,
      int minLetterCount = 3, bool hyphenateLastWord = false, bool sortPatterns = false)
    {
      _hyphenateSymbol = hyphenateSymbol;
      _minWordLength = minWordLength;
      _minLetterCount = minLetterCount;
      _hyphenateLastWord = hyphenateLastWord;
    }

    /// <summary>Inserts the hyphenation symbol at every break point of every word in the text.</summary>
    public string HyphenateText(string text)
    {
      var result = new StringBuilder(text.Length * 2);
      int lastWordStart = text.Length;
      for (int i = text.Length - 1; i >= 0 && char.IsLetter(text[i]); i--)
        lastWordStart = i;

      int start = 0;
      while (start < text.Length)
      {
        if (!char.IsLetter(text[start]))
        {
          result.Append(text[start++]);
          continue;
        }

        int end = start;
        while (end < text.Length && char.IsLetter(text[end]))
          end++;

        string word = text.Substring(start, end - start);
        bool hyphenate = _hyphenateLastWord || start != lastWordStart || end != text.Length;
        result.Append(hyphenate ? HyphenateWord(word) : word);
        start = end;
      }
      return result.ToString();
    }

    private string HyphenateWord(string word)
    {
      if (word.Length < _minWordLength)
        return word;

      var result = new StringBuilder(word.Length * 2);
      int previous = 0;
      int i = 0;
      while (i < word.Length && !IsVowel(word[i]))
        i++;

      while (i < word.Length)
      {
        while (i < word.Length && IsVowel(word[i]))
          i++;
        int clusterStart = i;
        while (i < word.Length && !IsVowel(word[i]))
          i++;
        if (i >= word.Length)
          break;

        int consonants = i - clusterStart;
        int position = consonants <= 1 ? clusterStart : clusterStart + 1;
        if (position < _minLetterCount || word.Length - position < _minLetterCount)
          continue;

        result.Append(word, previous, position - previous).Append(_hyphenateSymbol);
        previous = position;
      }

      result.Append(word, previous, word.Length - previous);
      return result.ToString();
    }

    private static bool IsVowel(char c) => "aeiouyAEIOUY".IndexOf(c) >= 0;
  }
}
