/*
 * Shows a dialog listing the packages of environments for one language spec. Execute creates a
 * package-environments aspect, opens a dialog over it, and disposes both when done. The command is
 * enabled while any registered language passes the spec, re-checked when the language count
 * changes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ListEnvironPackagesCommand<TEditor, TParent, TAspect, TDialog> : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
    where TAspect : IEnvironsAspect
    where TDialog : IEditorDialog
  {
    protected LanguageSpec m_spec;

    protected abstract TAspect CreatePackageEnvironsAspect (LanguageSpec spec);
    protected abstract TDialog BeginDialog (TParent parent, TAspect aspect);

    protected ListEnvironPackagesCommand (LanguageSpec spec) => m_spec = spec;

    public override void Bind (TEditor editor) {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Languages, nameof(editor.Languages.Count));
    }

    public override Task Execute (TParent parent, CancellationToken token) {
      try {
        using (TAspect aspect = CreatePackageEnvironsAspect(m_spec)) {
          using (TDialog dialog = BeginDialog(parent, aspect)) {
            // The spec is set only for the dialog's lifetime and reset to Any after EndDialog. If
            // Open or EndDialog throws, the reset is skipped, but both objects are still disposed.
            aspect.LanguageSpec = m_spec;
            dialog.Open();
            EndDialog(dialog);
            aspect.LanguageSpec = LanguageSpec.Any;
          }
        }
      }
      catch (Exception exc) {
        RhinoCode.Logger.Error($"Error listing environ packages | {exc}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    /// <summary>
    /// Hook that lets subclasses read results after Open returns; it does nothing by default.
    /// </summary>
    protected virtual void EndDialog (TDialog dialog) { }

    protected virtual void OnModelChanged () =>
       CanExecute = RhinoCode.Languages.WherePasses(m_spec).Any();
  }
}
