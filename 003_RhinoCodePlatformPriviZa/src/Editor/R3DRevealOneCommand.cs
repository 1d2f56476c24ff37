/*
 * Reveals a project item in the file explorer. Component source paths are revealed through their
 * own Uri and only when the item is linked, editable components are refused, and other items
 * follow the base command.
 */
using System;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;

using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands.Main;

using R3 = Rhino.Runtime.Code;

namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// Reveal a file item from a project in its containing folder in file explorer.
  /// </summary>
  [CommandIdentity("editor.projectRevealOne", CommandExposure.Public)]
  public class R3DRevealOneCommand : ProjectRevealOneCommand<RhinoCodeEditor.Aspects.IMainEditor>
  {
    public R3DRevealOneCommand() {}
    public R3DRevealOneCommand(RhinoCodeEditor.Aspects.IMainEditor editor, IProjectItem item) : base(editor, item) { }

    public override bool CanExecuteWith(IProjectItem item)
    {
      // Unlinked component sources cannot be revealed.
      if (item.TryGet(out ProjectPath path) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return item.IsLinked;
      if (item.TryGet(out ProjectCode code) && code is PriviZaComponentEditable)
        return false;

      return base.CanExecuteWith(item);
    }

    protected override bool TryGetUri(IProjectItem item, out Uri uri)
    {
      // Component source paths skip the base lookup and use the stored Uri as it is; a null item
      // goes to the base.
      if (item is not null && item.TryGet(out ProjectPath path) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
      {
        uri = path.Uri;
        return true;
      }

      return base.TryGetUri(item, out uri);
    }
  }
}
