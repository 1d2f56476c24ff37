/*
 * Specializes the editor options view model for the mini editor, exposing its general options
 * through IMiniOptions and handing the base a GroupComparer built over the default LanguageSpec
 * comparer, with only the shared preference group passed on.
 */
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Aspects
{
  public class MiniOptionsVM<TGeneral> : EditorOptionsVM<TGeneral>, IMiniOptions
    where TGeneral : IMiniGeneralOptions
  {
    IMiniGeneralOptions IMiniOptions.GeneralOptionsAspect
    => (IMiniGeneralOptions)GeneralOptionsAspect;

    protected readonly string m_prefGroup;

    public MiniOptionsVM(string prefGroup, string sharedPrefGroup, TGeneral generalOptions)
    : base(sharedPrefGroup, generalOptions, new GroupComparer(Comparer<LanguageSpec>.Default))
    {
      m_prefGroup = prefGroup;
    }
  }
}
