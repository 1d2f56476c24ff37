// Stand-in for the host scripting core (Rhino.Runtime.Code): a code of a project, continued: how it is made from a
// script file or another code, copied, linked to another file, made relative to the project folder (and back), and
// read and written with the project.

namespace Rhino.Runtime.Code.Projects;

public abstract partial class ProjectCode : ISerializable
{
  [DataConstructor]
  protected ProjectCode() { }

  /// <summary>A code linked to the script at <paramref name="uri"/>, titled by the file's name.</summary>
  protected ProjectCode(Uri uri) : this(uri, uri?.GetEndpointTitle()) { }

  protected ProjectCode(Uri uri, string title)
  {
    Uri = uri;
    Title = title ?? string.Empty;
  }

  protected ProjectCode(LanguageSpec spec, Uri uri) : this(spec, uri, uri?.GetEndpointTitle()) { }

  protected ProjectCode(LanguageSpec spec, Uri uri, string title) : this(uri, title) => LanguageSpec = spec ?? LanguageSpec.Any;

  protected ProjectCode(ProjectCode code)
  {
    Id = code.Id;
    Uri = code.Uri;
    Title = code.Title;
    Description = code.Description;
    Text = code.Text;
    LanguageSpec = code.LanguageSpec;
    Exposure = code.Exposure;
    CanExecute = code.CanExecute;
    Image = code.Image;
  }

  /// <summary>A project code of <paramref name="code"/> (its id, location, title, text and language).</summary>
  protected ProjectCode(ICode code)
  {
    Id = code.Id;
    Uri = code.Uri;
    Title = code.Title ?? string.Empty;
    Description = code.Description ?? string.Empty;
    Text = code.Text ?? string.Empty;
    LanguageSpec = code.LanguageSpec ?? LanguageSpec.Any;
  }

  /// <summary>The icons of the code (none unless set).</summary>
  public Display.ImageSet Image { get; protected set; } = Display.SvgSet.Empty;

  public bool HasText() => !string.IsNullOrEmpty(Text);

  /// <summary>The language that <see cref="LanguageSpec"/> names is registered and can run codes.</summary>
  public bool IsExecuteCapable()
    => RhinoCode.Languages.TryResolveLanguage(LanguageSpec, out var language) && language.Capabilities.CanExecute;

  public virtual ProjectCode Clone() => (ProjectCode)MemberwiseClone();

  /// <summary>Links the code to another script file.</summary>
  public virtual void Relink(Uri uri) => Uri = uri;

  /// <summary>A copy whose location is relative to <paramref name="location"/> when the script is in that folder.</summary>
  public ProjectCode ToRelativeCode(Uri location)
  {
    var code = Clone();
    if (code.Uri is { IsAbsoluteUri: true } uri && location.IsBaseOf(uri))
      code.Uri = location.GetRelativeUri(uri);
    return code;
  }

  /// <summary>A copy whose relative location is resolved against <paramref name="location"/>.</summary>
  public ProjectCode ToAbsoluteCode(Uri location)
  {
    var code = Clone();
    if (code.Uri is { IsAbsoluteUri: false } uri)
      code.Uri = new Uri(location, uri);
    return code;
  }

  protected void ReadText(IReader reader, string name)
  {
    if (reader.TryReadString(name, out var text)) Text = text;
  }

  protected void WriteText(IWriter writer, string name)
  {
    if (HasText()) writer.WriteString(name, Text);
  }

  public virtual void Read(IReader reader)
  {
    if (reader.TryReadGuid("id", out var id)) Id = id;
    if (reader.TryReadUri("uri", out var uri)) Uri = uri;
    if (reader.TryReadString("title", out var title)) Title = title;
    if (reader.TryReadString("description", out var description)) Description = description;
    if (reader.TryReadString("language", out var language) && LanguageSpec.TryParse(language, out var spec)) LanguageSpec = spec;
    if (reader.TryReadEnum<ProjectCodeExposure>("exposure", out var exposure)) Exposure = exposure;
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteGuid("id", Id);
    if (Uri is not null) writer.WriteUri("uri", Uri);
    writer.WriteString("title", Title);
    writer.WriteString("language", LanguageSpec.ToString());
    if (Exposure != ProjectCodeExposure.Public) writer.WriteEnum("exposure", Exposure);
  }

  public override string ToString() => string.IsNullOrEmpty(Title) ? Uri?.ToString() ?? Id.ToString() : Title;
}
