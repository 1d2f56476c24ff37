using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Rhino.Runtime.Code.Languages.Roslyn;

/// <summary>
/// Helpers for trimming line breaks from syntax trivia.
/// </summary>
internal static class CSharpSyntaxExtensions
{
	/// <summary>
	/// Removes any new line characters in the leading trivia of a <see cref="SyntaxNode"/>.
	/// </summary>
	/// <typeparam name="TNode">The <see cref="SyntaxNode"/> type.</typeparam>
	/// <param name="node">The <typeparamref name="TNode"/> instance.</param>
	/// <returns>A <typeparamref name="TNode"/> instance without any new line characters in the leading trivia.</returns>
	public static TNode WithoutNewLineTrivia<TNode>(this TNode node)
		where TNode : SyntaxNode
	{
		return node
			.WithLeadingTrivia(node.GetCleanLeadingTrivia())
			.WithAdditionalAnnotations();
	}

	/// <summary>
	/// Gets the <see cref="SyntaxNode"/> leading trivia without any new line characters.
	/// </summary>
	/// <param name="node">The <see cref="SyntaxNode"/>.</param>
	/// <returns>The <see cref="SyntaxNode"/> leading trivia without any new line characters.</returns>
	public static SyntaxTriviaList GetCleanLeadingTrivia(this SyntaxNode node)
	{
		// Only EndOfLineTrivia is dropped; whitespace and comments remain. For example, a newline
		// followed by four spaces keeps just the four spaces.
		return new SyntaxTriviaList(
			node.GetLeadingTrivia()
				.Where(t => !t.IsKind(SyntaxKind.EndOfLineTrivia))
		);
	}
}
