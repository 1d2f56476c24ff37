// Stand-in for the host scripting core (Rhino.Runtime.Code): a code known by its storage uri, of the language that reads the
// storage there; its text is read from there when a code is created.

namespace Rhino.Runtime.Code.Storage;

public class StorageEntry : Template, ICode, ISerializable
{
  /// <summary>For readers: the uri is read later.</summary>
  protected StorageEntry() : this(StorageExtensions.EmptyUri) { }

  public StorageEntry(Uri uri)
  {
    Uri = uri;
    Title = uri.GetNameWithoutSeparator();
    SetLanguageSpec();
  }

  public StorageEntry(IStorage storage) : this(storage.Uri) { }

  public StorageEntry(LanguageSpec spec, Uri uri) : this(uri)
  {
    LanguageSpec = spec ?? LanguageSpec.Any;
  }

  public StorageEntry(LanguageSpec spec, Uri uri, string title) : this(spec, uri)
  {
    Title = title ?? Title;
  }

  /// <summary>An entry of <paramref name="code"/> (same id, title, language and text).</summary>
  public StorageEntry(ICode code) : this(code.LanguageSpec, code.Uri)
  {
    Id = code.Id;
    Title = code.Title;
    m_text = code.Text;
  }

  string m_text;

  /// <summary>The text set or read; otherwise what the file at <see cref="Uri"/> holds.</summary>
  public override string Text
  {
    get => m_text ?? (IsFile && File.Exists(Uri.LocalPath) ? File.ReadAllText(Uri.LocalPath) : string.Empty);
    set => m_text = value;
  }

  bool IsFile => Uri is not null && Uri.IsAbsoluteUri && Uri.IsFile;

  /// <summary>True once the text was read.</summary>
  protected bool m_read;

  /// <summary>Reads the text of the file at <see cref="Uri"/> (nothing when there is no such file).</summary>
  public virtual async Task ReadAsync()
  {
    if (!IsFile || !File.Exists(Uri.LocalPath))
      return;
    using var reader = new StreamReader(Uri.LocalPath);
    m_text = await reader.ReadToEndAsync().ConfigureAwait(false);
    m_read = true;
  }

  /// <summary>Reads the text (see <see cref="ReadAsync"/>); false when it was not read.</summary>
  public virtual async Task<bool> TryReadAsync()
  {
    try
    {
      await ReadAsync().ConfigureAwait(false);
      return m_read;
    }
    catch (IOException)
    {
      return false;
    }
  }

  protected void ReadLanguageSpec(IReader reader, string name)
  {
    if (reader.TryRead(name, out LanguageSpec spec))
      LanguageSpec = spec;
    else if (reader.TryReadString(name, out var text) && LanguageSpec.TryParse(text, out spec))
      LanguageSpec = spec;
  }

  protected void ReadTitle(IReader reader, string name)
  {
    if (reader.TryReadString(name, out var title))
      Title = title;
  }

  protected void ReadUri(IReader reader, string name)
  {
    if (reader.TryReadUri(name, out var uri))
      Uri = uri;
  }

  protected void WriteLanguageSpec(IWriter writer, string name) => writer.Write(name, LanguageSpec);
  protected void WriteTitle(IWriter writer, string name) => writer.WriteString(name, Title);
  protected void WriteUri(IWriter writer, string name) => writer.WriteUri(name, Uri);

  /// <summary>Sets the title from the last segment of <paramref name="uri"/>.</summary>
  protected void SetTitle(Uri uri) => Title = uri?.GetNameWithoutSeparator() ?? string.Empty;

  /// <summary>Sets the language spec to the one of the registered language that reads the storage at <see cref="Uri"/> (unchanged when none does).</summary>
  protected void SetLanguageSpec()
  {
    if (!IsFile) return;
    if (RhinoCode.Languages.TryResolveLanguage(Uri.GetStorage(), out var language))
      LanguageSpec = language.Id;
  }

  /// <summary>A code of the language that claims the storage, loaded from the storage.</summary>
  public override Code CreateCode() => RhinoCode.CreateCode(Uri);

  public override void Read(IReader reader) { }
  public override void Write(IWriter writer) { }

  public virtual bool Equals(ICode other) => other is not null && Uri.Equals(other.Uri);
  public override bool Equals(object obj) => obj is ICode code && Equals(code);
  public override int GetHashCode() => Uri.GetHashCode();
}
