/*
 * Counts through a variable-length sequence of digits in base stackDepth, stored least significant
 * first, and uses that counter to generate symbol names. Increment adds one to digit zero and
 * carries upward, and a carry past the top digit appends a new digit set to the constructor's
 * newIndex, so the sequence only grows. CreateSymbolSequence reads the digits most significant
 * first as indices into a fragment array, so fragments "A","B" yield A, B, AA, AB, BA, BB, AAA.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper.Data {
  public class Incrementor {
    #region fields
    /// <summary>
    /// Number base: each digit runs from 0 to _stackDepth - 1 before wrapping to 0 and carrying.
    /// </summary>
    private readonly int _stackDepth;
    /// <summary>
    /// Digits with index 0 least significant; it starts with initialLength zeros and never shrinks.
    /// </summary>
    private readonly List<int> _stack = new List<int>();
    /// <summary>
    /// Value of the digit appended when a carry runs past the last digit; with the default 0, base
    /// 2 moves from [1] to [0,0] rather than [1,0].
    /// </summary>
    private readonly int _newIndex;
    #endregion

    #region constructors
    public Incrementor(int stackDepth) : this(stackDepth, 1) { }

    public Incrementor(int stackDepth, int initialLength) : this(stackDepth, initialLength, 0) { }

    public Incrementor(int stackDepth, int initialLength, int newIndex) {
      if (stackDepth < 1) {
        throw new ArgumentException("stackDepth must a be a positive integer");
      }

      if (initialLength < 1) {
        throw new ArgumentException("initialLength must be a positive integer");
      }

      if (newIndex < 0) {
        throw new ArgumentException("newIndex may not be a negative integer");
      }

      // newIndex must itself be a valid digit, because it is appended without the wrap check.
      if (newIndex >= stackDepth) {
        throw new ArgumentException("newIndex must be smaller than the stackDepth");
      }

      _newIndex = newIndex;
      _stackDepth = stackDepth;

      for (var i = 0; i < initialLength; i++) {
        _stack.Add(0);
      }
    }
    #endregion

    #region properties
    public int SequenceLength {
      get { return _stack.Count; }
    }

    public int this[int index] {
      get { return _stack[index]; }
    }
    #endregion

    #region methods
    /// <summary>
    /// Splits the pool into single-character fragments; an empty pool throws just as a null one
    /// does.
    /// </summary>
    public static string[] CreateSymbolSequence(int count, string characterPool) {
      if (string.IsNullOrEmpty(characterPool)) {
        throw new ArgumentNullException("characterPool");
      }

      var characters = characterPool.ToCharArray();
      var fragments = new string[characters.Length];

      for (var i = 0; i < characters.Length; i++) {
        fragments[i] = characters[i].ToString();
      }

      return CreateSymbolSequence(count, fragments);
    }

    /// <summary>
    /// Produces count symbols, one per counter state, starting from the single digit 0, so the
    /// first symbol is fragments[0].
    /// </summary>
    public static string[] CreateSymbolSequence(int count, params string[] fragments) {
      if (count < 0) {
        throw new ArgumentException("count must be a non-negative integer");
      }

      if (count == 0) {
        return new string[0];
      }

      if (fragments == null) {
        throw new ArgumentNullException("fragments");
      }

      if (fragments.Length == 0) {
        throw new ArgumentException("fragments array is empty");
      }

      var rc = new string[count];
      // The base equals the fragment count, so every digit is a valid fragment index.
      var incrementor = new Incrementor(fragments.Length);

      for (var i = 0; i < count; i++) {
        var symbol = string.Empty;

        // Walks from the top digit down so the most significant fragment comes first.
        for (var j = incrementor.SequenceLength - 1; j >= 0; j--) {
          symbol += fragments[incrementor[j]];
        }

        rc[i] = symbol;
        incrementor.Increment();
      }

      return rc;
    }

    /// <summary>
    /// Formats the digits most significant first, e.g. stored [1,0] prints as [0,1].
    /// </summary>
    public override string ToString() {
      var values = new string[_stack.Count];

      for (var i = 0; i < _stack.Count; i++) {
        values[i] = _stack[(_stack.Count - (i + 1))].ToString();
      }

      return "[" + string.Join(",", values) + "]";
    }

    /// <summary>
    /// Calls Increment count times, one step at a time; zero does nothing and a negative count
    /// throws.
    /// </summary>
    public void IncrementOften(int count) {
      if (count < 0) {
        throw new ArgumentException("count must be a positive integer");
      }

      if (count == 0) {
        return;
      }

      for (var i = 0; i < count; i++) {
        Increment();
      }
    }

    public void Increment() {
      Increment(0);
    }

    /// <summary>
    /// Carry loop: add one at index, and if it reaches _stackDepth reset it to 0 and move to the
    /// next digit; reaching index == Count appends _newIndex and stops. E.g. base 3, [2,2] becomes
    /// [0,0,0].
    /// </summary>
    private void Increment(int index) {
      while (true) {
        if (index > SequenceLength) {
          throw new ArgumentException("increment index must be smaller than or equal to the sequence length");
        } else if (index == _stack.Count) {
          _stack.Add(_newIndex);
          break;
        } else {
          _stack[index]++;

          if (_stack[index] >= _stackDepth) {
            _stack[index] = 0;
            index++;
            continue;
          }

          break;
        }
      }
    }
    #endregion
  }
}
