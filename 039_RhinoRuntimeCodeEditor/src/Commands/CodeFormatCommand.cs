/*
 * Runs the language's formatter on the current code's editor. Bind refreshes availability when
 * codes appear or vanish, a run starts or stops, the current code's stored status or read-only
 * flag changes, or the preview toggles.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeFormatCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected CodeFormatCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "HasCodes");
      Bind(OnModelChanged, editor.Codes, "IsRunning");
      Bind(OnModelChanged, editor.Codes, "Current", "StoredStatus");
      Bind(OnModelChanged, editor.Codes, "Current", "ReadOnly");
      Bind(OnModelChanged, editor.Preview, "IsViewing");
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        // Formatting needs an edit item; if the current code is not an ICodeEditItem, nothing
        // happens.
        if (m_editor.Codes.TryGetCurrent(out ICodeEditItem item))
        {
          await item.Editor.Format();
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error formatting code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Enabled only when codes exist, none is running, no preview is shown, and the current code
      // is writable and its language reports CanFormat.
      CanExecute =
          m_editor.Codes.HasCodes &&
          !m_editor.Codes.IsRunning &&
          !m_editor.Preview.IsViewing &&
          m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
          !item.ReadOnly &&
          item.Code.Language.Support.Capabilities.CanFormat;
    }
  }
}
