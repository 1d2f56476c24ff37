using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Rhino.Runtime.Code.Languages.Roslyn;

/// <summary>
/// Contains the line number information for a <see cref="SyntaxNode"/>.
/// </summary>
internal readonly struct SyntaxLineSpan
{
	/// <summary>
	/// The <c>\n</c> Escape Sequence.
	/// </summary>
	private const char LINEFEED = '\n';

	/// <summary>
	/// Gets the line number that starts the <see cref="SyntaxNode"/> span.
	/// </summary>
	/// <param name="node">The <see cref="SyntaxNode"/> instance.</param>
	/// <returns>The line number that starts the <paramref name="node"/> span.</returns>
	public static int GetStartLineNumber(SyntaxNode node)
	{
		var span = node.GetLocation().GetLineSpan();
		// Roslyn lines are zero-based; this is 1-based to match the "line" annotation.
		return span.StartLinePosition.Line + 1;
	}

	/// <summary>
	/// Gets the first line number that has trivia leading up to the <see cref="StartLineNumber"/>.
	/// </summary>
	public int LeadingTriviaStart { get; }

	/// <summary>
	/// Gets the first line number that contains the <see cref="SyntaxNode"/>.
	/// </summary>
	public int StartLineNumber { get; }

	/// <summary>
	/// Gets the last line number that contains the <see cref="SyntaxNode"/>.
	/// </summary>
	public int EndLineNumber { get; }

	/// <summary>
	/// Gets the last line number that contains trivia after the <see cref="EndLineNumber"/>.
	/// </summary>
	public int TrailingTriviaEnd { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="SyntaxLineSpan"/> structure.
	/// </summary>
	/// <param name="node">The <see cref="SyntaxNode"/> instance.</param>
	public SyntaxLineSpan(SyntaxNode node)
	{
		var span = node.GetLocation().GetLineSpan();

		int leadingTriviaLines = 0;
		if (node.HasLeadingTrivia)
		{
			var leadingTrivia = node.GetLeadingTrivia();
			leadingTriviaLines = leadingTrivia.ToFullString().Count(c => c == LINEFEED);
		}

		StartLineNumber = span.StartLinePosition.Line + 1;
		LeadingTriviaStart = StartLineNumber - leadingTriviaLines;

		int trailingTriviaLines = 0;
		if (node.HasTrailingTrivia)
		{
			var trailingTrivia = node.GetTrailingTrivia();
			trailingTriviaLines = trailingTrivia.ToFullString().Count(c => c == LINEFEED);
		}

		EndLineNumber = span.EndLinePosition.Line + 1;
		// Trailing trivia usually ends with the line break, so this is often one past
		// EndLineNumber.
		TrailingTriviaEnd = EndLineNumber + trailingTriviaLines;
	}
}

/// <summary>
/// Represents the pre-processor that annotates the source code with line numbers and redirects console output and exit calls.
/// </summary>
internal sealed class CSharpSyntaxPreProcessor : CSharpSyntaxRewriter
{
	#region Fields
	private readonly string _console;
	private readonly bool _isRedirectingConsole;

	private bool _inStaticFunction;
	private bool _parsingGlobalStatement;
	#endregion

	#region Constructors
	/// <summary>
	/// Processes the <see cref="SyntaxTree"/> and creates a new instance with console output redirected.
	/// </summary>
	/// <param name="tree">The <see cref="SyntaxTree"/> instance.</param>
	/// <param name="consoleName">The C# variable name that is used for the <c>System.Console</c>.</param>
	/// <returns>A <see cref="SyntaxTree"/> annotated with the original line numbers.</returns>
	public static SyntaxTree ProcessTree(SyntaxTree tree, string consoleName)
	{
		var root = tree.GetRoot();
		var processor = new CSharpSyntaxPreProcessor(consoleName);
		var result = processor.Visit(root);

		// The new tree is built from the root alone, so it carries default parse options and no
		// file path.
		return SyntaxFactory.SyntaxTree(result);
	}

	public static SyntaxTree ProcessTree(SyntaxTree tree)
	{
		var root = tree.GetRoot();
		// Without a console name, nothing is redirected; only line annotations are added.
		var result = new CSharpSyntaxPreProcessor().Visit(root);

		return SyntaxFactory.SyntaxTree(result);
	}

	public static SyntaxLineSpan GetSpanLineNumbers(SyntaxNode node)
	{
		return new SyntaxLineSpan(node);
	}
	#endregion

	#region Construction / Destruction
	/// <summary>
	/// Initializes a new instance of the <see cref="CSharpSyntaxPreProcessor"/> class.
	/// </summary>
	private CSharpSyntaxPreProcessor()
		: base()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="CSharpSyntaxPreProcessor"/> class.
	/// </summary>
	/// <param name="consoleName">The override name for the console object.</param>
	private CSharpSyntaxPreProcessor(string consoleName)
	{
		_console = consoleName;
		_isRedirectingConsole = true;
	}
	#endregion

	#region Methods
	public override SyntaxNode? Visit(SyntaxNode? node)
	{
		if (node == null)
		{
			return node;
		}

		// Annotations are taken from the node before rewriting, so they record lines in the input
		// tree. They are reattached afterwards because rewriting can return a different node.
		var annotations = CreateAnnotations(node);
		node = base.Visit(node);
		return node?.WithAdditionalAnnotations(annotations);
	}

	public override SyntaxNode? VisitGlobalStatement(GlobalStatementSyntax node)
	{
		// Now in a global statement
		_parsingGlobalStatement = true;

		// Allow the base visit to run
		var result = base.VisitGlobalStatement(node);

		// Not in a global statement anymore
		_parsingGlobalStatement = false;

		return result;
	}

	public override SyntaxNode? VisitConstructorDeclaration(ConstructorDeclarationSyntax node)
	{
		// Set static function flag
		_inStaticFunction = node.Modifiers.Any(SyntaxKind.StaticKeyword);

		var result = base.VisitConstructorDeclaration(node);

		// Clear static function flag
		_inStaticFunction = false;

		return result;
	}

	public override SyntaxNode? VisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
	{
		// Set static function flag
		_inStaticFunction = node.Modifiers.Any(SyntaxKind.StaticKeyword);

		var result = base.VisitLocalFunctionStatement(node);

		// Clear static function flag
		_inStaticFunction = false;

		return result;
	}

	public override SyntaxNode? VisitMethodDeclaration(MethodDeclarationSyntax node)
	{
		// Set static function flag
		_inStaticFunction = node.Modifiers.Any(SyntaxKind.StaticKeyword);

		var result = base.VisitMethodDeclaration(node);

		// Clear static function flag
		_inStaticFunction = false;

		return result;
	}

	public override SyntaxNode? VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
	{
		// We only care about parsing global statements because the class instance is available
		// in any method of the engine, so no other bits are necessary
		if (_isRedirectingConsole && _parsingGlobalStatement && node.IsKind(SyntaxKind.SimpleMemberAccessExpression))
		{
			// Only a bare identifier matches, so a qualified call such as System.Console.WriteLine
			// is left as written.
			var target = node.Expression as IdentifierNameSyntax;
			if (target != null)
			{
				var expression = target.ToString();
				var name = node.Name.ToString();

				// Only redirect the Console.WriteLine if not in a static function because the scoping rules
				// make it so that the name does not resolve to a value of anything
				if (!_inStaticFunction && expression == "Console")
				{
					if (name == "WriteLine" || name == "Write")
					{
						// Only the receiver is replaced; the member name and surrounding trivia
						// are kept, so Console.Write(x) becomes the console name followed by
						// .Write(x) on the same line.
						return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName(_console), node.Name).WithLeadingTrivia(node.GetLeadingTrivia()).WithTrailingTrivia(node.GetTrailingTrivia());
					}
				}

				// Ctrl+Alt+F4!
				if (expression == "Environment" && name == "Exit")
				{
					// The first Parent is this member access and the second is the invocation,
					// whose argument list is taken.
					var argumentlist = target.Parent!
						.Parent!
						.ChildNodes()
						.OfType<ArgumentListSyntax>()
						.FirstOrDefault();

					// Only replace the Environment.Exit call when it is invoked with an argument
					if (argumentlist != null && argumentlist.ChildNodes().Any())
					{
						// The fully qualified name resolves whatever using directives the script
						// has. NormalizeWhitespace puts the needed spaces between throw, new and
						// the type.
						return SyntaxFactory.ThrowExpression(
							SyntaxFactory.ObjectCreationExpression(SyntaxFactory.QualifiedName(SyntaxFactory.QualifiedName(SyntaxFactory.QualifiedName(SyntaxFactory.QualifiedName(SyntaxFactory.IdentifierName("Rhino"), SyntaxFactory.IdentifierName("Runtime")), SyntaxFactory.IdentifierName("Code")), SyntaxFactory.IdentifierName("Execution")), SyntaxFactory.IdentifierName("ExitException")))
						).NormalizeWhitespace().WithLeadingTrivia(node.GetLeadingTrivia()).WithTrailingTrivia(node.GetTrailingTrivia());
					}
				}
			}

			return base.VisitMemberAccessExpression(node);
		}

		return base.VisitMemberAccessExpression(node);
	}
	#endregion

	#region Method (static)
	private static IEnumerable<SyntaxAnnotation> CreateAnnotations(SyntaxNode node)
	{
		// The "line" key and its 1-based decimal value are read back with int.Parse by
		// CSharpSyntaxLineConverter.
		yield return new SyntaxAnnotation("line", SyntaxLineSpan.GetStartLineNumber(node).ToString());
	}
	#endregion
}
