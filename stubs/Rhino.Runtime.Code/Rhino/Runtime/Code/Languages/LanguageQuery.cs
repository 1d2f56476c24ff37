// Stand-in for the host scripting core (Rhino.Runtime.Code): the languages a registry query found.

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageQuery : IEnumerable<ILanguage>
{
  readonly ILanguage[] m_languages;

  public LanguageQuery(IEnumerable<ILanguage> languages) { m_languages = languages.ToArray(); }

  /// <summary>The language of the highest version, null when none was found.</summary>
  public ILanguage QueryLatest() => m_languages.OrderByDescending(l => l.Id.Version).FirstOrDefault();

  public IEnumerator<ILanguage> GetEnumerator() => ((IEnumerable<ILanguage>)m_languages).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
