/*
 * Exposes the main editor's commands as properties and factory methods, grouped into regions for
 * the application, code, editor, project, files, explorer, templates, examples, tests and
 * terminal. Most properties call GetInstance<T>() with a concrete command type bound to
 * IMainEditor. Three code-creation commands are instead built with explicit arguments, kept in
 * protected fields and passed to Register on their first read. The Get...OneCommand methods build
 * a fresh command around m_editor and one item on each call. The Get...AddCommands iterators yield
 * one creation command per language that a view model offers, sorted with the editor's language
 * comparer, and subclasses supply the abstract project add and modify members.
 */
using Eto;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Commands.Main;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Languages;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Commands view model implementation for main editor interface
  /// </summary>
  public abstract class MainCommandsVM : EditorCommandsVM<IMainEditor>, IMainCommands
  {
    /// <summary>
    /// Backing field for CodeNewCommand. It stays null until that getter is first read, and then
    /// holds the command built with the "editor.newCode" id. Subclasses can see the field, so they
    /// must expect null before the first read.
    /// </summary>
    protected RhinoCodeEditor.Commands.Main.CodeNewCommand<IMainEditor> m_codeNewCmd;
    /// <summary>
    /// Backing field for CodeNewTabCommand. It holds a second instance of the same command class,
    /// built with the "editor.newTab" id and false as its boolean argument, and stays null until
    /// the property is read.
    /// </summary>
    protected RhinoCodeEditor.Commands.Main.CodeNewCommand<IMainEditor> m_codeNewTabCmd;
    /// <summary>
    /// Backing field for CodeNewFromTemplateCommand. Like the two fields above, it is filled and
    /// registered the first time its property getter runs.
    /// </summary>
    protected CodeNewFromTemplateCommand<IMainEditor> m_codeNewTemplateCmd;

    /// <summary>
    /// Left to subclasses. This class supplies no command for adding the current code to a project.
    /// </summary>
    public abstract ICommand CodeAddToProjectCommand { get; }

    /// <summary>
    /// A single command that takes a window and a project item when it runs, instead of binding an
    /// item when it is built. GetProjectModifyOneCommand is the per-item counterpart.
    /// </summary>
    public abstract IOneCommand<Window, IProjectItem> ProjectModifyOneCommand { get; }

    /// <summary>
    /// Per-item form of the modify command. Each subclass decides how the command binds to item.
    /// </summary>
    public abstract ICommand GetProjectModifyOneCommand(IProjectItem item);

    /// <summary>
    /// Subclasses choose which commands are offered for adding to a project at path. The library
    /// and shared enumerators further down are separate virtual methods that this abstract member
    /// may or may not use.
    /// </summary>
    public abstract IEnumerable<ICommand> GetProjectsAddCommands(IMainProjects vm, ProjectPath path);


    /// <summary>
    /// Only forwards editor to the base class. The m_editor field that every factory method below
    /// reads is not declared here, so it comes from that base.
    /// </summary>
    public MainCommandsVM(IMainEditor editor) : base(editor)
    { }

    /// <summary>
    /// Runs the generic build step once for each command interface this view model serves.
    /// </summary>
    public override void BuildCommands()
    {
      // Handles the commands declared on the shared editor interface first. The next line then
      // handles the ones that IMainCommands adds.
      BuildCommands<IEditorCommands>();
      BuildCommands<IMainCommands>();
    }

    #region application

    /// <summary>
    /// Each property in this region calls GetInstance with its concrete command type on every read.
    /// Whether a read returns a stored object or a new one depends on GetInstance in the base
    /// class.
    /// </summary>
    public virtual IToggleCommand ToggleProjectTrayCommand =>
      GetInstance<ToggleProjectTrayCommand<IMainEditor>>();
    public virtual IToggleCommand ToggleExplorerTrayCommand =>
      GetInstance<ToggleExplorerTrayCommand<IMainEditor>>();
    public virtual IToggleCommand ToggleTemplatesTrayCommand =>
      GetInstance<ToggleTemplatesTrayCommand<IMainEditor>>();
    public virtual IToggleCommand ToggleExamplesTrayCommand =>
      GetInstance<ToggleExamplesTrayCommand<IMainEditor>>();
    public virtual IToggleCommand ToggleTestsTrayCommand =>
      GetInstance<ToggleTestsTrayCommand<IMainEditor>>();
    /// <summary>
    /// The fully qualified name pins this type to the RhinoCodeEditor.Commands.Main namespace
    /// rather than any other imported namespace.
    /// </summary>
    public virtual IToggleCommand ToggleMinimizeOnExecuteCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.ToggleMinimizeOnExecuteCommand<IMainEditor>>();
    public virtual IToggleCommand ToggleRecordUndoOnExecuteCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.ToggleRecordUndoOnExecuteCommand<IMainEditor>>();
    public virtual IToggleCommand ToggleUpsideDownCommand =>
      GetInstance<ToggleUpsideDownCommand<IMainEditor>>();
    /// <summary>
    /// This property resolves to InspectLogsCommand&lt;IMainEditor&gt;.
    /// </summary>
    public virtual ICommand InspectUpsideDownCommand =>
      GetInstance<InspectLogsCommand<IMainEditor>>();
    public virtual ICommand OpenEditorOptionsCommand =>
      GetInstance<OpenOptionsCommand<IMainEditor>>();
    public virtual ICommand OpenFilePromptCommand =>
      GetInstance<OpenFilePromptCommand<IMainEditor>>();
    public virtual ICommand OpenPythonShellCommand =>
      GetInstance<OpenPythonShellCommand<IMainEditor>>();
    public virtual ICommand OpenRecentsCommand =>
      GetInstance<OpenRecentsCommand<IMainEditor>>();
    public virtual ICommand ClearRecentsCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.ClearRecentsCommand<IMainEditor>>();
    public virtual ICommand SetRhinoCodeDirectoryCommand =>
      GetInstance<SetRhinoCodeDirectoryCommand<IMainEditor>>();
    public virtual ICommand ResetRhinoCodeDirectoryCommand =>
      GetInstance<ResetRhinoCodeDirectoryCommand<IMainEditor>>();
    public virtual ICommand OpenRhinoCodeCacheCommand =>
      GetInstance<OpenRhinoCodeCacheCommand<IMainEditor>>();
    public virtual ICommand ResetCPythonRuntimeCommand =>
      GetInstance<ResetCPythonRuntimeCommand<IMainEditor>>();
    public virtual ICommand ResetIronPythonRuntimeCommand =>
      GetInstance<ResetIronPythonRuntimeCommand<IMainEditor>>();
    public virtual ICommand ListPythonPackagesCommand =>
      GetInstance<ListPythonPackagesCommand<IMainEditor>>();
    public virtual ICommand ListGeneratedAssembliesCommand =>
      GetInstance<ListGeneratedAssembliesCommand<IMainEditor>>();
    public virtual ICommand ListPlatformAssembliesCommand =>
      GetInstance<ListPlatformAssembliesCommand<IMainEditor>>();
    /// <summary>
    /// These two engine reload commands are typed on IEditor, while every other command in this
    /// region uses IMainEditor.
    /// </summary>
    public virtual ICommand ReloadCPythonEngineCommand =>
      GetInstance<ReloadCPythonEngineCommand<IEditor>>();
    public virtual ICommand ReloadIronPythonEngineCommand =>
      GetInstance<ReloadIronPythonEngineCommand<IEditor>>();

    #endregion

    #region code

    /// <summary>
    /// Built by hand, so that its id, boolean flag and exposure can be passed in. The null check
    /// means construction and Register happen on the first read only, and every later read returns
    /// the stored object.
    /// </summary>
    public virtual ICommand CodeNewCommand
    {
      get
      {
        if (m_codeNewCmd == null)
        {
          // Same command class as CodeNewTabCommand. The two differ only in the id string and the
          // boolean argument, which is true here.
          m_codeNewCmd = new RhinoCodeEditor.Commands.Main.CodeNewCommand<IMainEditor>(
            "editor.newCode",
            true, CommandExposure.Public);

          // Runs once, right after construction. On a second read the field is no longer null, so
          // this branch is skipped and the command is not registered twice.
          Register(m_codeNewCmd);
        }
        return m_codeNewCmd;
      }
    }

    public virtual ICommand CodeNewTabCommand
    {
      get
      {
        if (m_codeNewTabCmd == null)
        {
          // The tab variant passes false where CodeNewCommand passes true, and uses the
          // "editor.newTab" id. Both are exposed publicly.
          m_codeNewTabCmd = new RhinoCodeEditor.Commands.Main.CodeNewCommand<IMainEditor>(
            "editor.newTab",
            false, CommandExposure.Public);

          // Registered on first read only, following the same pattern as CodeNewCommand.
          Register(m_codeNewTabCmd);
        }
        return m_codeNewTabCmd;
      }
    }

    public virtual ICommand CodeNewFromTemplateCommand
    {
      get
      {
        if (m_codeNewTemplateCmd == null)
        {
          // Unlike the two new-code commands, this constructor takes no id string, only the
          // boolean flag and the exposure.
          m_codeNewTemplateCmd = new CodeNewFromTemplateCommand<IMainEditor>(
            true, CommandExposure.Public);

          Register(m_codeNewTemplateCmd);
        }
        return m_codeNewTemplateCmd;
      }
    }

    /// <summary>
    /// From here on, the code commands go back to GetInstance with their concrete types.
    /// </summary>
    public virtual ICommand CodeOpenCommand =>
     GetInstance<CodeOpenCommand<IMainEditor>>();
    public virtual ICommand CodeSaveCommand =>
     GetInstance<CodeSaveCommand<IMainEditor>>();
    public virtual ICommand CodeSaveAsCommand =>
      GetInstance<CodeSaveAsCommand<IMainEditor>>();
    public virtual ICommand CodesSaveAllCommand =>
      GetInstance<CodeSaveAllCommand<IMainEditor>>();
    public virtual ICommand CodeDuplicateCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.CodeDuplicateCommand<IMainEditor>>();
    public virtual ICommand CodeCompareCommand =>
      GetInstance<CodeCompareCommand<IMainEditor>>();
    public virtual ICommand CodeRenameCommand =>
      GetInstance<CodeRenameCommand<IMainEditor>>();
    public virtual ICommand CodeDeleteCommand =>
      GetInstance<CodeDeleteCommand<IMainEditor>>();
    /// <summary>
    /// This property is backed by ExplorerChangeDirectoryToCurrentCodeCommand, so the explorer
    /// directory change is driven by the current code rather than by a prompt-based directory
    /// change.
    /// </summary>
    public virtual ICommand CodeExplorerChangeDirectoryCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.ExplorerChangeDirectoryToCurrentCodeCommand<IMainEditor>>();
    /// <summary>
    /// The preview property is served by CodeRenderCommand.
    /// </summary>
    public virtual ICommand CodeShowPreviewCommand =>
      GetInstance<CodeRenderCommand<IMainEditor>>();
    public virtual ICommand CodeCloseCurrentCommand =>
      GetInstance<CodeCloseCurrentCommand<IMainEditor>>();
    public virtual ICommand CodeCloseOtherCommand =>
      GetInstance<CodeCloseOtherCommand<IMainEditor>>();
    public virtual ICommand CodeCloseAllCommand =>
      GetInstance<CodeCloseAllCommand<IMainEditor>>();
    public virtual ICommand CodeLanguageOptionsCommand =>
      GetInstance<CodeLanguageOptionsCommand<IMainEditor>>();

    #endregion

    #region editor
    /// <summary>
    /// Overrides the base editor's close command with the IMainEditor command type.
    /// </summary>
    public override ICommand CloseEditorCommand =>
      GetInstance<CloseEditorCommand<IMainEditor>>();

    #endregion

    #region project

    /// <summary>
    /// The project commands that are not tied to one item come from GetInstance.
    /// </summary>
    public virtual IToggleCommand ProjectToggleRenderIconsCommand =>
      GetInstance<ProjectToggleRenderIconsCommand<IMainEditor>>();
    public virtual ICommand ProjectCreateCommand =>
      GetInstance<ProjectCreateCommand<IMainEditor>>();
    public virtual ICommand ProjectOpenCommand =>
      GetInstance<ProjectOpenCommand<IMainEditor>>();
    public virtual ICommand ProjectPublishCommand =>
      GetInstance<ProjectPublishCommand<IMainEditor>>();
    public virtual ICommand ProjectEditCommand =>
      GetInstance<ProjectEditCommand<IMainEditor>>();
    public virtual ICommand ProjectEditAuthorsCommand =>
      GetInstance<ProjectEditAuthorsCommand<IMainEditor>>();
    public virtual ICommand ProjectAddCodeCommand =>
      GetInstance<ProjectAddCodeCommand<IMainEditor>>();
    public virtual ICommand ProjectOpenSelectedCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.ProjectOpenSelectedCommand<IMainEditor>>();

    /// <summary>
    /// These one-commands are item-agnostic properties. The Get...OneCommand methods further down
    /// instead bind one item when they are built.
    /// </summary>
    public virtual IOneCommand<IProjectItem> ProjectBrowseOneCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.ProjectBrowseOneCommand<IMainEditor>>();
    public virtual IOneCommand<IProjectItem> ProjectRevealOneCommand =>
      GetInstance<ProjectRevealOneCommand<IMainEditor>>();
    public virtual IOneCommand<IProjectItem> ProjectRemoveOneCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.ProjectRemoveOneCommand<IMainEditor>>();
    public virtual ICommand ProjectClearSearchCommand =>
      GetInstance<ProjectClearSearchCommand<IMainEditor>>();
    public virtual ICommand ProjectRevealCommand =>
      GetInstance<ProjectRevealCommand<IMainEditor>>();
    public virtual ICommand ProjectSaveCommand =>
      GetInstance<ProjectSaveCommand<IMainEditor>>();
    public virtual ICommand ProjectSaveAsCommand =>
      GetInstance<ProjectSaveAsCommand<IMainEditor>>();
    public virtual ICommand ProjectCloseCommand =>
      GetInstance<ProjectCloseCommand<IMainEditor>>();

    /// <summary>
    /// Each call creates a new command bound to m_editor and item. Nothing here registers or stores
    /// it, so calling the method twice with the same item gives two separate objects.
    /// </summary>
    public virtual ICommand GetProjectOpenOneCommand(IProjectItem item) =>
      new RhinoCodeEditor.Commands.Main.ProjectOpenOneCommand<IMainEditor>(m_editor, item);
    /// <summary>
    /// This overload passes index through to the command's constructor, alongside the item.
    /// </summary>
    public virtual ICommand GetProjectOpenOneCommand(IProjectItem item, int index) =>
      new RhinoCodeEditor.Commands.Main.ProjectOpenOneCommand<IMainEditor>(m_editor, item, index);
    public virtual ICommand GetProjectRunOneCommand(IProjectItem item) =>
      new RhinoCodeEditor.Commands.Main.ProjectRunOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetProjectBrowseOneCommand(IProjectItem item) =>
      new RhinoCodeEditor.Commands.Main.ProjectBrowseOneCommand<IMainEditor>(m_editor, item);
    /// <summary>
    /// Copies the path of a project item. The explorer, templates, examples and tests areas use
    /// SiteCopyPathOneCommand for the same task instead.
    /// </summary>
    public virtual ICommand GetProjectCopyPathOneCommand(IProjectItem item) =>
        new RhinoCodeEditor.Commands.Main.ProjectCopyPathOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetProjectRevealOneCommand(IProjectItem item) =>
      new ProjectRevealOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetProjectRelinkOneCommand(IProjectItem item) =>
      new ProjectRelinkOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetProjectRemoveOneCommand(IProjectItem item) =>
      new RhinoCodeEditor.Commands.Main.ProjectRemoveOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetProjectMoveUpOneCommand(IProjectItem item) =>
      new ProjectMoveUpOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetProjectMoveDownOneCommand(IProjectItem item) =>
      new ProjectMoveDownOneCommand<IMainEditor>(m_editor, item);
    /// <summary>
    /// Iterator method, so nothing runs until the result is enumerated. Each new enumeration asks
    /// vm for its languages again and builds new commands.
    /// </summary>
    public virtual IEnumerable<ICommand> GetProjectsAddLibraryCommands(IMainProjects vm)
    {
      // Entries are ordered by Id using the editor's language comparer, so the menu follows that
      // comparer rather than the order vm returns. For example, if vm offers two languages, two
      // commands come out in comparer order; if it offers none, the sequence is empty.
      foreach (var entry in vm.GetAddLibraryLanguages()
                              .OrderBy<LanguageRegistryEntry, LanguageSpec>(e => e.Id, m_editor.Languages.GetLanguageComparer()))
      {
        // The Id is kept for the command, while the display name taken from it on the next line is
        // used only in the text.
        var last = entry.Id;
        var cmdname = m_editor.Languages.GetLanguageName(last);
        // The localized format receives the language's display name. For a language named Foo, the
        // untranslated text reads "Link Library (Foo)".
        var cmdtext = string.Format(Localization.LocalizeString("Link Library ({0})", 187), cmdname);
        var cmddesc = string.Format(Localization.LocalizeString("Add new {0} library to project by linking folder containing library code", 188), cmdname);

        // The command receives the text, the description, the editor and the language id. The
        // target language is carried by the id, not the display name.
        yield return new ProjectAddLibraryCommand<IMainEditor>(
          cmdtext, cmddesc, m_editor, last);
      }
    }
    /// <summary>
    /// Always yields exactly one command and never reads vm. Each enumeration creates a new
    /// instance.
    /// </summary>
    public virtual IEnumerable<ICommand> GetProjectsAddSharedCommands(IMainProjects vm)
    {
      // These constants are the untranslated texts handed to Localization.LocalizeString below,
      // each with its own numeric key.
      const string cmdtext = "Link Shared File(s)";
      const string cmddesc = "Add new shared file to project by linking an existing file";

      yield return new ProjectAddResourceCommand<IMainEditor>(
        Localization.LocalizeString(cmdtext, 1227),
        Localization.LocalizeString(cmddesc, 1228),
        m_editor
      );
    }

    #endregion

    #region files

    /// <summary>
    /// Overrides the base search command with the IMainEditor command type from
    /// RhinoCodeEditor.Commands.Main.
    /// </summary>
    public override ICommand SearchFindReplaceTextCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.SearchFindReplaceTextCommand<IMainEditor>>();
    /// <summary>
    /// A toggle, so it reports an on/off state as well as running.
    /// </summary>
    public virtual IToggleCommand SearchToggleActiveOnlyCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.SearchToggleActiveOnlyCommand<IMainEditor>>();

    #endregion

    #region explorer

    /// <summary>
    /// The explorer commands that work on the current selection or directory come from GetInstance.
    /// </summary>
    public virtual ICommand ExplorerChangeDirectoryCommand =>
      GetInstance<ExplorerChangeDirectoryCommand<IMainEditor>>();
    public virtual ICommand ExplorerClearDirectoryCommand =>
      GetInstance<ExplorerClearDirectoryCommand<IMainEditor>>();
    public virtual ICommand ExplorerOpenSelectedCommand =>
      GetInstance<ExplorerOpenSelectedCommand<IMainEditor>>();
    public virtual ICommand ExplorerAddScriptCommand =>
      GetInstance<ExplorerAddScriptCommand<IMainEditor>>();

    /// <summary>
    /// Builds a new open command for one explorer item on each call. The overload below also passes
    /// an index.
    /// </summary>
    public virtual ICommand GetExplorerOpenOneCommand(IExplorerItem item) =>
      new ExplorerOpenOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetExplorerOpenOneCommand(IExplorerItem item, int index) =>
      new ExplorerOpenOneCommand<IMainEditor>(m_editor, item, index);

    /// <summary>
    /// These one-commands take a window and a library item when they run. The Get...OneCommand
    /// methods below bind an explorer item up front instead.
    /// </summary>
    public virtual IOneCommand<Window, ILibraryItem> ExplorerRenameOneCommand =>
      GetInstance<ExplorerRenameOneCommand<IMainEditor>>();
    public virtual IOneCommand<Window, ILibraryItem> ExplorerRemoveOneCommand =>
      GetInstance<ExplorerRemoveOneCommand<IMainEditor>>();
    public virtual ICommand ExplorerClearSearchCommand =>
      GetInstance<ExplorerClearSearchCommand<IMainEditor>>();
    public virtual IToggleCommand ExplorerFilterCommand =>
      GetInstance<ExplorerFilterCommand<IMainEditor>>();
    public virtual ICommand ExplorerClearFilterCommand =>
      GetInstance<ExplorerClearFilterCommand<IMainEditor>>();

    public virtual ICommand GetExplorerRenameOneCommand(IExplorerItem item) =>
      new ExplorerRenameOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetExplorerRemoveOneCommand(IExplorerItem item) =>
      new ExplorerRemoveOneCommand<IMainEditor>(m_editor, item);
    /// <summary>
    /// SiteCopyPathOneCommand and SiteRevealOneCommand receive m_editor.Explorer as their site. The
    /// templates, examples and tests areas pass their own site to the same classes.
    /// </summary>
    public virtual ICommand GetExplorerCopyPathOneCommand(IExplorerItem item) =>
        new SiteCopyPathOneCommand<IMainEditor>(m_editor, m_editor.Explorer, item);
    public virtual ICommand GetExplorerRevealOneCommand(IExplorerItem item) =>
      new SiteRevealOneCommand<IMainEditor>(m_editor, m_editor.Explorer, item);
    /// <summary>
    /// Iterator that yields the commands for adding content under path in the explorer.
    /// </summary>
    public virtual IEnumerable<ICommand> GetExplorerAddCommands(IMainExplorer vm, ILibraryPath path)
    {
      // Always yielded first, even when vm offers no languages, so an empty language list still
      // produces one command. Two offered languages produce three commands.
      yield return new SiteMakePathCommand<IMainEditor, IMainExplorer>(m_editor, vm, path);

      // Languages are sorted by Id with the editor's comparer, just as in the project library
      // enumerator.
      foreach (var entry in vm.GetAddLanguages()
                              .OrderBy<LanguageRegistryEntry, LanguageSpec>(e => e.Id, m_editor.Languages.GetLanguageComparer()))
      {
        var lang = entry.Id;
        var cmdname = m_editor.Languages.GetLanguageName(lang);

        // The text depends on entry.Capabilities.CanExecute: languages that can execute get "Add
        // Script (...)", and the rest get "Add File (...)". The description on the next line is
        // the same in both cases.
        var cmdtext = entry.Capabilities.CanExecute
          ? string.Format(Localization.LocalizeString("Add Script ({0})", 189), cmdname)
          : string.Format(Localization.LocalizeString("Add File ({0})", 190), cmdname);

        var cmddesc = string.Format(Localization.LocalizeString("Add new {0} script to selected directory", 191), cmdname);

        // Each command carries vm, path and the language id, so it acts on the directory and
        // language this menu was built for.
        yield return new CodeNewOfLanguageAtPathCommand<IMainEditor>(
          cmdtext, cmddesc, m_editor, vm, path, lang);
      }
    }

    #endregion

    #region templates

    /// <summary>
    /// The templates region mirrors the explorer region, with template item types and the
    /// m_editor.Templates site.
    /// </summary>
    public virtual ICommand TemplatesChangeDirectoryCommand =>
      GetInstance<TemplatesChangeDirectoryCommand<IMainEditor>>();
    public virtual ICommand TemplatesClearDirectoryCommand =>
      GetInstance<TemplatesClearDirectoryCommand<IMainEditor>>();
    public virtual ICommand TemplatesOpenSelectedCommand =>
      GetInstance<TemplatesOpenSelectedCommand<IMainEditor>>();
    /// <summary>
    /// This property is served by TemplatesEditSelectedCommand.
    /// </summary>
    public virtual ICommand TemplatesOpenSelectedTemplateCommand =>
      GetInstance<TemplatesEditSelectedCommand<IMainEditor>>();
    public virtual ICommand TemplatesAddScriptCommand =>
      GetInstance<TemplatesAddScriptCommand<IMainEditor>>();

    public virtual ICommand GetTemplatesOpenOneCommand(ITemplateItem item) =>
      new TemplatesOpenOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetTemplatesOpenOneCommand(ITemplateItem item, int index) =>
      new TemplatesOpenOneCommand<IMainEditor>(m_editor, item, index);

    /// <summary>
    /// These one-commands take a window and a library item when they run, as in the explorer
    /// region.
    /// </summary>
    public virtual IOneCommand<Window, ILibraryItem> TemplatesRenameOneCommand =>
      GetInstance<TemplatesRenameOneCommand<IMainEditor>>();
    public virtual IOneCommand<Window, ILibraryItem> TemplatesRemoveOneCommand =>
      GetInstance<TemplatesRemoveOneCommand<IMainEditor>>();

    public virtual ICommand GetTemplatesRenameOneCommand(ITemplateItem item) =>
      new TemplatesRenameOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetTemplatesRemoveOneCommand(ITemplateItem item) =>
      new TemplatesRemoveOneCommand<IMainEditor>(m_editor, item);
    /// <summary>
    /// The site passed here is m_editor.Templates, which ties copy-path and reveal to the templates
    /// location.
    /// </summary>
    public virtual ICommand GetTemplatesCopyPathOneCommand(ITemplateItem item) =>
        new SiteCopyPathOneCommand<IMainEditor>(m_editor, m_editor.Templates, item);
    public virtual ICommand GetTemplatesRevealOneCommand(ITemplateItem item) =>
      new SiteRevealOneCommand<IMainEditor>(m_editor, m_editor.Templates, item);
    /// <summary>
    /// Same shape as GetExplorerAddCommands: a make-path command first, then one command per
    /// language. The text is always "Add Template (...)", with no check on whether the language can
    /// execute.
    /// </summary>
    public virtual IEnumerable<ICommand> GetTemplatesAddCommands(
      IMainTemplates vm, ILibraryPath path)
    {
      // Yielded before any language command, so the sequence is never empty.
      yield return new SiteMakePathCommand<IMainEditor, IMainTemplates>(m_editor, vm, path);

      foreach (var entry in vm.GetAddLanguages()
                              .OrderBy<LanguageRegistryEntry, LanguageSpec>(e => e.Id, m_editor.Languages.GetLanguageComparer()))
      {
        var last = entry.Id;
        var cmdname = m_editor.Languages.GetLanguageName(last);
        var cmdtext = string.Format(Localization.LocalizeString("Add Template ({0})", 192), cmdname);
        var cmddesc = string.Format(Localization.LocalizeString("Add new {0} template to selected directory", 193), cmdname);

        yield return new CodeNewOfLanguageAtPathCommand<IMainEditor>(
          cmdtext, cmddesc, m_editor, vm, path, last);
      }
    }

    #endregion

    #region examples

    /// <summary>
    /// The examples region follows the same pattern, using example item types and the
    /// m_editor.Examples site.
    /// </summary>
    public virtual ICommand ExamplesChangeDirectoryCommand =>
      GetInstance<ExamplesChangeDirectoryCommand<IMainEditor>>();
    public virtual ICommand ExamplesClearDirectoryCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.ExamplesClearDirectoryCommand<IMainEditor>>();
    public virtual ICommand ExamplesOpenSelectedCommand =>
      GetInstance<ExamplesOpenSelectedCommand<IMainEditor>>();
    public virtual ICommand ExamplesAddScriptCommand =>
      GetInstance<ExamplesAddScriptCommand<IMainEditor>>();
    /// <summary>
    /// Only the examples region has a download command.
    /// </summary>
    public virtual ICommand ExamplesDownloadCommand =>
      GetInstance<ExamplesDownloadCommand<IMainEditor>>();

    public virtual ICommand GetExamplesOpenOneCommand(IExampleItem item) =>
      new ExamplesOpenOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetExamplesOpenOneCommand(IExampleItem item, int index) =>
      new ExamplesOpenOneCommand<IMainEditor>(m_editor, item, index);

    public virtual IOneCommand<Window, ILibraryItem> ExamplesRenameOneCommand =>
      GetInstance<ExamplesRenameOneCommand<IMainEditor>>();
    public virtual IOneCommand<Window, ILibraryItem> ExamplesRemoveOneCommand =>
      GetInstance<ExamplesRemoveOneCommand<IMainEditor>>();

    public virtual ICommand GetExamplesRenameOneCommand(IExampleItem item) =>
       new ExamplesRenameOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetExamplesRemoveOneCommand(IExampleItem item) =>
      new ExamplesRemoveOneCommand<IMainEditor>(m_editor, item);
    /// <summary>
    /// The site passed here is m_editor.Examples, so the shared copy-path class acts on the
    /// examples location.
    /// </summary>
    public virtual ICommand GetExamplesCopyPathOneCommand(IExampleItem item) =>
        new SiteCopyPathOneCommand<IMainEditor>(m_editor, m_editor.Examples, item);
    public virtual ICommand GetExamplesRevealOneCommand(IExampleItem item) =>
      new SiteRevealOneCommand<IMainEditor>(m_editor, m_editor.Examples, item);
    /// <summary>
    /// A make-path command first, then one "Add Example (...)" command per offered language, sorted
    /// by the editor's comparer.
    /// </summary>
    public virtual IEnumerable<ICommand> GetExamplesAddCommands(
      IMainExamples vm, ILibraryPath path)
    {
      yield return new SiteMakePathCommand<IMainEditor, IMainExamples>(m_editor, vm, path);

      foreach (var entry in vm.GetAddLanguages()
                              .OrderBy<LanguageRegistryEntry, LanguageSpec>(e => e.Id, m_editor.Languages.GetLanguageComparer()))
      {
        var last = entry.Id;
        var cmdname = m_editor.Languages.GetLanguageName(last);
        var cmdtext = string.Format(Localization.LocalizeString("Add Example ({0})", 1406), cmdname);
        var cmddesc = string.Format(Localization.LocalizeString("Add new {0} example to selected directory", 1407), cmdname);

        yield return new CodeNewOfLanguageAtPathCommand<IMainEditor>(
          cmdtext, cmddesc, m_editor, vm, path, last);
      }
    }

    #endregion

    #region tests

    /// <summary>
    /// The tests region adds run, cancel, filter and result commands on top of the usual directory
    /// and selection ones.
    /// </summary>
    public virtual ICommand TestsChangeDirectoryCommand =>
      GetInstance<TestsChangeDirectoryCommand<IMainEditor>>();
    public virtual ICommand TestsClearDirectoryCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsClearDirectoryCommand<IMainEditor>>();
    public virtual ICommand TestsOpenSelectedCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsOpenSelectedCommand<IMainEditor>>();
    public virtual ICommand TestsAddCodeCommand =>
      GetInstance<TestsAddCodeCommand<IMainEditor>>();
    public virtual ICommand TestsClearFilterCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsClearFilterCommand<IMainEditor>>();
    public virtual ICommand TestsClearSearchCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsClearSearchCommand<IMainEditor>>();
    public virtual ICommand TestsReloadCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsReloadCommand<IMainEditor>>();
    public virtual IToggleCommand TestsFilterCommand =>
      GetInstance<TestsFilterCommand<IMainEditor>>();
    public virtual IToggleCommand TestsToggleFilterFailedCommand =>
      GetInstance<TestsToggleFilterFailedCommand<IMainEditor>>();
    /// <summary>
    /// A single command that either starts a run or cancels one. Separate commands for selected
    /// runs and for cancel follow.
    /// </summary>
    public virtual ICommand TestsRunOrCancelCommand =>
      GetInstance<TestsRunOrCancelCommand<IMainEditor>>();
    public virtual ICommand TestsRunSelectedCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsRunSelectedCommand<IMainEditor>>();
    public virtual ICommand TestsRunManySelectedCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsRunManySelectedCommand<IMainEditor>>();
    public virtual ICommand TestsCancelRunCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsCancelRunCommand<IMainEditor>>();
    public virtual ICommand TestsClearResultsCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TestsClearResultsCommand<IMainEditor>>();

    /// <summary>
    /// Builds a new open command for one test item on each call. The overload below also passes an
    /// index.
    /// </summary>
    public virtual ICommand GetTestsOpenOneCommand(ITestItem item) =>
      new RhinoCodeEditor.Commands.Main.TestsOpenOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetTestsOpenOneCommand(ITestItem item, int index) =>
      new RhinoCodeEditor.Commands.Main.TestsOpenOneCommand<IMainEditor>(m_editor, item, index);

    public virtual IOneCommand<Window, ILibraryItem> TestsRenameOneCommand =>
      GetInstance<TestsRenameOneCommand<IMainEditor>>();
    public virtual IOneCommand<Window, ILibraryItem> TestsRemoveOneCommand =>
      GetInstance<TestsRemoveOneCommand<IMainEditor>>();

    public virtual ICommand GetTestsRenameOneCommand(ITestItem item) =>
      new TestsRenameOneCommand<IMainEditor>(m_editor, item);
    public virtual ICommand GetTestsRemoveOneCommand(ITestItem item) =>
      new TestsRemoveOneCommand<IMainEditor>(m_editor, item);
    /// <summary>
    /// The site passed here is m_editor.Tests.
    /// </summary>
    public virtual ICommand GetTestsCopyPathOneCommand(ITestItem item) =>
        new SiteCopyPathOneCommand<IMainEditor>(m_editor, m_editor.Tests, item);
    public virtual ICommand GetTestsRevealOneCommand(ITestItem item) =>
      new SiteRevealOneCommand<IMainEditor>(m_editor, m_editor.Tests, item);
    /// <summary>
    /// Unlike the explorer, templates and examples enumerators, this one yields no make-path
    /// command. If vm offers no languages, the sequence is empty.
    /// </summary>
    public virtual IEnumerable<ICommand> GetTestsAddCommands(
      IMainTests vm, ILibraryPath path)
    {
      foreach (var entry in vm.GetAddLanguages()
                              .OrderBy<LanguageRegistryEntry, LanguageSpec>(e => e.Id, m_editor.Languages.GetLanguageComparer()))
      {
        var last = entry.Id;
        var cmdname = m_editor.Languages.GetLanguageName(last);
        var cmdtext = string.Format(Localization.LocalizeString("Add Test ({0})", 194), cmdname);
        var cmddesc = string.Format(Localization.LocalizeString("Add new test script of {0}", 195), cmdname);

        // Creates CodeNewTestOfLanguageAtPathCommand rather than CodeNewOfLanguageAtPathCommand,
        // with the same arguments: text, description, editor, vm, path and language id.
        yield return new CodeNewTestOfLanguageAtPathCommand<IMainEditor>(
          cmdtext, cmddesc, m_editor, vm, path, last);
      }
    }

    #endregion

    #region terminal

    /// <summary>
    /// Overrides the base terminal clear command with the IMainEditor command type.
    /// </summary>
    public override ICommand TerminalClearCommand =>
      GetInstance<RhinoCodeEditor.Commands.Main.TerminalClearCommand<IMainEditor>>();

    #endregion

  }
}
