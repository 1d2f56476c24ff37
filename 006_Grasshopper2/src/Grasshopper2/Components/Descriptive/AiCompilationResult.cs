namespace Grasshopper2.Components.Descriptive
{
  /// <summary>
  /// Outcome of compiling component logic. On success, <see cref="Logic"/>
  /// holds the compiled logic and <see cref="Diagnostics"/> is empty or
  /// carries any warnings. On failure, <see cref="Logic"/> is null and
  /// <see cref="Diagnostics"/> lists the error(s).
  /// </summary>
  public sealed class AiCompilationResult
  {
    /// <summary>
    /// A null diagnostics array is replaced by an empty one, so Diagnostics is never null.
    /// </summary>
    public AiCompilationResult(AiComponentLogic? logic, AiDiagnostic[] diagnostics)
    {
      Logic       = logic;
      Diagnostics = diagnostics ?? System.Array.Empty<AiDiagnostic>();
    }

    public AiComponentLogic? Logic       { get; }
    public AiDiagnostic[]    Diagnostics { get; }
    /// <summary>
    /// Success depends only on Logic being present, so warnings in Diagnostics never mark a result
    /// as failed.
    /// </summary>
    public bool              Success     => Logic is not null;
  }
}
