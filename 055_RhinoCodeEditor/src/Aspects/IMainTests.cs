/*
 * Describes the tests panel. It joins the tests aspect with a library of test items and adds an
 * aspect card plus a separate per-test card. Menus and drag data are fetched per item through Try
 * methods, and tooltips cover running one test or many.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;
using IBinder = Rhino.Runtime.Code.Editor.IBinder;

namespace RhinoCodeEditor.Aspects;

public interface IMainTests : ITestsAspect, ILibraryAspect<ITestItem>
{
  IEditorAspectCard Card { get; }
  IMainTestCard TestCard { get; }
  new IEnumerable<ICommand> CardCommands { get; }
  new string CardMessage { get; }

  /// <summary>
  /// Like CardCommands and CardMessage, this hides an inherited member of the same name.
  /// </summary>
  new Uri CardUri { get; }

  IMainCommands Commands { get; set; }

  bool TryGetAddMenu(out IGroupMenu menu);
  bool TryGetMenu(ITestItem item, out IGroupMenu menu);
  bool TryGetDrag(ITestItem item, out DataObject data);

  string SearchPlaceholder { get; }
  string RunManyTooltip { get; }
  string RunOneTooltip { get; }

  bool ShowPanelTipDots { get; set; }

  TreeGridItemCollection Tree { get; }
}
