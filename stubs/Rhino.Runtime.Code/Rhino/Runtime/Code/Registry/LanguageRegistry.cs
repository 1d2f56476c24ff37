// Stand-in for the host scripting core (Rhino.Runtime.Code): the languages registered with the core, found by spec, identity or script location.

namespace Rhino.Runtime.Code.Registry;

public sealed class LanguageRegistry
{
  readonly object m_lock = new object();
  readonly List<ILanguage> m_languages = new List<ILanguage>();

  public void Register(ILanguage language)
  {
    lock (m_lock)
    {
      if (!m_languages.Contains(language))
        m_languages.Add(language);
    }
  }

  ILanguage[] Registered() { lock (m_lock) return m_languages.ToArray(); }

  /// <summary>Finds the latest registered language that fits <paramref name="spec"/>.</summary>
  public bool TryResolveLanguage(LanguageSpec spec, out ILanguage language)
  {
    language = Registered()
      .Where(l => spec.Matches(l.Id))
      .OrderByDescending(l => l.Id.Version)
      .FirstOrDefault();
    return language is not null;
  }

  /// <summary>Asks the registered languages' specifiers for the spec of the script at <paramref name="uri"/>.</summary>
  internal bool TrySpecify(Uri uri, out LanguageSpec spec)
  {
    foreach (var lang in Registered())
      foreach (var specifier in lang.Specifiers)
        if (specifier.TrySpecify(uri, out spec))
          return true;

    spec = null;
    return false;
  }

  /// <summary>Finds the language whose specifiers claim the script stored at <paramref name="storage"/>.</summary>
  internal bool TryResolveLanguage(IStorage storage, out ILanguage language)
  {
    language = null;
    return TrySpecify(storage.Uri, out var spec) && TryResolveLanguage(spec, out language);
  }

  public ILanguage OfIdentity(LanguageIdentity identity)
    => Registered().FirstOrDefault(l => l.Id.Equals(identity));
}
