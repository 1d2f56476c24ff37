/*
 * Reveal command for one site library item, built with the editor, the owning aspect and the item.
 * Like the copy-path command, it returns the stored aspect rather than one taken from the editor.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to reveal site item in file manager
  // </summary>
  [CommandIdentity("editor.siteRevealOne", CommandExposure.Public)]
  public class SiteRevealOneCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SiteRevealOneCommand<TEditor, Window, ISiteAspect> where TEditor : IMainEditor
  {
    protected readonly ISiteAspect m_aspect;

    public SiteRevealOneCommand(
      TEditor editor,
      ISiteAspect aspect,
      ILibraryItem item)
    : base(editor, item)
    {
      m_aspect = aspect;
      // The label is picked once, at construction, from the target OS: Mac gets the Finder wording
      // and every other target gets the File Explorer wording.
      bool isMac = RhinoCode.TargetOS == TargetOS.Mac;
      Title = isMac ? Localization.LocalizeString("Reveal in Finder", 1117) : Localization.LocalizeString("Reveal in File Explorer", 1118);
      Description = isMac ? Localization.LocalizeString("Reveal in Finder", 1119) : Localization.LocalizeString("Reveal in File Explorer", 1120);
    }

    protected override ISiteAspect GetLibraryAspect(TEditor editor) => m_aspect;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Revealing Path", 943);
  }
}
