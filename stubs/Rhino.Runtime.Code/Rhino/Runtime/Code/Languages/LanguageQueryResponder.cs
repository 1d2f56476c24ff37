// Stand-in for the host scripting core (Rhino.Runtime.Code): answers a language's questions and listens to its progress while it loads; does nothing unless overridden.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageQueryResponder : ILanguageQueryResponderAsync, ILanguageQueryResponder
{
  public virtual void LoadProgressBegin() { }
  public virtual void LoadProgressChanged(LanguageLoadProgressReport report) { }
  public virtual void LoadProgressEnd() { }
  public virtual void StatusChanged(ILanguage language, ProgressChangedEventArgs args) { }
}
