using System;
using Grasshopper.Parameters;
using Grasshopper.Undo;
using GrasshopperIO;

namespace Grasshopper.Doc
{
  /// <summary>
  /// <para>
  /// Describes a connection between two <see cref="IDocumentObject"/> instances using its instance
  /// guids.
  /// </para>
  /// </summary>
  [IoId("00000000-bdcf-4f27-a11e-3698185f4d44")]
  public struct WireEnds : IEquatable<WireEnds>, IComparable<WireEnds>, IStorable
  {
    /// <summary>
    /// The only way to obtain a WireEnds with empty guids; the public constructor rejects them.
    /// </summary>
    public static readonly WireEnds Empty = new WireEnds(true);

    private readonly int _hash;

    /// <summary>
    /// Initializes a new instance of the <see cref="WireEnds"/> struct.
    /// </summary>
    public WireEnds(Guid source, Guid target)
    {
      // Empty guids are reserved for Empty, so a real wire always names two objects.
      if (source == Guid.Empty) throw new ArgumentNullException(nameof(source));
      if (target == Guid.Empty) throw new ArgumentNullException(nameof(target));

      Source = source;
      Target = target;
      _hash  = GuidToHash(source, target);
    }

    private WireEnds(bool privateContructor)
    {
      Source = Guid.Empty;
      Target = Guid.Empty;
      _hash  = GuidToHash(Guid.Empty, Guid.Empty);
    }

    /// <summary>
    /// Order-sensitive: different primes weight each end, so A → B and B → A usually differ in
    /// hash, and Equals still checks the guids.
    /// </summary>
    internal static int GuidToHash(Guid a, Guid b)
    {
      // Guid is 128 bits, just return a 32-bit subset.
      // Multiply by different prime numbers so that A → B and B → A
      // do not hash the same, and tests like A → A are not accidentally true.
      return Maths.NthPrime(12) * a.GetHashCode() ^ Maths.NthPrime(23) * b.GetHashCode();
    }

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    /// <param name="reader"></param>
    public WireEnds(IReader reader)
    {
      Source = reader.Guid128("Source");
      Target = reader.Guid128("Target");

      // The hash is stored and restored rather than recomputed, so it depends on the persisted
      // value matching GuidToHash.
      _hash = reader.Integer32("_hash");
    }

    void IStorable.Store(IWriter writer)
    {
      writer.Guid128("Source", Source);
      writer.Guid128("Target", Target);

      writer.Integer32("_hash", _hash);
    }

    /// <summary>
    /// Instance guid of the <see cref="IParameter"/> source.
    /// </summary>
    public Guid Source { get; }

    /// <summary>
    /// Instance guid of the <see cref="IParameter"/> target.
    /// </summary>
    public Guid Target { get; }

    public override int GetHashCode() => _hash;

    public override bool Equals(object obj)
    {
      if (obj is WireEnds data)
        return Equals(data);
      return false;
    }

    public bool Equals(WireEnds other)
    {
      // The cached hash gives a cheap early exit before the guid comparisons.
      if (_hash.Equals(other._hash))
        if (Source.Equals(other.Source))
          return Target.Equals(other.Target);

      return false;
    }

    /// <summary>
    /// Orders by source, then target; the hash plays no part in ordering.
    /// </summary>
    public int CompareTo(WireEnds other)
    {
      int res = Source.CompareTo(other.Source);
      if (res != 0) return res;

      return Target.CompareTo(other.Target);
    }

    public override string ToString()
    {
      return $"{Source} → {Target}";
    }
  }

  /// <summary>
  /// <para>
  /// Describes a connection between two <see cref="IDocumentObject"/> instances using its instance
  /// guids. It is strongly recommended to use the source index.
  /// </para>
  /// </summary>
  [IoId("00000000-3adc-4a53-917a-f6aa95c83138")]
  public struct WireData : IEquatable<WireData>, IComparable<WireData>, IStorable
  {
    private readonly int _hash;

    /// <summary>
    /// Create a <see cref="WireData"/> instance from two parameters.
    /// </summary>
    /// <param name="source">Source parameter.</param>
    /// <param name="target">Target parameter.</param>
    /// <param name="data">A filled <see cref="WireData"/> instance if the operation succeeded. 
    /// Check the return result of this method to determine whether this structure is valid.</param>
    /// <returns>True if the parameters are sources and targets respectively faces and that they are connected.</returns>
    public static bool TryCreate(IParameter source, IParameter target, out WireData data)
    {
      // Both directions must agree: the target is listed at the source and the source at the
      // target, otherwise there is no wire.
      int sourceIndex = source.Outputs.IndexOf(target.InstanceId);
      int targetIndex = target.Inputs.IndexOf(source.InstanceId);
      if (sourceIndex < 0 || targetIndex < 0)
      {
        data = default;
        return false;
      }

      data = new WireData(source.InstanceId, target.InstanceId, sourceIndex, targetIndex);
      return true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WireData"/> struct.
    /// </summary>
    public WireData(Guid source, Guid target, int sourceIndex, int targetIndex)
    {
      if (source == Guid.Empty) throw new ArgumentNullException(nameof(source));
      if (target == Guid.Empty) throw new ArgumentNullException(nameof(target));

      Source      = source;
      Target      = target;
      // Negative indices map to int.MaxValue, so an unknown index sorts after every real one.
      SourceIndex = sourceIndex < 0 ? int.MaxValue : sourceIndex;
      TargetIndex = targetIndex < 0 ? int.MaxValue : targetIndex;

      // Extends the WireEnds hash with both indices, so wires between the same pair at different
      // slots usually hash differently.
      _hash = WireEnds.GuidToHash(source, target);
      _hash ^= Maths.NthPrime(37) * SourceIndex.GetHashCode();
      _hash ^= Maths.NthPrime(39) * TargetIndex.GetHashCode();
    }

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    /// <param name="reader"></param>
    public WireData(IReader reader)
    {
      Source      = reader.Guid128("Source");
      Target      = reader.Guid128("Target");
      SourceIndex = reader.Integer32("SourceIndex");
      TargetIndex = reader.Integer32("TargetIndex");

      _hash = reader.Integer32("_hash");
    }

    void IStorable.Store(IWriter writer)
    {
      writer.Guid128("Source", Source);
      writer.Guid128("Target", Target);
      writer.Integer32("SourceIndex", SourceIndex);
      writer.Integer32("TargetIndex", TargetIndex);

      writer.Integer32("_hash", _hash);
    }

    /// <summary>
    /// Instance guid of the <see cref="IParameter"/> source.
    /// </summary>
    public Guid Source { get; }

    /// <summary>
    /// Instance guid of the <see cref="IParameter"/> target.
    /// </summary>
    public Guid Target { get; }

    /// <summary>
    /// Output index at the source.
    /// </summary>
    public int SourceIndex { get; }

    /// <summary>
    /// Input index at the target.
    /// </summary>
    public int TargetIndex { get; }

    public override int GetHashCode() => _hash;

    public override bool Equals(object obj)
    {
      if (obj is WireData data)
        return Equals(data);
      return false;
    }

    public bool Equals(WireData other)
    {
      if (_hash.Equals(other._hash))
        if (Source.Equals(other.Source))
          if (Target.Equals(other.Target) && SourceIndex == other.SourceIndex)
            return TargetIndex == other.TargetIndex;

      return false;
    }

    public int CompareTo(WireData other)
    {
      int res = Source.CompareTo(other.Source);
      if (res != 0) return res;
      res = Target.CompareTo(other.Target);
      if (res != 0) return res;
      res = SourceIndex.CompareTo(other.SourceIndex);
      if (res != 0) return res;
      res = TargetIndex.CompareTo(other.TargetIndex);
      if (res != 0) return res;

      return 0;
    }

    public override string ToString()
    {
      return $"{Source}[{SourceIndex}] → {Target}[{TargetIndex}]";
    }

    public bool TryConnect(Document document, ActionList undo = null)
    {
      IParameter source = document.Objects.FindParameter(Source);
      if (source == null) return false;

      IParameter target = document.Objects.FindParameter(Target);
      if (target == null) return false;

      return Connections.Connect(source, target, SourceIndex, TargetIndex, undo);
    }

    public bool TryDisconnect(Document document, ActionList undo = null)
    {
      IParameter source = document.Objects.FindParameter(Source);
      if (source == null) return false;

      IParameter target = document.Objects.FindParameter(Target);
      if (target == null) return false;

      // Indices are not used here; disconnection goes by the source and target pair only.
      return Connections.Disconnect(source, target, undo);
    }
  }
}
