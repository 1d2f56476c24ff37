/*
 * Removes one source path from the current PriviZa project after the user confirms. A path or
 * project that is not of the PriviZa type produces an error message. Any answer other than Yes, or
 * a cancellation requested while the question was open, leaves the project unchanged, and
 * exceptions are logged and reported.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands.Main;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Command to remove source files.
/// This can be a single file.
/// </summary>
[CommandIdentity("editor.projectRemoveOne", CommandExposure.TriggerOrProject)]
public class R3DRemoveOneCommand : ProjectRemoveOneCommand<IMainEditor>
{
  /// <inheritdoc />
  protected override async Task ExecuteAsync(ProjectCodePath? path, CancellationToken token)
  {
    try
    {
      var current = m_editor.Projects.Current as PriviZaProjectEditable;
      if (path is not PriviZaProjectPath gh || current is null)
      {
        m_editor.Messages.Push(new Message(m_msgId, m_notR3d, MessageKind.Error));
        return;
      }

      var response = await m_editor.Prompts.PromptQuestionAsync(
        GetRemovePromptQuestion(path), GetRemovePromptCaption(path), false, true);
      if (response != QuestionResponse.Yes) return;
      // The token is checked after the question because cancellation can be requested while the
      // user is still answering.
      if (token.IsCancellationRequested) return;

      // Remove receives the pattern-matched path, not the original parameter.
      current.Remove(gh);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error removing project path | {ex}");
      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }
}
