/*
 * Declares every command the main editor window exposes, extending the base editor command set
 * with groups for code documents, projects, explorer, templates, examples and tests. Each group
 * follows one pattern. Get-only properties hold commands that take no item. IOneCommand properties
 * receive the item, and for most groups also a Window, when they run. Get...OneCommand methods
 * return a command for one item that the caller passes in up front. Add-command methods take the
 * owning aspect and yield a sequence of commands.
 */
using System.Collections.Generic;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Aspects;
public interface IMainCommands:
  IEditorCommands
{
  /// <summary>
  /// There is one toggle per tray, and each has a matching group further down.
  /// </summary>
  IToggleCommand ToggleProjectTrayCommand { get; }
  IToggleCommand ToggleExplorerTrayCommand { get; }
  IToggleCommand ToggleTemplatesTrayCommand { get; }
  IToggleCommand ToggleExamplesTrayCommand { get; }
  IToggleCommand ToggleTestsTrayCommand { get; }

  IToggleCommand ToggleMinimizeOnExecuteCommand { get; }
  IToggleCommand ToggleRecordUndoOnExecuteCommand { get;  }

  IToggleCommand ToggleUpsideDownCommand { get; }
  /// <summary>
  /// Unlike the toggle above it, the inspect command is a plain ICommand.
  /// IMainLanguages.IsUpsideDown and the UpsideDown messages on IMainEditor carry the related state
  /// and text.
  /// </summary>
  ICommand InspectUpsideDownCommand { get; }

  ICommand OpenEditorOptionsCommand { get; }

  ICommand OpenFilePromptCommand { get;  }

  ICommand OpenPythonShellCommand { get;  }
  ICommand ClearRecentsCommand { get;  }
  ICommand OpenRhinoCodeCacheCommand { get; }

  #region publish
  /// <summary>
  /// Everything in the publish group is a plain ICommand with no item argument.
  /// </summary>
  ICommand ListPythonPackagesCommand { get;  }
  ICommand ListGeneratedAssembliesCommand { get; }
  ICommand ListPlatformAssembliesCommand { get; }
  #endregion

  /// <summary>
  /// Reset and reload are declared separately for CPython and IronPython, so an implementation must
  /// supply all four.
  /// </summary>
  ICommand ResetCPythonRuntimeCommand { get;  }
  ICommand ResetIronPythonRuntimeCommand { get;  }

  ICommand SetRhinoCodeDirectoryCommand { get;  }
  ICommand ResetRhinoCodeDirectoryCommand { get; }

  ICommand ReloadCPythonEngineCommand { get; }
  ICommand ReloadIronPythonEngineCommand { get; }

  #region code
  /// <summary>
  /// None of the code commands take an argument, so the caller never passes in the document they
  /// act on.
  /// </summary>
  ICommand CodeNewCommand { get;  }
  ICommand CodeNewTabCommand { get;  }
  ICommand CodeNewFromTemplateCommand { get; }
  ICommand CodeOpenCommand { get;  }
  ICommand OpenRecentsCommand { get;  }
  ICommand CodeSaveCommand { get;  }
  ICommand CodeSaveAsCommand { get;  }
  ICommand CodesSaveAllCommand { get;  }
  ICommand CodeDuplicateCommand { get;  }
  ICommand CodeCompareCommand { get;  }
  ICommand CodeRenameCommand { get;  }
  ICommand CodeDeleteCommand { get;  }
  /// <summary>
  /// This member is independent of ExplorerChangeDirectoryCommand in the explorer group, and both
  /// must be implemented.
  /// </summary>
  ICommand CodeExplorerChangeDirectoryCommand { get;  }
  ICommand CodeShowPreviewCommand { get;  }
  ICommand CodeAddToProjectCommand { get;  }
  ICommand CodeCloseCurrentCommand { get;  }
  ICommand CodeCloseOtherCommand { get;  }
  ICommand CodeCloseAllCommand { get;  }
  ICommand CodeLanguageOptionsCommand { get;  }
  #endregion

  #region project
  /// <summary>
  /// This is the only toggle in the project group.
  /// </summary>
  IToggleCommand ProjectToggleRenderIconsCommand { get;  }
  ICommand ProjectCreateCommand { get; }
  ICommand ProjectOpenCommand { get;  }
  ICommand ProjectPublishCommand { get;  }
  ICommand ProjectEditCommand { get; }
  ICommand ProjectEditAuthorsCommand { get; }
  ICommand ProjectAddCodeCommand { get; }
  ICommand ProjectOpenSelectedCommand { get;  }
  /// <summary>
  /// Modify is the only project one-command that also takes a Window; browse, reveal and remove
  /// take just the item.
  /// </summary>
  IOneCommand<Window, IProjectItem> ProjectModifyOneCommand { get; }
  IOneCommand<IProjectItem> ProjectBrowseOneCommand { get; }
  IOneCommand<IProjectItem> ProjectRevealOneCommand { get; }
  IOneCommand<IProjectItem> ProjectRemoveOneCommand { get; }
  ICommand ProjectClearSearchCommand { get;  }
  ICommand ProjectRevealCommand { get;  }
  ICommand ProjectSaveCommand { get;  }
  ICommand ProjectSaveAsCommand { get;  }
  ICommand ProjectCloseCommand { get;  }
  /// <summary>
  /// Each factory takes the item when the command is built rather than when it runs. The overload
  /// with an int index exists only for open.
  /// </summary>
  ICommand GetProjectOpenOneCommand(IProjectItem item);
  ICommand GetProjectOpenOneCommand(IProjectItem item, int index);
  ICommand GetProjectRunOneCommand(IProjectItem item);
  ICommand GetProjectModifyOneCommand(IProjectItem item);
  ICommand GetProjectBrowseOneCommand(IProjectItem item);
  ICommand GetProjectCopyPathOneCommand(IProjectItem item);
  ICommand GetProjectRevealOneCommand(IProjectItem item);
  ICommand GetProjectRelinkOneCommand(IProjectItem itme);
  ICommand GetProjectRemoveOneCommand(IProjectItem itme);
  ICommand GetProjectMoveUpOneCommand(IProjectItem itme);
  ICommand GetProjectMoveDownOneCommand(IProjectItem itme);
  /// <summary>
  /// Only this add method takes a ProjectPath; the library and shared variants take just the
  /// projects aspect. All three return non-nullable sequences, unlike the add methods of the
  /// explorer, templates, examples and tests groups.
  /// </summary>
  IEnumerable<ICommand> GetProjectsAddCommands(IMainProjects projects, ProjectPath path);
  IEnumerable<ICommand> GetProjectsAddLibraryCommands(IMainProjects projects);
  IEnumerable<ICommand> GetProjectsAddSharedCommands(IMainProjects projects);
  #endregion

  /// <summary>
  /// This toggle sits outside every region and is not tied to one tray by its signature.
  /// </summary>
  IToggleCommand SearchToggleActiveOnlyCommand { get; }

  #region explorer
  ICommand ExplorerChangeDirectoryCommand { get;  }
  ICommand ExplorerClearDirectoryCommand { get;  }
  ICommand ExplorerOpenSelectedCommand { get;  }
  ICommand ExplorerAddScriptCommand { get; }
  /// <summary>
  /// Rename and remove receive the owning Window along with the ILibraryItem. The templates and
  /// examples groups repeat the same pair of signatures.
  /// </summary>
  IOneCommand<Window, ILibraryItem> ExplorerRenameOneCommand { get; }
  IOneCommand<Window, ILibraryItem> ExplorerRemoveOneCommand { get; }
  ICommand ExplorerClearSearchCommand { get;  }
  /// <summary>
  /// The filter toggle is paired with a plain clear command, and the tests group repeats this pair.
  /// </summary>
  IToggleCommand ExplorerFilterCommand { get;  }
  ICommand ExplorerClearFilterCommand { get;  }
  ICommand GetExplorerOpenOneCommand(IExplorerItem item);
  ICommand GetExplorerOpenOneCommand(IExplorerItem item, int index);
  ICommand GetExplorerRenameOneCommand(IExplorerItem item);
  ICommand GetExplorerRemoveOneCommand(IExplorerItem item);
  ICommand GetExplorerCopyPathOneCommand(IExplorerItem item);
  ICommand GetExplorerRevealOneCommand(IExplorerItem item);
  /// <summary>
  /// The result is nullable, so callers must check it for null before enumerating.
  /// </summary>
  IEnumerable<ICommand>? GetExplorerAddCommands(IMainExplorer sites, ILibraryPath path);
  #endregion

  #region templates
  ICommand TemplatesChangeDirectoryCommand { get;  }
  ICommand TemplatesClearDirectoryCommand { get; }
  ICommand TemplatesOpenSelectedCommand { get; }
  /// <summary>
  /// Templates is the only group with two open-selected commands.
  /// </summary>
  ICommand TemplatesOpenSelectedTemplateCommand { get; }
  ICommand TemplatesAddScriptCommand { get; }
  IOneCommand<Window, ILibraryItem> TemplatesRenameOneCommand { get; }
  IOneCommand<Window, ILibraryItem> TemplatesRemoveOneCommand { get; }
  ICommand GetTemplatesOpenOneCommand(ITemplateItem item);
  ICommand GetTemplatesOpenOneCommand(ITemplateItem item, int index);
  ICommand GetTemplatesRenameOneCommand(ITemplateItem item);
  ICommand GetTemplatesRemoveOneCommand(ITemplateItem item);
  ICommand GetTemplatesCopyPathOneCommand(ITemplateItem item);
  ICommand GetTemplatesRevealOneCommand(ITemplateItem item);
  IEnumerable<ICommand>? GetTemplatesAddCommands(IMainTemplates sites, ILibraryPath path);
  #endregion

  #region examples
  ICommand ExamplesChangeDirectoryCommand { get;  }
  ICommand ExamplesClearDirectoryCommand { get;  }
  ICommand ExamplesOpenSelectedCommand { get;  }
  ICommand ExamplesAddScriptCommand { get; }
  /// <summary>
  /// Only the examples group has a download command. IMainExamples exposes a settable
  /// DownloadExamplesCommand alongside it.
  /// </summary>
  ICommand ExamplesDownloadCommand { get; }
  IOneCommand<Window, ILibraryItem> ExamplesRenameOneCommand { get; }
  IOneCommand<Window, ILibraryItem> ExamplesRemoveOneCommand { get; }
  ICommand GetExamplesOpenOneCommand(IExampleItem item);
  ICommand GetExamplesOpenOneCommand(IExampleItem item, int index);
  ICommand GetExamplesRenameOneCommand(IExampleItem item);
  ICommand GetExamplesRemoveOneCommand(IExampleItem item);
  ICommand GetExamplesCopyPathOneCommand(IExampleItem item);
  ICommand GetExamplesRevealOneCommand(IExampleItem item);
  IEnumerable<ICommand>? GetExamplesAddCommands(IMainExamples sites, ILibraryPath path);
  #endregion

  #region tests
  /// <summary>
  /// The tests group has no IOneCommand properties, but it still offers per-item rename and remove
  /// through the Get methods below.
  /// </summary>
  ICommand TestsChangeDirectoryCommand { get; }
  ICommand TestsClearDirectoryCommand { get; }
  ICommand TestsOpenSelectedCommand { get; }
  ICommand TestsAddCodeCommand { get; }
  ICommand TestsClearFilterCommand { get; }
  ICommand TestsClearSearchCommand { get; }
  IToggleCommand TestsFilterCommand { get; }
  IToggleCommand TestsToggleFilterFailedCommand { get; }
  /// <summary>
  /// A combined run-or-cancel command exists alongside separate run, run-many and cancel commands.
  /// </summary>
  ICommand TestsRunOrCancelCommand { get; }
  ICommand TestsReloadCommand { get; }
  ICommand TestsRunSelectedCommand { get; }
  ICommand TestsRunManySelectedCommand { get; }
  ICommand TestsCancelRunCommand { get; }
  ICommand TestsClearResultsCommand { get; }
  ICommand GetTestsOpenOneCommand(ITestItem item);
  ICommand GetTestsOpenOneCommand(ITestItem item, int index);
  ICommand GetTestsRenameOneCommand(ITestItem item);
  ICommand GetTestsRemoveOneCommand(ITestItem item);
  ICommand GetTestsCopyPathOneCommand(ITestItem item);
  ICommand GetTestsRevealOneCommand(ITestItem item);
  IEnumerable<ICommand>? GetTestsAddCommands(IMainTests tests, ILibraryPath path);
  #endregion
}
