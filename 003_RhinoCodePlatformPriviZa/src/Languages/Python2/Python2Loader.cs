/*
 * Sets up Python 2 once, as executable, traceable text with an environment. It differs from the C#
 * and Python 3 loaders in that it enables only diagnostics and completion support. Its specifiers
 * are the Python 2 extensions plus hash-bang detection.
 */
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.PriviZa.Languages.Python2;

internal static class Python2Loader
{
  static Python2Loader()
  {
    Capabilities = LanguageCapabilities.
      ExecutableTracableText.
      WithSupport(SupportCapabilities.Diagnostics + SupportCapabilities.Completion).
      WithEnviron();

    Specifiers = StorageExtensionLanguageSpecifier.Python2Specifiers.
      AsEnumerable<ILanguageSpecifier>().
      Append(TextLanguageSpecifier.HashBang);
  }

  public static LanguageCapabilities Capabilities { get; }

  public static IEnumerable<ILanguageSpecifier> Specifiers { get; }

  public static ILanguage StartPython2Language(LanguageIdentity identity) =>
    new TelteRaPython2(identity, Capabilities, Specifiers);
}
