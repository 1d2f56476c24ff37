// Stand-in for the host scripting core (Rhino.Runtime.Code): options of a diagnostics request.

namespace Rhino.Runtime.Code.Languages;

public sealed class DiagnoseOptions
{
  public bool Errors { get; set; } = true;
  public bool Warnings { get; set; } = true;
  public bool Infos { get; set; }
}
