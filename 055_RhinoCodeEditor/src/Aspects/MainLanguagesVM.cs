/*
 * Raises an upside-down flag while language watching runs; once watching ends, the flag stays set
 * only when HasErrors is true.
 */
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Aspects
{
  public class MainLanguagesVM : EditorLanguagesVM, IMainLanguages
  {
    protected bool m_isUpsideDown;

    public bool IsUpsideDown
    {
      get => m_isUpsideDown;
      set
      {
        // Returning early on an unchanged value means OnPropertyChanged fires only on a real
        // change.
        if (m_isUpsideDown == value)
          return;

        m_isUpsideDown = value;
        OnPropertyChanged();
      }
    }

    public MainLanguagesVM(LaunchConfigs configs) : base(configs)
    { }

    protected override void OnBeginWatchingLanguages(IEnumerable<LanguageSpec> specs)
    {
      IsUpsideDown = true;
      base.OnBeginWatchingLanguages(specs);
    }

    protected override void OnEndWatchingLanguages(IEnumerable<LanguageSpec> specs)
    {
      // The base runs first so that HasErrors reflects the finished watch before it sets the flag.
      base.OnEndWatchingLanguages(specs);
      IsUpsideDown = HasErrors;
    }
  }
}
