// Stand-in for the host scripting core (Rhino.Runtime.Code): Language<TCode>, base class of the languages: creates code through the language's own overrides.
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages;

public abstract class Language<TCode> : ILanguage where TCode : Code
{
  protected readonly ProgressStatus<ILanguage> m_status = new ProgressStatus<ILanguage>();

  public abstract LanguageIdentity Id { get; }
  public ProgressStatus<ILanguage> Status => m_status;
  public virtual LanguageCapabilities Capabilities { get; } = LanguageCapabilities.ExecutableText;
  public abstract IEnumerable<ILanguageSpecifier> Specifiers { get; }
  public virtual IRuntime Runtime => NoRuntime.None;
  public virtual IEnvirons Environs => null;
  public virtual ISupport Support => NoSupport.None;

  public abstract TCode CreateCode();
  /// <summary>A library of this language stored at <paramref name="uri"/> (a language without libraries has none).</summary>
  public virtual LanguageStoredLibrary CreateLibrary(Uri uri) => throw new NotSupportedException($"{Id.Name} has no libraries");
  public virtual LanguageSourceLibrary CreateLibrary(string name) => throw new NotSupportedException($"{Id.Name} has no libraries");

  Code ILanguage.CreateCode() => CreateCode();

  public Code CreateCode(Guid id)
  {
    var code = CreateCode();
    code.Id = id;
    return code;
  }

  public TCode CreateCode(string text)
  {
    var code = CreateCode();
    code.Text.Set(text);
    return code;
  }

  Code ILanguage.CreateCode(string text) => CreateCode(text);

  public Code CreateCode(Guid id, string text)
  {
    var code = CreateCode(text);
    code.Id = id;
    return code;
  }

  public Code CreateCode(Guid id, IStorage storage)
  {
    var code = CreateCode();
    code.Id = id;
    code.Load(storage);
    return code;
  }

  public virtual bool TryQuerySpecs(ICode code, out LanguageSpec spec)
  {
    spec = null;
    if (code?.Uri is null) return false;
    foreach (var specifier in Specifiers)
      if (specifier.TrySpecify(code.Uri, out spec) && spec.Matches(Id))
        return true;
    spec = null;
    return false;
  }

  public bool Equals(ILanguage other) => other is not null && Id.Equals(other.Id);
  public override bool Equals(object obj) => Equals(obj as ILanguage);
  public override int GetHashCode() => Id.GetHashCode();
  public override string ToString() => Id.ToString();
}
