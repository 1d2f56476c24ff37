/*
 * Reloads the runtime of the latest language matching a spec and reports success or failure as an
 * editor message. The command is enabled only while no code is running and some registered
 * language passes the spec, and this is re-checked when either bound property changes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ReloadRuntimeCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected LanguageSpec m_spec;

    protected abstract string GetSuccessMessage ();

    protected ReloadRuntimeCommand (LanguageSpec spec) => m_spec = spec;

    public override void Bind (TEditor editor) {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.IsRunning));
      Bind(OnModelChanged, editor.Languages, nameof(editor.Languages.Count));
    }

    public override Task Execute (CancellationToken token) {
      ILanguage? lang = RhinoCode.Languages.QueryLatest(m_spec);
      // If no language matches, the command does nothing and shows no message.
      if (lang is not null) {
        ReloadEngine(lang);
      }
      return Task.CompletedTask;
    }

    /// <summary>
    /// Exceptions from Reload are caught here, so callers get an error message instead of a fault;
    /// subclasses may call this for a specific language.
    /// </summary>
    protected void ReloadEngine (ILanguage lang) {
      try {
        lang.Runtime.Reload();
        RhinoCode.Logger.Info($"Successfully reloaded {lang.Id} runtime");
        m_editor.Messages.Push(new Message(m_msgId, GetSuccessMessage(), MessageKind.Information));
      }
      catch (Exception exc) {
        RhinoCode.Logger.Error($"Error reloading {lang.Id} runtime | {exc}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged () =>
      CanExecute = m_editor.Codes.IsRunning is false && RhinoCode.Languages.WherePasses(m_spec).Any();
  }
}
