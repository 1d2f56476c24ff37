/*
 * Rewrites a C# script's syntax tree so the script reports its own execution. Before traceable
 * statements it inserts calls to RoslynTracer.Trace, each carrying the code id, the code's URI, a
 * source line, an event kind and a snapshot of the variables then in scope. Sprinkle preprocesses
 * the tree, builds a semantic model over it and runs this rewriter. The Visit overrides walk
 * functions, lambdas, blocks and control statements, pushing and popping Scope sets on one shared
 * stack, while the CollectVariables helpers record declared names into the top scope. Data-flow
 * analysis trims each snapshot to variables the compiler treats as assigned, function bodies are
 * wrapped in a try/catch that reports and rethrows, and foreach loops are restructured with cache
 * and stop variables so their iterations can be traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.Roslyn.Core;

namespace Rhino.Runtime.Code.Languages.Roslyn;

/// <summary>
/// Derives from CSharpSyntaxRewriter with structured trivia left unvisited; one instance serves a
/// single Sprinkle call, because its scope stack and name counters are per instance.
/// </summary>
internal sealed class CSharpSyntaxTraceSprinkler : CSharpSyntaxRewriter
{
	private const string DOT = ".";
	/// <summary>
	/// Name of the catch variable in every generated try/catch; the catch block passes it to the
	/// catch trace and then rethrows.
	/// </summary>
	private const string EXCEPTION_VARNAME = "__roslynex__";
	/// <summary>
	/// Format for the temporary that holds a return value; {0} is the running _returnId, so the
	/// first one is __roslynreturn__0__.
	/// </summary>
	private const string SCOPE_RETURN_VARNAME = "__roslynreturn__{0}__";
	/// <summary>
	/// Per-loop flag name, numbered by _stopId; the flag is set to true once a foreach iteration
	/// has started and is cleared before each break.
	/// </summary>
	private const string LOOP_STOP_VARNAME = "__roslynloopstop__{0}__";
	/// <summary>
	/// Per-variable cache name in rewritten foreach loops; {0} is the loop variable name, so x
	/// gives __roslynloopcache__x__.
	/// </summary>
	private const string LOOP_CACHE_VARNAME = "__roslynloopcache__{0}__";

	/// <summary>
	/// Option keys under which build options may replace the default trace snippets; a replacement
	/// must use only the placeholders the matching default uses, since string.Format is called with
	/// a fixed argument list.
	/// </summary>
	private const string CSHARP_TRACER_FORMAT = "csharp.tracer.format";
	private const string CSHARP_TRACER_CATCH_FORMAT = "csharp.tracer.catchFormat";
	private const string CSHARP_TRACER_COND_FORMAT = "csharp.tracer.conditionFormat";
	private const string CSHARP_TRACER_SCOPE_NEW = "csharp.tracer.scopeNew";
	private const string CSHARP_TRACER_SCOPE_EMPTY = "csharp.tracer.scopeEmpty";

	/// <summary>
	/// Marks the block produced by ConvertCachedLoop so that IsTracable still traces it at global
	/// level, unlike an ordinary block.
	/// </summary>
	private static readonly SyntaxAnnotation s_loopBlock = new("loopBlock");

	private static readonly string s_exception = typeof(Exception).FullName!;
	/// <summary>
	/// Completed with &lt;(string, object)&gt;() to form the snapshot when no variable is visible.
	/// </summary>
	private static readonly string s_emptyArray = typeof(Array).FullName + '.' + nameof(Array.Empty);
	private static readonly string s_tracer = typeof(RoslynTracer).FullName!;

	/// <summary>
	/// Template for one trace statement: {0} is the code id and {1} its URI, both placed in
	/// verbatim string literals, {2} the line, {3} the ExecEvent as an integer, {4} the scope
	/// expression; the trailing semicolon lets it parse as a statement.
	/// </summary>
	private static readonly string s_traceCallFormat =
		s_tracer + '.' + nameof(RoslynTracer.Trace) + "(" +
		"new " + typeof(Guid).FullName + @"(@""{0}""), " +
		"new " + typeof(Uri).FullName + @"(@""{1}""), " +
		"{2}, " +
		"{3}, " +
		"{4});";

	/// <summary>
	/// Same arguments as the trace call but without a trailing semicolon, because
	/// ComposeTraceCondition parses it as an expression and joins it to a loop condition with
	/// &amp;&amp;.
	/// </summary>
	private static readonly string s_traceConditionCallFormat =
		s_tracer + '.' + nameof(RoslynTracer.TraceCondition) + "(" +
		"new " + typeof(Guid).FullName + @"(@""{0}""), " +
		"new " + typeof(Uri).FullName + @"(@""{1}""), " +
		"{2}, " +
		"{3}, " +
		"{4})";

	/// <summary>
	/// Catch trace template: {0} id, {1} URI and {2} the name of the caught exception variable.
	/// </summary>
	private static readonly string s_traceCatchCallFormat =
		s_tracer + '.' + nameof(RoslynTracer.TraceCatch) + "(" +
		"new " + typeof(Guid).FullName + @"(@""{0}""), " +
		"new " + typeof(Uri).FullName + @"(@""{1}""), " +
		"{2});";

	/// <summary>
	/// Type expression placed after new to build the variable snapshot passed as the last trace
	/// argument.
	/// </summary>
	private static readonly string s_traceCallScopeNew =
		s_tracer + '.' + nameof(RoslynTracer.Scope);

	/// <summary>
	/// Member access passed as the scope of every CallEnd trace, so end events carry no variables.
	/// </summary>
	private static readonly string s_traceCallScopeEmpty =
		s_tracer + '.' + nameof(RoslynTracer.Scope) + '.' + nameof(RoslynTracer.Scope.EmptyScope);

	/// <summary>
	/// Tags how a recorded variable is rendered in a snapshot and whether data-flow filtering may
	/// drop it; the values are bit flags, but the only combination built is IsPatternExpression |
	/// Default, which equals IsPatternExpression.
	/// </summary>
	private enum VariableKind
	{
		Default = 0x0,
		OutVariable = 0x1,
		InjectedCodeParam = 0x2,
		InjectedLoopCache = 0x4,
		IsPatternExpression = 0x8,
		Unassigned = 0x10,
	}

	/// <summary>
	/// One name recorded in a Scope. Equality compares type text, name and kind, while the hash
	/// uses the name only, so ToDefault and ToInjectedLoopCache can switch Kind in place without
	/// moving the entry within its set.
	/// </summary>
	private class Variable : IEquatable<Variable>
	{
		/// <summary>
		/// Shared entry added to the scopes of non-static methods so snapshots include the
		/// instance; GetTraceVariables never drops it on data-flow grounds.
		/// </summary>
		public static Variable This { get; } = new("this", VariableKind.Default);
		public VariableKind Kind { get; private set; }
		public string TypeName { get; private set; } = string.Empty;
		public string Name { get; private set; } = string.Empty;

		Variable(string typename, string name, VariableKind kind)
		{
			TypeName = typename ?? string.Empty;
			Name = name ?? string.Empty;
			Kind = kind;
		}

		Variable()
			: this(string.Empty, string.Empty, VariableKind.Default)
		{ }

		/// <summary>
		/// Constructor for ordinary variables; an empty name is rejected.
		/// </summary>
		public Variable(string name, VariableKind kind)
			: this(string.Empty, name, kind)
		{
			if (string.IsNullOrEmpty(Name))
				throw new ArgumentNullException(nameof(name));
		}

		/// <summary>
		/// Constructor for out parameters: the trimmed text of the declared type becomes TypeName
		/// so the snapshot can emit default(Type) for it, and that text must not be empty.
		/// </summary>
		public Variable(string name, TypeSyntax? outTypeSyntax)
			: this(outTypeSyntax?.ToFullString()?.Trim(), name, VariableKind.OutVariable)
		{
			if (string.IsNullOrEmpty(TypeName))
				throw new ArgumentException(nameof(outTypeSyntax));
		}

		/// <summary>
		/// Gives the cache name only while the variable is in InjectedLoopCache state and its own
		/// name otherwise; ConvertCachedLoop flips the state so traces inside the body read the
		/// real variable while traces at the loop header read the cache.
		/// </summary>
		public string GetLoopCacheName()
		{
			if (VariableKind.InjectedLoopCache != Kind)
			{
				return Name;
			}
			return string.Format(LOOP_CACHE_VARNAME, Name);
		}

		public void ToDefault()
		{
			Kind = VariableKind.Default;
		}

		public void ToInjectedLoopCache()
		{
			Kind = VariableKind.InjectedLoopCache;
		}

		public bool Equals(Variable? other)
		{
			if (other == null)
				return false;
			return TypeName == other.TypeName && Name == other.Name && Kind == other.Kind;
		}

		public override bool Equals(object? obj)
		{
			return Equals(obj as Variable);
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		/// <summary>
		/// ComposeTrace interpolates this name into the snapshot both as the label string and as
		/// the expression that is read.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Set of variables visible at one nesting level; the rewriter keeps these on a stack and
	/// unions them when a trace is composed.
	/// </summary>
	private class Scope : HashSet<Variable>
	{
		/// <summary>
		/// Only statements, expressions, constructor initializers and primary-constructor base
		/// types are handed to data-flow analysis; for any other node the set is left unchanged.
		/// </summary>
		public void KeepAssignedOnly(SemanticModel model, SyntaxNode node)
		{
			if (node is StatementSyntax or ExpressionSyntax or ConstructorInitializerSyntax or PrimaryConstructorBaseTypeSyntax)
			{
				KeepDefinitelyAssignedOnEntry(model, node);
			}
		}

		/// <summary>
		/// Only local symbols definitely assigned on entry to node count, so every entry whose name
		/// is not such a local is removed.
		/// </summary>
		protected void KeepDefinitelyAssignedOnEntry(SemanticModel model, SyntaxNode node)
		{
			try
			{
				string[] assigned = model
					.AnalyzeDataFlow(node).DefinitelyAssignedOnEntry
					.Where(s => s.Kind == SymbolKind.Local)
					.Select(s => s.Name)
					.ToArray();

				RemoveWhere(v => !assigned.Contains(v.Name));
			}
			catch (ArgumentException)
			{
				// node is not within a method, so it's not easy possible to find flow analysis info
				Clear();
			}
		}
	}

	/// <summary>
	/// Stack of nested scopes with the innermost on top; each Visit override that opens a C# scope
	/// pushes on entry and pops before returning.
	/// </summary>
	private readonly Stack<Scope> _scopes = [];
	private readonly SemanticModel _model;
	/// <summary>
	/// Script inputs and outputs marked AutoDeclare, built once here and pushed only while
	/// VisitGlobalStatement visits a statement other than a static local function.
	/// </summary>
	private readonly Scope _globals;
	private readonly ICode _code;
	/// <summary>
	/// Trace snippets, each taken from build options when set there and from the static defaults
	/// otherwise.
	/// </summary>
	private readonly string _traceCallFormat;
	private readonly string _traceConditionFormat;
	private readonly string _traceCatchFormat;
	private readonly string _traceScopeNew;
	private readonly string _traceScopeEmpty;
	/// <summary>
	/// Code id and URI text substituted into every trace as {0} and {1}.
	/// </summary>
	private readonly string _id;
	private readonly string _filePath;
	/// <summary>
	/// Counters that keep generated return temporaries and loop stop flags unique within one
	/// rewrite.
	/// </summary>
	private int _returnId = 0;
	private int _stopId = 0;

	private CSharpSyntaxTraceSprinkler(BuildOptions build, ICode code, SemanticModel model)
		: base(visitIntoStructuredTrivia: false)
	{
		_model = model;
		_code = code;
		_id = code.Id.ToString();
		_filePath = code.Uri.ToString();
		// append "global variables" and only them initially to _scopes
		_globals = AppendParams(new Scope());
		_traceCallFormat = build.Options.Get(CSHARP_TRACER_FORMAT, s_traceCallFormat);
		_traceConditionFormat = build.Options.Get(CSHARP_TRACER_COND_FORMAT, s_traceConditionCallFormat);
		_traceCatchFormat = build.Options.Get(CSHARP_TRACER_CATCH_FORMAT, s_traceCatchCallFormat);
		_traceScopeNew = build.Options.Get(CSHARP_TRACER_SCOPE_NEW, s_traceCallScopeNew);
		_traceScopeEmpty = build.Options.Get(CSHARP_TRACER_SCOPE_EMPTY, s_traceCallScopeEmpty);
	}

	/// <summary>
	/// Compiles the preprocessed tree on its own, with no references, only to obtain a semantic
	/// model for data-flow analysis, then returns a new tree built from the rewritten root. The
	/// model belongs to the preprocessed tree, so data-flow queries work on nodes from that tree
	/// rather than on nodes the rewriter has already produced.
	/// </summary>
	public static SyntaxTree Sprinkle(BuildOptions build, ICode code, SyntaxTree tree)
	{
		var processedTree = CSharpSyntaxPreProcessor.ProcessTree(tree);
		SemanticModel model = CSharpCompilation.Create("ScriptTraceCompilation")
			.AddSyntaxTrees(processedTree)
			.GetSemanticModel(processedTree);
		var rewriter = new CSharpSyntaxTraceSprinkler(build, code, model);
		return SyntaxFactory.SyntaxTree(
			rewriter.Visit(processedTree.GetRoot()));
	}

	/// <summary>
	/// Builds [Rhino.Runtime.Code.Execution.SourceFrameAttribute("name")] with a fully qualified
	/// name, so the generated code needs no using directive for it.
	/// </summary>
	public static AttributeListSyntax CreateFrameIdAttributeList(string name)
	{
		QualifiedNameSyntax qualifiedName = SyntaxFactory
			.QualifiedName(
			SyntaxFactory.QualifiedName(SyntaxFactory.QualifiedName(SyntaxFactory
				.QualifiedName(SyntaxFactory.IdentifierName("Rhino"), SyntaxFactory
				.IdentifierName("Runtime")), SyntaxFactory
				.IdentifierName("Code")), SyntaxFactory
				.IdentifierName("Execution")),
				SyntaxFactory.IdentifierName("SourceFrameAttribute"));

		SeparatedSyntaxList<AttributeArgumentSyntax> attributeParameters = SyntaxFactory
			.SingletonSeparatedList(
				SyntaxFactory.AttributeArgument(
				SyntaxFactory.LiteralExpression(
				SyntaxKind.StringLiteralExpression,
				SyntaxFactory.Literal(name))));

		var attributeList = SyntaxFactory
			.AttributeList(
				SyntaxFactory
					.SingletonSeparatedList(
						SyntaxFactory.Attribute(qualifiedName)
						.WithArgumentList(SyntaxFactory
							.AttributeArgumentList(attributeParameters))));

		attributeList.NormalizeWhitespace();

		return attributeList;
	}

	/// <summary>
	/// Joins the identifier, the type parameters and the parameter list with its trailing trivia
	/// dropped; for int Add&lt;T&gt;(T a, T b) this gives Add&lt;T&gt;(T a, T b).
	/// </summary>
	public static string GetSignature(LocalFunctionStatementSyntax func)
	{
		var sb = new StringBuilder();
		sb.Append(func.Identifier.ToFullString());
		sb.Append(func.TypeParameterList?.ToFullString());
		sb.Append(func.ParameterList.WithoutTrailingTrivia().ToFullString());
		return sb.ToString();
	}

	/// <summary>
	/// The declaration, assignment and invocation visitors record variables only when a scope is
	/// open; with an empty stack they record nothing.
	/// </summary>
	bool TryPeekScope(out Scope scope)
	{
		if (_scopes.Count > 0)
		{
			scope = _scopes.Peek();
			return true;
		}
		scope = null!;
		return false;
	}

	Scope PushScope()
	{
		return PushScope(new Scope());
	}

	Scope PushScope(Scope scope)
	{
		_scopes.Push(scope);
		return scope;
	}

	Scope PopScope()
	{
		return _scopes.Pop();
	}

	public override SyntaxNode VisitCompilationUnit(CompilationUnitSyntax node)
	{
		// Top-level statements are gathered before and after the base visit: this first list holds
		// the original nodes the model knows, the second holds the rewritten ones that get
		// replaced.
		var globalNodes = node.ChildNodes()
			.OfType<GlobalStatementSyntax>().Where(IsGlobalLevel).ToArray();

		// The base visit runs first so nested functions, loops and blocks are already rewritten
		// before the global statements are expanded.
		node = (base.VisitCompilationUnit(node) as CompilationUnitSyntax)!;

		var allNodes = node.ChildNodes().ToArray();

		var connectedGlobalNodes = allNodes
			.OfType<GlobalStatementSyntax>().Where(IsGlobalLevel).ToArray();

		if (connectedGlobalNodes.Length > 0)
		{
			// Tracking lets each rewritten statement be found again after earlier replacements
			// have changed the tree.
			CompilationUnitSyntax units = node.TrackNodes(connectedGlobalNodes);
			// This scope gathers variables declared by earlier global statements so later traces
			// can list them, and it starts with the injected inputs and outputs.
			Scope scope = PushScope();
			AppendParams(scope);

			int i = 0;
			int last = connectedGlobalNodes.Length - 1;
			foreach (GlobalStatementSyntax globalNode in connectedGlobalNodes)
			{
				var replace = units.GetCurrentNode(globalNode);
				if (replace is not null)
				{
					// The first statement hands its leading trivia to the CallStart trace and the
					// last hands its trailing trivia to the CallEnd trace; a CallCheck trace in
					// between takes the statement's own leading trivia, so comments and blank
					// lines stay at the edges.
					bool noLeadingTrivia = true;
					bool noTrailingTrivia = last != i;
					List<GlobalStatementSyntax> changed = [];
					if (i == 0)
					{
						// global start trace carrying the leading trivia
						var firstTrace = SyntaxFactory
							.GlobalStatement(
								ComposeTrace(replace, ExecEvent.CallStart)!);
						changed.Add(firstTrace
							.WithLeadingTrivia(
								replace.GetLeadingTrivia()));
						noLeadingTrivia = false;
					}
					// When the base visit kept the number of top-level statements, the original
					// statement at the same index is used for data-flow analysis; otherwise the
					// rewritten one is passed, and if its analysis fails only unassigned variables
					// are dropped.
					SyntaxNode scopeNode = globalNodes.Length != connectedGlobalNodes.Length ? replace : globalNodes[i].Statement;
					bool traced = false;
					if (IsTracable(replace))
					{
						var trace = ComposeTrace(replace, ExecEvent.CallCheck, scopeNode);
						if (trace is not null)
						{
							changed.Add(noLeadingTrivia ?
								SyntaxFactory.GlobalStatement(trace)
									.WithLeadingTrivia(replace.GetLeadingTrivia())
								: SyntaxFactory.GlobalStatement(trace));
							changed.Add(noTrailingTrivia ?
								replace.WithoutLeadingTrivia()
								: replace.WithoutLeadingTrivia().WithoutTrailingTrivia());
							// Variables declared by this statement are added after its trace is
							// composed, so they first appear in the next trace: for int a = 1;
							// Print(a); the trace before the declaration lists no a and the one
							// before Print lists it.
							CollectVariables(replace, scope);
							traced = true;
						}
					}
					if (!traced)
					{
						var globalChanged = noLeadingTrivia ?
							replace : replace.WithoutLeadingTrivia();
						globalChanged = noTrailingTrivia ?
							globalChanged : globalChanged.WithoutTrailingTrivia();
						changed.Add(globalChanged);
					}
					// The CallEnd trace follows the last statement and takes over its trailing
					// trivia.
					if (last == i)
					{
						var lastStatement = SyntaxFactory
							.GlobalStatement(
								ComposeTrace(replace, ExecEvent.CallEnd)!)
							.WithTrailingTrivia(replace.GetTrailingTrivia());
						changed.Add(lastStatement);
					}
					units = units.ReplaceNode(replace, changed.ToArray());
				}
				i++;
			}
			return units;
		}
		else if (!allNodes.Any(c => c is NamespaceDeclarationSyntax))
		{
			CompilationUnitSyntax units = node;
			units = units.AddMembers(
				SyntaxFactory.GlobalStatement(ComposeTrace(1, ExecEvent.CallStart)!),
				SyntaxFactory.GlobalStatement(ComposeTrace(1, ExecEvent.CallEnd)!));
			return units;
		}
		return node;
	}

	public override SyntaxNode? VisitGlobalStatement(GlobalStatementSyntax node)
	{
		// Every global statement except a static local function sees the injected globals; a
		// static local function cannot capture enclosing locals, so listing them in its traces
		// would not compile.
		if (IsGlobalScope(node))
		{
			PushScope(_globals);
			SyntaxNode? visitedNode = base.VisitGlobalStatement(node);
			PopScope();
			return visitedNode;
		}
		return base.VisitGlobalStatement(node);
	}

	/// <summary>
	/// Adds the inputs and then the outputs that are marked AutoDeclare as InjectedCodeParam
	/// entries, which GetTraceVariables never drops on data-flow grounds.
	/// </summary>
	Scope AppendParams(Scope scope)
	{
		foreach (Param input in _code.Inputs.Concat(_code.Outputs))
		{
			if (input.AutoDeclare)
			{
				scope.Add(new(input.Name, VariableKind.InjectedCodeParam));
			}
		}
		return scope;
	}

	static bool IsGlobalScope(GlobalStatementSyntax statement)
	{
		return statement.Statement is not LocalFunctionStatementSyntax syntax
			|| !syntax.Modifiers.Any(SyntaxKind.StaticKeyword);
	}

	/// <summary>
	/// Local function declarations are not run in place, so they are left out of the start, check
	/// and end traces of the top-level code.
	/// </summary>
	static bool IsGlobalLevel(GlobalStatementSyntax statement)
		=> statement.Statement is not LocalFunctionStatementSyntax;

	/// <summary>
	/// Decides whether a global statement gets a CallCheck trace in front of it. Compound
	/// statements that hold their own traced statements are skipped, and while loops trace through
	/// their condition; the annotated block from ConvertCachedLoop is the one block that is traced.
	/// </summary>
	static bool IsTracable(GlobalStatementSyntax statement)
	{
		var sourceStatement = statement.Statement;
		return !(
			   (sourceStatement is BlockSyntax && !sourceStatement.HasAnnotation(s_loopBlock))
			|| sourceStatement is TryStatementSyntax
			|| sourceStatement is CheckedStatementSyntax
			|| sourceStatement is UnsafeStatementSyntax
			|| sourceStatement is LockStatementSyntax
			|| sourceStatement is LocalFunctionStatementSyntax
			|| sourceStatement is LabeledStatementSyntax
			|| IsTracedOnEntry(sourceStatement));
	}

	/// <summary>
	/// While loops put their trace into the condition, so it fires on every evaluation; another
	/// trace in front of the loop would repeat the first one.
	/// </summary>
	static bool IsTracedOnEntry(StatementSyntax statement)
	{
		return false
			|| statement is WhileStatementSyntax;
	}

	/// <summary>
	/// Parameters form the constructor's scope. An expression body becomes a block with isVoid
	/// true, since a constructor returns nothing, and its semicolon token is dropped because a
	/// block body has none.
	/// </summary>
	public override SyntaxNode VisitConstructorDeclaration(ConstructorDeclarationSyntax node)
	{
		Scope scope = PushScope();

		CollectVariables(node.ParameterList, scope);

		var originalBody = node.Body;
		if (originalBody is not null)
		{
			BlockSyntax body = ConvertFunctionStatementsToBlock(node, originalBody);
			node = node.WithBody(body);
		}
		else
		{
			var expressionBody = node.ExpressionBody;
			if (expressionBody is not null)
			{
				BlockSyntax body = ConvertFunctionExpressionToBlock(node, expressionBody, isVoid: true);
				node = node
					.WithExpressionBody(expressionBody: null)
					.WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.None))
					.WithBody(body);
			}
		}

		PopScope();
		return node;
	}

	/// <summary>
	/// After the body is rewritten, the function gets a SourceFrameAttribute naming its signature,
	/// which is read from the rewritten node; the attribute list takes over the function's leading
	/// trivia so comments stay above it.
	/// </summary>
	public override SyntaxNode VisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
	{
		Scope scope = PushScope();

		CollectVariables(node.ParameterList, scope);

		var originalBody = node.Body;
		if (originalBody is not null)
		{
			BlockSyntax body = ConvertFunctionStatementsToBlock(node, originalBody);
			node = node.WithBody(body);
		}
		else
		{
			var expressionBody = node.ExpressionBody;
			if (expressionBody is not null)
			{
				bool isVoid = !IsArrowReturning(expressionBody);
				BlockSyntax body = ConvertFunctionExpressionToBlock(node, expressionBody, isVoid);
				node = node
					.WithExpressionBody(expressionBody: null)
					.WithBody(body);
			}
		}

		PopScope();

		var attributeList = CreateFrameIdAttributeList(GetSignature(node))
			.WithLeadingTrivia(node.GetLeadingTrivia());
		node = node.WithoutLeadingTrivia().AddAttributeLists(attributeList);
		return node;
	}

	/// <summary>
	/// Instance methods add this to their scope so traces show the object's state; static methods
	/// cannot reference this.
	/// </summary>
	public override SyntaxNode VisitMethodDeclaration(MethodDeclarationSyntax node)
	{
		Scope scope = PushScope();
		if (!node.Modifiers.Any(SyntaxKind.StaticKeyword))
		{
			scope.Add(Variable.This);
		}

		CollectVariables(node.ParameterList, scope);

		var originalBody = node.Body;
		if (originalBody is not null)
		{
			BlockSyntax body = ConvertFunctionStatementsToBlock(node, originalBody);
			node = node.WithBody(body);
		}
		else
		{
			var expressionBody = node.ExpressionBody;
			if (expressionBody is not null)
			{
				bool isVoid = !IsArrowReturning(expressionBody);
				BlockSyntax body = ConvertFunctionExpressionToBlock(node, expressionBody, isVoid);
				node = node
					.WithExpressionBody(expressionBody: null)
					.WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.None))
					.WithBody(body);
			}
		}

		PopScope();
		return node;
	}

	public override SyntaxNode VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
	{
		// Lambdas whose body is a single call or assignment are left untouched and are not visited inside.
		if (node.ExpressionBody is not (InvocationExpressionSyntax or AssignmentExpressionSyntax))
		{
			// Parameters are the lambda's only starting variables; a block body gets start, check
			// and end traces, while an expression body becomes a check trace and a return.
			Scope scope = PushScope();
			CollectVariables(node.ParameterList, scope);
			var body = node.Body as BlockSyntax;
			if (body is not null)
			{
				var fullBody = ConvertFunctionStatementsToBlock(node, body);
				node = node.WithBody(fullBody);
			}
			else if (node.ExpressionBody is not null)
			{
				var fullBody = ConvertExpressionToBlock(node);
				node = node.WithExpressionBody(expressionBody: null).WithBody(fullBody);
			}
			PopScope();
		}
		return node;
	}

	public override SyntaxNode VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
	{
		if (node.ExpressionBody is not (InvocationExpressionSyntax or AssignmentExpressionSyntax))
		{
			// Works like the parenthesized form, with the single parameter as the scope.
			Scope scope = PushScope();
			CollectVariable(node.Parameter.Identifier, VariableKind.Default, scope);
			var body = node.Body as BlockSyntax;
			if (body is not null)
			{
				var fullBody = ConvertFunctionStatementsToBlock(node, body);
				node = node.WithBody(fullBody);
			}
			else if (node.ExpressionBody is not null)
			{
				var fullBody = ConvertExpressionToBlock(node);
				node = node.WithExpressionBody(expressionBody: null).WithBody(fullBody);
			}
			PopScope();
		}
		return node;
	}

	/// <summary>
	/// The condition's variables live in a scope of their own. Before the then-branch, data-flow
	/// analysis keeps only those definitely assigned there: for if (!(o is int n)) the designation
	/// n is removed, while for if (x &gt; 0 &amp;&amp; o is int n) it stays.
	/// </summary>
	public override SyntaxNode? VisitIfStatement(IfStatementSyntax node)
	{
		Scope scope = PushScope();

		CollectVariables(node.Condition, scope);
		var condition = (ExpressionSyntax)Visit(node.Condition)!;

		// node.Statement is still the original node at this point, which is what the semantic
		// model can analyse.
		scope.KeepAssignedOnly(_model, node.Statement);
		BlockSyntax statement;
		if (node.Statement is BlockSyntax block)
		{
			statement = (BlockSyntax)VisitBlock(block)!;
		}
		else
		{
			statement = ConvertStatementToBlock(node.Statement);
		}

		// Entries tagged IsPatternExpression come from conditions of the form name is pattern and
		// hold the tested name.
		foreach (var variable in scope
			.Where(lv => lv.Kind == VariableKind.IsPatternExpression)
			.ToArray())
		{
			// just reset IsPatternExpression vars from condition BEFORE ConvertElse()
			scope.Remove(variable);
		}

		var elseClause = node.Else;
		if (elseClause is not null)
		{
			// The else branch gets its own data-flow pass over the condition variables that
			// remain.
			scope.KeepAssignedOnly(_model, elseClause.Statement);
			elseClause = (ElseClauseSyntax)VisitElseClause(elseClause)!;
		}

		PopScope();

		return node
			.WithCondition(condition)
			.WithStatement(statement)
			.WithElse(elseClause);
	}

	/// <summary>
	/// A non-block else statement, an else-if included, is wrapped in a new block with a trace in
	/// front of it, so else if (...) becomes else { trace; if (...) ... }.
	/// </summary>
	public override SyntaxNode? VisitElseClause(ElseClauseSyntax node)
	{
		BlockSyntax statement;
		if (node.Statement is BlockSyntax block)
		{
			statement = (BlockSyntax)VisitBlock(block)!;
		}
		else
		{
			statement = ConvertStatementToBlock(node.Statement);
		}
		return node.WithStatement(statement);
	}

	public override SyntaxNode? VisitForStatement(ForStatementSyntax node)
	{
		Scope scope = PushScope();
		CollectVariables(node.Declaration, VariableKind.Default, scope);
		// Assignments in the initializer to names that no open scope records yet are added as new
		// variables, as with i in for (i = 0; ...).
		Scope outerScope = UnionAllScopes();

		foreach (ExpressionSyntax initializer in node.Initializers)
		{
			if (initializer is AssignmentExpressionSyntax expression
				&& expression.Left is IdentifierNameSyntax identifierName
				&& !outerScope.Any(v => v.Name == identifierName.Identifier.Text))
			{
				CollectVariable(identifierName.Identifier, VariableKind.Default, scope);
			}
		}

		// The trace is composed against the first incrementor, else the condition, else the body,
		// so data-flow analysis sees the loop variables as assigned there; body variables are not
		// in scope yet.
		SyntaxNode scopeNode = node.Incrementors.FirstOrDefault()
			?? (SyntaxNode?)node.Condition ?? node.Statement;
		StatementSyntax? trace = ComposeTrace(node, ExecEvent.CallCheck, scopeNode);

		// The body gets its own scope because ConvertStatementToBlock does not push one.
		PushScope();
		BlockSyntax statement = ConvertStatementToBlock(node.Statement);
		PopScope();

		PopScope();

		// The trace call becomes the first incrementor, so it runs after each completed iteration,
		// before the condition is checked again, and not before the first iteration.
		if (trace is ExpressionStatementSyntax varIncrem)
		{
			node = node.WithIncrementors(node.Incrementors.Insert(0, varIncrem.Expression));
		}

		return node.WithStatement(statement);
	}

	/// <summary>
	/// The loop variable is marked InjectedLoopCache so the header traces read its cache copy,
	/// which still exists after the loop ends.
	/// </summary>
	public override SyntaxNode? VisitForEachStatement(ForEachStatementSyntax node)
	{
		return ConvertCachedLoop(
			node,
			node.Statement,
			(scope) => [CollectVariable(node.Identifier, VariableKind.InjectedLoopCache, scope)],
			(block) => node.WithStatement(block));
	}

	/// <summary>
	/// For a deconstructing foreach, each single-variable designation, such as a and b in var (a,
	/// b), is cached the same way.
	/// </summary>
	public override SyntaxNode? VisitForEachVariableStatement(ForEachVariableStatementSyntax node)
	{
		return ConvertCachedLoop(
			node,
			node.Statement,
			(scope) => [.. node.Variable
				.DescendantNodesAndSelf()
				.OfType<SingleVariableDesignationSyntax>()
				.Select(d => CollectVariable(d.Identifier, VariableKind.InjectedLoopCache, scope))],
			(block) => node.WithStatement(block));
	}

	/// <summary>
	/// The condition becomes TraceCondition(...) &amp;&amp; (condition), so each evaluation is
	/// traced and the original condition runs only when the trace call yields true.
	/// </summary>
	public override SyntaxNode? VisitWhileStatement(WhileStatementSyntax node)
	{
		Scope scope = PushScope();

		CollectVariables(node.Condition, scope);
		var condition = ComposeTraceCondition(node, node.Condition);
		BlockSyntax statement = ConvertStatementToBlock(node.Statement);

		PopScope();

		return node
			.WithCondition(condition)
			.WithStatement(statement);
	}

	/// <summary>
	/// The do loop's condition is traced the same way using the condition's own line annotation, so
	/// the body runs once before the first trace.
	/// </summary>
	public override SyntaxNode? VisitDoStatement(DoStatementSyntax node)
	{
		Scope scope = PushScope();

		CollectVariables(node.Condition, scope);
		var condition = ComposeTraceCondition(node.Condition, node.Condition);
		BlockSyntax statement = ConvertStatementToBlock(node.Statement);

		PopScope();

		return node
			.WithStatement(statement)
			.WithCondition(condition);
	}

	/// <summary>
	/// Resources declared by the using statement are recorded before the declaration and expression
	/// are visited, so the body's traces can list them.
	/// </summary>
	public override SyntaxNode? VisitUsingStatement(UsingStatementSyntax node)
	{
		Scope scope = PushScope();

		CollectVariables(node.Declaration, VariableKind.Default, scope);
		var declaration = (VariableDeclarationSyntax?)Visit(node.Declaration);
		var expression = (ExpressionSyntax?)Visit(node.Expression);

		BlockSyntax statement;
		if (node.Statement is BlockSyntax block)
		{
			statement = (BlockSyntax)VisitBlock(block)!;
		}
		else
		{
			statement = ConvertStatementToBlock(node.Statement);
		}

		PopScope();

		return node
			.WithDeclaration(declaration)
			.WithExpression(expression)
			.WithStatement(statement);
	}

	/// <summary>
	/// A named catch variable is visible to the traces in the catch block; catch (Exception)
	/// without a name adds nothing.
	/// </summary>
	public override SyntaxNode? VisitCatchClause(CatchClauseSyntax node)
	{
		Scope scope = PushScope();

		var declaration = node.Declaration;
		if (declaration is not null)
		{
			var identifier = declaration.Identifier;
			if (!identifier.IsKind(SyntaxKind.None))
			{
				CollectVariable(identifier, VariableKind.Default, scope);
			}
		}
		node = (base.VisitCatchClause(node) as CatchClauseSyntax)!;

		PopScope();

		return node;
	}

	/// <summary>
	/// Each section's statements are traced one by one inside a scope of their own, with no end
	/// trace.
	/// </summary>
	public override SyntaxNode VisitSwitchSection(SwitchSectionSyntax node)
	{
		PushScope();
		node = node.WithStatements(ConvertStatements(node.Statements, withEndReturn: false));
		PopScope();
		return node;
	}

	/// <summary>
	/// Pointers declared in the fixed header are recorded for the body.
	/// </summary>
	public override SyntaxNode? VisitFixedStatement(FixedStatementSyntax node)
	{
		Scope scope = PushScope();
		CollectVariables(node.Declaration, VariableKind.Default, scope);
		var declaration = (VariableDeclarationSyntax)Visit(node.Declaration)!;
		BlockSyntax statement;
		if (node.Statement is BlockSyntax block)
		{
			statement = (BlockSyntax)VisitBlock(block)!;
		}
		else
		{
			statement = ConvertStatementToBlock(node.Statement);
		}
		PopScope();
		return node.WithDeclaration(declaration).WithStatement(statement);
	}

	/// <summary>
	/// A nested block opens a scope, so its declarations leave the traces after its closing brace.
	/// </summary>
	public override SyntaxNode? VisitBlock(BlockSyntax node)
	{
		PushScope();
		node = ConvertBlockToBlock(node);
		PopScope();
		return node;
	}

	/// <summary>
	/// Declarations are recorded after the base visit, and ConvertStatement composes a statement's
	/// trace before visiting it, so a declared name first shows in the next statement's trace.
	/// </summary>
	public override SyntaxNode? VisitLocalDeclarationStatement(LocalDeclarationStatementSyntax node)
	{
		node = (base.VisitLocalDeclarationStatement(node) as LocalDeclarationStatementSyntax)!;
		if (TryPeekScope(out Scope scope))
			CollectVariables(node.Declaration, VariableKind.Default, scope);
		return node;
	}

	/// <summary>
	/// For a plain identifier on the left, the entry with that name in the top scope is reset to
	/// Default unless it is Unassigned, so an assigned out parameter is read directly instead of
	/// being shown as default(Type).
	/// </summary>
	public override SyntaxNode? VisitAssignmentExpression(AssignmentExpressionSyntax node)
	{
		node = (base.VisitAssignmentExpression(node) as AssignmentExpressionSyntax)!;
		if (TryPeekScope(out Scope scope))
			CollectVariables(node.Left, scope);
		return node;
	}

	/// <summary>
	/// Out declarations such as int.TryParse(s, out var n) add n to the top scope.
	/// </summary>
	public override SyntaxNode? VisitInvocationExpression(InvocationExpressionSyntax node)
	{
		node = (base.VisitInvocationExpression(node) as InvocationExpressionSyntax)!;
		if (TryPeekScope(out Scope scope))
			CollectVariables(node.ArgumentList, scope);
		return node;
	}

	/// <summary>
	/// Decides whether an arrow body yields a value that must be returned once it becomes a block.
	/// Throw expressions are never returned; methods and local functions return unless declared
	/// with the void keyword; get accessors and property, indexer and operator bodies return;
	/// anything else, set accessors included, is treated as void.
	/// </summary>
	static bool IsArrowReturning(ArrowExpressionClauseSyntax node)
	{
		if (node.Expression is ThrowExpressionSyntax)
			return false;

		switch (node.Parent)
		{
			case MethodDeclarationSyntax method:
				return !IsVoidType(method.ReturnType);

			case LocalFunctionStatementSyntax local:
				return !IsVoidType(local.ReturnType);

			case AccessorDeclarationSyntax accessor:
				return accessor.Keyword.IsKind(SyntaxKind.GetKeyword);

			case PropertyDeclarationSyntax _:
			case IndexerDeclarationSyntax _:
			case OperatorDeclarationSyntax _:
			case ConversionOperatorDeclarationSyntax _:
				return true;

			default: return false;
		}
	}

	/// <summary>
	/// Only the predefined void keyword counts as void.
	/// </summary>
	static bool IsVoidType(TypeSyntax syntax)
	{
		return syntax is PredefinedTypeSyntax predefined && predefined.Keyword.IsKind(SyntaxKind.VoidKeyword);
	}

	/// <summary>
	/// Produces try { start trace; check trace; end trace; expression or return expression } with a
	/// catch that traces and rethrows. The end trace runs before the expression is evaluated, so
	/// for int F() =&gt; a + b; the block ends with the three traces followed by return a + b;.
	/// </summary>
	BlockSyntax ConvertFunctionExpressionToBlock(SyntaxNode funcNode, ArrowExpressionClauseSyntax node, bool isVoid)
	{
		List<StatementSyntax> statements = [];
		StatementSyntax? trace = ComposeTrace(funcNode, ExecEvent.CallStart, node.Expression);
		if (trace is not null)
		{
			statements.Add(trace);

			StatementSyntax? returnTrace = ComposeTrace(node, ExecEvent.CallCheck, node.Expression);
			if (returnTrace is not null)
			{
				StatementSyntax? stopTrace = ComposeTrace(node, ExecEvent.CallEnd);
				if (stopTrace is not null)
				{
					statements.Add(returnTrace.WithLeadingTrivia(node.GetLeadingTrivia()));
					statements.Add(stopTrace);
					if (isVoid)
					{
						statements.Add(
							SyntaxFactory
								.ExpressionStatement(node.Expression.WithoutLeadingTrivia()));
					}
					else
					{
						statements.Add(
							SyntaxFactory
								.ReturnStatement(node.Expression
								.WithLeadingTrivia(SyntaxFactory.Space)));
					}
				}
			}
		}
		return SyntaxFactory.Block(CaptureExceptions(
			statements,
			SyntaxFactory.Token(SyntaxKind.OpenBraceToken),
			SyntaxFactory.Token(SyntaxKind.CloseBraceToken)));
	}

	/// <summary>
	/// The body becomes a start trace followed by a try/catch around the converted statements; the
	/// last statement gets an end trace after it, and an empty body gets a single end trace for the
	/// function's line. The original braces enclose the try block and keep their trivia.
	/// </summary>
	BlockSyntax ConvertFunctionStatementsToBlock(SyntaxNode funcNode, BlockSyntax body)
	{
		List<StatementSyntax> statements = [];
		StatementSyntax? trace = ComposeTrace(funcNode, ExecEvent.CallStart, body);
		if (trace is not null)
		{
			statements.Add(trace);

			var endTrace = body.Statements.Any()
				? ConvertStatements(body.Statements, withEndReturn: true)
				: ComposeTraceReturn(funcNode);
			statements.AddRange(CaptureExceptions(
				endTrace,
				body.OpenBraceToken,
				body.CloseBraceToken));
		}

		return SyntaxFactory.Block(statements);
	}

	/// <summary>
	/// Expression lambdas get only a check trace before try { return expression; }, with no start
	/// or end trace.
	/// </summary>
	BlockSyntax ConvertExpressionToBlock(ParenthesizedLambdaExpressionSyntax node)
	{
		List<StatementSyntax> statements = [];
		StatementSyntax? newTrace = ComposeTrace(node, ExecEvent.CallCheck, node.ExpressionBody);
		if (newTrace is not null)
		{
			// add an intermediate return trace
			statements.Add(newTrace.WithLeadingTrivia(node.GetLeadingTrivia()));

			// rewrite the body
			var returnStatement = SyntaxFactory
				.ReturnStatement(
					node.ExpressionBody!.WithLeadingTrivia(
						SyntaxFactory.Space));
			statements.AddRange(CaptureExceptions(returnStatement));
		}

		return SyntaxFactory.Block(statements);
	}

	BlockSyntax ConvertExpressionToBlock(SimpleLambdaExpressionSyntax node)
	{
		List<StatementSyntax> statements = [];
		StatementSyntax? newTrace = ComposeTrace(node, ExecEvent.CallCheck, node.ExpressionBody);
		if (newTrace is not null)
		{
			// add an intermediate return trace
			statements.Add(newTrace.WithLeadingTrivia(node.GetLeadingTrivia()));

			// rewrite the body
			var returnStatement = SyntaxFactory
				.ReturnStatement(
					node.ExpressionBody!.WithLeadingTrivia(
						SyntaxFactory.Space));
			statements.AddRange(CaptureExceptions(returnStatement));
		}

		return SyntaxFactory.Block(statements);
	}

	/// <summary>
	/// A block body is converted in place without pushing a scope, so callers that need one push it
	/// themselves.
	/// </summary>
	BlockSyntax ConvertStatementToBlock(StatementSyntax statement)
	{
		if (statement is BlockSyntax block)
		{
			return ConvertBlockToBlock(block);
		}
		return SyntaxFactory.Block(ConvertStatement(statement, withReturnTrace: false));
	}

	BlockSyntax ConvertBlockToBlock(BlockSyntax block)
	{
		return SyntaxFactory.Block(ConvertStatements(block.Statements, withEndReturn: false))
			.WithOpenBraceToken(block.OpenBraceToken)
			.WithCloseBraceToken(block.CloseBraceToken);
	}

	/// <summary>
	/// Rewrites a foreach loop into a block that declares an object cache per loop variable and a
	/// stop flag, then the loop, then a final trace guarded by the flag. Each iteration first lets
	/// the cache keep its earlier value, traces the header only from the second iteration on, then
	/// sets the flag and stores the current value. For items 1 and 2, iteration two traces x = 1
	/// and the trace after the loop shows x = 2.
	/// </summary>
	BlockSyntax ConvertCachedLoop<T>(
		T node,
		StatementSyntax body,
		Func<Scope, Variable[]> collect,
		Func<BlockSyntax, T> withBody) where T : StatementSyntax
	{
		Scope scope = PushScope();

		// collect returns the entries stored in the scope, so switching their kind below changes
		// how every trace composed in between reads them.
		var collected = collect(scope);

		// Composed while the variables are in cache state, so this header trace reads the cache
		// variables.
		var nodeTrace = ComposeTrace(node, ExecEvent.CallCheck, scopeNode: null);

		string loopstop = string.Format(LOOP_STOP_VARNAME, _stopId++);

		List<StatementSyntax> whileBlockStatements = [];
		foreach (var injectedVar in collected)
		{
			string injectedName = injectedVar.GetLoopCacheName();
			whileBlockStatements.Add(
				SyntaxFactory
					.ParseStatement($"{injectedName} = {injectedName} ?? {injectedVar.Name};"));
		}
		whileBlockStatements.Add(SyntaxFactory.IfStatement(SyntaxFactory.ParseExpression(loopstop), nodeTrace!));
		whileBlockStatements.Add(SyntaxFactory.ParseStatement(loopstop + " = true;"));
		// After the copy-in, the variables go back to Default so traces inside the body read the
		// loop variables themselves.
		foreach (var injectedVar in collected)
		{
			// write to variable(s) outside loop
			whileBlockStatements.Add(
				SyntaxFactory.ParseStatement(
					injectedVar.GetLoopCacheName()
					+ " = "
					+ injectedVar.Name
					+ ";"));
			// just reset the variable assignment
			injectedVar.ToDefault();
		}

		// open new scope for body loop
		PushScope();

		// remaining loop body content as read between outer brackets
		BlockSyntax bodyBlock = ConvertStatementToBlock(body);

		PopScope();

		// reset the stop flag on each break in the loop body
		bodyBlock = (BlockSyntax)new LoopBreakMarker(loopstop).VisitBlock(bodyBlock)!;

		whileBlockStatements.AddRange(bodyBlock.Statements);

		// Back to cache state so the trace after the loop reads the caches, since the loop
		// variables are out of scope there.
		foreach (var injectedVar in collected)
		{
			injectedVar.ToInjectedLoopCache();
		}
		var endTrace = ComposeTrace(node, ExecEvent.CallCheck, scopeNode: null);
		PopScope();

		BlockSyntax innerBlock = SyntaxFactory.Block(whileBlockStatements);
		// Reusing the original open brace keeps its trivia at the start of the new body.
		if (body is BlockSyntax bb)
		{
			innerBlock = innerBlock.WithOpenBraceToken(bb.OpenBraceToken);
		}

		List<StatementSyntax> whileStatements = [];

		// Caches are typed object and start as default, so value types are boxed and the ??
		// copy-in compiles for any element type.
		foreach (var injectedVar in collected)
		{
			whileStatements.Add(
				SyntaxFactory
					.ParseStatement(
						"object " + injectedVar.GetLoopCacheName() + " = default;"));
		}

		whileStatements.Add(SyntaxFactory.ParseStatement("bool " + loopstop + " = false;"));
		whileStatements.Add(withBody(innerBlock).WithoutLeadingTrivia());
		// The final trace runs only when at least one iteration started and the loop did not end
		// through a break, which clears the flag.
		whileStatements.Add(SyntaxFactory.IfStatement(SyntaxFactory.ParseExpression(loopstop), endTrace!));

		// add a virtual nesting to hide the copy-in and copy-out of the injected variables
		return SyntaxFactory
			.Block(whileStatements)
			.WithAdditionalAnnotations(s_loopBlock);
	}

	/// <summary>
	/// Wraps the statements in try { ... } catch (System.Exception __roslynex__) { catch trace;
	/// throw; }; throw; rethrows the same exception, so callers still receive it after it is
	/// reported.
	/// </summary>
	SyntaxList<StatementSyntax> CaptureExceptions(
		IEnumerable<StatementSyntax> statements,
		SyntaxToken openBrace,
		SyntaxToken closeBrace)
	{
		var catchSyntax = ComposeTraceCatch(EXCEPTION_VARNAME);

		BlockSyntax tryBlock = SyntaxFactory
			.Block(new SyntaxList<StatementSyntax>(statements))
			.WithOpenBraceToken(openBrace)
			.WithCloseBraceToken(closeBrace);
		List<CatchClauseSyntax> catchClauses =
			[SyntaxFactory
			.CatchClause(
				SyntaxFactory.CatchDeclaration(
					SyntaxFactory
						.ParseTypeName(s_exception).WithTrailingTrivia(
						SyntaxFactory.Space),
					SyntaxFactory.Identifier(EXCEPTION_VARNAME)),
				filter: null,
				SyntaxFactory.Block(
					SyntaxFactory.ParseStatement(catchSyntax),
					SyntaxFactory.ParseStatement("throw;")))];

		var tryStatement = SyntaxFactory.TryStatement(
			tryBlock,
			new SyntaxList<CatchClauseSyntax>(catchClauses),
			@finally: null);

		return SyntaxFactory.List<StatementSyntax>([tryStatement]);
	}

	/// <summary>
	/// Same wrapper for one statement, with newly created braces.
	/// </summary>
	SyntaxList<StatementSyntax> CaptureExceptions(
		StatementSyntax statement)
	{
		var catchSyntax = ComposeTraceCatch(EXCEPTION_VARNAME);

		BlockSyntax tryBlock = SyntaxFactory
			.Block(new SyntaxList<StatementSyntax>(statement));
		List<CatchClauseSyntax> catchClauses =
			[SyntaxFactory
			.CatchClause(
				SyntaxFactory.CatchDeclaration(
					SyntaxFactory
						.ParseTypeName(s_exception).WithTrailingTrivia(
						SyntaxFactory.Space),
					SyntaxFactory.Identifier(EXCEPTION_VARNAME)),
				filter: null,
				SyntaxFactory.Block(
					SyntaxFactory.ParseStatement(catchSyntax),
					SyntaxFactory.ParseStatement("throw;")))];

		var tryStatement = SyntaxFactory.TryStatement(
			tryBlock,
			new SyntaxList<CatchClauseSyntax>(catchClauses),
			@finally: null);

		return SyntaxFactory.List<StatementSyntax>([tryStatement]);
	}

	/// <summary>
	/// Nested blocks are visited as blocks, and every other statement is traced; when withEndReturn
	/// is set, only the last statement also gets an end trace.
	/// </summary>
	SyntaxList<StatementSyntax> ConvertStatements(
		IEnumerable<StatementSyntax> statements,
		bool withEndReturn)
	{
		int i = 0;
		int last = statements.Count() - 1;
		List<StatementSyntax> results = [];
		foreach (StatementSyntax statement in statements)
		{
			if (statement is BlockSyntax block)
			{
				results.Add((Visit(block) as BlockSyntax)!);
			}
			else
			{
				results.AddRange(ConvertStatement(statement, withEndReturn && last == i));
			}
			i++;
		}
		return SyntaxFactory.List<StatementSyntax>(results);
	}

	SyntaxList<StatementSyntax> ConvertStatement(StatementSyntax statement, bool withReturnTrace)
	{
		List<StatementSyntax> results = [];
		// A while statement is only visited, since its trace sits in its condition, and it gets an
		// end trace after it when one is requested.
		if (IsTracedOnEntry(statement))
		{
			var result = Visit(statement) as StatementSyntax;
			results.Add(result!);
			if (withReturnTrace)
			{
				var stopTrace = ComposeTrace(statement, ExecEvent.CallEnd);
				if (stopTrace is not null)
				{
					results.Add(stopTrace);
				}
			}
		}
		else
		{
			var newTrace = ComposeTrace(statement, ExecEvent.CallCheck);
			if (newTrace is not null)
			{
				results.Add(newTrace.WithLeadingTrivia(statement.GetLeadingTrivia()));
				// A return with a value is split so the value is computed before the end trace:
				// with _returnId 0, return a * 2; becomes var __roslynreturn__0__ = a * 2; then
				// the end trace, then return __roslynreturn__0__;. Without a value, the end trace
				// comes just before the return.
				if (statement is ReturnStatementSyntax rs)
				{
					var stopTrace = ComposeTrace(rs, ExecEvent.CallEnd);
					if (stopTrace is not null)
					{
						if (rs.Expression is ExpressionSyntax expression)
						{
							string variableName = string.Format(SCOPE_RETURN_VARNAME, _returnId++);
							var variable = SyntaxFactory
								.VariableDeclaration(
									SyntaxFactory.IdentifierName("var"))
								.WithVariables(
									SyntaxFactory.SingletonSeparatedList(
										SyntaxFactory.VariableDeclarator(
											SyntaxFactory.Identifier(variableName))
											.WithInitializer(
												SyntaxFactory.EqualsValueClause(expression))))
								.NormalizeWhitespace();
							results.Add(SyntaxFactory.LocalDeclarationStatement(variable));
							results.Add(stopTrace);
							results.Add(
								SyntaxFactory.ParseStatement("return " + variableName + ";")
								.WithTrailingTrivia(rs.GetTrailingTrivia()));
						}
						else
						{
							results.Add(stopTrace);
							results.Add(rs);
						}
						// A return never gets a second end trace, even as the last statement.
						return SyntaxFactory.List<StatementSyntax>(results);
					}
				}
				// As the last statement of a function body, the statement runs before the end
				// trace.
				if (withReturnTrace)
				{
					var stopTrace = ComposeTrace(statement, ExecEvent.CallEnd);
					if (stopTrace is not null)
					{
						statement = (Visit(statement) as StatementSyntax)!;
						results.Add(statement.WithoutLeadingTrivia());
						results.Add(stopTrace);
						return SyntaxFactory.List<StatementSyntax>(results);
					}
				}
				statement = (Visit(statement) as StatementSyntax)!;
				results.Add(statement.WithoutLeadingTrivia());
			}
			else
			{
				// Without a line annotation, the statement is kept as written and is not visited.
				results.Add(statement);
			}
		}
		return SyntaxFactory.List<StatementSyntax>(results);
	}

	/// <summary>
	/// End trace for the function's own line, used for empty bodies; yields nothing when that node
	/// has no line annotation.
	/// </summary>
	SyntaxList<StatementSyntax> ComposeTraceReturn(SyntaxNode node)
	{
		List<StatementSyntax> results = [];
		var line = node.GetAnnotations("line").FirstOrDefault();
		if (line is not null)
		{
			int lineNumber = int.Parse(line.Data!);
			var newTrace = SyntaxFactory
				.ParseStatement(ComposeTrace(ExecEvent.CallEnd, lineNumber));
			results.Add(newTrace);
		}
		return SyntaxFactory.List<StatementSyntax>(results);
	}

	/// <summary>
	/// Equality is by type, name and kind, so a name recorded with different kinds appears once per
	/// kind in the union.
	/// </summary>
	Scope UnionAllScopes()
	{
		Scope all = new();
		foreach (Scope scope in _scopes)
		{
			all.UnionWith(scope);
		}
		return all;
	}

	/// <summary>
	/// Starts from every open scope. When data-flow analysis succeeds, Default and Unassigned
	/// entries other than this are dropped unless they are definitely assigned on entry to
	/// scopeNode, because reading an unassigned local in the snapshot would not compile; when it
	/// fails, only Unassigned entries go. Injected, out, loop-cache and pattern entries stay either
	/// way.
	/// </summary>
	Scope GetTraceVariables(SyntaxNode? scopeNode)
	{
		Scope visibleVariables = UnionAllScopes();
		if (TryGetAssignedLocals(scopeNode, out var assigned))
			visibleVariables.RemoveWhere(v => (VariableKind.Default == v.Kind || VariableKind.Unassigned == v.Kind)
				&& v.Name != Variable.This.Name && !assigned!.Contains(v.Name));
		else
			visibleVariables.RemoveWhere(v => VariableKind.Unassigned == v.Kind);
		if (scopeNode != null && scopeNode.Ancestors(ascendOutOfTrivia: true).OfType<LocalFunctionStatementSyntax>().Any())
			// Remove all unassigned local variables if we are currently in a local function.
			visibleVariables.RemoveWhere(v => VariableKind.Unassigned == v.Kind);
		return visibleVariables;
	}

	/// <summary>
	/// Collects the names of locals and parameters definitely assigned on entry to scopeNode;
	/// returns false for node kinds the analysis does not take, for an analysis that did not
	/// succeed, and when the model rejects the node with ArgumentException.
	/// </summary>
	bool TryGetAssignedLocals(SyntaxNode? scopeNode, [NotNullWhen(true)] out HashSet<string>? assigned)
	{
		assigned = null;
		if (scopeNode is StatementSyntax or ExpressionSyntax or ConstructorInitializerSyntax or PrimaryConstructorBaseTypeSyntax)
		{
			try
			{
				var flow = _model.AnalyzeDataFlow(scopeNode!);
				if (flow == null || !flow.Succeeded)
				{
					return false;
				}
				assigned = new(flow.DefinitelyAssignedOnEntry.Where(s => s.Kind is SymbolKind.Local or SymbolKind.Parameter).Select(s => s.Name));
				return true;
			}
			catch (ArgumentException)
			{
				// node is not within a method, so it's not easy possible to find flow analysis info
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads the line number from the node's "line" annotation and returns null when there is none;
	/// the node itself serves as the data-flow scope unless scopeNode is given.
	/// </summary>
	StatementSyntax? ComposeTrace(SyntaxNode node, ExecEvent kind = ExecEvent.CallCheck, SyntaxNode? scopeNode = null)
	{
		var line = node.GetAnnotations("line").FirstOrDefault();
		if (line is not null)
		{
			int lineNumber = int.Parse(line.Data!);
			return ComposeTrace(lineNumber, kind, scopeNode ?? node);
		}
		return null;
	}

	/// <summary>
	/// Parses the formatted text into a statement; a null scopeNode lists every open scope without
	/// data-flow filtering.
	/// </summary>
	StatementSyntax? ComposeTrace(int line, ExecEvent kind = ExecEvent.CallCheck, SyntaxNode? scopeNode = null)
	{
		return SyntaxFactory.ParseStatement(ComposeTrace(kind, line, scopeNode));
	}

	/// <summary>
	/// With a line annotation, returns TraceCondition(...) &amp;&amp; (condition); without one, the
	/// condition comes back unchanged.
	/// </summary>
	ExpressionSyntax ComposeTraceCondition(SyntaxNode lineNode, ExpressionSyntax condition)
	{
		var line = lineNode.GetAnnotations("line").FirstOrDefault();
		if (line is not null)
		{
			int lineNumber = int.Parse(line.Data!);
			string trace = ComposeTrace(_traceConditionFormat, ExecEvent.CallCheck, lineNumber, condition);
			return SyntaxFactory.BinaryExpression(
				SyntaxKind.LogicalAndExpression,
				SyntaxFactory.ParseExpression(trace),
				SyntaxFactory.ParenthesizedExpression(condition));
		}
		return condition;
	}

	string ComposeTrace(ExecEvent kind, int line, SyntaxNode? scopeNode = null)
		=> ComposeTrace(_traceCallFormat, kind, line, scopeNode);

	/// <summary>
	/// CallEnd events always carry the empty scope. Otherwise the snapshot is an array of (name,
	/// value) tuples: loop caches are read through their cache name, out parameters give
	/// default(Type) because they hold no value on entry, and the rest are read by name. For a and
	/// a cached x it can build new(string, object)[] {new ("a", a), new ("x",
	/// __roslynloopcache__x__)}.
	/// </summary>
	string ComposeTrace(string format, ExecEvent kind, int line, SyntaxNode? scopeNode)
	{
		if (ExecEvent.CallEnd == kind)
		{
			return string.Format(format, _id, _filePath, line, (int)kind, _traceScopeEmpty);
		}
		Scope visibleVariables = scopeNode is null ? UnionAllScopes() : GetTraceVariables(scopeNode);
		string variables;
		if (visibleVariables.Any())
		{
			StringBuilder sb = new();
			sb.Append("new(string, object)[] {");
			sb.Append(
				string.Join(", ",
					visibleVariables.Select(v =>
						VariableKind.InjectedLoopCache == v.Kind ? $"new (\"{v}\", {v.GetLoopCacheName()})"
						: VariableKind.OutVariable == v.Kind ? $"new (\"{v.Name}\", default({v.TypeName}))"
						: $"new (\"{v}\", {v})")));
			sb.Append('}');
			variables = sb.ToString();
		}
		else
		{
			variables = s_emptyArray + "<(string, object)>()";
		}
		return string.Format(format, _id, _filePath, line, (int)kind, $"new {_traceScopeNew}({variables})");
	}

	/// <summary>
	/// Fills the catch template with the code id, the URI and the name of the caught exception
	/// variable.
	/// </summary>
	string ComposeTraceCatch(string exceptionValue)
	{
		return string.Format(_traceCatchFormat, _id, _filePath, exceptionValue);
	}

	/// <summary>
	/// A global local declaration records its declarators; any other global statement records only
	/// the out declarations of the first invocation found beneath it.
	/// </summary>
	static IEnumerable<Variable> CollectVariables(GlobalStatementSyntax node, Scope scope)
	{
		var declaration = node.Statement as LocalDeclarationStatementSyntax;
		if (declaration is not null)
		{
			return CollectVariables(declaration.Declaration.Variables, VariableKind.Default, scope);
		}

		var arguments = node.DescendantNodes().OfType<InvocationExpressionSyntax>().FirstOrDefault();
		if (arguments is not null)
		{
			return CollectVariables(arguments.ArgumentList, scope);
		}

		return Enumerable.Empty<Variable>();
	}

	/// <summary>
	/// Sample:
	/// <code>MethodMeth(int a, int b, int c) { }</code>
	/// </summary>
	static IEnumerable<Variable> CollectVariables(ParameterListSyntax? node, Scope scope)
	{
		List<Variable> collected = [];

		if (node is null)
		{
			return collected;
		}

		foreach (var parameter in node.Parameters)
		{
			// Out parameters keep their declared type so snapshots can show default(Type) until
			// they are assigned.
			if (parameter.Modifiers.Any(m => m.IsKind(SyntaxKind.OutKeyword)))
			{
				collected.Add(CollectOutVariable(parameter.Identifier, parameter.Type, scope));
			}
			else
			{
				collected.Add(CollectVariable(parameter.Identifier, VariableKind.Default, scope));
			}
		}
		collected.TrimExcess();
		return collected.AsEnumerable();
	}

	/// <summary>
	/// Sample:
	/// <code>MethodMeth(a, b, c, out bool test)</code>
	/// </summary>
	static IEnumerable<Variable> CollectVariables(ArgumentListSyntax? node, Scope scope)
	{
		List<Variable> collected = [];

		if (node is null)
		{
			return collected;
		}

		foreach (var argument in node.Arguments)
		{
			// Only out arguments that declare one new name count, so out existing and out var _
			// add nothing.
			if (argument.RefKindKeyword.IsKind(SyntaxKind.OutKeyword)
				&& argument.Expression is DeclarationExpressionSyntax { Designation: SingleVariableDesignationSyntax declaration })
			{
				collected.Add(CollectVariable(declaration.Identifier, VariableKind.Default, scope));
			}
		}
		collected.TrimExcess();
		return collected.AsEnumerable();
	}

	/// <summary>
	/// Sample:
	/// <code>test is int, int</code>
	/// </summary>
	static IEnumerable<Variable> CollectVariables(ExpressionSyntax? node, Scope scope)
	{
		List<Variable> collected = [];

		if (node is null)
		{
			return collected;
		}

		switch (node)
		{
			case IdentifierNameSyntax identifier:
				collected.AddRange(CollectVariables(identifier, VariableKind.Default, scope));
				break;
			// For x is pattern, the tested identifier x is recorded with kind IsPatternExpression.
			case IsPatternExpressionSyntax identifier:
				{
					if (TryCollectVariable(identifier, scope, out var variable))
						collected.Add(variable);
					break;
				}
			case InvocationExpressionSyntax identifier:
				collected.AddRange(CollectVariables(identifier.ArgumentList, scope));
				break;
			default:
				{
					// Sample:
					// <code>(isValid = divider != 0) ? DivError(dividend, divider) : dividend / divider;</code>
					var declaration = node
					.DescendantNodes().OfType<DeclarationPatternSyntax>().FirstOrDefault();
					// Only the first declaration pattern anywhere in the expression is recorded,
					// as Default, and it goes into the scope but not into the returned list; for
					// !(o is int n) that is n.
					if (declaration is not null)
					{
						if (declaration.Designation is SingleVariableDesignationSyntax single)
						{
							CollectVariable(single.Identifier, VariableKind.Default, scope);
						}
					}
				}
				break;
		}

		collected.TrimExcess();
		return collected.AsEnumerable();
	}

	/// <summary>
	/// Sample:
	/// <code>o is { Id: 1 } k</code>
	/// </summary>
	static bool TryCollectVariable(
		IsPatternExpressionSyntax? node,
		Scope scope,
		out Variable variable)
	{
		variable = null!;
		if (node is null)
		{
			return false;
		}
		// Only an identifier on the left of is gets recorded; with any other expression there,
		// nothing is recorded and false is returned.
		return node.Expression is IdentifierNameSyntax identifierName
			&& TryCollectVariable(
				identifierName,
				VariableKind.IsPatternExpression | VariableKind.Default,
				scope,
				out variable);
	}

	/// <summary>
	/// Sample:
	/// <code>MethodMeth(out a, out b, out var c);</code>
	/// <code>out var a, out int b, out int c));</code> // in another call tro method level, but basically the same as above
	/// </summary>
	static bool TryClearOutVariable(
		IdentifierNameSyntax? node,
		Scope scope,
		out Variable variable)
	{
		// Searches only the given scope, not the whole stack; a found entry becomes Default unless
		// it is Unassigned and is returned either way, and node must not be null.
		variable = null!;
		string name = node!.Identifier.Text;
		Variable? scopedVariable = scope.FirstOrDefault(v => v.Name == name);
		if (scopedVariable is not null)
		{
			if (VariableKind.Unassigned != scopedVariable.Kind)
			{
				// just reset the variable assignment
				scopedVariable.ToDefault();
			}
			variable = scopedVariable;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sample:
	/// <code>var ( a, b, c ) = methCall();</code>
	/// </summary>
	static IEnumerable<Variable> CollectVariables(
		VariableDeclarationSyntax? node,
		VariableKind kind,
		Scope scope)
	{
		if (node is null)
		{
			return Enumerable.Empty<Variable>();
		}
		return CollectVariables(node.Variables, kind, scope);
	}

	/// <summary>
	/// Sample:
	/// <code>x = 10;</code>
	/// </summary>
	static IEnumerable<Variable> CollectVariables(
		IdentifierNameSyntax? node,
		VariableKind kind,
		Scope scope)
	{
		List<Variable> collected = [];

		if (node is null)
		{
			return collected;
		}

		// An identifier spelled var is recorded as a new entry; any other identifier can only
		// update an existing entry.
		if (node.IsVar)
		{
			if (TryCollectVariable(node, kind, scope, out var variable))
			{
				collected.Add(variable);
			}
		}
		else if (TryClearOutVariable(node, scope, out var clearedVariable))
		{
			collected.Add(clearedVariable);
		}

		collected.TrimExcess();
		return collected.AsEnumerable();
	}

	/// <summary>
	/// Sample:
	/// <code>a = 100, b = 200, c = 300...</code>
	/// </summary>
	static IEnumerable<Variable> CollectVariables(
		SeparatedSyntaxList<VariableDeclaratorSyntax> variableDeclarations,
		VariableKind kind,
		Scope scope)
	{
		List<Variable> collected = [];
		foreach (var variabledeclaration in variableDeclarations)
		{
			// A declarator without an initializer is Unassigned whatever kind was asked for: int
			// a, b = 2; records a as Unassigned and b with the given kind.
			VariableKind currentKind = variabledeclaration.Initializer is null ? VariableKind.Unassigned : kind;
			collected.Add(
				CollectVariable(variabledeclaration.Identifier, currentKind, scope));
		}
		collected.TrimExcess();
		return collected.AsEnumerable();
	}

	/// <summary>
	/// Succeeds for any non-null identifier.
	/// </summary>
	static bool TryCollectVariable(
		IdentifierNameSyntax node,
		VariableKind kind,
		Scope scope,
		out Variable variable)
	{
		variable = null!;
		if (node is null)
		{
			return false;
		}
		variable = CollectVariable(node.Identifier, kind, scope);
		return true;
	}

	static Variable CollectOutVariable(
		SyntaxToken token,
		TypeSyntax? type,
		Scope scope)
	{
		// Remove then Add makes the new instance the stored one, since HashSet.Add keeps an
		// existing equal element.
		Variable variable = new(token.Text, type);
		scope.Remove(variable);
		scope.Add(variable);
		return variable;
	}

	static Variable CollectVariable(
		SyntaxToken token,
		VariableKind kind,
		Scope scope)
	{
		// Remove then Add makes the returned object the one held in the set, which
		// ConvertCachedLoop relies on when it switches the kind of the returned entries.
		Variable variable = new(token.Text, kind);
		scope.Remove(variable);
		scope.Add(variable);
		return variable;
	}

	/// <summary>
	/// Inner rewriter that turns each break belonging to the rewritten foreach into { stop = false;
	/// break; }, so the trace after the loop is skipped. It stops at nested loops, switch
	/// statements, local functions, lambdas and anonymous methods, where a break belongs to another
	/// construct or cannot leave this loop.
	/// </summary>
	class LoopBreakMarker : CSharpSyntaxRewriter
	{
		readonly string _stopName;

		public LoopBreakMarker(string stopName)
			: base(false)
		{
			_stopName = stopName;
		}

		public override SyntaxNode? VisitBreakStatement(BreakStatementSyntax node)
		{
			return SyntaxFactory.Block(
				SyntaxFactory.ParseStatement(_stopName + " = false;"),
				node);
		}

		public override SyntaxNode? VisitForStatement(ForStatementSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode? VisitForEachStatement(ForEachStatementSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode? VisitForEachVariableStatement(ForEachVariableStatementSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode? VisitWhileStatement(WhileStatementSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode? VisitDoStatement(DoStatementSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode? VisitSwitchStatement(SwitchStatementSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode VisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode? VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode? VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}

		public override SyntaxNode? VisitAnonymousMethodExpression(AnonymousMethodExpressionSyntax node)
		{
			return node; // do not drill until another loop definition is found
		}
	}
}
