// Stand-in for the host scripting core (Rhino.Runtime.Code): a code's text, language and parameters kept without a language.
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Execution;

public class SourceCode : Template, ICode, ISerializable
{
  public SourceCode() { }

  public SourceCode(string text) { Text = text; }

  /// <summary>An untitled code of <paramref name="spec"/> with <paramref name="text"/>.</summary>
  public SourceCode(LanguageSpec spec, string text) : this(spec, null, text) { }

  /// <summary>A code of <paramref name="spec"/> titled <paramref name="title"/> with <paramref name="text"/>, at <paramref name="uri"/> (not read from there).</summary>
  public SourceCode(LanguageSpec spec, string title, string text, Uri uri = null)
  {
    LanguageSpec = spec ?? LanguageSpec.Any;
    Title = title;
    Text = text;
    Uri = uri;
  }

  /// <summary>The script stored at <paramref name="uri"/> (a file that is not there throws), of the language whose specifiers claim it.</summary>
  public SourceCode(Uri uri)
  {
    Uri = uri;
    Title = System.IO.Path.GetFileName(uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString);
    if (uri.IsAbsoluteUri && uri.IsFile)
      Text = File.ReadAllText(uri.LocalPath);
    SetLanguageSpec();
  }

  public SourceCode(IStorage storage)
  {
    Uri = storage.Uri;
    Text = StorageCharData.GetCharacters(storage.Load().Data);
  }

  public SourceCode(ICode code)
  {
    Id = code.Id;
    Uri = code.Uri;
    Title = code.Title;
    Text = code.Text;
    LanguageSpec = code.LanguageSpec;
    Inputs = code.Inputs.ToArray();
    Outputs = code.Outputs.ToArray();
  }

  public override Guid Id { get; set; }
  public override string Title { get; set; }
  public override string Text { get; set; } = string.Empty;

  /// <summary>Same id, else same storage, else same text and title.</summary>
  public virtual bool Equals(ICode other)
  {
    if (other is null) return false;
    if (Id != Guid.Empty && Id == other.Id) return true;
    if (Uri is not null && other.Uri is not null) return Uri == other.Uri;
    return Text == other.Text && Title == other.Title;
  }

  /// <summary>Orders by title.</summary>
  public int CompareTo(ICode other) => string.Compare(Title, other?.Title, StringComparison.Ordinal);

  /// <summary>Creates code with the language that fits this source's spec, and gives it this source's text, title and parameters.</summary>
  public override Code CreateCode()
  {
    if (!RhinoCode.Languages.TryResolveLanguage(LanguageSpec, out var language))
      throw new LanguageMissingException(LanguageSpec);

    var code = language.CreateCode();
    code.Text.Set(Text);
    code.Title = Title;
    code.Inputs.Set(Inputs);
    code.Outputs.Set(Outputs);
    return code;
  }

  /// <summary>Sets the spec from the registered language whose specifiers claim this source's location.</summary>
  public void SetLanguageSpec()
  {
    if (Uri is not null && RhinoCode.Languages.TrySpecify(Uri, out var spec))
      LanguageSpec = spec;
  }

  public override void Read(IReader reader)
  {
    if (reader.TryReadString("title", out var title)) Title = title;
    if (reader.TryReadString("text", out var text)) Text = text;
    if (reader.TryRead<LanguageSpec>("language", out var spec)) LanguageSpec = spec;
  }

  public override void Write(IWriter writer)
  {
    if (!string.IsNullOrEmpty(Title)) writer.WriteString("title", Title);
    writer.WriteString("text", Text);
    writer.Write("language", LanguageSpec);
  }

  public void ReadId(IReader reader, string name) => Id = reader.ReadGuid(name);
  public void WriteId(IWriter writer, string name) => writer.WriteGuid(name, Id);

  protected virtual void ReadInputs(IReader reader, string name)
  {
    if (reader.TryReadArray<Param>(name, out var inputs)) Inputs = inputs;
  }

  protected virtual void ReadOutputs(IReader reader, string name)
  {
    if (reader.TryReadArray<Param>(name, out var outputs)) Outputs = outputs;
  }

  protected virtual void WriteInputs(IWriter writer, string name) => writer.WriteArray(name, Inputs);
  protected virtual void WriteOutputs(IWriter writer, string name) => writer.WriteArray(name, Outputs);

  public override string ToString() => Title;
}
