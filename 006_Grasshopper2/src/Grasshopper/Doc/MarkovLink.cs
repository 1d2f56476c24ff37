/*
 * MarkovLink stores a source and a target, each a Guid plus an index, with a hash computed once in
 * its constructor. MarkovChain is an immutable linked list of Guids: each node holds its newest
 * Guid as Tail and everything before it as Lead. Its length and hash are built from the lead's
 * values, and "+" returns a new, longer chain, leaving the old one untouched.
 */
using System;

namespace Grasshopper.Doc
{
  internal sealed class MarkovLink
  {
    public readonly Guid _idSource;
    public readonly Guid _idTarget;
    public readonly int _indexSource;
    public readonly int _indexTarget;
    public readonly int _hash;

    public MarkovLink(Guid idSource, int indexSource, Guid idTarget, int indexTarget)
    {
      _idSource = idSource;
      _idTarget = idTarget;
      _indexSource = indexSource;
      _indexTarget = indexTarget;

      // Each field is scaled by its own constant before the XOR, so equal values in different
      // fields do not simply cancel out.
      _hash = 0;
      _hash ^= idSource.GetHashCode() * 70657;
      _hash ^= idTarget.GetHashCode() * -87553;
      _hash ^= indexSource * 104729;
      _hash ^= indexTarget * -112979;
    }
  }

  internal sealed class MarkovChain : IEquatable<MarkovChain>
  {
    private readonly int _hashCode;

    public MarkovChain(Guid tail, MarkovChain lead = null)
    {
      this.Tail = tail;
      this.Lead = lead;
      this.Length = lead == null ? 1 : lead.Length + 1;

      // The lead's hash is reused, and the multiplier depends on the lead's length, so the
      // position of a Guid changes the hash.
      if (lead == null)
        _hashCode = tail.GetHashCode();
      else
        _hashCode = lead._hashCode ^ tail.GetHashCode() * Maths.NthPrime(lead.Length + 10);
    }

    public override int GetHashCode() => _hashCode;

    public override string ToString()
    {
      if (this.Lead == null)
        return this.Tail.ToString("N");

      return this.Lead.ToString() + " → " + this.Tail.ToString("N");
    }

    public override bool Equals(object obj) =>
        obj is MarkovChain chain && this.Equals(chain);

    public bool Equals(MarkovChain other)
    {
      if (other == null)
        return false;
      // The hash and length checks are cheap rejections; the recursion through the leads runs only
      // when both match.
      if (_hashCode != other._hashCode)
        return false;
      if (this.Length != other.Length)
        return false;
      if (this.Tail != other.Tail)
        return false;

      // The lengths already matched, so here other.Lead is null too.
      if (this.Lead == null)
        return true;

      return this.Lead.Equals(other.Lead);
    }

    #region operators

    public static MarkovChain operator +(MarkovChain chain, Guid tail) =>
        new MarkovChain(tail, chain);

    #endregion

    public MarkovChain Lead { get; }

    public Guid Tail { get; }

    public int Length { get; }

    /// <summary>
    /// For the chain A → B → C this yields C, B, A, and ChainForwards yields A, B, C; both recurse
    /// once per node.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Guid> ChainBackwards
    {
      get
      {
        if (this.Lead == null)
        {
          yield return this.Tail;
          yield break;
        }

        yield return this.Tail;
        foreach (var guid in this.Lead.ChainBackwards)
          yield return guid;
      }
    }

    public System.Collections.Generic.IEnumerable<Guid> ChainForwards
    {
      get
      {
        if (this.Lead == null)
        {
          yield return this.Tail;
          yield break;
        }

        foreach (var guid in this.Lead.ChainForwards)
          yield return guid;
        yield return this.Tail;
      }
    }
  }
}
