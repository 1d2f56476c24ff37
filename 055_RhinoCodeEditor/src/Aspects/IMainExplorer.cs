/*
 * Extends the explorer aspect with a card made of commands, an optional message and an optional
 * link, plus assignable command slots and per-item menu and drag lookups. TreeGridItemCollection
 * holds the tree rows. Both TryGetMenu and TryGetDrag return nullable out values, so check the
 * bool first.
 */
using System;
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Aspects;
public interface IMainExplorer :
  IExplorerAspect
{
  IEditorAspectCard Card { get; }
  IEnumerable<ICommand> CardCommands { get; }
  string? CardMessage { get; }
  Uri? CardUri { get; }

  IOneCommand<Window, ILibraryItem> RenameOneCommand { get; set; }
  IOneCommand<Window, ILibraryItem> RemoveOneCommand { get; set; }
  new IMainCommands Commands { get; set; }

  bool TryGetAddMenu(out IGroupMenu? menu);
  bool TryGetMenu(IExplorerItem item, out IGroupMenu? menu);
  bool TryGetDrag(IExplorerItem item, out DataObject? data);

  string SearchPlaceholder { get; }
  bool ShowPanelTipDots { get; set; }

  TreeGridItemCollection Tree { get; }
}
