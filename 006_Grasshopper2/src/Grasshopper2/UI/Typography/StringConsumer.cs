/*
 * Splits a string into consecutive pieces at delimiter characters taken from a set, moving a
 * shared read position forward so that repeated calls walk the text from start to end.
 * ChompToBreak returns the text before the next delimiter, consumes that delimiter and returns it.
 * ChompFromBreak returns the delimiter at the current position, if there is one, as the head. Its
 * piece runs up to the next delimiter, and Index is left on that delimiter for the next call.
 */
using Eto.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI.Typography
{
  internal class StringConsumer
  {
    public StringConsumer(string text, HashSet<char> breaks)
    {
      // Null text becomes empty, and null breaks means no delimiters, so one chomp returns the
      // whole text.
      _text = text ?? string.Empty;
      _breaks = breaks ?? new HashSet<char> { };

      Index = 0;
    }

    public int Index { get; private set; }

    /// <summary>
    /// For "a,b" with breaks {','}: the first call gives bite "a", returns ',' and sets Index to 2.
    /// The second gives bite "b" and returns '\0'. The third gives a null bite. A null bite, not
    /// '\0', marks exhaustion.
    /// </summary>
    public char ChompToBreak(out string bite)
    {
      if (Index >= _text.Length)
      {
        bite = null;
        return '\0';
      }

      for (int i = Index; i < _text.Length; ++i)
      {
        if (_breaks.Contains(_text[i]))
        {
          bite = _text.Substring(Index, i - Index);
          Index = i + 1;
          return _text[i];
        }
      }

      bite = _text.Substring(Index);
      Index = _text.Length;
      return '\0';
    }
    /// <summary>
    /// For "a,b": the first call gives head '\0' and bite "a", leaving Index at 1. The second gives
    /// head ',' and bite "b". For ",," the first call returns ',' with an empty bite.
    /// </summary>
    public char ChompFromBreak(out string bite)
    {
      if (Index >= _text.Length)
      {
        bite = null;
        return '\0';
      }

      int count = Index + 1;
      char head = _text[Index];
      if (!_breaks.Contains(head))
      {
        head = '\0';
        --count;
      }

      for (int i = Index + 1; i < _text.Length; ++i)
      {
        if (_breaks.Contains(_text[i]))
        {
          bite = _text.Substring(count, i - count);
          Index = i;
          return head;
        }
      }

      bite = _text.Substring(count);
      Index = _text.Length;
      return head;
    }

    private readonly string _text;
    private readonly HashSet<char> _breaks;
  }
}
