/*
 * Runs one project code through CodeRunCommand.RunCode once its language is ready. The code comes
 * either from a target code id passed through Execute(CodeIdArgs) and looked up in the project
 * browser's library, or from the browser's selected project code. UpdateState enables the command
 * only while a project code is selected.
 */
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Runs a project item.
/// </summary>
[CommandId("editor.projectRunItem")]
internal sealed class ProjectRunItemCommand :
  WithProjectCommand,
  ICommandWithArgs<CodeIdArgs>
{
  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange |
    StateScope.ActiveProjectChange |
    StateScope.BrowserSelectionChanged;

  public ProjectRunItemCommand()
  {
    Title = Localization.LocalizeString("Run Project Item", 714);
    Description =
      Localization.LocalizeString("Run selected project item", 715);
  }

  CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

  public void Execute(CodeIdArgs args)
  {
    using var _ = new ArgsProvider<CodeIdArgs>(this, args);
    Execute();
  }

  public override async Task ExecuteWith(RCE rce)
  {
    var hasProject = rce.GetModel().Projects.HasProject;
    if (!hasProject)
    {
      return;
    }

    var code = default(ICode);

    // Arguments are used only if the browser's library is also an IProject; otherwise the selected
    // code is used, even when arguments were given. If FindCode returns null, the check below
    // exits.
    if (((ICommandWithArgs<CodeIdArgs>)this).Arguments is { } args &&
       rce.Browser.Project.TryGetLibrary<IProject>(out var project))
    {
      code = project.FindCode(args.TargetCodeId);
    }
    else if (rce.Browser.Project.TryGetSelectedCode<ProjectCode>(out var projectCode))
    {
      code = projectCode;
    }

    // If there's no code bail.
    if (code == null)
    {
      return;
    }

    // Run the selected code
    var isLanguageReady = await rce.GetModel().Prompts.WaitLanguageReadyAsync(code);
    if (isLanguageReady)
    {
      await CodeRunCommand.RunCode(rce, code);
    }
    else
    {
      rce.NotifyMissingLanguage(code.LanguageSpec);
    }
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    Enabled &= rce.Browser.Project?.HasSelectedCode == true;
  }
}
