using Grasshopper2.Types.Conversion;

namespace Grasshopper2.Data;

/// <summary>
/// Carries information about conversion messages.
/// </summary>
public sealed class ConversionRecord
{
  /// <summary>
  /// One set per Merit value, indexed by its numeric value and created on first use; Merit values
  /// must stay below 6.
  /// </summary>
  readonly HashSet<string>?[] _records;
  readonly object _lock = new object();

  /// <summary>
  /// Initializes a new conversion record result.
  /// </summary>
  public ConversionRecord()
  {
    _records = new HashSet<string>?[6];
  }

  /// <summary>
  /// Total number of messages.
  /// </summary>
  public int Count
  {
    // Reads take no lock, so counting or enumerating while another thread adds can see a set
    // mid-change.
    get
    {
      int sum = 0;
      foreach (var remark in _records)
        if (remark is not null)
          sum += remark.Count;

      return sum;
    }
  }

  /// <summary>
  /// Gets the number of messages with a specific <see cref="Merit"/>.
  /// </summary>
  public int CategoryCount(Merit merit)
  {
    var records = _records[(int)merit];
    if (records is null) return 0;
    return records.Count;
  }

  /// <summary>
  /// Gets all messages of the specified category.
  /// </summary>
  public IEnumerable<string> Messages(Merit merit)
  {
    int i = (int)merit;
    return _records[i] ?? Enumerable.Empty<string>();
  }

  /// <summary>
  /// Gets all messages.
  /// </summary>
  public IEnumerable<(Merit merit, string message)> AllMessages
  {
    get
    {
      for (int i = 0; i < _records.Length; i++)
        if (_records[i] is { } records)
          foreach (string? remark in records)
            yield return ((Merit)i, remark);
    }
  }

  /// <summary>
  /// Adds another message.
  /// </summary>
  public void Add(Merit merit, string message)
  {
    if (string.IsNullOrWhiteSpace(message)) return;
    int i = (int)merit;

    lock (_lock)
    {
      _records[i] ??= new HashSet<string>();
      // The set drops duplicates, so adding the same message twice counts it once.
      _records[i]!.Add(message);
    }
  }
}
