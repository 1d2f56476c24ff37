// Stand-in for the host scripting core (Rhino.Runtime.Code): settings of a python language.

namespace Rhino.Runtime.Code.Extensions.PythonLanguage;

public sealed class PythonLanguageConfigs
{
  public PythonLanguageSupportConfigs Server { get; } = new PythonLanguageSupportConfigs();

  readonly Dictionary<string, object> m_options = new Dictionary<string, object>();

  /// <summary>A named option of the language (e.g. "python3.enableLSPLogs").</summary>
  public object this[string name]
  {
    get => m_options.TryGetValue(name, out var value) ? value : null;
    set => m_options[name] = value;
  }
}
