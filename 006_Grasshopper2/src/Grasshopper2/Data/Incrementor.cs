/*
 * Generates successive index sequences by counting in a base equal to the stack depth, and turns
 * them into symbol names. The stack holds digits least significant first. Increment adds one at
 * position 0 and carries upward; when the carry runs past the end, a new digit with the value
 * given at construction is appended. CreateSymbolSequence drives one instance through count steps
 * and reads the digits from the top down to build each name out of the given fragments.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Data
{
  /// <summary>
  /// Algorithmically increments a sequence of indices. The sequence can be wrapped.
  /// </summary>
  public class Incrementor
  {
    /// <summary>
    /// Digits, least significant first; each stays between 0 and stackDepth-1, and the list only
    /// grows.
    /// </summary>
    private readonly List<int> _stack = new List<int>();
    private readonly int _stackDepth;
    /// <summary>
    /// Value given to a digit appended on overflow; with 0 and pool "ABC" the names run A, B, C,
    /// AA, AB, like spreadsheet columns.
    /// </summary>
    private readonly int _newIndex;

    public Incrementor(int stackDepth)
    : this(stackDepth, 1)
    {
    }

    public Incrementor(int stackDepth, int initialLength)
    : this(stackDepth, initialLength, 0)
    {
    }

    public Incrementor(int stackDepth, int initialLength, int newIndex)
    {
      if (stackDepth < 1)
        throw new ArgumentException("stackDepth must a be a positive integer");
      if (initialLength < 1)
        throw new ArgumentException("initialLength must be a positive integer");
      if (newIndex < 0)
        throw new ArgumentException("newIndex may not be a negative integer");
      if (newIndex >= stackDepth)
        throw new ArgumentException("newIndex must be smaller than the stackDepth");
      // Checks above guarantee 0 <= newIndex < stackDepth, so an appended digit is always a valid
      // fragment index.
      _newIndex = newIndex;
      _stackDepth = stackDepth;
      for (var i = 0; i < initialLength; i++)
        _stack.Add(0);
    }

    public static string[] CreateSymbolSequence(int count, string characterPool)
    {
      if (string.IsNullOrEmpty(characterPool))
        throw new ArgumentNullException(nameof(characterPool));
      var chars = characterPool.ToCharArray();
      var fragments = new string[chars.Length];
      for (var i = 0; i < chars.Length; i++)
        fragments[i] = chars[i].ToString();
      return CreateSymbolSequence(count, fragments);
    }

    public static string[] CreateSymbolSequence(int count, params string[] fragments)
    {
      if (count < 0)
        throw new ArgumentException("count must be a non-negative integer");
      if (count == 0)
        return new string[0];
      if (fragments == null)
        throw new ArgumentNullException(nameof(fragments));
      if (fragments.Length == 0)
        throw new ArgumentException("fragments array is empty");

      var names = new string[count];
      // Starting length 1 and new index 0 make the first name the first fragment on its own.
      var incrementor = new Incrementor(fragments.Length);
      for (var i = 0; i < count; i++)
      {
        var name = string.Empty;
        // Reads from the highest position down, so the most significant digit's fragment comes
        // first.
        for (var j = incrementor.SequenceLength - 1; j >= 0; j--)
          name += fragments[incrementor[j]];
        names[i] = name;
        incrementor.Increment();
      }
      return names;
    }

    public int SequenceLength => _stack.Count;

    public int this[int index] => _stack[index];

    public override string ToString()
    {
      var s = new string[_stack.Count];
      for (var i = 0; i < _stack.Count; i++)
        s[i] = _stack[_stack.Count - (i + 1)].ToString();
      return "[" + string.Join(",", s) + "]";
    }

    public void IncrementOften(int count)
    {
      if (count < 0)
        throw new ArgumentException("count must be a positive integer");
      if (count == 0) return;
      for (var i = 0; i < count; i++)
        Increment();
    }

    public void Increment() => Increment(0);

    /// <summary>
    /// Adds one at index and carries: a digit reaching stackDepth resets to 0 and the next position
    /// is incremented, and reaching the end appends _newIndex. With depth 2 and new index 0, [1,1]
    /// becomes [0,0] and then gains a digit, giving [0,0,0].
    /// </summary>
    private void Increment(int index)
    {
      while (true)
      {
        if (index > SequenceLength)
          throw new ArgumentException("increment index must be smaller than or equal to the sequence length");
        if (index == _stack.Count)
        {
          _stack.Add(_newIndex);
          return;
        }
    
        _stack[index] = _stack[index] + 1;
        if (_stack[index] < _stackDepth)
          break;
        _stack[index] = 0;
        index = index + 1;
      }
    }
  }
}
