// Stand-in for the host scripting core (Rhino.Runtime.Code): settings of a python language's editor support.

namespace Rhino.Runtime.Code.Languages;

public sealed class PythonLanguageSupportConfigs
{
  /// <summary>What the completion of the language server offers.</summary>
  public PythonCompletionConfigs Completion { get; } = new PythonCompletionConfigs();
}

/// <summary>The modules the completion of a Python language server knows of beforehand.</summary>
public sealed class PythonCompletionConfigs
{
  public ICollection<string> Modules { get; } = new List<string>();
}
