/*
 * Relinks a component source in a PriviZa project to another file the user picks, rebuilding the
 * source for that file's language and replacing it in the project. Other items go to the base
 * relink command, and editable components are refused. The path-based Execute disables the editor
 * and prompts for a file. It then builds a new PriviZaComponentSource that carries settings over
 * from the old one, configures it, installs packages, checks services and calls ReplaceCodeFor.
 * Every exit after the editor is disabled enables it again.
 */
using System;
using System.Threading;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;

using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;

using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands.Main;

using UI = Rhino.UI;
using R3 = Rhino.Runtime.Code;

namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// Relink a file item from a project to a new file location for it.
  /// </summary>
  [CommandIdentity("editor.projectRelinkOne", CommandExposure.Public)]
  public class R3DRelinkOneCommand : ProjectRelinkOneCommand<RhinoCodeEditor.Aspects.IMainEditor>
  {
    protected string m_notR3d = UI.Localization.LocalizeString("Project is not a Rhino project.", 119);

		public R3DRelinkOneCommand() : base() {}

		public R3DRelinkOneCommand(RhinoCodeEditor.Aspects.IMainEditor editor, IProjectItem item) : base(editor, item) {}

		public override bool CanExecuteWith(IProjectItem item)
    {
      // Component source paths can always be relinked, whether linked or not; editable components
      // never can.
      if (item.TryGet(out ProjectPath path) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return true;
			if (item.TryGet(out ProjectCode code) && code is PriviZaComponentEditable)
				return false;

			return base.CanExecuteWith(item);
    }

    public override Task Execute(Window parent, CancellationToken token)
    {
      if ((m_item?.TryGet(out ProjectPath path) ?? false) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return Execute(parent, path, token);

      return base.Execute(parent, token);
    }

    public override Task Execute(CommandArgs<Window, IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ProjectPath path) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return Execute(args.Parent, path, token);

      return base.Execute(args, token);
    }

    protected virtual Task Execute(Window parent, ProjectPath path, CancellationToken token)
    {
      //Current project code
      if (m_editor.Projects.Current is not PriviZaProject project ||
          project.TryGetCodeFor(path.Uri) is not PriviZaComponentSource source) {
        // This exit comes before DisableEditor, so nothing has to be enabled again.
        return Task.CompletedTask;
      }

      m_editor.DisableEditor();

      // File filter, group of filters, and type of filter ("All files" also possible)
      var filter = GetRelinkFilter(source);

      // Prompt for a file to replace this file item with
      if (!GetRelinkUri(source, parent, filter, out Uri file))
      {
        m_editor.EnableEditor();
        return Task.CompletedTask;
      }

      // Everything from language detection to ReplaceCodeFor runs inside this try. Any exception,
      // including the OperationCanceledException from the cancellation check, is logged and shown
      // as a relink error instead of escaping.
      try
      {
        // Select a language
        if (!LanguageExtensions.TryGetLanguageSpec(out LanguageKeyEnum languageSpec, file))
        {
          m_editor.Messages.Push(new Message(m_msgId, GetRelinkErrorMessage(), MessageKind.Error));
          m_editor.EnableEditor();
          return Task.CompletedTask;
        }

        // Build the language registry entry id, name, version
        RhinoCode.Languages.TryGetLatest(languageSpec.ToLanguageName(), out LanguageRegistryEntry entry);

        // Create a new code representation, given the file and language

        var code = new PriviZaComponentSource(file, project.Location, source.Platform, entry.Id.Name);
        // The plugin id, project exposure and language name are copied from the old source in
        // every case.
        code.PluginId = source.PluginId;
        code.Exposure = source.Exposure;
        code.Language = entry.Id.Language.Name;

        // Subcategory, package, image and script exposure carry over only when the new code
        // accepts the old source's language instance; otherwise they are not copied.
        if(code.ForLanguage(source.Language.Instance)) {
          code.SubCategory = source.SubCategory;
          code.Package = source.Package;
          code.Image = source.Image;
          code.ScriptExposure = source.ScriptExposure;
        }

        token.ThrowIfCancellationRequested();

        // Get the respective configuration for the source code
        InitialLoad(m_editor, source, code);
        // Configuration is applied to the new code after InitialLoad has been given both the old
        // and the new source.
        PriviZaLoadConfiguration.Current.Configure(code);

        // Package installation is skipped for sources whose exposure is below Default; the service
        // check further down runs for all of them.
        if (source.Exposure >= ProjectCodeExposure.Default)
        {
          // Try to install the needed packages
          m_editor.WriteMessage(message: $"Validating installed packages. Installing {code.Packages.Count()} package(s)...");

          // A failed install returns before ReplaceCodeFor, so the project keeps the old source.
          if (false == code.Install(m_editor))
          {
            m_editor.Messages.Push(new Message(m_msgId, code.LastError));
            m_editor.EnableEditor();
            return Task.CompletedTask;
          }
        }

        // Check for required services
        m_editor.WriteMessage(message: $"Checking {code.Services.Count()} declared service(s).");

        // A failed service check also returns before the project is changed.
        if (!code.CheckServices(m_editor))
        {
          m_editor.Messages.Push(new Message(m_msgId, code.LastError));
          m_editor.EnableEditor();
          return Task.CompletedTask;
        }

        // Update the project
        var changed = project.ReplaceCodeFor(path, code);

        m_editor.Messages.Push(msg: new(m_msgId, GetRelinkedMessage()));
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error relinking project code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetRelinkErrorMessage(), MessageKind.Error));
      }

      // Reached both after success and after a caught exception.
      m_editor.EnableEditor();
      return Task.CompletedTask;
    }

    protected override string GetRelinkPrompt(ProjectCode code)
    {
      // Builds the prompt from the latest registered language that matches the source, named with
      // its major version. With no match, or for any other code, the base prompt is used.
      if (code is PriviZaComponentSource source)
      {
        var al = RhinoCode.Languages.QueryRegistered().QueryLatest(source.LanguageSpec);
        if (al is not null)
        {
          var p = al.Id.GetNameWithMajor();
          return string.Format(
            UI.Localization.LocalizeString("Select {0} File", 120)
            , p
          );
        }
      }

      return base.GetRelinkPrompt(code);
    }
  }
}
