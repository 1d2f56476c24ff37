/*
 * Builds immutable chains of Guids by appending with the + operator, each chain pointing at its
 * shorter lead. Length and hash are derived from the lead at construction, so equality can reject
 * cheaply before walking the chain. MarkovLink separately holds a source and target Guid with
 * their indices and a precomputed hash.
 */
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Doc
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

      _hash = 0;
      // Each field gets its own multiplier, so swapping source and target usually changes the
      // hash.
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
      Tail = tail;
      Lead = lead;

      Length = lead == null ? 1 : lead.Length + 1;
      if (lead == null)
        _hashCode = tail.GetHashCode();
      else
        _hashCode = lead._hashCode ^ tail.GetHashCode() * Maths.NthPrime(lead.Length + 10);
    }

    public override int GetHashCode() => _hashCode;

    public override string ToString()
    {
      if (Lead is null) return Tail.ToString("N");
      return Lead.ToString() + " → " + Tail.ToString("N");
    }

    public override bool Equals(object obj) => obj is MarkovChain other && Equals(other);
    public bool Equals(MarkovChain other)
    {
      if (other is null) return false;
      // Cheap hash and length checks come before the recursive walk through the leads.
      if (_hashCode != other._hashCode) return false;
      if (Length != other.Length) return false;
      if (Tail != other.Tail) return false;
      // Equal lengths mean a null Lead here implies other.Lead is null too.
      return Lead is null || Lead.Equals(other.Lead);
    }

    public static MarkovChain operator +(MarkovChain chain, Guid tail) => new MarkovChain(tail, chain);

    public MarkovChain Lead { get; }
    public Guid Tail { get; }
    public int Length { get; }

    /// <summary>
    /// For a chain built as A+B+C, ChainBackwards yields C,B,A and ChainForwards yields A,B,C.
    /// </summary>
    public IEnumerable<Guid> ChainBackwards => Lead is null ? Enumerable.Repeat(Tail, 1) : Lead.ChainBackwards.Prepend(Tail);
    public IEnumerable<Guid> ChainForwards => Lead is null ? Enumerable.Repeat(Tail, 1) : Lead.ChainForwards.Append(Tail);
  }
}
