/*
 * View model for the rename-script dialog, with localized labels and a toggle for tip dots. Both
 * constructors pass the same static file-name error tip to ScriptRenameAspect and set the default
 * title. One takes a language identity; the other is used when no language is selected.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class ScriptRenameVM : ScriptRenameAspect, IEditorScriptRename
  {
    /// <summary>
    /// Static, so every rename view model shares one tip instance.
    /// </summary>
    protected static readonly MessageTipVM s_tip = new MessageTipVM(MessageKind.Error, Localization.LocalizeString("File Name", 149), Localization.LocalizeString("Must be valid file name.", 150));
    
    /// <summary>
    /// Both constructors use this as the title.
    /// </summary>
    protected string m_defaultRenameTitle = Localization.LocalizeString("Rename Script", 151);

    protected bool m_showTips = true;
    /// <summary>
    /// Raises a change event only on an actual change; tips start visible.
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

    public string NameLabelText { get; protected set; } = Localization.LocalizeString("New Name", 153);

    public string AutoExtendText { get; protected set; } = Localization.LocalizeString("Append Selected Extension", 1469);

    public string ButtonText { get; protected set; } = Localization.LocalizeString("Rename", 154);

    #endregion

    /// <summary>
    /// Passes the language identity to the base together with the code being renamed.
    /// </summary>
    public ScriptRenameVM(Rhino.Runtime.Code.Languages.LanguageIdentity identity, Rhino.Runtime.Code.ICode code)
      : base(s_tip, identity, code)
    {
      Title = m_defaultRenameTitle;
    }

    /// <summary>
    /// ctor used when no language is selected
    /// </summary>
    /// 
    public ScriptRenameVM(Rhino.Runtime.Code.ICode code)
      : base(s_tip, code)
    {
      Title = m_defaultRenameTitle;
    }
  }
}
