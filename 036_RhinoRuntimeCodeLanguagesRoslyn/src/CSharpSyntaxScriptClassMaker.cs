/*
 * Rewrites a C# script syntax tree into a compilation unit where the script's top-level statements
 * become the body of a run method on a sealed class. Convert preprocesses the tree, moves the
 * leading trivia of the first non-using node onto the new class, and builds the method body in a
 * fixed order: auto-declared input locals, then output locals, then the script statements, then
 * write-backs of outputs. CheckAwaitExpression decides whether the method is async and returns
 * Task. Top-level properties and fields join the class; usings, enums, other types, delegates and
 * namespaces are re-attached around it, grouped by kind.
 */
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.Roslyn;

static class CSharpSyntaxScriptClassMaker
{
	/// <summary>
	/// Task, IThisCode and RunContext are emitted fully qualified through these names, so the
	/// generated code resolves them whatever using directives the script has.
	/// </summary>
	static readonly QualifiedNameSyntax s_systemThreadingTasks = SyntaxFactory.QualifiedName(
		SyntaxFactory.QualifiedName(
			SyntaxFactory.IdentifierName("System"),
			SyntaxFactory.IdentifierName("Threading")),
		SyntaxFactory.IdentifierName("Tasks"));
	static readonly QualifiedNameSyntax s_rhinoRuntimeCode = SyntaxFactory.QualifiedName(
		SyntaxFactory.QualifiedName(SyntaxFactory.IdentifierName("Rhino"), SyntaxFactory.IdentifierName("Runtime")),
		SyntaxFactory.IdentifierName("Code"));

	static readonly QualifiedNameSyntax s_rhinoRuntimeCodeExec = SyntaxFactory.QualifiedName(s_rhinoRuntimeCode, SyntaxFactory.IdentifierName("Execution"));


	public const string SCRIPT_CLASS = "__RhinoCodeScript__";
	public const string SCRIPT_CLASS_RUN_METHOD = "__RunScript__";
	/// <summary>
	/// Evaluates to "__RhinoCodeScript__.__RunScript__(".
	/// </summary>
	public const string SCRIPT_CLASS_CALL = SCRIPT_CLASS + "." + SCRIPT_CLASS_RUN_METHOD + "(";

	public const string SCRIPT_CLASS_FRAME_NAME = "Main()";

	public const string SCRIPT_CLASS_GET_TESTCASES_METHOD = "__GetTestCases__";

	public const string SCRIPT_CLASS_THIS = "__this__";

	/// <summary>
	/// Name of the run method's context parameter; it is also passed to the preprocessor and used
	/// by the generated Inputs/Outputs statements, so all three must agree.
	/// </summary>
	public const string SCRIPT_CLASS_CONTEXT = "__context__";

	public static SyntaxTree Convert(SyntaxTree tree, ICode code, bool allowAsync)
	{
		// modifies the tree in preparation for wrapping in a class
		tree = CSharpSyntaxPreProcessor.ProcessTree(tree, SCRIPT_CLASS_CONTEXT);

		CompilationUnitSyntax root = (CompilationUnitSyntax)tree.GetRoot();
		// Copied to an array because TryStealFirstLeadingTrivia writes the trivia-stripped node
		// back into it, and the later OfType queries must see that copy.
		SyntaxNode[] nodes = root.ChildNodes().ToArray();

		// find leading trivia on the outside of the class
		bool stole = TryStealFirstLeadingTrivia(nodes, out SyntaxTriviaList leadingTrivia);

		// A line ending that contains '\r' yields CRLF for all generated tokens; any other yields
		// LF.
		var newLine = code.Text
			.GetLineEnding()
			.Contains('\r')
			? SyntaxFactory.CarriageReturnLineFeed
			: SyntaxFactory.LineFeed;

		// create the method body

		var sb = SyntaxFactory.Block()
			.WithOpenBraceToken(SyntaxFactory.Token(SyntaxKind.OpenBraceToken).WithTrailingTrivia(newLine));

		foreach (Param param in code.Inputs)
		{
			if (!param.AutoDeclare)
				continue;
			// For a strict input "x" of type System.Double this emits "System.Double x = default;"
			// and then "__context__.Inputs.TryGet<System.Double>("x", out x);"; a non-strict one
			// uses object.
			string type = param.IsStrict ? param.ValueType.FullName! : "object";
			sb = sb.AddStatements(SyntaxFactory.ParseStatement($"{type} {param.Name} = default;\n"));

			sb = sb.AddStatements(SyntaxFactory.ParseStatement($"{SCRIPT_CLASS_CONTEXT}.Inputs.TryGet<{type}>(\"{param.Name}\", out {param.Name});\n"));
		}

		// Outputs that are also inputs, by Param's default equality, were declared in the loop
		// above and are skipped here to avoid a duplicate local.
		foreach (Param param in code.Outputs
					.Except(code.Inputs))
		{
			if (!param.AutoDeclare)
				continue;
			string type = param.IsStrict ? param.ValueType.FullName! : "object";
			sb = sb.AddStatements(SyntaxFactory.ParseStatement($"{type} {param.Name} = default;\n"));

			sb = sb.AddStatements(SyntaxFactory.ParseStatement($"{SCRIPT_CLASS_CONTEXT}.Outputs.TryGet<{type}>(\"{param.Name}\", out {param.Name});\n"));
		}

		sb = sb.AddStatements(GetBodyStatements(root, nodes, newLine).ToArray());

		// Every auto-declared output, including one that is also an input, is copied back to the
		// context after the script statements have run.
		foreach (Param param in code.Outputs)
		{
			if (!param.AutoDeclare)
				continue;
			sb = sb.AddStatements(SyntaxFactory.ParseStatement($"\n{SCRIPT_CLASS_CONTEXT}.Outputs[\"{param.Name}\"] = {param.Name};"));
		}

		var body = sb.WithCloseBraceToken(SyntaxFactory.Token(SyntaxKind.CloseBraceToken).WithLeadingTrivia(newLine));

		// create the method
		bool hasAwait = allowAsync && body.ChildNodes().Any(CheckAwaitExpression);

		TypeSyntax returnType = hasAwait
			? SyntaxFactory.QualifiedName(s_systemThreadingTasks, SyntaxFactory.IdentifierName("Task"))
			: SyntaxFactory.ParseTypeName("void");

		var method = SyntaxFactory
			.MethodDeclaration(returnType.WithTrailingTrivia(SyntaxFactory.Space), SCRIPT_CLASS_RUN_METHOD)
			.AddModifiers(SyntaxFactory.Token(SyntaxKind.PublicKeyword).WithTrailingTrivia(SyntaxFactory.Space))
			.AddAttributeLists(CSharpSyntaxTraceSprinkler.CreateFrameIdAttributeList(SCRIPT_CLASS_FRAME_NAME).WithTrailingTrivia(newLine));

		if (hasAwait)
			method = method.AddModifiers(SyntaxFactory.Token(SyntaxKind.AsyncKeyword).WithTrailingTrivia(SyntaxFactory.Space));

		var iThis = SyntaxFactory.QualifiedName(s_rhinoRuntimeCode, SyntaxFactory.IdentifierName("IThisCode"));
		var ctx = SyntaxFactory.QualifiedName(s_rhinoRuntimeCodeExec, SyntaxFactory.IdentifierName("RunContext"));

		method = method
		.AddParameterListParameters(
			SyntaxFactory.Parameter(SyntaxFactory.Identifier(SCRIPT_CLASS_THIS))
				.WithType(iThis.WithTrailingTrivia(SyntaxFactory.Space)),
			SyntaxFactory.Parameter(SyntaxFactory.Identifier(SCRIPT_CLASS_CONTEXT))
				.WithType(ctx.WithTrailingTrivia(SyntaxFactory.Space))
			)
		.WithBody(body)
		.WithTrailingTrivia(newLine);

		// create the class
		var partial = SyntaxFactory.ClassDeclaration(" " + SCRIPT_CLASS)
			.AddModifiers(SyntaxFactory.Token(SyntaxKind.SealedKeyword).WithTrailingTrivia(SyntaxFactory.Space))
			.AddMembers(method);

		// Top-level properties and fields become members of the script class instead of
		// statements.
		var properties = nodes.OfType<PropertyDeclarationSyntax>().ToArray();
		partial = partial.AddMembers(properties);

		var fields = nodes.OfType<FieldDeclarationSyntax>().ToArray();
		partial = partial.AddMembers(fields)
			.WithTrailingTrivia(newLine);

		// The trivia taken from the first non-using node, such as a header comment, is placed in
		// front of the class so it survives the regrouping.
		if (stole)
			partial = partial.WithLeadingTrivia(leadingTrivia);

		// re-assemble it all
		var @namespace = SyntaxFactory.CompilationUnit()
			.AddUsings(nodes.OfType<UsingDirectiveSyntax>().ToArray())
				.AddMembers(partial);

		// The output order is usings, script class, enums, type declarations, delegates,
		// namespaces; the original interleaving of these kinds is not kept.
		var enums = nodes.OfType<EnumDeclarationSyntax>().ToArray();
		var @namespace2 = @namespace.AddMembers(enums);

		var classes = nodes.OfType<TypeDeclarationSyntax>().ToArray();
		var @namespace3 = @namespace2.AddMembers(classes);

		var delegates = nodes.OfType<DelegateDeclarationSyntax>().ToArray();
		var @namespace4 = @namespace3.AddMembers(delegates);

		var namespaces = nodes.OfType<NamespaceDeclarationSyntax>().ToArray();

		return CSharpSyntaxTree.Create((@namespace4.AddMembers(namespaces))
			.WithTrailingTrivia(newLine));
	}

	/// <summary>
	/// Finds the first node that is not a using directive, returns its leading trivia, and replaces
	/// it in the array with a copy without that trivia. Returns false when the array is empty or
	/// holds only usings, leaving trivia as default.
	/// </summary>
	private static bool TryStealFirstLeadingTrivia(SyntaxNode[] nodes, out SyntaxTriviaList trivia)
	{
		trivia = default;
		if (nodes.Length == 0)
			return false;

		int index = -1;
		SyntaxNode? node = null;
		for (int i = 0; i < nodes.Length; i++)
		{
			SyntaxNode entry = nodes[i];
			if (entry is UsingDirectiveSyntax)
				continue;

			(trivia, index, node) = (entry.GetLeadingTrivia(), i, entry);
			break;
		}
		if (index == -1)
			return false;

		nodes[index] = node!.WithoutLeadingTrivia();
		return true;
	}

	/// <summary>
	/// Collects the global statements in source order. Local functions lose public, protected,
	/// internal and private modifiers, which are not allowed inside a method body. When the
	/// end-of-file token has structured trivia, such as preprocessor directives, the last
	/// statement's trailing trivia is replaced by a line feed followed by that trivia, so it is
	/// kept inside the body.
	/// </summary>
	private static IEnumerable<StatementSyntax> GetBodyStatements(CompilationUnitSyntax cunit, SyntaxNode[] nodes, SyntaxTrivia newline)
	{
		static LocalFunctionStatementSyntax StripAccessModifiers(LocalFunctionStatementSyntax function)
			=> function.WithModifiers(
				SyntaxFactory.TokenList(function.Modifiers
					.Where(m => !m.IsKind(SyntaxKind.PublicKeyword)
					   && !m.IsKind(SyntaxKind.ProtectedKeyword)
					   && !m.IsKind(SyntaxKind.InternalKeyword)
					   && !m.IsKind(SyntaxKind.PrivateKeyword))));

		int index = 0;
		GlobalStatementSyntax[] statements = nodes.OfType<GlobalStatementSyntax>().ToArray();
		bool endTriviaNotEmpty = cunit.EndOfFileToken.HasStructuredTrivia;
		int last = statements.Length - 1;

		var sm = new List<StatementSyntax>();

		foreach (GlobalStatementSyntax node in statements)
		{
			StatementSyntax statement = node.Statement;
			if (statement is LocalFunctionStatementSyntax lfs)
			{
				statement = StripAccessModifiers(lfs);
			}

			if (index == last && endTriviaNotEmpty)
			{
				statement = statement
					.WithTrailingTrivia(cunit.EndOfFileToken.GetAllTrivia().Prepend(SyntaxFactory.LineFeed));
			}

			index++;

			sm.Add(statement);
		}
		return sm;
	}

	/// <summary>
	/// Recursively searches for await, await using or await foreach, returning on the first hit.
	/// Enums, type declarations, namespaces and local functions are not descended into, since an
	/// await there does not belong to the run method.
	/// </summary>
	private static bool CheckAwaitExpression(SyntaxNode node)
	{
		switch (node)
		{
			case EnumDeclarationSyntax: return false;
			case TypeDeclarationSyntax: return false;
			case NamespaceDeclarationSyntax: return false;
			case LocalFunctionStatementSyntax: return false;
			case UsingStatementSyntax us when !us.AwaitKeyword.IsKind(SyntaxKind.None): return true;
			case ForEachStatementSyntax fs when !fs.AwaitKeyword.IsKind(SyntaxKind.None): return true;
			case AwaitExpressionSyntax _: return true;
			default:
			{
				foreach (SyntaxNode child in node.ChildNodes())
				{
					if (CheckAwaitExpression(child))
						return true;
				}
				return false;
			}
		}
	}
}
