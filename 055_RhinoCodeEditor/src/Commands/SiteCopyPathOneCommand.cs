/*
 * Copy-path command for one site library item, built with the editor, the aspect that owns the
 * item and the item itself. It returns the stored aspect instead of reading one from the editor,
 * and sends the path text to the clipboard through the UI extension helper.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.UI;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to copy path of item
  // </summary>
  [CommandIdentity("editor.siteCopyPathOne", CommandExposure.Public)]
  public class SiteCopyPathOneCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SiteCopyPathOneCommand<TEditor, ISiteAspect> where TEditor : IMainEditor
  {
    protected readonly ISiteAspect m_aspect;

    public SiteCopyPathOneCommand(
      TEditor editor,
      ISiteAspect aspect,
      ILibraryItem item)
    : base(editor, item)
    {
      m_aspect = aspect;
      Title = Localization.LocalizeString("Copy Path", 1209);
      Description = Localization.LocalizeString("Copy path of this item", 1210);
    }

    /// <summary>
    /// The editor argument is ignored; the aspect given at construction is used instead.
    /// </summary>
    protected override ISiteAspect GetLibraryAspect(TEditor editor) => m_aspect;

    protected override void CopyToClipboard(string text) => UI.Extensions.SetClipboardText(text);

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Copying Path", 251);
  }
}
