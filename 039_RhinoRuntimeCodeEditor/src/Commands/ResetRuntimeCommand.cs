/*
 * Resets the runtime of the latest language matching a spec, reporting success as a warning
 * message and failure as an error. Unlike reload, running code does not disable it: only the
 * presence of a matching language gates it, re-checked when the language count changes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ResetRuntimeCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected LanguageSpec m_spec;

    protected abstract string GetSuccessWarningMessage ();

    protected ResetRuntimeCommand (LanguageSpec spec) => m_spec = spec;

    public override void Bind (TEditor editor) {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Languages, nameof(editor.Languages.Count));
    }

    public override Task Execute (CancellationToken token) {
      ILanguage? lang = RhinoCode.Languages.QueryLatest(m_spec);
      // If no language matches, nothing is reset and no message appears.
      if (lang is not null) {
        try {
          lang.Runtime.Reset();
          RhinoCode.Logger.Info($"Successfully reset {lang} runtime");
          // Success is pushed at Warning level rather than Information.
          m_editor.Messages.Push(new Message(m_msgId, GetSuccessWarningMessage(), MessageKind.Warning));
        }
        catch (Exception exc) {
          RhinoCode.Logger.Error($"Error resetting {lang} runtime | {exc}");
          m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged () =>
      CanExecute = RhinoCode.Languages.WherePasses(m_spec).Any();
  }
}
