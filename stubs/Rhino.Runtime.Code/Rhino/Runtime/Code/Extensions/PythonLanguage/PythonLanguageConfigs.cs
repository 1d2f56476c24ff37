// Stand-in for the host scripting core (Rhino.Runtime.Code): settings of a python language.

namespace Rhino.Runtime.Code.Extensions.PythonLanguage;

public sealed class PythonLanguageConfigs
{
  public PythonLanguageSupportConfigs Server { get; } = new PythonLanguageSupportConfigs();
}
