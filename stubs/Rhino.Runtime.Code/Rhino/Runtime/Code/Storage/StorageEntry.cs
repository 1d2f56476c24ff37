// Stand-in for the host scripting core (Rhino.Runtime.Code): a code known by its storage uri; its text is read from there when a code is created.

namespace Rhino.Runtime.Code.Storage;

public class StorageEntry : ICode
{
  public StorageEntry(Uri uri)
  {
    Uri = uri;
    Title = uri.GetNameWithoutSeparator();
  }

  public Guid Id { get; protected set; } = Guid.NewGuid();
  public Uri Uri { get; }
  public string Title { get; protected set; }
  public string Text => Uri.IsAbsoluteUri && Uri.IsFile && File.Exists(Uri.LocalPath) ? File.ReadAllText(Uri.LocalPath) : string.Empty;
  public LanguageSpec LanguageSpec { get; protected set; } = LanguageSpec.Any;
  public IEnumerable<Param> Inputs => Array.Empty<Param>();
  public IEnumerable<Param> Outputs => Array.Empty<Param>();

  /// <summary>A code of the language that claims the storage, loaded from the storage.</summary>
  public virtual Code CreateCode() => RhinoCode.CreateCode(Uri);

  public virtual bool Equals(ICode other) => other is not null && Uri.Equals(other.Uri);
  public override bool Equals(object obj) => obj is ICode code && Equals(code);
  public override int GetHashCode() => Uri.GetHashCode();
}
