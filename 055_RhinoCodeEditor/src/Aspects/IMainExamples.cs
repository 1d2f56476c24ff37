/*
 * Extends the examples aspect with Rhino example support, command slots that can be assigned after
 * construction, and menu lookups. The TryGet methods follow the Try pattern, so check the returned
 * bool before using the nullable menu.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Aspects;
public interface IMainExamples:
  IEditorExamples
{
  bool HasRhinoExamples { get; }
  Task<bool> ExploreRhinoExamples();

  ICommand DownloadExamplesCommand { get; set; }
  IOneCommand<Window, ILibraryItem> RenameOneCommand { get; set; }
  IOneCommand<Window, ILibraryItem> RemoveOneCommand { get; set; }
  new IMainCommands Commands { get; set; }

  bool TryGetAddMenu(out IGroupMenu? menu);
  bool TryGetMenu(IExampleItem item, out IGroupMenu? menu);
}
