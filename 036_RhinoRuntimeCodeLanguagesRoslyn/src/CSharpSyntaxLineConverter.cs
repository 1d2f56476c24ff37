using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.Roslyn;

/// <summary>
/// Represents a <see cref="SyntaxTree"/> line number converter.
/// </summary>
internal sealed class CSharpSyntaxLineConverter : TextPositionConverter
{
	/// <summary>
	/// The <see cref="SyntaxTree"/> to convert line numbers for.
	/// </summary>
	private readonly SyntaxTree _tree;

	/// <summary>
	/// Initializes a new instance of the <see cref="CSharpSyntaxLineConverter"/> class.
	/// </summary>
	private CSharpSyntaxLineConverter()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="CSharpSyntaxLineConverter"/> class.
	/// </summary>
	/// <param name="tree">The <see cref="SyntaxTree"/> instance to convert line numbers for.</param>
	public CSharpSyntaxLineConverter(SyntaxTree tree)
	{
		_tree = tree;
	}

	/// <inheritdoc/>
	public override IDictionary<TextPosition, TextPosition> Convert(IEnumerable<TextPosition> positions)
	{
		var results = new Dictionary<TextPosition, TextPosition>();

		// Each distinct line is looked up once, so all positions share a single walk of the tree.
		var lineNumbers = Convert(positions.Select(p => p.LineNumber).Distinct());

		foreach (var position in positions)
		{
			// Lines below TextPosition.Start are never keys, so such positions are left out of the
			// result; a value of 0 means no node matched.
			if (lineNumbers.TryGetValue(position.LineNumber, out int lineNumber))
			{
				results[position] = lineNumber > 0
					? new TextPosition(lineNumber, position.ColumnNumber)
					: TextPosition.None;
			}
		}

		return results;
	}

	/// <inheritdoc/>
	public override TextPosition Convert(TextPosition position)
	{
		// Only the line is converted; the column is not carried into the result.
		return new TextPosition(Convert(position.LineNumber));
	}

	/// <summary>
	/// Converts multiple line numbers.
	/// </summary>
	/// <param name="linenumbers">The line numbers to convert.</param>
	/// <returns>The converted line numbers in a dictionary where the key is the original line number and the value is the converted line number.</returns>
	public IDictionary<int, int> Convert(IEnumerable<int> linenumbers)
	{
		var results = new Dictionary<int, int>();

		if (_tree == null)
		{
			return results;
		}

		foreach (int lineno in linenumbers.Where(i => i >= TextPosition.Start.LineNumber))
		{
			// 0 marks a line that has not been found yet.
			results[lineno] = 0;
		}

		if (results.Any())
		{
			GetLineNumbers(ref results);
		}

		return results;
	}

	/// <summary>
	/// Converts a line number.
	/// </summary>
	/// <param name="lineno">The line number to convert.</param>
	/// <returns>The converted line number.</returns>
	public int Convert(int lineno)
	{
		if (_tree == null)
		{
			return lineno;
		}

		if (lineno < TextPosition.Start.LineNumber)
		{
			return lineno;
		}

		var results = new Dictionary<int, int>
		{
			[lineno] = 0
		};

		GetLineNumbers(ref results);

		// The key was added above, so an unmatched line returns 0 here rather than the input line.
		if (results.TryGetValue(lineno, out int number))
		{
			return number;
		}

		return lineno;
	}

	/// <summary>
	/// Finds line numbers.
	/// </summary>
	/// <param name="results">The dictionary of line numbers to find.</param>
	private void GetLineNumbers(ref Dictionary<int, int> results)
	{
		// Nodes are visited parent before child. A later node covering a line overwrites an
		// earlier value, and the walk stops once no requested line is still 0.
		foreach (var node in _tree.GetRoot().DescendantNodes().Where(n =>
			n is UsingDirectiveSyntax ||
			n is StatementSyntax ||
			n is MemberDeclarationSyntax ||
			n is InvocationExpressionSyntax ||
			n is ParameterSyntax
		))
		{
			if (TryGetLineNumbers(node, ref results))
			{
				if (results.All(p => p.Value != 0))
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Try to find line numbers for a <see cref="SyntaxNode"/>.
	/// </summary>
	/// <param name="node">The <see cref="SyntaxNode"/>.</param>
	/// <param name="results">The <see cref="Dictionary{TKey, TValue}"/>.</param>
	/// <returns><b>true</b> if the line numbers were found, <b>false</b> otherwise.</returns>
	private bool TryGetLineNumbers(SyntaxNode node, ref Dictionary<int, int> results)
	{
		var span = CSharpSyntaxPreProcessor.GetSpanLineNumbers(node);

		// The range includes trivia lines, so blank or comment lines next to a node map through
		// that node.
		for (int offset = span.LeadingTriviaStart; offset <= span.TrailingTriviaEnd; offset++)
		{
			if (results.ContainsKey(offset))
			{
				var orgline = node.GetAnnotations("line").FirstOrDefault();
				if (orgline != null)
				{
					int number = int.Parse(orgline.Data);
					results[offset] = number + (offset - span.StartLineNumber);
					return true;
				}
			}
		}

		return false;
	}
}
