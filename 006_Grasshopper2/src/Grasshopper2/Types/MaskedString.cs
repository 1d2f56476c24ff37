/*
 * Pairs a string with a per-character boolean mask and offers value-style operations on it;
 * operations that change the mask return a new MaskedString rather than altering this one. Masks
 * can be inverted or combined with !, & and |, grown or shrunk by one character, set over ranges,
 * or cut alongside the text. ToString renders masked characters as a block glyph, and MaskedCount
 * counts them lazily through the _maskedCount cache.
 */
using Grasshopper2.Extensions;
using System;
using System.Collections.Immutable;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Used for building masks.
    /// </summary>
    public struct MaskedString
    {
      public MaskedString(string text)
      {
        _text = text;
        // A null text gets an empty mask, so Length and the mask length both stay 0.
        if (text is null) { _mask = new bool[0]; }
        else { _mask = new bool[text.Length]; }
        // An all-false mask means zero masked characters, stored as 1 because _maskedCount holds
        // the count plus one.
        _maskedCount = 1;
      }
      private MaskedString(string text, bool[] mask)
      {
        _text = text;
        _mask = mask;
        // 0 marks the count as not yet computed, so MaskedCount scans the supplied mask on first
        // use.
        _maskedCount = 0;
      }
      public static implicit operator MaskedString(string text) => new MaskedString(text);

      public override string ToString()
      {
        if (Length == 0) { return string.Empty; }

        // Masked positions are replaced with a block character; unmasked ones keep their original
        // character.
        char[] text = Text.ToCharArray();
        for (int i = 0; i < _mask.Length; i++)
        {  if (_mask[i]) { text[i] = '█'; } }
        return new string(text);
      }
      /// <summary>
      /// Inverts the mask.
      /// </summary>
      public static MaskedString operator !(MaskedString operand)
      { return new MaskedString(operand.Text, operand._mask.Negate()); }

      public static MaskedString operator &(MaskedString a, MaskedString b)
      {  return Op(a, b, (v0, v1) => v0 & v1); }

      public static MaskedString operator |(MaskedString a, MaskedString b)
      {  return Op(a, b, (v0, v1) => v0 | v1); }
      private static MaskedString Op(MaskedString a, MaskedString b, Func<bool, bool, bool> op)
      {
        // Combining is character by character, so both masks must be the same length; the result
        // keeps a's text.
        if (a.Length != b.Length)
        { throw new ArgumentException("Masks must have the same length."); }
        if (a.Length == 0) { return new MaskedString(string.Empty); }

        var mask = new bool[a.Length];
        for (int i = 0; i < a.Length; i++)
        { mask[i] = op(a._mask[i], b._mask[i]); }

        return new MaskedString(a.Text, mask);
      }
      /// <summary>
      /// Gets the length of the underlying text, or 0 if the underlying
      /// text is null.
      /// </summary>
      public int Length
      { get
        {
          if (Text is not null) { return Text.Length; }
          return 0;
        }
      }
      public string Text => _text;

      public int MaskedCount
      { get
        {
          int count = _maskedCount;
          // Example: a mask with three true entries is stored as 4 and reported as 3.
          if (count == 0)
          {
            count = 1; // Start at 1 and count down at the end.
            for (int i = 0; i < _mask.Length; i++)
            {  if (_mask[i]) { count++; } }
            _maskedCount = count;
          }
          return count - 1;
        }
      }
      public int UnmaskedCount => Length - MaskedCount;

      public (char Text, bool Mask) this[int index] => (Text[index], _mask[index]);

      public bool IsNullOrEmpty() => string.IsNullOrEmpty(Text);
      public bool IsNullOrWhiteSpace() => string.IsNullOrWhiteSpace(Text);

      public bool IsMasked(int index) => _mask[index];
      /// <summary>
      /// True when every character in the range is masked; a length of 0 returns true.
      /// </summary>
      public bool IsMasked(int index, int length)
      {
        for (int i = index; i < index + length; i++)
        { if (!_mask[i]) { return false; } }
        return true;
      }

      /// <summary>
      /// Sets the mask to all active.
      /// </summary>
      public MaskedString MaskAll() => new MaskedString(Text, ArrayEx.Create(true, Length));

      /// <summary>
      /// Sets the mask to all inactive.
      /// </summary>
      public MaskedString UnmaskAll() => new MaskedString(Text, ArrayEx.Create(false, Length));

      public MaskedString MaskRange(int start, int length)
      {
        var newMask = _mask.Duplicate();
        newMask.SetAll(true, start, length);
        return new MaskedString(Text, newMask);
      }

      public MaskedString UnmaskRange(int start, int length)
      {
        var newMask = _mask.Duplicate();
        newMask.SetAll(false, start, length);
        return new MaskedString(Text, newMask);
      }

      /// <summary>
      /// Grows the existing mask by one character.
      /// </summary>
      public MaskedString GrowMask()
      {
        if (Length == 0) { return this; }

        // Example: mask 00100 grows to 01110; position 1 turns on from its right neighbour and
        // position 3 from its left. A single-character mask is returned unchanged.
        var newMask = _mask.Duplicate();
        // Edge cases; can cause array out of bounds
        if (newMask.Length > 1)
        {
          if (newMask[1]) { newMask[0] = true; }
          if (newMask[newMask.Length - 2]) { newMask[newMask.Length - 1] = true; }
        }

        for (int i = 1; i < newMask.Length - 1; i++)
        {
          if (_mask[i - 1] || newMask[i + 1])
          { newMask[i] = true; }
        }

        return new MaskedString(Text, newMask);
      }

      /// <summary>
      /// Shrinks the existing mask by one character.
      /// </summary>
      public MaskedString ShrinkMask()
      {
        if (Length == 0) { return this; }

        // Example: mask 01110 shrinks to 00100; an interior character stays masked only while both
        // neighbours are masked, and end characters are cleared when their inner neighbour is
        // unmasked.
        var newMask = _mask.Duplicate();
        // Edge cases; can cause array out of bounds
        if (newMask.Length > 1)
        {
          if (!newMask[1]) { newMask[0] = false; }
          if (!newMask[newMask.Length - 2]) { newMask[newMask.Length - 1] = false; }
        }

        for (int i = 1; i < newMask.Length - 1; i++)
        {
          if (!_mask[i - 1] || !newMask[i + 1])
          { newMask[i] = false; }
        }

        return new MaskedString(Text, newMask);
      }
      public MaskedString Substring(int start) => new MaskedString(Text.Substring(start), _mask.Slice(start, _mask.Length));
      public MaskedString Substring(int start, int length) => new MaskedString(Text.Substring(start, length), _mask.Slice(start, start+length));
      /// <summary>
      /// The casing variants reuse the same mask array instead of copying it.
      /// </summary>
      public MaskedString ToLower() => new MaskedString(Text?.ToLowerInvariant(), _mask);
      public MaskedString ToUpper() => new MaskedString(Text?.ToUpperInvariant(), _mask);

      private readonly string _text;
      private readonly bool[] _mask;
      private int _maskedCount;
    }
}
