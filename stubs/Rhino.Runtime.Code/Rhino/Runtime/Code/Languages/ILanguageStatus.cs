// Stand-in for the host scripting core (Rhino.Runtime.Code): ILanguageStatus, the load status of a language
// as the editor reads it (ProgressStatus<T>, which a language's Status is, implements it).

namespace Rhino.Runtime.Code.Languages;

public interface ILanguageStatus
{
  bool IsReady { get; }
  bool IsComplete { get; }
  bool IsErrored { get; }
  ProgressReport Progress { get; }
}
