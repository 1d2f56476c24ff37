/*
 * Extends the base main-editor contract and IEditor, re-declaring each sub-aspect with new so that
 * holders of this interface get the richer IMain* types instead of the base ones. It adds
 * upside-down status messages, a background-activity flag per tray, and drag-and-drop handling.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Aspects;
public interface IMainEditor:
  Rhino.Runtime.Code.Editor.IMainEditor,
  IEditor
{
  new IMainCommands Commands { get; }
  new IMainLanguages Languages { get; }
  new IMainOptions Options { get; }
  new IMainCodes Codes { get; }
  new IMainRecents Recents { get; }
  new IMainProjects Projects { get; }
  new IMainPublisher Publisher { get; }
  new IMainExplorer Explorer { get; }
  new IMainTemplates Templates { get; }
  new IMainExamples Examples { get; }
  new IMainTests Tests { get; }

  string UpsideDownReadyMessage { get; }
  string UpsideDownErrorMessage { get; }
  string UpsideDownInspectMessage { get; }

  bool IsBrowsingExplorerInBackground { get; }
  bool IsBrowsingTemplatesInBackground { get; }
  bool IsBrowsingExamplesInBackground { get; }
  bool IsTestingInBackground { get; }

  /// <summary>
  /// UpdateDragArgs is synchronous, while both OpenDragArgs overloads return a Task that callers
  /// should await.
  /// </summary>
  void UpdateDragArgs(DragEventArgs e);
  Task OpenDragArgs(DragEventArgs e);
  Task OpenDragArgs(DragEventArgs e, int index);
}
