/*
 * Holds five optional layout switches for the editor, where null means "not specified" rather than
 * false. Instances combine through operators: & keeps only the settings two instances agree on,
 * while | and ^ lay the right side's set values over the left's. Equality and hashing treat null,
 * false and true as three separate states per setting, and Read and Write persist only the
 * settings that have a value.
 */
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

/// <summary>
/// Provides information to the editor on how to lay out its components.
/// </summary>
public struct LayoutOptions : IEquatable<LayoutOptions>, ISerializable
{
  #region Static members

  /// <summary>
  /// Gets an empty <see cref="LayoutOptions"/> structure.
  /// </summary>
  public static LayoutOptions Empty { get; } 
    = new LayoutOptions();


  #endregion

  #region Properties

  public bool? ShowDashboard { get; set; }

  public bool? CompactDashboard { get; set; }

  public bool? CompactTabs { get; set; }

  public bool? CompactBrowser { get; set; }

  public bool? CompactConsole { get; set; }

  #endregion

  #region Constructors
  public LayoutOptions(LayoutOptions options)
  {
    ShowDashboard = options.ShowDashboard;
    CompactDashboard = options.CompactDashboard;
    CompactTabs = options.CompactTabs;
    CompactBrowser = options.CompactBrowser;
    CompactConsole = options.CompactConsole;
  }
  #endregion

  #region Operators
  public static bool operator ==(LayoutOptions left, LayoutOptions right)
  {
    return left.Equals(right);
  }

  public static bool operator !=(LayoutOptions left, LayoutOptions right)
  {
    return !left.Equals(right);
  }

  /// <summary>
  /// Keeps a setting only where both sides hold the same value, including both null; any
  /// disagreement gives null. For example, ShowDashboard true &amp; true stays true, while true
  /// &amp; false or true &amp; null becomes null.
  /// </summary>
  public static LayoutOptions operator &(LayoutOptions left, LayoutOptions right)
  {
    return new LayoutOptions
    {
      ShowDashboard = right.ShowDashboard == left.ShowDashboard ? left.ShowDashboard : null,
      CompactDashboard = right.CompactDashboard == left.CompactDashboard ? left.CompactDashboard : null,
      CompactTabs = right.CompactTabs == left.CompactTabs ? left.CompactTabs : null,
      CompactBrowser = right.CompactBrowser == left.CompactBrowser ? left.CompactBrowser : null,
      CompactConsole = right.CompactConsole == left.CompactConsole ? left.CompactConsole : null,
    };
  }

  /// <summary>
  /// Lays right over left per setting: a set value on the right wins, otherwise the left value is
  /// kept. For example, left CompactTabs true with right CompactTabs null and CompactConsole false
  /// gives CompactTabs true and CompactConsole false.
  /// </summary>
  public static LayoutOptions operator |(LayoutOptions left, LayoutOptions right)
  {
    return new LayoutOptions
    {
      ShowDashboard = right.ShowDashboard.HasValue ? right.ShowDashboard : left.ShowDashboard,
      CompactDashboard = right.CompactDashboard.HasValue ? right.CompactDashboard : left.CompactDashboard,
      CompactTabs = right.CompactTabs.HasValue ? right.CompactTabs : left.CompactTabs,
      CompactBrowser = right.CompactBrowser.HasValue ? right.CompactBrowser : left.CompactBrowser,
      CompactConsole = right.CompactConsole.HasValue ? right.CompactConsole : left.CompactConsole,
    };
  }

  /// <summary>
  /// Applies the same per-setting rule as |: the right value when it has one, otherwise the left.
  /// </summary>
  public static LayoutOptions operator ^(LayoutOptions left, LayoutOptions right)
  {
    return new LayoutOptions
    {
      ShowDashboard = right.ShowDashboard.HasValue ? right.ShowDashboard : left.ShowDashboard,
      CompactDashboard = right.CompactDashboard.HasValue ? right.CompactDashboard : left.CompactDashboard,
      CompactTabs = right.CompactTabs.HasValue ? right.CompactTabs : left.CompactTabs,
      CompactBrowser = right.CompactBrowser.HasValue ? right.CompactBrowser : left.CompactBrowser,
      CompactConsole = right.CompactConsole.HasValue ? right.CompactConsole : left.CompactConsole,
    };
  }

  #endregion

  #region Methods

  /// <summary>
  /// Compares hash codes. Each setting adds -1, 0 or 1 before being scaled by a power of 23, so
  /// every combination of the five settings gets its own hash, and this gives the same result as a
  /// setting-by-setting comparison.
  /// </summary>
  public bool Equals(LayoutOptions other)
  {
    return GetHashCode() == other.GetHashCode();
  }

  public override bool Equals(object? obj)
  {
    return obj is LayoutOptions options && Equals(options);
  }

  public override int GetHashCode()
  {
    // Null maps to -1 and a bool to its hash (0 for false, 1 for true). With all settings null, as
    // in Empty, the result is 109125270: 391 plus -1 gives 390, and each further step multiplies
    // by 23 and adds -1.
    return unchecked((((((17 * 23) 
      + (ShowDashboard.HasValue ? ShowDashboard.Value.GetHashCode() : -1)) * 23
      + (CompactDashboard.HasValue ? CompactDashboard.Value.GetHashCode() : -1)) * 23
      + (CompactTabs.HasValue ? CompactTabs.Value.GetHashCode() : -1)) * 23
      + (CompactBrowser.HasValue ? CompactBrowser.Value.GetHashCode() : -1)) * 23
      + (CompactConsole.HasValue ? CompactConsole.Value.GetHashCode() : -1));
  }

  #endregion

  #region ISerializable

  public void Read(IReader reader)
  {
    // Settings whose key is absent keep their current value, so reading into an existing instance
    // only overrides what the data contains.
    if (reader.TryReadBoolean("dashboard", out var value)) 
      ShowDashboard = value;

    if (reader.TryReadBoolean("compactDashboard", out value)) 
      CompactDashboard = value;

    if (reader.TryReadBoolean("compactTabs", out value))
      CompactTabs = value;

    if (reader.TryReadBoolean("compactBrowser", out value)) 
      CompactBrowser = value;

    // The "compactTerminal" key is tried first and "compactConsole" only if it is absent, while
    // Write only ever emits "compactConsole".
    if (reader.TryReadBoolean("compactTerminal", out value)
        || reader.TryReadBoolean("compactConsole", out value))
      CompactConsole = value;
  }

  public void Write(IWriter writer)
  {
    // Null settings are omitted, so they stay null after a Write and Read round trip.
    if (ShowDashboard != null)
      writer.WriteBoolean("dashboard", ShowDashboard.Value);

    if (CompactDashboard != null)
      writer.WriteBoolean("compactDashboard", CompactDashboard.Value);

    if (CompactTabs != null)
      writer.WriteBoolean("compactTabs", CompactTabs.Value);

    if (CompactBrowser != null)
      writer.WriteBoolean("compactBrowser", CompactBrowser.Value);

    if (CompactConsole != null)
      writer.WriteBoolean("compactConsole", CompactConsole.Value);
  }
  #endregion
}
