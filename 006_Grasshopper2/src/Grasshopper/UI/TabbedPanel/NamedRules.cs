using System;
using Grasshopper.Diagnostics;

namespace Grasshopper.UI.TabbedPanel
{
  /// <summary>
  /// Named Rules describe a complete ribbon layout.
  /// </summary>
  public sealed class NamedRules : IEquatable<NamedRules>
  {
    public const string Extension = ".rules";
    public const string NothingRules = "None";
    public const string DefaultRules = "Default";

    public NamedRules(string name, Rules? rules, NamedRules? previous = default)
    {
      // A blank name is rejected here, so Name is never null or whitespace.
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentNullException(nameof(name));

      Name = name;
      // Null rules become Rules.Empty, so Rules is never null.
      Rules = rules ?? Rules.Empty;
      Previous = previous;
    }

    /// <summary>
    /// Whether this name is predefined, and thus always valid.
    /// </summary>
    public bool Predefined => IsPredefinedName(Name);

    /// <summary>
    /// Whether a name is reserved and not allowed to be used by user-defined Rules.
    /// </summary>
    internal static bool IsPredefinedName(string name)
    {
      // Reserved names match regardless of case, so "default" is predefined too.
      if (string.Equals(name, NothingRules, StringComparison.OrdinalIgnoreCase))
        return true;
      if (string.Equals(name, DefaultRules, StringComparison.OrdinalIgnoreCase))
        return true;

      return false;
    }

    /// <summary>
    /// Name of the rule set.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Rules associated with this object.
    /// </summary>
    public Rules Rules { get; }

    /// <summary>
    /// Previous instance.
    /// </summary>
    public NamedRules? Previous { get; }

    /// <summary>
    /// Creates a new <see cref="NamedRules"/> with a different name.
    /// </summary>
    /// <param name="newName">Name the resulting object should have.</param>
    /// <returns>New object, or the same object if the new name matches the old one.</returns>
    public NamedRules WithName(string newName)
    {
      // A blank new name is ignored rather than thrown, unlike the constructor.
      if (string.IsNullOrWhiteSpace(newName))
        return this;
      if (string.Equals(Name, newName, StringComparison.Ordinal))
        return this;
      // The current object becomes Previous, linking a chain of earlier versions.
      return new NamedRules(newName, Rules, this);
    }

    /// <summary>
    /// Creates a new <see cref="NamedRules"/> with a different set of <see cref="Rules"/>.
    /// </summary>
    /// <param name="newRules">Rules the resulting object should have.</param>
    /// <returns>New object, or the old object if the new <see cref="Rules"/> are equivalent.</returns>
    public NamedRules WithRules(Rules? newRules)
    {
      if (newRules is null)
        newRules = Rules.Empty;
      // Equal rules return this, so no new link is added to the Previous chain.
      if (Rules.Equals(newRules))
        return this;
      return new NamedRules(Name, newRules, this);
    }

    public override string ToString() => Rules.ToString();

    /// <summary>
    /// Attempts to store this named rules object to a directory.
    /// </summary>
    public bool Store(SettingsFolder folder)
    {
      // Predefined rule sets are never written to disk.
      if (Predefined)
        return false;

      try
      {
        folder.SetText(Name, Rules.ToString());
        return true;
      }
      catch (Exception e)
      {
        // Failures are logged and reported as false instead of being thrown to the caller.
        Logger.Add(e, $"NamedRules.Store(\"{folder.Folder}\")");
        return false;
      }
    }

    /// <summary>
    /// Attempts to create a new named rule from a settings folder.
    /// </summary>
    public static NamedRules? Load(SettingsFolder folder, string name)
    {
      // Special case: the `None` rules.
      if (name == NothingRules)
        return new NamedRules(NothingRules, Rules.Empty);

      // The exact name "None" was handled above; any other casing of it falls through to the
      // folder lookup.
      string? text = folder.GetText(name);

      // A missing file still yields a rule set that holds a comment saying it could not be loaded.
      text ??= $"# Named rules '{name}' could not be loaded.";

      var rules = Rules.FromString(text, out string[]? notes);

      rules ??= Rules.Empty;

      // Parse notes are appended as note rules, so they remain visible in the loaded set.
      if (!(notes is null || notes.Length == 0))
      {
        foreach (string note in notes)
          rules = rules.Add(Rule.CreateNote(note));
      }

      return new NamedRules(name, rules);
    }

    public bool Equals(NamedRules other)
    {
      if (other is null)
        return false;
      // Names are compared ordinally and case-sensitively here, unlike IsPredefinedName.
      if (!string.Equals(Name, other.Name))
        return false;
      return Rules.Equals(other.Rules);
    }
  }
}
