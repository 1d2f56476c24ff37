/*
 * View model for the new-script dialog. It gives the base ScriptCreateAspect an error tip for
 * invalid file names, the chosen language identity, the library, the target path and an empty
 * template list. It also exposes localized labels and a toggle for tip dots.
 */
using System.Linq;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class ScriptCreateVM : ScriptCreateAspect, IEditorScriptCreate
  {

    protected bool m_showTips = true;
    /// <summary>
    /// Raises a change event only when the value really flips; the value starts as true.
    /// </summary>
    public bool ShowPanelTipDots
    {
      get => m_showTips;
      set
      {
        if (m_showTips != value)
        {
          m_showTips = value;
          OnPropertyChanged(nameof(ShowPanelTipDots));
        }
      }
    }

    #region Editor Bindings

    public IEditorTipCard TipCard { get; protected set; } = new TipCardVM();

    public string NameLabelText { get; protected set; } = Localization.LocalizeString("File Name", 155);

    public string TemplatesText { get; protected set; } = Localization.LocalizeString("Template", 156);

    public string AutoExtendText { get; protected set; } = Localization.LocalizeString("Append Selected Extension", 1492);

    public string ButtonText { get; protected set; } = Localization.LocalizeString("Add", 157);

    #endregion

    /// <summary>
    /// The template list passed to the base is always empty.
    /// </summary>
    public ScriptCreateVM(string title, Rhino.Runtime.Code.Languages.LanguageIdentity identity, Rhino.Runtime.Code.ILibrary library, Rhino.Runtime.Code.ILibraryPath path)
      : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("File Name", 158), Localization.LocalizeString("Must be valid file name.", 159)), identity, library, path, Enumerable.Empty<IScriptTemplate>())
    {
      Title = title;
    }
  }
}
