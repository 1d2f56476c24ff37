/*
 * A help card view model that only sets its title to the localized "Help" string and takes
 * everything else from HelpCardAspect.
 */
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;
using Eto.Forms;

namespace RhinoCodeEditor.Aspects
{
  /////////////////////////////////////////////////
  public class EditorHelpCardVM : HelpCardAspect, IEditorHelpCard
  {
    protected string m_defaultTitle = Localization.LocalizeString("Help", 359);

    public EditorHelpCardVM() : base()
    {
      Title = m_defaultTitle;
    }
  }
}
