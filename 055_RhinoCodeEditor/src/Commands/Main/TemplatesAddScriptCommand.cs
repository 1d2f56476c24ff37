/*
 * Offers a menu of new-template choices from the Templates panel. Bind passes OnModelChanged to
 * Bind for both IsMutable and IsLibraryChanging, so CanExecute is recomputed from them. Execute
 * asks the templates aspect for an add menu and, when one exists, shows it in an EditorMenu using
 * the editor's theme.
 */
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Components;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesAddCode", CommandExposure.Public)]
  public class TemplatesAddScriptCommand<TEditor> : EditorCommand<TEditor, Window>
    where TEditor : IMainEditor
  {

    #region · Constructors ·

    public TemplatesAddScriptCommand() : base()
    {
      Title = LangString.LocalizeString("Add New Template", 1293);
      Description = LangString.LocalizeString("Add new template script to directory currently set in Templates panel", 1294);
    }

    #endregion

    #region · Public methods ·

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Templates, nameof(editor.Templates.IsMutable));
      Bind(OnModelChanged, editor.Templates, nameof(editor.Templates.IsLibraryChanging));
    }

    public override Task Execute(Window parent, CancellationToken token)
    {
      // When TryGetAddMenu yields no menu, nothing is shown and the returned task still completes
      // normally.
      if (m_editor.Templates.TryGetAddMenu(out IGroupMenu menu))
      {
        var dlg = new EditorMenu() { DataStore = menu.Menus, Theme = m_editor.Theme };
        dlg.Show(parent);
      }
      return Task.CompletedTask;
    }

    #endregion

    #region · Protected methods ·

    /// <summary>
    /// CanExecute is true only for a mutable library that is not mid-change; a mutable library that
    /// is changing gives true &amp;&amp; !true, which disables the command.
    /// </summary>
    protected virtual void OnModelChanged() => CanExecute = m_editor.Templates.IsMutable && !m_editor.Templates.IsLibraryChanging;
    protected override string GetErrorMessage() => LangString.LocalizeString("Error Adding New Template Script", 1295);

    #endregion

  }
}
