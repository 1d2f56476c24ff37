/*
 * Identifies a wire by its source and target ids alone, with a hash cached at construction and
 * kept through storing and reading. Its `GuidToHash` also seeds the hash of `WireData`.
 */
using GrasshopperIO;
using System;

namespace Grasshopper2.Doc
{
  [IoId("00000000-bdcf-4f27-a11e-3698185f4d44")]
  public struct WireEnds : IEquatable<WireEnds>, IComparable<WireEnds>, IStorable
  {
    /// <summary>
    /// Built through the private constructor because the public one rejects empty guids.
    /// </summary>
    public static readonly WireEnds Empty = new WireEnds(true);
    readonly Guid _source;
    readonly Guid _target;

    readonly int _hash;

    #region io
    /// <summary>
    /// Creates a new wire-end pair from a source to a target id.
    /// </summary>
    public WireEnds(Guid source, Guid target)
    {
      if (source == Guid.Empty)
        throw new ArgumentNullException(nameof(source));
      if (target == Guid.Empty)
        throw new ArgumentNullException(nameof(target));
      _source = source;
      _target = target;
      _hash = GuidToHash(source, target);
    }

    private WireEnds(bool privateContructor)
    {
      _source = Guid.Empty;
      _target = Guid.Empty;
      _hash = GuidToHash(Source, Target);
    }

    /// <summary>
    /// `*` binds tighter than `^`, so each guid hash is scaled by its own prime before combining;
    /// with different primes, swapping source and target generally gives a different hash.
    /// </summary>
    internal static int GuidToHash(Guid a, Guid b) => Maths.NthPrime(12) * a.GetHashCode() ^ Maths.NthPrime(23) * b.GetHashCode();

    /// <summary>
    /// io constructor
    /// </summary>
    public WireEnds(IReader reader)
    {
      // Unlike the public constructor, this does not check for empty ids, so `Empty` can be read
      // back.
      _source = reader.Guid128(nameof(Source));
      _target = reader.Guid128(nameof(Target));
      _hash = reader.Integer32(nameof(_hash));
    }

    void IStorable.Store(IWriter writer)
    {
      writer.Guid128(nameof(Source), Source);
      writer.Guid128(nameof(Target), Target);
      writer.Integer32(nameof(_hash), _hash);
    }
    #endregion

    public readonly Guid Source => _source;
    public readonly Guid Target => _target;

    public override int GetHashCode() => _hash;
    public override bool Equals(object? obj)
    {
      if (obj is WireEnds w)
        return Equals(w);
      return false;
    }
    public bool Equals(WireEnds other)
    {
      // The hash comparison is only an early exit; both ids must still match.
      if (_hash.Equals(other._hash))
        if (_source.Equals(other._source))
          return _target.Equals(other._target);
      return false;
    }

    public int CompareTo(WireEnds other)
    {
      var compareValue = _source.CompareTo(other._source);
      if (compareValue != 0)
        return compareValue;
      return _target.CompareTo(other._target);
    }

    public override string ToString() => $"{_source} → {_target}";
  }
}
