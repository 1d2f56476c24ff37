/*
 * Opens a project item in the editor. Paths whose ProjectPath id equals
 * PriviZaProject.GrasshopperComponentSourceId go to the path-based Execute overload; every other
 * item is left to the base command. CanExecuteWith and both Execute overloads use the same id
 * test, so availability and behaviour agree.
 */
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.Projects;
using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;

using UI = Rhino.UI;


namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// Open a file from Project, deciding best method to open.
  /// </summary>
  [CommandIdentity("editor.projectOpenOne", CommandExposure.Public)]
  public partial class R3DOpenOneCommand : ProjectOpenOneCodeCommand<RhinoCodeEditor.Aspects.IMainEditor>
  {
    public R3DOpenOneCommand(RhinoCodeEditor.Aspects.IMainEditor editor, IProjectItem item)
      : base(editor, AddOptions.Default(), item)
    {
      Title = UI.Localization.LocalizeString("Open", 1195);
      Description = UI.Localization.LocalizeString("Open script to edit", 1196);
    }
    
		/// <summary>
		/// Same as the other constructor, but also passes an index to the base.
		/// </summary>
		public R3DOpenOneCommand(RhinoCodeEditor.Aspects.IMainEditor editor, IProjectItem item, int index)
			: base(editor, AddOptions.Default(), item, index)
		{
			Title = UI.Localization.LocalizeString("Open", 1195);
			Description = UI.Localization.LocalizeString("Open script to edit", 1196);
		}

    public override bool CanExecuteWith(IProjectItem item)
    {
      // A component source path can be opened only when its item is linked; other items are judged
      // by the base.
      if (item.TryGet(out ProjectPath path) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return item.IsLinked;

      return base.CanExecuteWith(item);
    }

    public override Task Execute(CancellationToken token)
    {
      // m_item may be null; the ?? false sends that case to the base Execute.
      if ((m_item?.TryGet(out ProjectPath path) ?? false) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return Execute(path, token);

      return base.Execute(token);
    }

    public override Task Execute(CommandArgs<IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ProjectPath path) && PriviZaProject.GrasshopperComponentSourceId == path.Id)
        return Execute(path, token);

      return base.Execute(args, token);
    }

    protected override string GetErrorMessage()
    {
      return UI.Localization.LocalizeString("Error Opening Project Script", 1198);
    }
  }
}
