// Stand-in for the host scripting core (Rhino.Runtime.Code): a spec of any language of a family (e.g. "python") at one major version.

namespace Rhino.Runtime.Code.Languages;

public class MajorFamilyLanguageSpec : LanguageSpec
{
  public MajorFamilyLanguageSpec(string family, int major) : base($"*.*.{family}", $"{major}.*") { }
}
