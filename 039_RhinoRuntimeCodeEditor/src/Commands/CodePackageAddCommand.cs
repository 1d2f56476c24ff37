/*
 * Opens a dialog that adds packages to the current code, and remembers per code which environment
 * was chosen. Execute has the subclass create an aspect for the code and a dialog over that
 * aspect, and both are disposed when the call ends. It preselects the environment index stored for
 * the code's Id, opens the dialog and runs EndDialog. Unless the dialog was canceled, it stores
 * the aspect's current environment index back. The command is enabled only with codes open,
 * nothing running and no preview shown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodePackageAddCommand<TEditor, TParent, TAspect, TDialog> : EditorCommand<TEditor, TParent>
    where TEditor : IEditor
    where TAspect : IPackageAddAspect
    where TDialog : IEditorDialog
  {
    /// <summary>
    /// Creates the aspect that backs the dialog. Execute disposes it, so each call gets a fresh
    /// aspect.
    /// </summary>
    protected abstract TAspect CreatePackageAddAspect(Code code);
    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect, Code code);

    // Remembers the last chosen environment per code after closing the dialog...
    protected readonly Dictionary<Guid, int> m_lastEnvs = new Dictionary<Guid, int>();
    
    public CodePackageAddCommand()
    {

    }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
    }

    /// <inheritdoc />
    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code))
        {
          using (var aspect = CreatePackageAddAspect(code))
          {
            // Prepare the dialog..
            using (var dialog = BeginDialog(parent, aspect, code))
            {
              // Pick up the last env (if we have a valid on)...
              if (m_lastEnvs.TryGetValue(code.Id, out var lastIndex) &&
                lastIndex >= 0)
              {
                // Only a stored index of zero or more is applied. For example, a stored 2
                // preselects the third environment, while a code seen for the first time keeps the
                // aspect's default selection.
                aspect.PackageSpecAspect.Environs.CurrentIndex = lastIndex;  
              }

              // Show the dialog...
              dialog.Open();

              // Page-specific dialog flow...
              EndDialog(dialog);

              // It can be cancelled...
              if (dialog.IsCanceled)
                return Task.CompletedTask;

              // Save off the last env...
              m_lastEnvs[code.Id] = aspect.PackageSpecAspect.Environs.CurrentIndex;
            }
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error closing examples | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      // All work is done before this line, so the returned task is always already completed.
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Codes.HasCodes &&
        !m_editor.Codes.IsRunning &&
        !m_editor.Preview.IsViewing;
    }

    /// <summary>
    /// Runs after Open and before the cancel check, so a subclass can finish its own page flow
    /// before the outcome and the environment index are read. The base implementation does nothing.
    /// </summary>
    protected virtual void EndDialog(TDialog dialog) { }
  }
}
