/*
 * Holds five optional editor layout switches, where null means "not set", and merges, compares and
 * serializes them. The operators combine two layouts field by field, and Equals compares the
 * values' hash codes. Read and Write map each switch to a named boolean key and skip unset
 * switches, so stored data carries only the switches that were chosen.
 */
using Rhino.Runtime.Code.Serialization;

#pragma warning disable CA2225

namespace RhinoCodeEditor.Editor
{
  internal struct LayoutOptions : IEquatable<LayoutOptions>, ISerializable
  {
    /// <summary>
    /// Default value with every switch null; Options.HasEditorLayout compares against it to tell
    /// whether a layout was set at all.
    /// </summary>
    public static LayoutOptions Empty { get; } = new LayoutOptions();

    #region · Properties ·

    public bool? ShowDashboard { get; set; }

    public bool? CompactDashboard { get; set; }

    public bool? CompactTabs { get; set; }

    public bool? CompactBrowser { get; set; }

    public bool? CompactConsole { get; set; }

    /////

    public LayoutOptions(LayoutOptions options)
    {
      ShowDashboard = options.ShowDashboard;
      CompactDashboard = options.CompactDashboard;
      CompactTabs = options.CompactTabs;
      CompactBrowser = options.CompactBrowser;
      CompactConsole = options.CompactConsole;
    }

    #endregion

    #region · Operations ·

    public static bool operator ==(LayoutOptions left, LayoutOptions right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(LayoutOptions left, LayoutOptions right)
    {
      return !left.Equals(right);
    }

    /// <summary>
    /// Keeps a switch only where both sides agree, and any disagreement yields null. For example,
    /// left ShowDashboard true and right false gives null, both true gives true, and both null
    /// stays null.
    /// </summary>
    public static LayoutOptions operator &(LayoutOptions left, LayoutOptions right)
    {
      var options = new LayoutOptions();

      options.ShowDashboard = right.ShowDashboard == left.ShowDashboard ? left.ShowDashboard : options.ShowDashboard;
      options.CompactDashboard = right.CompactDashboard == left.CompactDashboard ? left.CompactDashboard : options.CompactDashboard;
      options.CompactTabs = right.CompactTabs == left.CompactTabs ? left.CompactTabs : options.CompactTabs;
      options.CompactBrowser = right.CompactBrowser == left.CompactBrowser ? left.CompactBrowser : options.CompactBrowser;
      options.CompactConsole = right.CompactConsole == left.CompactConsole ? left.CompactConsole : options.CompactConsole;

      return options;
    }

    /// <summary>
    /// Lays right over left: each switch set on the right wins, and a null on the right falls back
    /// to the left value. For example, left CompactTabs true with right null gives true, and with
    /// right false gives false.
    /// </summary>
    public static LayoutOptions operator |(LayoutOptions left, LayoutOptions right)
    {
      var options = new LayoutOptions();

      options.ShowDashboard = right.ShowDashboard ?? left.ShowDashboard;
      options.CompactDashboard = right.CompactDashboard ?? left.CompactDashboard;
      options.CompactTabs = right.CompactTabs ?? left.CompactTabs;
      options.CompactBrowser = right.CompactBrowser ?? left.CompactBrowser;
      options.CompactConsole = right.CompactConsole ?? left.CompactConsole;

      return options;
    }

    /// <summary>
    /// Computes the same right-over-left overlay as the | operator.
    /// </summary>
    public static LayoutOptions operator ^(LayoutOptions left, LayoutOptions right)
    {
      return new LayoutOptions
      {
        ShowDashboard = right.ShowDashboard ?? left.ShowDashboard,
        CompactDashboard = right.CompactDashboard ?? left.CompactDashboard,
        CompactTabs = right.CompactTabs ?? left.CompactTabs,
        CompactBrowser = right.CompactBrowser ?? left.CompactBrowser,
        CompactConsole = right.CompactConsole ?? left.CompactConsole,
      };
    }

    /////

    public bool Equals(LayoutOptions other)
    {
      // Equality rests on GetHashCode, so two layouts count as equal exactly when their hashes
      // match.
      return GetHashCode() == other.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      return obj is LayoutOptions other && Equals(other);
    }

    public override int GetHashCode()
    {
      // Each switch adds 1 for true, 0 for false and -1 for null, so for Empty the hash runs 17,
      // 390, 8969, 206286, 4744577, 109125270.
      var hash = 17;

      hash = hash * 23 + (ShowDashboard?.GetHashCode() ?? -1);
      hash = hash * 23 + (CompactDashboard?.GetHashCode() ?? -1);
      hash = hash * 23 + (CompactTabs?.GetHashCode() ?? -1);
      hash = hash * 23 + (CompactBrowser?.GetHashCode() ?? -1);
      hash = hash * 23 + (CompactConsole?.GetHashCode() ?? -1);

      return hash;
    }

    #endregion

    #region · ISerializable ·

    public void Read(IReader reader)
    {
      // A missing key leaves the current value untouched, so reading over an existing layout only
      // overrides the keys present in the data.
      if (reader.TryReadBoolean("dashboard", out var showDashboard))
        ShowDashboard = showDashboard;

      if (reader.TryReadBoolean("compactDashboard", out var compactDashboard))
        CompactDashboard = compactDashboard;

      if (reader.TryReadBoolean("compactTabs", out var compactTabs))
        CompactTabs = compactTabs;

      if (reader.TryReadBoolean("compactBrowser", out var compactBrowser))
        CompactBrowser = compactBrowser;

      // Accepts the "compactTerminal" key first and otherwise "compactConsole"; Write only emits
      // "compactConsole".
      if (reader.TryReadBoolean("compactTerminal", out var compactConsole)
        || reader.TryReadBoolean("compactConsole", out compactConsole))
        CompactConsole = compactConsole;
    }

    public void Write(IWriter writer)
    {
      // Null switches are not written, so reading the output into a fresh value leaves them null.
      if (ShowDashboard is bool showDashboard)
        writer.WriteBoolean("dashboard", showDashboard);

      if (CompactDashboard is bool compactDashboard)
        writer.WriteBoolean("compactDashboard", compactDashboard);

      if (CompactTabs is bool compactTabs)
        writer.WriteBoolean("compactTabs", compactTabs);

      if (CompactBrowser is bool compactBrowser)
        writer.WriteBoolean("compactBrowser", compactBrowser);

      if (CompactConsole is bool compactConsole)
        writer.WriteBoolean("compactConsole", compactConsole);
    }

    #endregion
  }
}
