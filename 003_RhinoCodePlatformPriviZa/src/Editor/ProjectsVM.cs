/*
 * Builds the project tree for PriviZa projects: right-click menus, tree items with status
 * messages, default expand states and a search filter. Both menu overloads choose by the node's
 * path id or the code's type and defer to the base model for anything else. Menu entries come from
 * the shared Commands set, and some exist only when it is a CommandsVM. The R3DItem constructors
 * mark missing, empty or unsupported entries, and R3DLibFilter lets a search match component
 * titles.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Text;

using RhinoCodeEditor.Aspects;

using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;

using ExposureKind = Rhino.Runtime.Code.Projects.ProjectCodeExposure;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Project tree model that builds per-node context menus, tree items, expand states and search
/// filtering for PriviZa projects.
/// </summary>
public class ProjectsVM : MainProjectsVM
{
  protected override bool TryGetMenu(IProjectItem item, ProjectPath path, out IGroupMenu? menu)
  {
    // The commands node lists the add commands. The Rhino UI pair is added only when Commands is a
    // CommandsVM and both the modify and toggle commands exist.
    if (PriviZaProject.RhinoCommandsPathId == path.Id)
    {
      // Add "Add Rhino command from Grasshopper definition..." commands.
      var group = new CommandGroupMenu("editor.projects.commands.menu", string.Empty);

      // When Commands is null, `?? []` loops over nothing, so an empty group is still returned
      // with true.
      foreach (var c in Commands?.GetProjectsAddCommands(this, path) ?? [])
        group.Add(new CommandMenu(c)); // context menu

      // Add API item in Rhino 8.13 and newer
      if (Commands is CommandsVM cmdsvm && cmdsvm.GetProjectModifyRUICommand(this) is { } modifyRUI)
      {
        // The separator is added inside this check so that it never appears without the two items
        // below it.
        if (cmdsvm.GetProjectToggleRUICommand(this) is IToggleCommand toggleRUI)
        {
          group.AddSeparator();
          group.Add(new CommandMenu(modifyRUI));
          group.Add(new CommandToggleMenu(toggleRUI));
        }
      }

      menu = group;
      return true;
    }
    else if (PriviZaProject.GrasshopperPathId == path.Id)
    {
      // Add "Add component from Grasshopper definition..." command and "compile definition" command.
      var group = new CommandGroupMenu("editor.projects.components.menu", string.Empty);

      // The Grasshopper source commands are defined only on CommandsVM. With any other command
      // set, this node gets an empty menu rather than the base menu.
      foreach (var c in (Commands as CommandsVM)?.GetProjectsAddGhSourceCommands(this, path) ?? [])
        group.Add(new CommandMenu(c)); // context menu

      menu = group;
      return true;
    }
    else if (PriviZaProject.GrasshopperComponentSourceId == path.Id)
    {
      // AddIfNotNull skips any command that the set returns as null. The separator is always
      // added, even if no commands come before it.
      var group = new CommandGroupMenu("editor.projects.ghdef.menu", string.Empty);

      group.AddIfNotNull(Commands?.GetProjectOpenOneCommand(item));
      group.AddIfNotNull(Commands?.GetProjectRemoveOneCommand(item));
      group.AddIfNotNull(Commands?.GetProjectRelinkOneCommand(item));

      group.AddSeparator();
      group.AddIfNotNull(Commands?.GetProjectCopyPathOneCommand(item));
      group.AddIfNotNull(Commands?.GetProjectRevealOneCommand(item));

      menu = group;
      return true;
    }
    else if (PriviZaProject.GrasshopperComponentCategoryId == path.Id)
    {
      // Explicitly do not show component category node.
      menu = default;
      return false;
    }
    // The root menu is reached only when the path id matched none of the PriviZa nodes above. Its
    // sections are add commands, Grasshopper sources, libraries and shared items, each followed by
    // a separator.
    if (path.IsRoot)
    {
      var group = new CommandGroupMenu("editor.projects.root.menu", string.Empty);
      foreach (var c in Commands?.GetProjectsAddCommands(this, path) ?? [])
        group.Add(new CommandMenu(c)); // context menu
      group.AddSeparator();
      foreach (var c in (Commands as CommandsVM)?.GetProjectsAddGhSourceCommands(this, path) ?? [])
        group.Add(new CommandMenu(c)); // context menu
      group.AddSeparator();
      foreach (var c in Commands?.GetProjectsAddLibraryCommands(this) ?? [])
        group.Add(new CommandMenu(c)); // context menu
      group.AddSeparator();
      foreach (var c in Commands?.GetProjectsAddSharedCommands(this) ?? [])
        group.Add(new CommandMenu(c)); // context menu

      menu = group;
      return true;
    }

    // Any other path uses the base menu.
    return base.TryGetMenu(item, path, out menu);
  }

  protected override bool TryGetMenu(IProjectItem item, ProjectCode code, out IGroupMenu? menu)
  {
    // Editable components get only the open-selected command. Other code types get the base menu.
    if (code is PriviZaComponentEditable)
    {
      var group = new CommandGroupMenu("editor.projects.code", string.Empty);

      group.AddIfNotNull(OpenSelectedCommand);

      menu = group;
      return true;
    }

    return base.TryGetMenu(item, code, out menu);
  }


  protected override TreeProjectItem CreateItem(ProjectPath path) => new R3DItem(this, path);
  /// <summary>
  /// Each PriviZa code type goes to the R3DItem constructor that sets its status message. Any other
  /// code gets a base item.
  /// </summary>
  protected override TreeProjectItem CreateItem(ProjectCode code)
  {
    if (code is PriviZaComponentEditable comp)
      return new R3DItem(this, comp);
    if (code is PriviZaProjectCode roc)
      return new R3DItem(this, roc);

    return base.CreateItem(code);
  }

  protected override IProjectFilterAspect CreateFilterAspect() => new R3DFilter(this);

  /// <summary>
  /// A fresh tree without kept states uses the fixed expander below. Otherwise the base states
  /// preserve what the user expanded.
  /// </summary>
  protected override IExpandStates<TreeProjectItem> GetExpandStates(bool keepExpanded)
  {
    if (!keepExpanded)
      return R3DExpander.Expanded;

    return base.GetExpandStates(keepExpanded);
  }

  protected class R3DExpander : IExpandStates<TreeProjectItem>
  {
    public static R3DExpander Expanded { get; } = new();

    /// <summary>
    /// Every path item gets an answer: it is expanded if it is one of the four PriviZa nodes or a
    /// group, and collapsed otherwise. Non-path items return false so the caller decides.
    /// </summary>
    public bool TryGetExpanded(TreeProjectItem item, out bool expanded)
    {
      if (item.TryGet(out ProjectPath path))
      {
        expanded =
          PriviZaProject.RhinoCommandsPathId == path.Id ||
          PriviZaProject.GrasshopperPathId == path.Id ||
          PriviZaProject.GrasshopperComponentSourceId == path.Id ||
          PriviZaProject.GrasshopperComponentCategoryId == path.Id ||
          item.IsGroup;
        return true;
      }

      expanded = default;
      return false;
    }
  }

  protected class R3DFilter : ProjectFilterAspect
  {
    public R3DFilter(IProjectsAspect projAspect) : base(projAspect) { }

    public override bool TryGetFilter(out ILibraryFilter? filter)
    {
      filter = default;
      // A filter is produced only when a search term exists and criteria can be built from it.
      // Otherwise it returns false with a null filter.
      if (HasSearchTerm && s_criteria.TryWithSearchTerm(m_searchTerm, out var criteria))
      {
        // This enables searching by script component title not just the source file name.
        filter = new R3DLibFilter(criteria);
        return true;
      }

      return false;
    }
  }

  protected class R3DLibFilter : SearchCriteriaLibraryFilter
  {
    public R3DLibFilter(TextSearchCriteria criteria) : base(criteria) { }

    /// <summary>
    /// An empty search matches everything. A component matches on its title or nickname, and other
    /// code goes through the base check.
    /// </summary>
    public override bool Matches(ICode code)
    {
      if (!m_criteria.HasSearchTerm)
        return true;

      if (code is PriviZaComponentEditable comp)
      {
        return
          m_criteria.GetMatches(comp.Title).Any() ||
          m_criteria.GetMatches(comp.Nickname).Any();
      }

      return base.Matches(code);
    }
  }

  public class R3DItem : TreeProjectItem
  {
    protected static readonly string s_ghMissingErrorMsg = Rhino.UI.Localization.LocalizeString("Grasshopper file is missing", 36);
    protected static readonly string s_ghEmptyErrorMsg = Rhino.UI.Localization.LocalizeString("No script components found in this Grasshopper definition. Add at least one script component to be published.", 125);
    protected static readonly string s_unsupportedErrorMsg = Rhino.UI.Localization.LocalizeString("Script is unsupported for selected build target", 37);
    protected static readonly string s_menuAPIErrorMsg = Rhino.UI.Localization.LocalizeString("Script is using \"AppendAdditionalMenuItems\" API only available in Rhino 8.13 and newer", 38);

    /// <summary>
    /// A linked source file that contains no script codes stays linked but gets a warning and loses
    /// its children. A missing file is marked unlinked, gets an error and also loses its children.
    /// </summary>
    public R3DItem(ProjectsVM model, ProjectPath path) : base(model, path)
    {
      if (PriviZaProject.GrasshopperComponentSourceId == path.Id)
      {
        var storage = RhinoCode.StorageSites;
        if (storage.TryExists(path.Uri))
        {
          if (!model.Current.GetCodes(path).Any())
          {
            IsExpandable = false;
            Message = new Message(m_msgId, s_ghEmptyErrorMsg, MessageKind.Warning);
            DropChildren();
          }
          IsLinked = true;
        }
        else
        {
          IsLinked = false;
          IsExpandable = false;
          Message = new Message(m_msgId, s_ghMissingErrorMsg, MessageKind.Error);
          DropChildren();
        }
      }
    }

    public R3DItem(ProjectsVM model, PriviZaProjectCode code) : base(model, code)
    {
      // Legacy exposure cannot be built for the selected target, so it is flagged as an error.
      if (ExposureKind.Legacy == code.Exposure)
        Message = new Message(m_msgId, s_unsupportedErrorMsg, MessageKind.Error);
    }

    /// <summary>
    /// The legacy error takes precedence over the menu API error. If neither applies, Message is
    /// cleared explicitly, and components are never shown as linked.
    /// </summary>
    public R3DItem(ProjectsVM model, PriviZaComponentEditable comp) : base(model, comp)
    {
      if (ExposureKind.Legacy == comp.Exposure)
        Message = new Message(m_msgId, s_unsupportedErrorMsg, MessageKind.Error);
      else if (comp.HasAdditionalMenuAPI && !comp.IsAdditionalMenuAPISupported)
        Message = new Message(m_msgId, s_menuAPIErrorMsg, MessageKind.Error);
      else
        Message = Message.None;

      IsLinked = false;
    }

  }
}
