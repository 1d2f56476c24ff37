using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodePlatform.PriviZa.Languages
{
  /// <summary>
  /// Ignores per-language status so the progress meter is not closed by async ready queries.
  /// </summary>
  public class RhinoProgressBarLanguageLoadReporter : RhinoProgressBarLanguageQueryResponder
  {
    public override void StatusChanged(ILanguage language, Rhino.Runtime.Code.ProgressChangedEventArgs args)
    {
      // intentionally left empty: ignore the async "ready" queries and wait
      // until we're done with all blocking activity
    }
  }
}
