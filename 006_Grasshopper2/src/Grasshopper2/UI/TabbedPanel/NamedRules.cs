/*
 * Pairs a name with a Rules set and keeps a link to the instance it was derived from. WithName and
 * WithRules return this when nothing changes, and otherwise a new instance whose Previous is the
 * current one, so the chain records each edit. Store writes the rules text into a settings folder
 * under the name. Load reads it back and turns rejected lines into note rules.
 */
using System;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.TabbedPanel;

/// <summary>
/// Represents a named <see cref="Rules"/> object.
/// </summary>
public sealed class NamedRules : IEquatable<NamedRules>
{
  #region public members

  #region Constructors

  /// <summary>
  /// A blank name throws; null rules become Rules.Empty so Rules is never null.
  /// </summary>
  public NamedRules(string name, Rules rules, NamedRules previous = null)
  {
    if (string.IsNullOrWhiteSpace(name))
      throw new ArgumentNullException(nameof(name));

    Name = name;
    Rules = rules ?? Rules.Empty;
    Previous = previous;
  }

  #endregion

  #region properties
  /// <summary>
  /// The comparison ignores case, so "none" or "DEFAULT" also count as predefined.
  /// </summary>
  public bool Predefined => IsPredefinedName(Name);

  internal static bool IsPredefinedName(string name)
  {
    if (string.Equals(name, NothingRules, StringComparison.OrdinalIgnoreCase)) return true;
    if (string.Equals(name, DefaultRules, StringComparison.OrdinalIgnoreCase)) return true;

    return false;
  }

  /// <summary>
  /// Gets the name of this container.
  /// </summary>
  public string Name { get; }

  /// <summary>
  /// Gets the wrapped <see cref="Rules"/> object.
  /// </summary>
  public Rules Rules { get; }

  /// <summary>
  /// Gets the previous name and rules.
  /// </summary>
  public NamedRules Previous { get; }

  #endregion

  #region methods

  public NamedRules WithName(string newName)
  {
    if (string.IsNullOrWhiteSpace(newName))
      return this;

    if (string.Equals(Name,newName,StringComparison.Ordinal))
      return this;

    return new NamedRules(newName,Rules,this);
  }

  public NamedRules WithRules(Rules newRules)
  {
    if (newRules == null)
      newRules = Rules.Empty;

    if (Rules.Equals(newRules))
      return this;

    return new NamedRules(Name,newRules,this);
  }

  public override string ToString()
  {
    return Rules.ToString();
  }

  #region IO

  public const string Extension=".rules";

  /// <summary>
  /// Predefined names are never written; any exception is logged and reported as false instead of
  /// propagating.
  /// </summary>
  public bool Store(SettingsFolder folder)
  {
    if (Predefined)
      return false;

    try
    {
      folder.SetText(Name,Rules.ToString());
      return true;
    }
    catch (Exception ex)
    {
      Logger.Add(ex,$"NamedRules.Store(\"{folder.Folder}\")");
      return false;
    }
  }

  public const string NothingRules="None";
  public const string DefaultRules="Default";

  public static NamedRules Load(SettingsFolder folder, string name)
  {
    // Only an exact, case-sensitive match on "None" skips the folder; when no text is found,
    // placeholder text naming the rule set is parsed instead.
    if (string.Equals(name,NothingRules))
      return new NamedRules(NothingRules,Rules.Empty);

    var text = folder.GetText(name) ?? $"# Named rules '{name}' could not be loaded.";
    var rules = Rules.FromString(text,out var bad);
    if (rules==null)
      rules = Rules.Empty;

    // Each rejected entry is appended as a note rule, so it stays visible instead of being
    // dropped.
    if (!bad.IsNullOrEmpty())
    {
      foreach (var notes in bad)
      {
        rules = rules.Add(Rule.CreateNote(notes));
      }
    }

    return new NamedRules(name,rules);
  }

  #endregion

  #endregion

  #region interface implementation

  /// <summary>
  /// Names are compared case-sensitively here, unlike IsPredefinedName, and Previous is ignored, so
  /// instances with different histories can be equal.
  /// </summary>
  public bool Equals(NamedRules other)
  {
    if (other == null)
      return false;

    if (!string.Equals(Name,other.Name))
      return false;

    return Rules.Equals(other.Rules);
  }

  #endregion

  #endregion
}
