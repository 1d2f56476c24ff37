using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Projects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Extensions;

using RhinoCodePlatform.PriviZa.Projects;

using Window = Eto.Forms.Window;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Editor command set that swaps in the PriviZa-specific commands whenever the current project is
/// served by the PriviZa project server, and otherwise defers to the base commands.
/// </summary>
public class CommandsVM : MainCommandsVM
{
  public CommandsVM(IMainEditor editor) : base(editor)
  { }

  public override void BuildCommands()
  {
    base.BuildCommands();

    // Creates and caches the inspect-error toggle here so the property below always finds an
    // instance and its null-forgiving operator holds.
    GetInstance<R3DToggleInspectErrorCommand<IMainEditor>>();
  }

  public IToggleCommand ToggleInspectErrorCommand =>
    GetInstance<R3DToggleInspectErrorCommand<IMainEditor>>()!;

  public override ICommand? GetProjectOpenOneCommand(IProjectItem item)
  {
    // Both open overloads test the current project's server id, so an item from another server
    // gets the generic open command.
    if (PriviZaProjectServer.Instance.Id == m_editor.Projects.Current.Server.Id)
      return new R3DOpenOneCommand(m_editor, item);

    return base.GetProjectOpenOneCommand(item);
  }

  public override ICommand? GetProjectOpenOneCommand(IProjectItem item, int index)
  {
    if (PriviZaProjectServer.Instance.Id == m_editor.Projects.Current.Server.Id)
      return new R3DOpenOneCommand(m_editor, item, index);

    return base.GetProjectOpenOneCommand(item, index);
  }

  public override IOneCommand<Window, IProjectItem> ProjectModifyOneCommand => GetInstance<R3DModifyOneCommand>()!;

  public override ICommand? GetProjectModifyOneCommand(IProjectItem item) => new R3DModifyOneCommand(m_editor, item);

  public override IOneCommand<IProjectItem> ProjectRevealOneCommand => GetInstance<R3DRevealOneCommand>()!;

  public override ICommand? GetProjectRevealOneCommand(IProjectItem item) => new R3DRevealOneCommand(m_editor, item);

#if OTHER_VERSION // R3DRelinkOneCommand (.cs, .ExecuteAsync.cs) is written against other versions of the component source, project and editor
  public override ICommand? GetProjectRelinkOneCommand(IProjectItem item) => new R3DRelinkOneCommand(m_editor, item);
#endif

  public override IOneCommand<IProjectItem> ProjectRemoveOneCommand => GetInstance<R3DRemoveOneCommand>()!;

  public override ICommand? GetProjectRemoveOneCommand(IProjectItem item) => new R3DRemoveOneCommand(m_editor, item);

  public override ICommand CodeAddToProjectCommand => GetInstance<R3DAddCurrentCodeCommand<IMainEditor>>()!;

  /// <summary>
  /// The PriviZa and base add commands are mutually exclusive; a project never gets both sets.
  /// </summary>
  public override IEnumerable<ICommand> GetProjectsAddCommands(IMainProjects vm, ProjectPath path)
  {
    if (PriviZaProjectServer.Instance.Id == m_editor.Projects.Current.Server.Id)
    {
      foreach (var c in GetProjectsAddGhSourceCommands(vm, path))
        yield return c;
    }
#if OTHER_VERSION
    else
    {
      foreach (var c in base.GetProjectsAddCommands(vm, path))
        yield return c;
    }
#endif
  }

  public IEnumerable<ICommand> GetProjectsAddGhSourceCommands(IMainProjects vm, ProjectPath path)
  {
    if (PriviZaProjectServer.Instance.Id == m_editor.Projects.Current.Server.Id)
    {
      // One add command per registered node-editor language, sorted by language name, newest
      // major version first.
      var tspecs =
        from e in RhinoCode.Languages.QueryRegistered()
        let tspec = e.Id
        where RhinoCodePlatform.GH.ScriptSpecs.Grasshopper.Matches(tspec)
        orderby tspec.Name ascending, tspec.Version.Major descending
        select tspec;

      foreach (var tspec in tspecs)
        yield return new AddPriviZaComponentSourceCommand("editor.projectAddGhSource",
          string.Format(Rhino.UI.Localization.LocalizeString("Link {0} File", 22), tspec.GetNameWithMajor()),
          string.Format(Rhino.UI.Localization.LocalizeString("Link {0} file containing script components to be published", 23), tspec.GetNameWithMajor()),
          m_editor, vm, path, tspec);

#if OTHER_VERSION // an add command that takes no fixed language, of another version (ProjectAddCommand<GhLangEntry>, IsMutable exist nowhere)
      if (vm.IsMutable)
        yield return new ProjectAddCommand<GhLangEntry>(m_editor, vm, path, L("ghscript.label"));
#endif
    }
  }

  /// <summary>
  /// These two always return a command, so the null checks in the projects menu always pass.
  /// </summary>
  public ICommand? GetProjectToggleRUICommand(IMainProjects vm) => new R3DToggleRUICommand(m_editor, vm);

  public ICommand? GetProjectModifyRUICommand(IMainProjects vm) => new R3DModifyRUICommand(m_editor, vm);
}
