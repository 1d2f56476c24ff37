// Stand-in for the host scripting core (Rhino.Runtime.Code): a serializable description of a code (id, language, title, text, uri) that creates the code again.

namespace Rhino.Runtime.Code;

public abstract class Template : ICode, ISerializable
{
  protected Template() { }

  public virtual Guid Id { get; set; } = Guid.NewGuid();
  public virtual LanguageSpec LanguageSpec { get; set; } = LanguageSpec.Any;
  public virtual string Title { get; set; } = string.Empty;
  public virtual string Description { get; set; } = string.Empty;
  public virtual string Text { get; set; }
  public virtual Uri Uri { get; set; }
  public virtual IEnumerable<Param> Inputs { get; set; } = Array.Empty<Param>();
  public virtual IEnumerable<Param> Outputs { get; set; } = Array.Empty<Param>();

  public bool HasText() => Text is not null;

  /// <summary>The signature (hash) of the text.</summary>
  public string Signature => Storage.StorageCharData.ComputeSignature(Text);

  public abstract Code CreateCode();

  /// <summary>The latest registered language that fits <see cref="LanguageSpec"/>.</summary>
  public ILanguage GetLanguage()
    => RhinoCode.Languages.TryResolveLanguage(LanguageSpec, out var language) ? language : throw new LanguageMissingException(LanguageSpec);

  /// <summary>A code of <paramref name="language"/> loaded from the file at <see cref="Uri"/>, with the file's last write time.</summary>
  protected bool TryCreateCodeFromStorage(ILanguage language, out Code code, out DateTime timestamp)
  {
    code = null;
    timestamp = default;
    if (Uri is null || !Uri.IsAbsoluteUri || !Uri.IsFile || !File.Exists(Uri.LocalPath))
      return false;

    code = language.CreateCode();
    code.Id = Id;
    code.Load(Uri.GetStorage());
    timestamp = File.GetLastWriteTimeUtc(Uri.LocalPath);
    return true;
  }

  /// <summary>A code of <paramref name="language"/> with the template's text.</summary>
  protected bool TryCreateCodeFromText(ILanguage language, out Code code)
  {
    code = null;
    if (!HasText())
      return false;

    code = language.CreateCode(Text);
    code.Id = Id;
    return true;
  }

  public virtual void Read(IReader reader) { }
  public virtual void Write(IWriter writer) { }

  protected void ReadId(IReader reader, string name) { if (reader.TryReadString(name, out var id) && Guid.TryParse(id, out var guid)) Id = guid; }
  protected void ReadLanguageSpec(IReader reader, string name) { if (reader.TryReadString(name, out var spec)) LanguageSpec = spec.Split('@') is var parts && parts.Length > 1 ? new LanguageSpec(parts[0], parts[1]) : new LanguageSpec(spec); }
  protected void ReadTitle(IReader reader, string name) { if (reader.TryReadString(name, out var title)) Title = title; }
  protected void ReadText(IReader reader, string name) { if (reader.TryReadString(name, out var text)) Text = text; }
  protected void ReadUri(IReader reader, string name) { if (reader.TryReadString(name, out var uri)) Uri = new Uri(uri, UriKind.RelativeOrAbsolute); }

  protected void WriteId(IWriter writer, string name) => writer.WriteGuid(name, Id);
  protected void WriteLanguageSpec(IWriter writer, string name) => writer.WriteString(name, LanguageSpec.ToString());
  protected void WriteTitle(IWriter writer, string name) => writer.WriteString(name, Title);
  protected void WriteText(IWriter writer, string name) { if (HasText()) writer.WriteString(name, Text); }
  protected void WriteUri(IWriter writer, string name) { if (Uri is not null) writer.WriteString(name, Uri.OriginalString); }
}
