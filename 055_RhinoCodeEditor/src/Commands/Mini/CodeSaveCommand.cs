/*
 * Saves the editor's current script when it is in a savable state. Bind subscribes OnModelChanged
 * to changes of the current code, its stored status and its read-only flag, so CanExecute is
 * recomputed whenever any of them changes. Execute stores the code only when its status is exactly
 * Stored and its storage is writable. With no current code, Execute does nothing and returns a
 * completed task.
 */
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Saves current script.
/// </summary>
[CommandIdentity("editor.saveCode", CommandExposure.Public)]
public class CodeSaveCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IMiniEditor
{
  public Keys Shortcut { get; } = UI.Extensions.Modifier | Eto.Forms.Keys.S;
  
  #region Constructor

  public CodeSaveCommand()
  {
    Title = Localization.LocalizeString("Save", 1386);
    Description = Localization.LocalizeString("Save active script", 1387);
    Keys = new ShortKeys(Shortcut, true);
  }

  #endregion

  #region Methods

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Codes, "Current");
    Bind(OnModelChanged, editor.Codes, "Current", "StoredStatus");
    Bind(OnModelChanged, editor.Codes, "Current", "ReadOnly");
  }

  public override Task Execute(CancellationToken token)
  {
    if (m_editor.Codes.TryGetCurrent(out Rhino.Runtime.Code.Code code))
    {
      var status = code.StoredStatus;
      var storage = code.Storage;
      
      // This guard is separate from the enablement test in OnModelChanged: it requires exactly the
      // Stored status and checks the storage's IsReadOnly, not the code's ReadOnly flag.
      if (status is StorageStatus.Stored && !storage.IsReadOnly)
      {
        code.Store();
      }
    }
    return Task.CompletedTask;
  }

  #endregion

  protected virtual void OnModelChanged()
  {
    // Enabled only when a current code exists, its status orders before UpToDate, and it is not
    // read-only; for example, an up-to-date script leaves the command disabled.
    CanExecute = m_editor.Codes.TryGetCurrent(out var code) &&
      code.StoredStatus < StorageStatus.UpToDate &&
      !code.ReadOnly;
  }

  #region Protected

  protected override string GetErrorMessage() => Localization.LocalizeString("Error Saving Script", 1502);

  #endregion
}
