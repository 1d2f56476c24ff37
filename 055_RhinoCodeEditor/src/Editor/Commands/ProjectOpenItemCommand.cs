/*
 * Opens a project item as a temporary editor tab, taking the code from arguments passed to
 * Execute(CodeOpenArgs) or from the project browser's selection. ExecuteWith looks for the code in
 * this order: supplied arguments, selected project code, selected library code, then a selected
 * non-directory path wrapped as a storage entry. It waits for the code's language to be ready
 * before adding the code after the current tab. UpdateState enables the command only when the
 * browser has a selected code or library code.
 */
using System;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Components.Content.Code.Args;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens a project item for editing.
/// </summary>
[CommandId("editor.projectOpenItem")]
internal sealed class ProjectOpenItemCommand :
  WithProjectCommand,
  ICommandWithArgs<CodeOpenArgs>
{
  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange |
    StateScope.ActiveProjectChange |
    StateScope.BrowserSelectionChanged;

  public ProjectOpenItemCommand()
  {
    Title = Localization.LocalizeString("Open Project Item", 340);
    Description =
      Localization.LocalizeString("Open selected project item", 341);
  }

  CodeOpenArgs? ICommandWithArgs<CodeOpenArgs>.Arguments { get; set; }

  public void Execute(CodeOpenArgs args)
  {
    // The using scope ties the arguments to this one Execute() call, and ExecuteWith reads them
    // back through the explicit Arguments property.
    using var _ = new ArgsProvider<CodeOpenArgs>(this, args);
    Execute();
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var hasProject = rce.GetModel().Projects.HasProject;
    if (!hasProject)
    {
      return;
    }

    ICode? code = null;
    // Arguments take priority over the browser selection. When they are present, the selection is
    // ignored even if args.Code is null, though the path fallback below can still supply code.
    var cameFromArgs = ((ICommandWithArgs<CodeOpenArgs>)this).Arguments.HasValue;
    if (cameFromArgs)
    {
      var args = ((ICommandWithArgs<CodeOpenArgs>)this).Arguments!.Value;
      code = args.Code;
    }
    else if (rce.Browser.Project.TryGetSelectedCode<ProjectCode>(out var projectCode))
    {
      code = projectCode;
    }
    else
    {
      code = rce.Browser.Project.SelectedLibraryCode;
    }

    // Fallback for a selected path with no loaded code: directory URIs are skipped, and a file URI
    // is wrapped by StorageEntry.TryCreate. If that fails, code stays null and the command exits.
    if (code == null && rce.Browser.Project.TryGetSelectedPath<ProjectPath>(out var projectPath))
    {
      var pathUri = projectPath.Uri;
      var isFileUri = !pathUri.IsDirectoryUri();
      if (isFileUri && StorageEntry.TryCreate(pathUri, out var storageCode))
      {
        code = storageCode;
      }
    }

    if (code == null)
    {
      return;
    }

    // If the language does not become ready, the user is told it is missing instead of the tab
    // being opened.
    var isLanguageReady = await rce.GetModel().Prompts.WaitLanguageReadyAsync(code);
    if (isLanguageReady)
    {
      try
      {
        // Failures while adding are logged with the full exception and shown to the user as a
        // localized error rather than propagated.
        rce.GetModel().Codes.TryAddAfterCurrent(code, AddOptions.Temporary());
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening project item | {ex}");
        rce.NotifyError(Localization.LocalizeString("Error opening project item", 78));
      }
    }
    else
    {
      rce.NotifyMissingLanguage(code.LanguageSpec);
    }
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    if (rce.Browser.Project == null)
    {
      Enabled = false;
      return;
    }

    Enabled &= rce.Browser.Project.HasSelectedCode || rce.Browser.Project.HasSelectedLibraryCode;
  }
}
