/*
 * Declares asynchronous C# editor services that take source text and a caret offset: completion
 * lists, signature help and hover details, plus resolving a single completion item.
 */
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.Roslyn;

public interface ICSharpCompletionProvider
{
  Task<IEnumerable<CompletionInfo>> GetCompletionItemsAsync(string code, int position, bool includeSnippets, Func<TextPosition> posGetter);

  Task<IEnumerable<SignatureInfo>> GetSignatureItems(string code, int position);

  Task<IEnumerable<HoverInfo>> GetHoverInfosAsync(string code, int position);
}

public interface ICSharpCompletionResolver
{
  Task<CompletionInfo> ResolveCompletionAsync(string code, int position, CompletionInfo completion);
}

public interface ICSharpExplicitCompletion
{
  /// <summary>
  /// Adds two flags to the provider's completion call; beforeTyping defaults to false.
  /// </summary>
  Task<IEnumerable<CompletionInfo>> GetCompletionItemsAsync(string code, int position, bool includeSnippets, Func<TextPosition> posGetter, bool isExplicit, bool beforeTyping = false);
}
