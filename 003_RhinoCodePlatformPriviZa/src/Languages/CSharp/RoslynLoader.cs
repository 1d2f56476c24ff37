/*
 * Sets up the C# language once, in the static constructor: it is executable, traceable text with
 * every support capability and an environment. Its specifiers are the C# storage extensions
 * followed by hash-bang detection, and StartCSharpLanguage passes both to each new language
 * instance.
 */
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.PriviZa.Languages.CSharp;

internal static class RoslynLoader
{
  static RoslynLoader()
  {
    Capabilities = LanguageCapabilities.
      ExecutableTracableText.
      WithSupport(SupportCapabilities.All).
      WithEnviron();

    Specifiers = StorageExtensionLanguageSpecifier.CSharpSpecifiers.
      AsEnumerable<ILanguageSpecifier>().
      Append(TextLanguageSpecifier.HashBang);
  }

  public static LanguageCapabilities Capabilities { get; }

  public static IEnumerable<ILanguageSpecifier> Specifiers { get; }

  public static ILanguage StartCSharpLanguage(LanguageIdentity identity) =>
    new TelteRaCSharp(identity, Capabilities, Specifiers);
}
