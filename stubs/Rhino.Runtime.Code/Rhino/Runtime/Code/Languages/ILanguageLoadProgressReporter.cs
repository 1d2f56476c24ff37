// Stand-in for the host scripting core (Rhino.Runtime.Code): told how the loading of languages goes.

namespace Rhino.Runtime.Code.Languages;

public interface ILanguageLoadProgressReporter
{
  void LoadProgressBegin();
  void LoadProgressChanged(LanguageLoadProgressReport report);
  void LoadProgressEnd();
}
