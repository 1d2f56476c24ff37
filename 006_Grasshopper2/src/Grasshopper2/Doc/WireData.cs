/*
 * Describes one wire between two parameters by their instance ids plus the wire's position in each
 * end's list, and stores or restores it through the IO reader and writer. The hash is computed
 * once at construction, and `TryConnect` and `TryDisconnect` resolve the ids against a document.
 */
using Grasshopper2.Parameters;
using Grasshopper2.Undo;
using GrasshopperIO;
using System;

namespace Grasshopper2.Doc
{
  [IoId("00000000-3adc-4a53-917a-f6aa95c83138")]
  public struct WireData : IEquatable<WireData>, IComparable<WireData>, IStorable
  {
    readonly Guid _source;
    readonly Guid _target;
    readonly int _sourceIndex;
    readonly int _targetIndex;

    /// <summary>
    /// Cached at construction and returned by `GetHashCode`; after `Store` and the reader
    /// constructor it is the stored value, not a recomputed one.
    /// </summary>
    readonly int _hash;

    #region io
    /// <summary>
    /// The source index is the target's position in the source's outputs, and the target index is
    /// the source's position in the target's inputs; both lists must list the other parameter, or
    /// this fails.
    /// </summary>
    public static bool TryCreate(IParameter source, IParameter target, out WireData data)
    {
      var sourceIdx = source.Outputs.IndexOf(target.InstanceId);
      var targetIdx = target.Inputs.IndexOf(source.InstanceId);
      if (sourceIdx < 0 || targetIdx < 0)
      {
        // `default` has empty guids, which the public constructor would reject, so `data` must not
        // be used when this returns false.
        data = default;
        return false;
      }
      data = new WireData(source.InstanceId, target.InstanceId, sourceIdx, targetIdx);
      return true;
    }

    /// <summary>
    /// Creates a new wire description from a source to a target parameter, including the wire indices on both ends.
    /// Negative indices are stored as <see cref="int.MaxValue"/>.
    /// </summary>
    public WireData(Guid source, Guid target, int sourceIndex, int targetIndex)
    {
      if (source == Guid.Empty)
        throw new ArgumentNullException(nameof(source));
      if (target == Guid.Empty)
        throw new ArgumentNullException(nameof(target));
      _source = source;
      _target = target;
      // A negative index such as -1 becomes `int.MaxValue`, so `ToString` would print 2147483647
      // for that end.
      _sourceIndex = sourceIndex < 0 ? int.MaxValue : sourceIndex;
      _targetIndex = targetIndex < 0 ? int.MaxValue : targetIndex;

      // Reads the normalised index properties, so a -1 and a -5 index hash alike.
      _hash = WireEnds.GuidToHash(source, target);
      _hash ^= Maths.NthPrime(37) * SourceIndex.GetHashCode();
      _hash ^= Maths.NthPrime(39) * TargetIndex.GetHashCode();
    }

    /// <summary>
    /// io constructor
    /// </summary>
    public WireData(IReader reader)
    {
      _source = reader.Guid128(nameof(Source));
      _target = reader.Guid128(nameof(Target));
      _sourceIndex = reader.Integer32(nameof(SourceIndex));
      _targetIndex = reader.Integer32(nameof(TargetIndex));
      _hash = reader.Integer32(nameof(_hash));
    }

    void IStorable.Store(IWriter writer)
    {
      writer.Guid128(nameof(Source), Source);
      writer.Guid128(nameof(Target), Target);
      writer.Integer32(nameof(SourceIndex), SourceIndex);
      writer.Integer32(nameof(TargetIndex), TargetIndex);
      writer.Integer32(nameof(_hash), _hash);
    }
    #endregion

    public readonly Guid Source => _source;
    public readonly Guid Target => _target;
    public readonly int SourceIndex => _sourceIndex;
    public readonly int TargetIndex => _targetIndex;

    public override int GetHashCode() => _hash;
    public override bool Equals(object? obj)
    {
      if (obj is WireData w)
        return Equals(w);
      return false;
    }
    public bool Equals(WireData other)
    {
      // The cached hash is checked first as a cheap early exit; equal hashes still need all four
      // fields to match.
      if (_hash.Equals(other._hash))
        if (_source.Equals(other._source))
          if (_target.Equals(other._target) && _sourceIndex == other._sourceIndex)
            return _targetIndex == other._targetIndex;
      return false;
    }

    /// <summary>
    /// Orders by source, then target, then source index, then target index, and ignores the hash.
    /// </summary>
    public int CompareTo(WireData other)
    {
      var compareValue = _source.CompareTo(other._source);
      if (compareValue != 0)
        return compareValue;
      compareValue = _target.CompareTo(other._target);
      if (compareValue != 0)
        return compareValue;
      compareValue = _sourceIndex.CompareTo(other._sourceIndex);
      if (compareValue != 0)
        return compareValue;
      return _targetIndex.CompareTo(other._targetIndex);
    }

    public override string ToString() => $"{_source}[{SourceIndex}] → {_target}[{TargetIndex}]";

    public bool TryConnect(Document document, ActionList? undo = null)
    {
      if (document.Objects.FindParameter(_source) is not IParameter source)
        return false;
      if (document.Objects.FindParameter(_target) is not IParameter target)
        return false;
      // Returns false without touching the document when either id is not found as a parameter.
      return Connections.Connect(source, target, SourceIndex, TargetIndex, undo);
    }

    public bool TryDisconnect(Document document, ActionList? undo = null)
    {
      if (document.Objects.FindParameter(_source) is not IParameter source)
        return false;
      if (document.Objects.FindParameter(_target) is not IParameter target)
        return false;
      // Only the two parameters are passed here; the stored indices play no part in disconnecting.
      return Connections.Disconnect(source, target, undo);
    }
  }
}
