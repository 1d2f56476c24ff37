// Stand-in for the host scripting core (Rhino.Runtime.Code): told when the load status of a language changes.

namespace Rhino.Runtime.Code.Languages;

public interface ILanguageStatusChangedReporter
{
  void StatusChanged(ILanguage language, ProgressChangedEventArgs args);
}
