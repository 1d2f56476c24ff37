// Stand-in for the host scripting core (Rhino.Runtime.Code): settings of a python language's editor support.

namespace Rhino.Runtime.Code.Languages;

public sealed class PythonLanguageSupportConfigs
{
}
