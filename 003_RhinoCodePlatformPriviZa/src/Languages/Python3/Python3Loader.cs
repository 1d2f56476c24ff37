/*
 * Sets up Python 3 once, with every support capability and an environment. Its Python 3 extension
 * specifiers are followed by hash-bang detection, and both values are handed to each TelteRaPython
 * instance that StartPython3Language creates.
 */
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.PriviZa.Languages.Python3;

internal static class Python3Loader
{
  static Python3Loader()
  {
    Capabilities = LanguageCapabilities.
      ExecutableTracableText.
      WithSupport(SupportCapabilities.All).
      WithEnviron();

    Specifiers = StorageExtensionLanguageSpecifier.Python3Specifiers.
      AsEnumerable<ILanguageSpecifier>().
      Append(TextLanguageSpecifier.HashBang);
  }

  public static LanguageCapabilities Capabilities { get; }

  public static IEnumerable<ILanguageSpecifier> Specifiers { get; }

  public static ILanguage StartPython3Language(LanguageIdentity identity) =>
    new TelteRaPython(identity, Capabilities, Specifiers);
}
