// Stand-in for the host scripting core (Rhino.Runtime.Code): the languages registered with the core, found by spec, identity or script location.

namespace Rhino.Runtime.Code.Registry;

public sealed class LanguageRegistry : IEnumerable<ILanguage>
{
  readonly object m_lock = new object();
  readonly List<ILanguage> m_languages = new List<ILanguage>();

  public void Register(ILanguage language)
  {
    bool added;
    lock (m_lock)
    {
      added = !m_languages.Contains(language);
      if (added)
        m_languages.Add(language);
    }
    if (added)
    {
      RegisteredEntry?.Invoke(new LanguageRegistryEntry(language));
      Registered?.Invoke(language);
    }
  }

  /// <summary>Registers the language a factory makes for <paramref name="identity"/> (made at once here; an error making
  /// it is logged and the language is not registered).</summary>
  public void Register(LanguageIdentity identity, LanguageCapabilities capabilities, IEnumerable<ILanguageSpecifier> specifiers, Func<LanguageIdentity, ILanguage> factory)
  {
    ILanguage language;
    try { language = factory(identity); }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error creating language {identity} | {ex}");
      return;
    }
    if (language is not null)
      Register(language);
  }

  readonly List<ILanguageResolver> m_resolvers = new List<ILanguageResolver>();

  /// <summary>Adds a resolver that <see cref="TryResolveLanguage(LanguageSpec, out ILanguage)"/> asks for the specs to compare
  /// with the languages' identities.</summary>
  public void RegisterResolver(ILanguageResolver resolver) { lock (m_lock) m_resolvers.Add(resolver); }

  /// <summary>Waits until the languages that fit <paramref name="spec"/> are done loading; true when all are ready.</summary>
  public bool WaitStatusComplete(LanguageSpec spec, ILanguageQueryResponder responder)
    => WaitStatusCompleteAsync(Answer(new[] { spec }, responder)).GetAwaiter().GetResult();

  /// <summary>The question a language asks before it initialises (initialise its runtime?) is answered while the caller
  /// waits: by the responder the caller hands in where it answers progress questions, else with the query's preferred choice.</summary>
  IEnumerable<LanguageSpec> Answer(IEnumerable<LanguageSpec> specs, object responder)
  {
    foreach (var language in specs.SelectMany(s => WherePasses(s)).ToArray())
      if (language.Status.Query is QueryYesNo query)
      {
        var choice = responder is IProgressQueryResponderAsync asking ? asking.QueryChoiceAsync(query).GetAwaiter().GetResult() : query.GetPreferredChoice();
        query.Answered(choice as QueryChoiceYesNo ?? new QueryChoiceYesNo(false));
      }
    return specs;
  }

  /// <summary>Raised when a language is registered.</summary>
  public event Action<ILanguage> Registered;

  /// <summary>Raised when a language is registered.</summary>
  public event Action<LanguageRegistryEntry> RegisteredEntry;

  /// <summary>Raised when a language that was still loading is loaded (never in the stand-in: languages are loaded when registered).</summary>
  public event Action<ILanguage> AwaitingLoaded;

  /// <summary>The registered languages.</summary>
  public IEnumerable<ILanguage> Query() => RegisteredLanguages();

  /// <summary>The registered languages that can run code.</summary>
  public IEnumerable<ILanguage> WhereExecuteCapable() => RegisteredLanguages().Where(l => l.Capabilities?.CanExecute == true);

  public IEnumerator<ILanguage> GetEnumerator() => ((IEnumerable<ILanguage>)RegisteredLanguages()).GetEnumerator();
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

  /// <summary>The registered languages, as registry entries.</summary>
  public LanguageRegistryQuery QueryRegistered() => new LanguageRegistryQuery(RegisteredLanguages().Select(l => new LanguageRegistryEntry(l)));

  public LanguageRegistryQuery QueryRegisteredWithTextEditor()
    => new LanguageRegistryQuery(QueryRegistered().Where(e => e.Capabilities.EditorKind == EditorKind.Code));

  public LanguageRegistryQuery QueryRegisteredExecutableWithTextEditor()
    => new LanguageRegistryQuery(QueryRegisteredWithTextEditor().Where(e => e.Capabilities.CanExecute));

  public LanguageRegistryQuery QueryRegisteredExecutableWithAnyEditor()
    => new LanguageRegistryQuery(QueryRegistered().Where(e => e.Capabilities.CanExecute && e.Capabilities.EditorKind != EditorKind.None));

  /// <summary>The registered languages that fit <paramref name="spec"/>.</summary>
  public LanguageQuery WherePasses(LanguageSpec spec) => new LanguageQuery(RegisteredLanguages().Where(l => spec.Matches(l.Id)));

  /// <summary>The latest registered language that fits <paramref name="spec"/>; null when none does.</summary>
  public ILanguage QueryLatest(LanguageSpec spec) => WherePasses(spec).QueryLatest();

  /// <summary>The registered languages that pass <paramref name="predicate"/>.</summary>
  public LanguageRegistryQuery WherePasses(Func<LanguageRegistryEntry, bool> predicate)
    => new LanguageRegistryQuery(RegisteredLanguages().Select(l => new LanguageRegistryEntry(l)).Where(predicate));

  /// <summary>Starts loading the languages that fit <paramref name="specs"/> (they are loaded when registered in the stand-in).</summary>
  public void WaitLoadComplete(IEnumerable<LanguageSpec> specs) { }
  public void WaitLoadComplete(IEnumerable<LanguageSpec> specs, ILanguageQueryResponderAsync responder) { }

  /// <summary>Completes when the languages that fit are done loading; true when all are ready.</summary>
  public Task<bool> WaitStatusCompleteAsync(LanguageSpec spec) => WaitStatusCompleteAsync(new[] { spec });
  public Task<bool> WaitStatusCompleteAsync(LanguageSpec spec, ILanguageQueryResponderAsync responder) => WaitStatusCompleteAsync(Answer(new[] { spec }, responder));
  public Task<bool> WaitStatusCompleteAsync(IEnumerable<LanguageSpec> specs, ILanguageQueryResponderAsync responder) => WaitStatusCompleteAsync(Answer(specs, responder));
  public async Task<bool> WaitStatusCompleteAsync(IEnumerable<LanguageSpec> specs)
  {
    var languages = specs.SelectMany(s => WherePasses(s)).ToArray();
    foreach (var language in languages)
      await language.Status.WaitReadyAsync().ConfigureAwait(false); // not back on a UI thread that waits for this
    return languages.All(l => l.Status.IsComplete && !l.Status.IsErrored);
  }

  ILanguage[] RegisteredLanguages() { lock (m_lock) return m_languages.ToArray(); }

  /// <summary>Finds the latest registered language that fits <paramref name="spec"/>.</summary>
  public bool TryResolveLanguage(LanguageSpec spec, out ILanguage language)
  {
    ILanguageResolver[] resolvers;
    lock (m_lock) resolvers = m_resolvers.ToArray();
    var specs = new[] { spec }.Concat(resolvers.SelectMany(r => r.GetSpecs(spec)));
    language = specs.Select(s => RegisteredLanguages()
      .Where(l => s.Matches(l.Id))
      .OrderByDescending(l => l.Id.Version)
      .FirstOrDefault()).FirstOrDefault(l => l is not null);
    return language is not null;
  }

  /// <summary>Asks the registered languages' specifiers for the spec of the script at <paramref name="uri"/>: what its
  /// text declares (a hash-bang) first, then its extension.</summary>
  public bool TrySpecify(Uri uri, out LanguageSpec spec)
  {
    foreach (var specifier in RegisteredLanguages().SelectMany(l => l.Specifiers).OrderBy(s => s is TextLanguageSpecifier ? 0 : 1))
      if (specifier.TrySpecify(uri, out spec))
        return true;

    spec = null;
    return false;
  }

  /// <summary>Asks the registered languages' specifiers for the spec of <paramref name="code"/> (by its uri).</summary>
  public bool TryQuerySpec(ICode code, out LanguageSpec spec)
  {
    spec = null;
    return code?.Uri is { IsAbsoluteUri: true } uri && TrySpecify(uri, out spec);
  }

  /// <summary>Finds the language whose specifiers claim the script stored at <paramref name="storage"/>.</summary>
  internal bool TryResolveLanguage(IStorage storage, out ILanguage language)
  {
    language = null;
    return TrySpecify(storage.Uri, out var spec) && TryResolveLanguage(spec, out language);
  }

  public ILanguage OfIdentity(LanguageIdentity identity)
    => RegisteredLanguages().FirstOrDefault(l => l.Id.Equals(identity));
}
