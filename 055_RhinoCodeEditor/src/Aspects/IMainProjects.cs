/*
 * Describes the projects panel by joining the projects aspect with a library of project items. On
 * top of that it adds an aspect card, per-item commands that can be set, and a tree of items to
 * display. Menus and drag data for an item are fetched through Try methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using IBinder = Rhino.Runtime.Code.Editor.IBinder;

namespace RhinoCodeEditor.Aspects;

public interface IMainProjects : IProjectsAspect, ILibraryAspect<IProjectItem>
{
  IEditorAspectCard Card { get; }
  /// <summary>
  /// The new modifier hides the inherited member with the same name, so the member a caller reaches
  /// depends on the static type it holds.
  /// </summary>
  new IEnumerable<ICommand> CardCommands { get; }
  new string CardMessage { get; }
  Uri CardUri { get; }

  IOneCommand<Window, IProjectItem> ModifyOneCommand { get; set; }
  IOneCommand<IProjectItem> BrowseOneCommand { get; set; }
  IOneCommand<IProjectItem> RevealOneCommand { get; set; }
  IOneCommand<IProjectItem> RemoveOneCommand { get; set; }
  IToggleCommand ToggleRenderIconsCommand { get; set; }
  IMainCommands Commands { get; set; }

  bool TryGetAddMenu(out IGroupMenu menu);
  bool TryGetMenu(IProjectItem item, out IGroupMenu menu);
  bool TryGetDrag(IProjectItem item, out DataObject data);

  string SearchPlaceholder { get; }
  bool ShowPanelTipDots { get; set; }
  bool RenderIcons { get; set; }
  TreeGridItemCollection Tree { get; }
}
