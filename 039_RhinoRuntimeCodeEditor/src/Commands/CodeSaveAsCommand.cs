/*
 * Stores the current code in a new place that the user chooses. Execute asks which storage site to
 * use and opens it with the subclass's theme. It then asks the opened context for a storage
 * matching the code's language specifiers, using a prompt and a title from the subclass. A null
 * storage leaves the code as it was.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeSaveAsCommand<TEditor, TParent> : EditorCommand<TEditor, TParent> where TEditor : IEditor
  {
    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetSaveAsPrompt(Code code);
    protected abstract string GetSaveAsTitle(Code code);

    protected CodeSaveAsCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "HasCodes");
      Bind(OnModelChanged, editor.Preview, "IsViewing");
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      IStorageSite storageSite = null;

      try
      {
        // The site prompt appears only when there is a current code; a null site ends Execute
        // without changes.
        if (m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
            (storageSite = await m_editor.Prompts.SelectStorageSite()) != null)
        {
          var code = item.Code;
          // The opened site context is disposed once Store returns.
          using (var siteCtx = storageSite.Open(parent, GetStorageSiteTheme()))
          {
            var storage = siteCtx.Store(code.Language.Specifiers, GetSaveAsPrompt(code), GetSaveAsTitle(code));
            if (storage != null) code.Store(storage);
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error saving-as code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Enabled whenever codes exist and no preview is showing.
      CanExecute = m_editor.Codes.HasCodes && !m_editor.Preview.IsViewing;
    }
  }
}
