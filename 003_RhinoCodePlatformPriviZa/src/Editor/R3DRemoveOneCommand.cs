using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects;
using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands.Main;
using RhinoCodePlatform.PriviZa.Projects;
using R3 = Rhino.Runtime.Code;
using UI = Rhino.UI;

namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// Remove one file item from a project.
  /// </summary>
  [CommandIdentity("editor.projectRemoveOne", CommandExposure.Public)]
  public class R3DRemoveOneCommand : RhinoCodeEditor.Commands.Main.ProjectRemoveOneCommand<IMainEditor>
  {
    protected string m_notR3d = UI.Localization.LocalizeString("Project is not a Rhino project.", 121);

		public R3DRemoveOneCommand() : base() {}
		public R3DRemoveOneCommand(IMainEditor editor, IProjectItem item) : base(editor, item) {}

		/// <summary>
		/// Component source paths are always removable. Editable components are never removed
		/// through this command.
		/// </summary>
		public override bool CanExecuteWith(IProjectItem item)
    {
      if (item.TryGet(out ProjectPath path) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return true;
			if (item.TryGet(out ProjectCode code) && code is PriviZaComponentEditable)
				return false;

			return base.CanExecuteWith(item);
    }

    public override Task Execute(CancellationToken token)
    {
      if ((m_item?.TryGet(out ProjectPath path) ?? false) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return Execute(path, token);

      return base.Execute(token);
    }

    public override Task Execute(CommandArgs<IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ProjectPath path) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return Execute(path, token);

      return base.Execute(args, token);
    }

    /// <summary>
    /// Deletes the component source file on disk, closes it in the editor, then drops it from the
    /// project.
    /// </summary>
    protected virtual Task Execute(ProjectPath path, CancellationToken token)
    {
#if OTHER_VERSION
      if (m_editor.Projects.Current is not PriviZaProject project)
        return Task.CompletedTask;

      m_editor.DisableEditor();

      // Removal only goes ahead when the prompt is confirmed.
      if (!GetRemovePromptResponse(path, out int _))
      {
        m_editor.EnableEditor();
        return Task.CompletedTask;
      }

      try
      {
        if (path.Uri.TryGetFile(out var file) && file is not null)
        {
          // The file is deleted before the project entry is removed, so a later failure leaves the
          // entry without its file.
          file.Delete();
          m_editor.Files.RemoveFile(file.UriString.ToUri());
          m_editor.EditorFileTree.RemoveFile();
        }

        // When RemoveCodeFor reports failure, an error is shown and no removed message follows.
        if (!project.RemoveCodeFor(path))
        {
          m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
          m_editor.EnableEditor();
          return Task.CompletedTask;
        }

        m_editor.Messages.Push(msg: new(m_msgId, this.GetRemovedMessage()));
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error removing projects code | {path} | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      m_editor.EnableEditor();
      return Task.CompletedTask;
#else
      return Task.CompletedTask;
#endif
    }

    protected virtual string GetRemovePromptQuestion(ProjectPath path)
    {
      // m_areYouSureAboutThis is expected to take the item name as placeholder {0}.
      return string.Format(m_areYouSureAboutThis, path.Uri.GetName());
    }

    protected virtual string GetRemovePromptCaption(ProjectPath path)
    {
      return UI.Localization.LocalizeString("Delete?", 1199);
    }
  }
}
