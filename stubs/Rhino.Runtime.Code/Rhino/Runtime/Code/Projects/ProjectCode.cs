// Stand-in for the host scripting core (Rhino.Runtime.Code): a code of a project.

namespace Rhino.Runtime.Code.Projects;

public abstract partial class ProjectCode : ICode
{
  public Guid Id { get; protected set; } = Guid.NewGuid();
  public Uri Uri { get; protected set; }
  public string Title { get; protected set; } = string.Empty;
  public string Description { get; protected set; } = string.Empty;
  public string Text { get; protected set; } = string.Empty;
  public LanguageSpec LanguageSpec { get; protected set; } = LanguageSpec.Any;

  /// <summary>Reads the language of the code's source (a code that knows it already answers true).</summary>
  public virtual bool TryReadLanguageSpec() => LanguageSpec is not null;
  public virtual Task<bool> TryReadLanguageSpecAsync() => Task.FromResult(TryReadLanguageSpec());
  public IEnumerable<Param> Inputs => Array.Empty<Param>();
  public IEnumerable<Param> Outputs => Array.Empty<Param>();

  public bool IsReadOnly { get; protected set; }

  /// <summary>How the project exposes the code.</summary>
  public ProjectCodeExposure Exposure { get; set; }

  /// <summary>The project lets the code be run.</summary>
  public bool CanExecute { get; protected set; } = true;

  public abstract Code CreateCode();
}
