/*
 * View model for the add-path dialog. It gives the base SiteMakeAspect an error tip with an
 * example relative path, the library of the given site aspect, and the parent path. It also
 * exposes localized labels and a toggle for tip dots.
 */
using System.IO;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{

  public class SiteMakePath : SiteMakeAspect, IEditorMakePath
  {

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

    public string NameLabelText { get; protected set; } = Localization.LocalizeString("Path", 106);

    public string ButtonText { get; protected set; } = Localization.LocalizeString("Add", 152);

    #endregion

    /// <summary>
    /// The example path uses the platform's separator: with '\' it reads 'MyProject\MyFiles', with
    /// '/' it reads 'MyProject/MyFiles'. The library comes from the site aspect, not from the path.
    /// </summary>
    public SiteMakePath(ISiteAspect aspect, ILibraryPath path)
      : base(new MessageTipVM(MessageKind.Error, Localization.LocalizeString("Path", 546), string.Format(Localization.LocalizeString("Must be valid relative path like 'MyScripts' or 'MyProject{0}MyFiles'", 547), Path.DirectorySeparatorChar)), aspect.Library, path)
    {
      Title = Localization.LocalizeString("Add Path", 548);
    }
  }
}
