using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.PriviZa.Languages.Markdown;

namespace RhinoCodePlatform.PriviZa;

/// <summary>
/// Provides a class to start source Markdown as a script.
/// </summary>
internal static class MarkdownLoader
{
  /// <summary>
  /// Starts a Markdown language for a specified identity.
  /// </summary>
  /// <param name="identity">The new identity of the Markdown language to start.</param>
  /// <returns>The created Markdown language.</returns>
  [SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Global")]
  public static ILanguage StartMarkdownLanguage(LanguageIdentity identity)
  {
    // Each call builds a separate language object bound to the given identity; nothing is cached
    // or shared between calls.
    return new Markdown(identity);
  }

  /// <summary>
  /// Declares the language as text that cannot be run, matching the capabilities the Markdown
  /// language reports about itself.
  /// </summary>
  public static LanguageCapabilities Capabilities { get; } = LanguageCapabilities.NonExecutableText;

  /// <summary>
  /// Gets the specifier for a Markdown language.
  /// </summary>
  public static IEnumerable<ILanguageSpecifier> Specifiers { get; } = StorageExtensionLanguageSpecifier.MarkdownSpecifiers;
}
