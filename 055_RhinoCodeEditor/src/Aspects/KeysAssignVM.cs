/*
 * Holds the state of assigning a keyboard shortcut to one command binding. Each change to Keys
 * runs CheckKeys, which sets CanAssign and pushes or pops an error in Messages. Assign writes the
 * shortcut through KeyOptions, which must be set first, or nothing happens. Main keys are also
 * arranged in one ordered list: GetPositionOfKey and GetKeyOfPosition convert between a key and
 * its index, and GetRotatedKey uses both to step a key forward or back while keeping its
 * modifiers. GetSnappedKey moves arbitrary keys onto keys that fit a shortcut.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Commands;

using Rhino.PlugIns;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Holds the state of assigning keys to a command binding.
/// </summary>
public class KeysAssignVM : KeysVM
{
  /// <summary>
  /// Every message this class pushes carries this id.
  /// </summary>
  protected readonly Guid m_msgId;
  protected readonly KeyBinding m_binding;
  /// <summary>
  /// The keys the binding had at construction. Matching them is not reported as a conflict with the
  /// binding itself.
  /// </summary>
  protected readonly Keys m_bindingKeys;
  protected IKeyOptionsAspect? m_keysAspect;
  protected Keys m_keys;

  public KeysVM KeysAspect { get; } = new KeysVM();

  public bool CanAssign { get; protected set; }

  public IKeyOptionsAspect? KeyOptions
  {
    get => m_keysAspect;
    set
    {
      if (m_keysAspect == value) return;

      m_keysAspect = value;

      OnPropertyChanged();
    }
  }

  public Keys Keys
  {
    get => m_keys;
    set
    {
      if (m_keys != value)
      {
        m_keys = value;

        // The check runs on every change and also updates Messages, so the error shown always
        // belongs to the latest keys.
        CanAssign = CheckKeys(m_keys);

        OnPropertyChanged();
        OnPropertyChanged(nameof(CanAssign));
      }
    }
  }

  public string AssignPrompt { get; protected set; } = Localization.LocalizeString("Press keys (Enter to commit. ESC to clear)", 1398);
  public string AssignText { get; protected set; } = Localization.LocalizeString("Assign", 1399);
  public string CommitKey { get; protected set; } = "⏎";
  public string CancelKey { get; protected set; } = "✗";

  public MessageStack Messages { get; } = new MessageStack();

  public KeysAssignVM(KeyBinding binding)
  {
    m_binding = binding;
    // A binding whose keys are not ShortKeys starts with Keys.None.
    m_bindingKeys = (binding.Keys as ShortKeys)?.Keys ?? Keys.None;
    m_keys = m_bindingKeys;

    CanAssign = CheckKeys(m_keys);
  }

  /// <summary>
  /// Checks for valid keys combination.
  /// </summary>
  public virtual bool CheckKeys(Keys keys)
  {
    var key = keys & Keys.KeyMask;

    bool modifed = (keys & Keys.ModifierMask) > 0;
    bool mainkey = (int)key != 0;

    // Pressing modifier shows up.
    if (!mainkey && !modifed)
    {
      // An empty combination is accepted and clears any error, so a prompt with only modifiers
      // held does not show one.
      Messages.PopAny();
      return true;
    }

    // To assing we need combination.
    bool function = key >= Keys.F1 && key <= Keys.F12 || key >= Keys.F13 && key <= Keys.F24;
    // A main key needs a modifier unless it is a function key: plain A is rejected, while F5 or
    // Ctrl+A pass.
    if (mainkey && !modifed && !function)
    {
      Messages.Push(new Message(m_msgId, Localization.LocalizeString("Bad Combination!", 1400), MessageKind.Error));
      return false;
    }

    // Modifiers with no main key are rejected.
    if (!mainkey && modifed)
    {
      Messages.Push(new Message(m_msgId, Localization.LocalizeString("Bad Combination! Maybe Captured by System?", 1401), MessageKind.Error));
      return false;
    }

    if (m_bindingKeys != keys)
    {
      // The combination is looked up among the current bindings. If it is already used, for
      // example Ctrl+S bound to another command, the error names that command and assignment is
      // refused.
      if ((m_keysAspect?.Keys.TryFindBinding(new ShortKeys(keys), out var binding)) ?? false)
      {
        string s = String.Format(Localization.LocalizeString("Assigned to \"{0}\" command", 1402), binding.Command.LongTitle);
        Messages.Push(new Message(m_msgId, s, MessageKind.Error));
        return false;
      }
    }

    Messages.PopAny();
    // Control reaches this point only with a main key plus either a modifier or a function key, so
    // the result here is true.
    return (function || modifed) && mainkey;
  }

  public virtual void Assign()
  {
    if (CanAssign)
    {
      // Nothing is written when KeyOptions is null.
      m_keysAspect?.Keys.Assign(m_binding, new ShortKeys(Keys));
    }
  }

  public virtual bool GetRotatedKey(Keys key, int clicks, out Keys newKey, out string newKeyName)
  {
    int pos = GetPositionOfKey(key);
    // The modifiers are kept and only the main key moves. For example, Ctrl+A is at position 10,
    // and one click gives position 11, which is Ctrl+B, so the method returns true.
    newKey = (key & Keys.ModifierMask) | GetKeyOfPosition(pos + clicks, out newKeyName);
    return key != newKey;
  }

  public virtual Keys GetSnappedKey(Keys key)
  {
    // Only the main key is adjusted, and the modifiers are put back at the end. The range checks
    // depend on the numeric order of the Keys enum.
    var cmd = (key & Keys.KeyMask);

    if (cmd == Keys.None) return key; // Nothing.
    // Any key below A snaps up to A.
    if (cmd < Keys.A) cmd = Keys.A; // Invalid.

    if (cmd >= Keys.Backspace && cmd <= Keys.Escape) cmd = Keys.None;
    if (cmd >= Keys.Help && cmd <= Keys.Clear) cmd = Keys.None;
    if (cmd >= Keys.Insert && cmd <= Keys.End) cmd = Keys.None;

    if (Keys.KeypadEqual == cmd) cmd = Keys.Equal;
    if (Keys.LeftShift == cmd || Keys.RightApplication == cmd) cmd = Keys.None;

    // Any key above F24 snaps down to F24.
    if (cmd > Keys.F24) cmd = Keys.F24;

    return (key & Keys.ModifierMask) | cmd;
  }

  public virtual Keys GetKeyOfPosition(int position, out string name)
  {
    // Negative positions clamp to D0 with an empty name.
    if (position < 0)
    {
      name = string.Empty;
      return Keys.D0;
    }

    int range = 9;
    // The list runs: 0 to 9 digits, 10 to 35 letters, 36 to 46 the punctuation keys in the order
    // below, 47 to 56 keypad digits, 57 to 68 F1 to F12, and 69 to 80 F13 to F24. Each range
    // counts up in enum value from its first key.
    if (position >= 0 && position <= range)
    {
      var number = (Keys)((int)Keys.D0 + position);
      name = GetName(number);
      return number;
    }

    // Each range is skipped by subtracting its extent and one more, so position becomes the offset
    // inside the next range. For example, 11 becomes 1, which is B.
    position -= range;
    position--;

    range = 25;
    if (position >= 0 && position <= range)
    {
      var letter = (Keys)((int)Keys.A + position);
      name = GetName(letter);
      return letter;
    }

    position -= range;
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Multiply);
      return Keys.Multiply;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Minus);
      return Keys.Minus;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Divide);
      return Keys.Divide;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Equal);
      return Keys.Equal;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Backslash);
      return Keys.Backslash;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Semicolon);
      return Keys.Semicolon;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Quote);
      return Keys.Quote;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Comma);
      return Keys.Comma;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.Period);
      return Keys.Period;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.LeftBracket);
      return Keys.LeftBracket;
    }
    position--;

    if (position == 0)
    {
      name = GetName(Keys.RightBracket);
      return Keys.RightBracket;
    }
    position--;

    range = 9;
    if (position >= 0 && position <= range)
    {
      var num = (Keys)((int)Keys.Keypad0 + position);
      name = GetName(num);
      return num;
    }

    position -= range;
    position--;

    range = 11;
    if (position >= 0 && position <= range)
    {
      var func = (Keys)((int)Keys.F1 + position);
      name = GetName(func);
      return func;
    }

    position -= range;
    position--;

    range = 11;
    if (position >= 0 && position <= range)
    {
      var func = (Keys)((int)Keys.F13 + position);
      name = GetName(func);
      return func;
    }
    name = string.Empty;
    // Positions past the end clamp to F24, with an empty name.
    return Keys.F24;
  }

  public virtual int GetPositionOfKey(Keys key)
  {
    key = key & Keys.KeyMask;
    // Keys.None maps to 0, the same position as D0.
    if (key == Keys.None)
    {
      return 0;
    }

    int position = 0;
    if ((int)key >= (int)Keys.D0 && (int)key <= (int)Keys.D9)
    {
      return position + ((int)key - (int)Keys.D0);
    }

    // The offsets here mirror GetKeyOfPosition, so converting a key to a position and back returns
    // it, with the exceptions of the alias keys below and Keys.None.
    position += 9;
    position++;

    if ((int)key >= (int)Keys.A && (int)key <= (int)Keys.Z)
    {
      return position + ((int)key - (int)Keys.A);
    }

    position += 25;
    position++;

    if (Keys.Multiply == key)
    {
      return position;
    }
    position++;

    // Subtract shares Minus's position, Divide shares ForwardSlash's, and Period shares Decimal's.
    // Rotating from an alias therefore lands on the keys next to the primary key.
    if (Keys.Minus == key || Keys.Subtract == key)
    {
      return position;
    }
    position++;

    if (Keys.Divide == key || Keys.ForwardSlash == key)
    {
      return position;
    }
    position++;

    if (Keys.Equal == key)
    {
      return position;
    }
    position++;

    if (Keys.Backslash == key)
    {
      return position;
    }
    position++;

    if (Keys.Semicolon == key)
    {
      return position;
    }
    position++;

    if (Keys.Quote == key)
    {
      return position;
    }
    position++;

    if (Keys.Comma == key)
    {
      return position;
    }
    position++;

    if (Keys.Period == key || Keys.Decimal == key)
    {
      return position;
    }
    position++;

    if (Keys.LeftBracket == key)
    {
      return position;
    }
    position++;

    if (Keys.RightBracket == key)
    {
      return position;
    }
    position++;

    if ((int)key >= (int)Keys.Keypad0 && (int)key <= (int)Keys.Keypad9)
    {
      return position + ((int)key - (int)Keys.Keypad0);
    }

    position += 9;
    position++;

    if ((int)key >= (int)Keys.F1 && (int)key <= (int)Keys.F12)
    {
      return position + ((int)key - (int)Keys.F1);
    }

    position += 11;
    position++;

    if ((int)key >= (int)Keys.F13 && (int)key <= (int)Keys.F24)
    {
      return position + ((int)key - (int)Keys.F13);
    }

    // Any key not in the list gets 80, the position of F24.
    position += 11;

    return position;
  }
}
