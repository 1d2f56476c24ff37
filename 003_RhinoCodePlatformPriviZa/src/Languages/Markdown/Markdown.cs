/*
 * Defines a Markdown language that keeps the identity it is given, uses the Markdown storage
 * specifiers, and creates a new MarkdownCode bound to itself on each CreateCode call.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.PriviZa.Languages.Markdown;

/// <summary>
/// Provides an implementation of a language based on Markdown.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
internal sealed class Markdown : Language<MarkdownCode>
{
  public override LanguageIdentity Id { get; }

  /// <summary>
  /// Marks the text as not executable, the same value MarkdownLoader.Capabilities gives.
  /// </summary>
  public override LanguageCapabilities Capabilities { get; } = LanguageCapabilities.NonExecutableText;

  /// <inheritdoc/>
  public sealed override IEnumerable<ILanguageSpecifier> Specifiers { get; } = StorageExtensionLanguageSpecifier.MarkdownSpecifiers;

  public Markdown(LanguageIdentity identity)
  {
    Id = identity;
  }

  public override MarkdownCode CreateCode()
  {
    return new MarkdownCode(this);
  }
}
