/*
 * Describes the templates aspect: settable rename and remove commands, shared main commands, and
 * lookups for the add menu and item menus.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;
using IBinder = Rhino.Runtime.Code.Editor.IBinder;

namespace RhinoCodeEditor.Aspects;

public interface IMainTemplates : IEditorTemplates, ITemplatesAspect
{
  /// <summary>
  /// These commands act on any library item within a window, while TryGetMenu takes the narrower
  /// template item type.
  /// </summary>
  IOneCommand<Window, ILibraryItem> RenameOneCommand { get; set; }
  IOneCommand<Window, ILibraryItem> RemoveOneCommand { get; set; }
  IMainCommands Commands { get; set; }


  bool TryGetAddMenu(out IGroupMenu menu);
  bool TryGetMenu(ITemplateItem item, out IGroupMenu menu);
}
