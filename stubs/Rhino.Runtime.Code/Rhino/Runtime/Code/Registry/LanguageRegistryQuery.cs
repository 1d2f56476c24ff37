// Stand-in for the host scripting core (Rhino.Runtime.Code): the languages registered with the core, as registry entries, found by spec, identity or code.

namespace Rhino.Runtime.Code.Registry;

public sealed class LanguageRegistryQuery : IEnumerable<LanguageRegistryEntry>
{
  readonly LanguageRegistryEntry[] m_entries;

  public LanguageRegistryQuery(IEnumerable<LanguageRegistryEntry> entries) { m_entries = entries.ToArray(); }

  public IEnumerable<LanguageRegistryEntry> WherePasses(LanguageSpec spec) => m_entries.Where(e => spec.Matches(e.Id)).ToArray();

  /// <summary>The entry of the highest version that fits <paramref name="spec"/>.</summary>
  public LanguageRegistryEntry QueryLatest(LanguageSpec spec) => WherePasses(spec).OrderByDescending(e => e.Id.Version).FirstOrDefault();

  /// <summary>The entries that fit <paramref name="spec"/> and are still loading (none in the stand-in: registered languages are loaded).</summary>
  public IEnumerable<LanguageRegistryEntry> QueryAwaiting() => m_entries.Where(e => !e.Language.Status.IsComplete).ToArray();

  public IEnumerable<LanguageRegistryEntry> QueryAwaiting(LanguageSpec spec) => WherePasses(spec).Where(e => !e.Language.Status.IsComplete).ToArray();

  /// <summary>The languages that can run tests.</summary>
  public LanguageRegistryQuery WhereTestCapable() => new LanguageRegistryQuery(m_entries.Where(e => e.Capabilities.CanTest));

  /// <summary>The languages of the entries.</summary>
  public IEnumerable<ILanguage> Query() => m_entries.Select(e => e.Language).ToArray();

  public LanguageRegistryEntry OfIdentity(LanguageIdentity identity) => m_entries.FirstOrDefault(e => e.Id.Equals(identity));

  public bool TryResolveLanguage(LanguageSpec spec, out LanguageRegistryEntry entry)
  {
    entry = QueryLatest(spec);
    return entry is not null;
  }

  /// <summary>The entry of the code's language: the one its spec names, else the one whose specifiers claim its storage.</summary>
  public bool TryResolveLanguage(ICode code, out LanguageRegistryEntry entry)
  {
    entry = null;
    if (code is null) return false;
    if (code is Code live)
    {
      entry = OfIdentity(live.Language.Id);
      return entry is not null;
    }
    if (code.LanguageSpec is { } spec && !LanguageSpec.Any.Equals(spec) && TryResolveLanguage(spec, out entry))
      return true;
    foreach (var e in m_entries)
      if (e.Language.TryQuerySpecs(code, out _))
      {
        entry = e;
        return true;
      }
    return false;
  }

  public IEnumerator<LanguageRegistryEntry> GetEnumerator() => ((IEnumerable<LanguageRegistryEntry>)m_entries).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
