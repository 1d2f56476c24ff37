using System;

namespace Grasshopper2.Types;

/// <summary>
/// Define some missing data with message.
/// </summary>
public readonly struct MissingData : IEquatable<MissingData>, IComparable<MissingData>
{
  /// <summary>
  /// The reason why this instance is missing.
  /// </summary>
  public readonly MissingDataReason Reason = MissingDataReason.Error;

  /// <summary>
  /// The message detailing why the instance is missing.
  /// </summary>
  public readonly string Message = string.Empty;

  /// <summary>
  /// Construct new instance
  /// </summary>
  public MissingData(MissingDataReason kind, string message)
  {
    // The range check assumes Error and DebugStop are the lowest and highest reason values; a
    // reason added outside them would be rejected here.
    if (kind < MissingDataReason.Error || kind > MissingDataReason.DebugStop)
      throw new ArgumentException(nameof(message) + " is out of range");

    // A missing value always carries a non-empty message, so Message is never null or empty for
    // instances built through this constructor.
    if (string.IsNullOrEmpty(message))
      throw new ArgumentNullException(nameof(message));

    Reason = kind;
    Message = message;
  }

  #region IEquatable<MissingData>
  /// <inheritdoc/>
  public static bool operator !=(MissingData left, MissingData right)
  {
    return !left.Equals(right);
  }

  /// <inheritdoc/>
  public static bool operator ==(MissingData left, MissingData right)
  {
    return left.Equals(right);
  }

  /// <inheritdoc/>
  public int CompareTo(MissingData other)
  {
    // Orders by reason first, then by message using culture-sensitive string comparison.
    int v = Reason.CompareTo(other.Reason);
    return v == 0 ? Message.CompareTo(other.Message) : v;
  }
  /// <inheritdoc/>
  public bool Equals(MissingData other)
  {
    // Two DebugStop values are equal whatever their messages, which matches hashing on Reason
    // alone.
    if (Reason == MissingDataReason.DebugStop && Reason == other.Reason) return true; // Always think debug instances missing data as equal.
    return Reason == other.Reason && Message == other.Message;
  }
  /// <inheritdoc/>
  public override bool Equals(object obj)
  {
    return obj is MissingData other ? Equals(other) : base.Equals(obj);
  }
  /// <inheritdoc/>
  public override int GetHashCode()
  {
    // Hashes only the reason, so equal values always hash alike, including DebugStop pairs whose
    // messages differ.
    return Reason.GetHashCode();
  }
  #endregion
}
