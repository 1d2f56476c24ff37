using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text;

using Eto.Forms;

using Grasshopper2.Types.Constraints.Consol;

using Rhino.Runtime;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// The keys to every action the sketch can take: one entry per tool, per constraint
/// that can be asked for, and per output action.
///
/// Only the differences from the defaults are stored.
/// </summary>
internal sealed class SketchShortcuts {
  private readonly SettingsFile _file;

  public static string IdOf(SketchTool tool) {
    return "Tool." + tool;
  }

  public static string IdOf(ConstraintKind kind) {
    return "Constraint." + kind;
  }

  public static string IdOf(SketchOutputAction action) {
    return "Output." + action;
  }

  /// <summary>
  /// Two different entries clash when both are output actions or neither is.
  /// </summary>
  public static bool Clash(string a, string b) {
    // Output actions and the other entries are never in use at the same moment, so the same key
    // may serve one of each. The defaults rely on this: C, D, R and others appear in both groups.
    return a != b && a.StartsWith("Output.", System.StringComparison.Ordinal)
      == b.StartsWith("Output.", System.StringComparison.Ordinal);
  }

  /// <summary>The key an entry has when nothing has been chosen for it.</summary>
  public static Keys DefaultOf(string id) {
    foreach (var (name, keys) in Defaults) {
      if (name == id) {
        return keys;
      }
    }

    throw new System.ArgumentException("There is no sketch shortcut called '" + id + "'.", nameof(id));
  }

  /// <summary>
  /// A key or chord that is already spoken for and cannot be given to a sketch action.
  /// </summary>
  public static bool IsReserved(Keys keys) {
    // Command here is the platform's own modifier, Cmd on a Mac and Ctrl elsewhere, so the undo,
    // redo and select-all chords are blocked on either platform.
    Keys command = CommandOf(Mac);

    return keys == Keys.D0
      || keys == Keys.Delete
      || keys == Keys.Backspace
      || keys == Keys.Escape
      || keys == (command | Keys.Z)
      || keys == (command | Keys.Y)
      || keys == (command | Keys.A)
      || keys == (command | Keys.Shift | Keys.Z);
  }

  /// <summary>True when there is no key besides the modifiers, or the key is itself a
  /// modifier; a lone Shift or Cmd cannot be saved as a shortcut of its own.</summary>
  public static bool IsModifier(Keys key) {
    Keys bare = key & Keys.KeyMask;
    return bare == Keys.None
      || (Keys.LeftShift <= bare && bare <= Keys.RightApplication);
  }

  public static SketchShortcuts Current {
    get { return _instance ?? (_instance = new SketchShortcuts(SettingsFile.InDefaultFolder("SketchShortcuts"))); }
  }

  private static SketchShortcuts _instance;

  // What the person has chosen, as opposed to what is in force.
  private readonly Dictionary<string, Keys> _changes = new Dictionary<string, Keys>();
  private readonly Dictionary<string, Keys> _current = new Dictionary<string, Keys>();

  internal SketchShortcuts(SettingsFile file) {
    _file = file;

    // A value that can no longer be read back is ignored, so the entry keeps its default.
    if (file is not null) {
      foreach (var (id, _) in Defaults) {
        string stored = file.Get(id, string.Empty);
        // Only ids still present in the defaults are read back, so a stored entry for an action
        // that no longer exists is never loaded.
        if (stored.Length > 0 && TryRead(stored, Mac, out Keys keys)) {
          _changes[id] = keys;
        }
      }
    }

    Rebuild();
  }

  public Keys Get(string id) {
    if (_current.TryGetValue(id, out Keys keys)) {
      return keys;
    }

    throw new System.ArgumentException("There is no sketch shortcut called '" + id + "'.", nameof(id));
  }

  /// <summary>
  /// Binds a key, taking it from whatever clashing entry had it.
  /// </summary>
  public void Set(string id, Keys keys) {
    // Get is called only for its throw, so an unknown id fails before anything is changed or
    // saved.
    Get(id);

    if (keys != Keys.None) {
      foreach (var (other, _) in Defaults) {
        // Only entries whose current key equals the new key lose it. The cleared key is stored as
        // a choice of None, so that entry does not later win the key back through its default.
        if (Clash(other, id) && _current[other] == keys) {
          Store(other, Keys.None);
        }
      }
    }

    Store(id, keys);
    Rebuild();
  }

  public void Reset(string id) {
    // Resetting goes through Set, so restoring a default also takes that key from any clashing
    // entry that holds it now.
    Set(id, DefaultOf(id));
  }

  /// <summary>
  /// Saved immediately; a key equal to the default is stored as nothing.
  /// </summary>
  private void Store(string id, Keys keys) {
    if (keys == DefaultOf(id)) {
      _changes.Remove(id);
    } else {
      _changes[id] = keys;
    }

    // An empty string in the file means the default is in force. The constructor skips empty
    // values when it reads them back.
    _file?.Set(id, _changes.TryGetValue(id, out Keys chosen) ? Write(chosen, Mac) : string.Empty);
  }

  /// <summary>
  /// What each entry holds right now: a key the person has chosen, otherwise the
  /// default unless a clashing choice is already using it.
  /// </summary>
  private void Rebuild() {
    _current.Clear();

    // A choice first, so that a default being taken never moves it off: it marks the
    // keys it needed to take away with None when it was chosen.
    foreach (var (id, _) in Defaults) {
      if (_changes.TryGetValue(id, out Keys keys)) {
        _current[id] = keys;
      }
    }

    // A default is dropped to None when any clashing entry's choice already uses that key. Because
    // of this, two entries can never end up sharing a key.
    foreach (var entry in Defaults) {
      if (_current.ContainsKey(entry.Id)) {
        continue;
      }

      // The scan looks at the saved choices, not at what is in force, so a choice of None takes no
      // key away.
      _current[entry.Id] = _changes.Any(change =>
        change.Value == entry.Keys && Clash(change.Key, entry.Id))
        ? Keys.None
        : entry.Keys;
    }
  }

  private static bool Mac {
    get { return HostUtils.RunningOnOSX; }
  }

  private static Keys CommandOf(bool mac) {
    return mac ? Keys.Application : Keys.Control;
  }

  private static Keys MetaOf(bool mac) {
    return mac ? Keys.Control : Keys.Application;
  }

  // Modifiers are written by role rather than by flag: Command is Cmd on a Mac and
  // Ctrl elsewhere, so a shortcut saved on one platform is still that shortcut on
  // the other.
  internal static string Write(Keys keys, bool mac) {
    if (keys == Keys.None) {
      return "None";
    }

    var text = new StringBuilder();
    // Bits are mapped by role on the current platform. On a Mac, Application is written as Command
    // and Control as Meta, and the other way round elsewhere.
    if (keys.HasFlag(CommandOf(mac))) {
      text.Append("Command+");
    }

    if (keys.HasFlag(MetaOf(mac))) {
      text.Append("Meta+");
    }

    if (keys.HasFlag(Keys.Alt)) {
      text.Append("Alt+");
    }

    if (keys.HasFlag(Keys.Shift)) {
      text.Append("Shift+");
    }

    // The bare key goes last by its enum name. TryRead depends on that, because it takes the final
    // '+' part as the key.
    text.Append(keys & Keys.KeyMask);
    return text.ToString();
  }

  internal static bool TryRead(string text, bool mac, out Keys keys) {
    keys = Keys.None;
    if (string.IsNullOrWhiteSpace(text)) {
      return false;
    }

    if (text.Trim() == "None") {
      return true;
    }

    string[] parts = text.Split('+').Select(part => part.Trim()).ToArray();
    // Every part except the last must be a known role name. Any other word rejects the whole text
    // and leaves keys at None.
    for (int i = 0; i < parts.Length - 1; i++) {
      switch (parts[i]) {
        case "Command":
          keys |= CommandOf(mac);
          break;

        case "Meta":
          keys |= MetaOf(mac);
          break;

        case "Alt":
          keys |= Keys.Alt;
          break;

        case "Shift":
          keys |= Keys.Shift;
          break;

        default:
          keys = Keys.None;
          return false;
      }
    }

    string name = parts[parts.Length - 1];
    // A name must start with a letter, so a bare number cannot pass Enum.TryParse as a raw enum
    // value.
    if (name.Length == 0 || !char.IsLetter(name[0]) || !System.Enum.TryParse(name, false, out Keys base_)) {
      keys = Keys.None;
      return false;
    }

    // A name that carries modifier flags of its own, or is itself a modifier, is not
    // a key.
    if ((base_ & Keys.ModifierMask) != Keys.None || IsModifier(base_)) {
      keys = Keys.None;
      return false;
    }

    keys |= base_;
    return true;
  }

  /// <summary>
  /// Written the way the platform writes its own menus: on a Mac the symbols in the
  /// order ⌃⌥⇧⌘ with nothing between the parts, elsewhere the names joined by '+'.
  /// </summary>
  public static string Format(Keys keys) {
    return Format(keys, Mac);
  }

  internal static string Format(Keys keys, bool mac) {
    if (keys == Keys.None) {
      return string.Empty;
    }

    string key = NameOf(keys & Keys.KeyMask);

    if (mac) {
      var text = new StringBuilder();
      if (keys.HasFlag(Keys.Control)) {
        text.Append('⌃');
      }
      if (keys.HasFlag(Keys.Alt)) {
        text.Append('⌥');
      }
      if (keys.HasFlag(Keys.Shift)) {
        text.Append('⇧');
      }
      if (keys.HasFlag(Keys.Application)) {
        text.Append('⌘');
      }

      return text.Append(key).ToString();
    }

    var parts = new List<string>();
    if (keys.HasFlag(Keys.Control)) {
      parts.Add("Ctrl");
    }
    if (keys.HasFlag(Keys.Application)) {
      parts.Add("Win");
    }
    if (keys.HasFlag(Keys.Alt)) {
      parts.Add("Alt");
    }
    if (keys.HasFlag(Keys.Shift)) {
      parts.Add("Shift");
    }

    parts.Add(key);
    return string.Join("+", parts);
  }

  private static string NameOf(Keys key) {
    // Digits and punctuation by what they print rather than by their enum names.
    if (key >= Keys.D0 && key <= Keys.D9) {
      // For example, D7 minus D0 gives 7, which is shown as "7".
      return ((int)(key - Keys.D0)).ToString(CultureInfo.InvariantCulture);
    }

    switch (key) {
      case Keys.Minus:
        return "-";

      case Keys.Equal:
        return "=";

      case Keys.Comma:
        return ",";

      case Keys.Period:
        return ".";

      case Keys.Slash:
        return "/";

      case Keys.Backslash:
        return "\\";

      case Keys.Semicolon:
        return ";";

      case Keys.Quote:
        return "'";

      case Keys.Grave:
        return "`";

      case Keys.LeftBracket:
        return "[";

      case Keys.RightBracket:
        return "]";

      default:
        return key.ToString();
    }
  }

  private static readonly (string Id, Keys Keys)[] Defaults = {
    (IdOf(SketchTool.Select), Keys.D1),
    (IdOf(SketchTool.Point), Keys.D2),
    (IdOf(SketchTool.Line), Keys.D3),
    (IdOf(SketchTool.Circle), Keys.D4),
    (IdOf(SketchTool.Arc), Keys.D5),
    (IdOf(SketchTool.Bend), Keys.D6),
    (IdOf(SketchTool.HorizontalGuide), Keys.D7),
    (IdOf(SketchTool.VerticalGuide), Keys.D8),

    (IdOf(ConstraintKind.Horizontal), Keys.H),
    (IdOf(ConstraintKind.Vertical), Keys.V),
    (IdOf(ConstraintKind.Width), Keys.X),
    (IdOf(ConstraintKind.Height), Keys.Y),
    (IdOf(ConstraintKind.Distance), Keys.D),
    (IdOf(ConstraintKind.Radius), Keys.R),
    (IdOf(ConstraintKind.Fix), Keys.F),
    (IdOf(ConstraintKind.Sweep), Keys.S),
    (IdOf(ConstraintKind.Coincident), Keys.C),
    (IdOf(ConstraintKind.Concentric), Keys.O),
    (IdOf(ConstraintKind.Parallel), Keys.P),
    (IdOf(ConstraintKind.Perpendicular), Keys.N),
    (IdOf(ConstraintKind.Tangent), Keys.T),
    (IdOf(ConstraintKind.Angle), Keys.A),
    (IdOf(ConstraintKind.Equal), Keys.E),
    (IdOf(ConstraintKind.Midpoint), Keys.M),

    (IdOf(SketchOutputAction.Chain), Keys.C),
    (IdOf(SketchOutputAction.SameCodes), Keys.G),
    (IdOf(SketchOutputAction.SetCodes), Keys.N),
    (IdOf(SketchOutputAction.AddCode), Keys.M),
    (IdOf(SketchOutputAction.ClearCodes), Keys.U),
    (IdOf(SketchOutputAction.Construction), Keys.K),
    (IdOf(SketchOutputAction.MeasureDistance), Keys.D),
    (IdOf(SketchOutputAction.MeasureRadius), Keys.R),
    (IdOf(SketchOutputAction.MeasureWidth), Keys.X),
    (IdOf(SketchOutputAction.MeasureHeight), Keys.Y),
    (IdOf(SketchOutputAction.MeasureAngle), Keys.A),
    (IdOf(SketchOutputAction.MeasureSweep), Keys.S),
  };
}
