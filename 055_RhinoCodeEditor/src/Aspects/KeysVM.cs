/*
 * Gives names for keys through GetKeysString and decides whether a key press commits or cancels an
 * edit. Modifiers are masked off first, so Ctrl+Enter commits and Shift+Escape cancels.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Commands;
using Rhino.PlugIns;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Provides key names and commit/cancel key checks.
/// </summary>
public class KeysVM : Aspect
{
  public virtual string GetName(Keys key)
  {
    return key.GetKeysString("K");
  }

  public virtual bool IsCommitKey(Keys keys)
  {
    var key = keys & Keys.KeyMask;

    return Keys.Enter == key;
  }
  public virtual bool IsCancelKey(Keys keys)
  {
    var key = keys & Keys.KeyMask;

    // Delete and Backspace cancel in the same way as Escape.
    return Keys.Escape == key || Keys.Delete == key || Keys.Backspace == key;
  }
}
