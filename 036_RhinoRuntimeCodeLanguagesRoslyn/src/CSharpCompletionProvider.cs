/*
 * Drives C# editor assistance on top of Roslyn documents, semantic models and services: completion
 * lists, signature help, hover text and the detail shown for a chosen completion. Completion,
 * hover and resolve requests push the editor text into the shared m_code workspace before querying
 * Roslyn. Signature help instead parses its own tree into a fresh compilation. For completion,
 * GetCompletionsProviderAsync reads the character before the caret and the syntax node under it,
 * then picks one of the nested Provider subclasses, which share a CompletionContext snapshot and
 * the symbol helpers in Provider. Signature help walks up from the caret to the enclosing call,
 * ranks overloads with FitArguments, and reads parameter text through DocumentationComment; the
 * keyword entries are built once in the constructor and reused by the Any provider.
 */
using System.Collections.Immutable;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Editing;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Recommendations;
using Microsoft.CodeAnalysis.Text;

using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.Roslyn;

public class CSharpCompletionProvider : ICSharpCompletionProvider, ICSharpCompletionResolver, ICSharpExplicitCompletion
{
  #region Constants
  /// <summary>
  /// Trigger characters compared with CompletionContext.Character, the character just before the
  /// caret, to choose or suppress a provider.
  /// </summary>
  protected const char DOT = '.';
  protected const char HASH = '#';
  protected const char COMMA = ',';
  protected const char SPACE = ' ';
  protected const char GREATERTHAN = '>';
  protected const char PARENTHESIS_OPEN = '(';

  /// <summary>
  /// Sort-text prefix for keyword and snippet entries. It keeps them in one block, and because it
  /// starts with "zz" that block falls after entries whose sort text starts with a digit or an
  /// earlier letter.
  /// </summary>
  protected const string KEYWORD_SORT_PREFIX = "zzkw_";

  /// <summary>
  /// Supplies both the language keyword list and the workspace; completion, hover and resolve
  /// requests overwrite the workspace text before asking Roslyn anything.
  /// </summary>
  protected readonly CSharpCode m_code;
  /// <summary>
  /// Built once per provider instance and read by the Any provider on each request through its
  /// context's Provider reference.
  /// </summary>
  protected readonly CompletionInfo[] m_keywords;
  #endregion

  public CSharpCompletionProvider (CSharpCode code)
  {
    m_code = code;

    #region Setup keywords
    // Sort text embeds the keyword's index, zero-padded to four digits, so the language's own
    // keyword order survives a string sort: a keyword "for" at index 2 gets "zzkw_0002_for". Text
    // and commit text are the keyword itself.
    m_keywords = m_code.Language.Support.Syntax.Keywords.Select((k, i) =>
      new CompletionInfo(k, string.Empty, string.Empty, KEYWORD_SORT_PREFIX + $"{i:D4}_" + k, k, CompletionKind.Keyword)
    ).ToArray();
    #endregion
  }

  /// <summary>
  /// Entry point for a typed character: it forwards with isExplicit and beforeTyping both false, so
  /// the suppression rules for spaces, commas and open parentheses apply.
  /// </summary>
  public virtual Task<IEnumerable<CompletionInfo>> GetCompletionItemsAsync (string code, int position, bool includeSnippets, Func<TextPosition> posGetter)
  { return GetCompletionItemsAsync(code, position, includeSnippets, posGetter, false, false); }

  /// <summary>
  /// Returns an empty list when the caret is past the text or no character can be read before it;
  /// otherwise it returns the chosen provider's items, each passed through PassesCompletion.
  /// </summary>
  public virtual async Task<IEnumerable<CompletionInfo>> GetCompletionItemsAsync(string code, int position, bool includeSnippets, Func<TextPosition> posGetter, bool isExplicit, bool beforeTyping = false)
  {
    if (position > code.Length)
      return Enumerable.Empty<CompletionInfo>();

    // The character at position - 1 is the one just typed, or the one left of the caret on an
    // explicit request, and it drives most of the provider choice.
    if (code.TryGetCharacter(position - 1, out var character))
    {
      // The returned document carries the updated text, so its semantic model binds the half-typed
      // code the user sees.
      m_code.Workspace.UpdateText(code, out var document);
      var context = new CompletionContext(this, document, await document.GetSemanticModelAsync(), position, character, includeSnippets, posGetter, isExplicit, beforeTyping);
      // The first await picks a provider and the second runs it; the PassesCompletion filter runs
      // lazily when the caller enumerates the result.
      return (await (await GetCompletionsProviderAsync(context)).GetCompletionsAsync()).Where(i => PassesCompletion(i));
    }

    return Enumerable.Empty<CompletionInfo>();
  }

  #region Signature Help

  /// <summary>
  /// Shows parameters with their ref kinds and types and writes special types as keywords, so a
  /// method reads like "void Add(int value)". The Invoke provider reuses it for its "out T "
  /// entries.
  /// </summary>
  protected static readonly SymbolDisplayFormat s_signatureFormat = SymbolDisplayFormat.MinimallyQualifiedFormat.WithMemberOptions(SymbolDisplayMemberOptions.IncludeParameters | SymbolDisplayMemberOptions.IncludeRef | SymbolDisplayMemberOptions.IncludeType).WithMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.UseSpecialTypes);

  /// <summary>
  /// Parses the text into its own tree instead of the workspace document, so no shared state
  /// changes. A caret inside a string literal or past the end gives no signatures.
  /// </summary>
  public virtual Task<IEnumerable<SignatureInfo>> GetSignatureItems (string code, int position)
  {
    if (position > code.Length || PositionIsInsideStringLiteral(code, position))
      return Task.FromResult(Enumerable.Empty<SignatureInfo>());

    var tree = CSharpSyntaxTree.ParseText(code);
    var node = tree.GetCompilationUnitRoot().FindToken(position).Parent;

    // Yields the zero-based argument index being typed, the node whose member group names the
    // overloads, and the argument list. With no enclosing call, the node stays the token's parent
    // and the index stays 0.
    FindActiveParameter(node, position, out var activeparam, out var activenode, out var args);

    // A new compilation with this tree added lets the semantic model bind the freshly parsed text
    // against the workspace's references.
    var workspace = m_code.Workspace.NewCompilation().AddSyntaxTrees(tree);
    var model = workspace.GetSemanticModel(tree);
    // GetMemberGroup lists every overload the callee name could mean, whether or not the call
    // binds yet; members that are not methods are dropped.
    var methods = model.GetMemberGroup(activenode).OfType<IMethodSymbol>();

    if (methods is not null)
    {
      // Overloads that fit the typed arguments move ahead, so the editor's first signature is the
      // likeliest one.
      methods = OrderByArguments(methods.ToArray(), args, activeparam, model);
      return Task.FromResult(methods.Select(mst =>
      {
        string text = mst.ToMinimalDisplayString(model, position, s_signatureFormat);

        var xml = mst.GetDocumentationCommentXml();
        // Missing or malformed documentation yields DocumentationComment.Empty, whose texts are
        // all empty, and each parameter description then comes out empty.
        var doc = DocumentationComment.From(xml, "\n");
        var parameters = mst.Parameters.Select(psymb =>
        {
          string label = psymb.ToMinimalDisplayString(model, position, s_signatureFormat);
          string desc = doc.GetParameterText(psymb.Name).Trim();
          return new SignatureParamInfo(label, desc);
        }).ToArray();

        // With detailed docs, the summary stays separate and each parameter carries its own
        // description. Otherwise the active parameter's description is put above the summary in
        // one block.
        if (RhinoCode.DetailedEditorDocsCSharp)
        {
          return new SignatureInfo(text, doc.SummaryText.Trim(), parameters, activeparam);
        }
        else
        {
          string docText;
          // The active index can exceed this overload's parameter count; for example, a third
          // argument typed against a two-parameter overload gives index 2, and then only the
          // summary is shown.
          if (activeparam >= 0 && activeparam < parameters.Length)
          {
            var param = parameters[activeparam];
            docText = param.Description + Environment.NewLine + doc.SummaryText;
          }
          else
          {
            docText = doc.SummaryText;
          }
          return new SignatureInfo(text, docText.Trim(), parameters, activeparam);
        }
      }).ToArray().AsEnumerable());
    }

    return Task.FromResult(Enumerable.Empty<SignatureInfo>());
  }
  #endregion

  #region Hover
  /// <summary>
  /// Fully qualified without "global::". The second WithMiscellaneousOptions call replaces the
  /// first, so the only extra option left is escaping keyword-named identifiers with "@".
  /// </summary>
  protected static readonly SymbolDisplayFormat s_hoverFormat = SymbolDisplayFormat.FullyQualifiedFormat.WithGlobalNamespaceStyle(SymbolDisplayGlobalNamespaceStyle.Omitted).WithMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.None).WithMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.EscapeKeywordIdentifiers);
  /// <summary>
  /// Used for everything except named types: it adds the containing type, constant values,
  /// parameters and ref kinds to the minimal name.
  /// </summary>
  protected static readonly SymbolDisplayFormat s_hoverMinFormat = SymbolDisplayFormat.MinimallyQualifiedFormat.WithMemberOptions(SymbolDisplayMemberOptions.IncludeParameters | SymbolDisplayMemberOptions.IncludeRef | SymbolDisplayMemberOptions.IncludeContainingType | SymbolDisplayMemberOptions.IncludeConstantValue | SymbolDisplayMemberOptions.IncludeType);

  /// <summary>
  /// Returns one entry with the symbol text, plus a second entry with its summary when detailed
  /// docs are on and a summary exists. A caret inside a string or past the end gives none.
  /// </summary>
  public virtual async Task<IEnumerable<HoverInfo>> GetHoverInfosAsync (string code, int position)
  {
    if (position > code.Length || PositionIsInsideStringLiteral(code, position))
      return Enumerable.Empty<HoverInfo>();

    m_code.Workspace.UpdateText(code, out var document);
    if (await SymbolFinder.FindSymbolAtPositionAsync(document, position) is { } symbol)
    {
      var model = await document.GetSemanticModelAsync();
      // Named types show their full namespace path, while members, locals and parameters are shown
      // minimally relative to the caret, so names already imported appear unqualified.
      string symbolInfo = symbol.Kind is SymbolKind.NamedType ? symbol.ToDisplayString(s_hoverFormat) : symbol.ToMinimalDisplayString(model, position, s_hoverMinFormat);
      string docInfo = RhinoCode.DetailedEditorDocsCSharp ? GetSummary(symbol) : string.Empty;

      var infos = string.IsNullOrEmpty(docInfo) ? new[] { new HoverInfo(symbolInfo) } : [new HoverInfo(symbolInfo), new HoverInfo(docInfo)];
      return infos;
    }

    return Enumerable.Empty<HoverInfo>();
  }
  #endregion

  #region Resolve Completion
  protected static readonly SymbolDisplayFormat s_resolveMemberFormat = SymbolDisplayFormat.MinimallyQualifiedFormat.WithMemberOptions(SymbolDisplayMemberOptions.IncludeParameters | SymbolDisplayMemberOptions.IncludeRef | SymbolDisplayMemberOptions.IncludeType | SymbolDisplayMemberOptions.IncludeConstantValue).WithMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.UseSpecialTypes);
  /// <summary>
  /// Type and namespace detail text: the full path without "global::", prefixed by its kind
  /// keyword, as in "class System.Text.StringBuilder".
  /// </summary>
  protected static readonly SymbolDisplayFormat s_resolveTypeFormat = SymbolDisplayFormat.FullyQualifiedFormat.WithGlobalNamespaceStyle(SymbolDisplayGlobalNamespaceStyle.Omitted).WithKindOptions(SymbolDisplayKindOptions.IncludeNamespaceKeyword | SymbolDisplayKindOptions.IncludeTypeKeyword).WithMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.UseSpecialTypes);

  /// <summary>
  /// Fills in detail text and summary for one chosen item on demand, so the list itself can be
  /// built without them. Keywords, snippets and carets past the end come back unchanged.
  /// </summary>
  public virtual async Task<CompletionInfo> ResolveCompletionAsync (string code, int position, CompletionInfo completion)
  {
    if (position > code.Length || CompletionKind.Keyword == completion.Kind || CompletionKind.Snippet == completion.Kind)
      return completion;

    m_code.Workspace.UpdateText(code, out var document);
    var model = await document.GetSemanticModelAsync();
    // Recommendations at the caret are matched on the item's Text through GetCompletionName, so
    // every overload of a method name matches the same item.
    var recs = (await Recommender.GetRecommendedSymbolsAtPositionAsync(document, position)).Where(s => GetCompletionName(s) == completion.Text).ToArray();
    if (recs.Length > 0)
    {
      var symbol = recs[0];

      // The first match decides the text. For methods, the other matched overloads are counted:
      // three matching methods give count 2 and " (+2 overloads)", and two give " (+1 overload)".
      // One method gives count 0, which fails the "> 0" pattern and adds nothing.
      string text = symbol switch
      {
        INamespaceOrTypeSymbol type => type.ToDisplayString(s_resolveTypeFormat),
        IMethodSymbol => symbol.ToMinimalDisplayString(model, position, s_resolveMemberFormat) + ((recs.OfType<IMethodSymbol>().Count() - 1) is > 0 and var count ? count == 1 ? " (+1 overload)" : $" (+{count} overloads)" : ""),
        _ => symbol.ToMinimalDisplayString(model, position, s_resolveMemberFormat),
      };

      // Only detail and documentation change; text, sort, filter and commit text, kind and range
      // are carried over, so the editor's entry keeps its place.
      return new CompletionInfo(completion.Text, text, GetSummary(symbol), completion.SortText, completion.FilterText, completion.CommitText, completion.Kind, completion.Range);
    }

    return completion;
  }

  /// <summary>
  /// Produces the same text that GetName gives named types, such as "List&lt;T&gt;" for a generic,
  /// so a resolve request can find the symbol behind a listed item.
  /// </summary>
  private static string GetCompletionName (ISymbol symbol)
  {
    if (symbol is INamedTypeSymbol namedType)
      return namedType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
    return symbol.Name;
  }

  /// <summary>
  /// Empty when the symbol has no documentation XML; otherwise only the trimmed summary.
  /// </summary>
  private static string GetSummary (ISymbol symbol)
  {
    var xml = symbol.GetDocumentationCommentXml();
    return string.IsNullOrWhiteSpace(xml) ? string.Empty : DocumentationComment.From(xml, "\n").SummaryText.Trim();
  }
  #endregion

  #region Completions Providers

  /// <summary>
  /// Checks run in order and the first match wins: character rules first, then dot handling, then
  /// comment detection when the caret is on a new line, then the node-specific cases.
  /// </summary>
  protected virtual async Task<IProvider> GetCompletionsProviderAsync (CompletionContext context)
  {
    // A comma only opens a list on an explicit request, and a '>' never does, for example after
    // closing "List<int>".
    if (context.Character == COMMA && !context.IsExplicit)
      return Empty.Provider;

    if (context.Character == GREATERTHAN)
      return Empty.Provider;

    // After '#', only preprocessor directive names are offered, whatever the node.
    if (context.Character == HASH)
      return GetDirectiveProvider(context);

    var tree = await context.Document.GetSyntaxTreeAsync();
    var root = tree.GetRoot();
    // A space typed right after a complete expression or type, such as "count " or "Action<int> ",
    // is followed by an operator or a new name, so nothing is offered. Explicit requests and
    // typing ahead skip this rule through NothingTyped.
    if (context.NothingTyped && context.Character == SPACE && IsAfterExpressionOrType(root, context.PositionBefore))
      return Empty.Provider;

    // Get the document root so we can retrieve the current node and its ancestors
    var node = root.FindNode(TextSpan.FromBounds(context.PositionBefore, context.Position), false, false);
    // Top-level statements wrap each statement in GlobalStatementSyntax; unwrapping lets the cases
    // below match the inner statement, such as a LocalDeclarationStatementSyntax.
    if (node is GlobalStatementSyntax gss)
      node = gss.Statement;

    // Look through various completion contexts to check for things we don't want to display.
    // For example: `.` is after object, string, etc. info completions, or `using Namesp.` can only show namespaces.
    if (context.Character == DOT)
      return GetMembersProvider(context, node);

    var posSpan = new TextSpan(context.Position, 0);
    var startLine = tree.GetLineSpan(node.Span, default).StartLinePosition.Line;
    var posLine = tree.GetLineSpan(posSpan, default).StartLinePosition.Line;

    // If we aren't on the same line, check to see if we are inside comment trivia
    // This is important because the root.FindNode(...) on the next line will return any text as whatever node we were on the previous line.
    // E.g `#region stuff` will return the node for the previous line, such as an int literal.
    // We need to check this, or such cases will be subject to things like declare here or member access only on dot lists.
    if (startLine != posLine)
    {
      // Scans the trivia of every token in the tree until one contains the caret, so its cost
      // grows with the document. It runs only when the caret line differs from the node's start
      // line.
      if (TryFindTriviaContainingSpan(root, posSpan, out var trivia))
      {
        if (trivia.IsKind(SyntaxKind.SingleLineCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineCommentTrivia) || trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia) || trivia.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia))
          return Empty.Provider;
      }

      // We aren't inside of comment trivia, so check previous line
      return GetNextLineProviderByNode(context, tree, node);
    }

    // Check any specific syntax node cases first since they reveal overall the best modes of completion by location.
    return GetProviderByNode(context, tree, node);
  }

  /// <summary>
  /// Decides what follows a '.', based on the node found around the dot.
  /// </summary>
  protected virtual IProvider GetMembersProvider (CompletionContext context, SyntaxNode node)
  {
    //
    // Names and Namespaces
    //

    // `using System.Name` is found to be a QualifiedNameSyntax, but we want only namespaces.
    // Also check FirstAncestorOrSelf for LocalDeclarationStatement and UsingDirective ancestors
    // for lists like `using ABC.` to find the next dot or variable names using `Using` list.
    if (node is UsingDirectiveSyntax ||
      (node is QualifiedNameSyntax qns &&
      (qns.FirstAncestorOrSelf<UsingDirectiveSyntax>() is not null ||
      (qns.FirstAncestorOrSelf<LocalDeclarationStatementSyntax>() is LocalDeclarationStatementSyntax lds && IsUsingDirectiveSyntax(lds)))))
    {
      return GetNamespaceProvider(context);
    }

    // Inside a base list such as "class A : Foo.", only namespaces and unsealed classes or
    // interfaces pass Bases.Filter.
    if (node.FirstAncestorOrSelf<BaseListSyntax>() is not null)
    {
      return GetMembersProvider(context, Bases.Filter);
    }

    // Anywhere else, the members recommended after the dot are listed without a filter.
    return GetMembersProvider(context);
  }

  // `new $` fix for multiple scenarios with return new.. etc
  private static bool IsNewWithoutType (SyntaxNode node)
  { return node is ObjectCreationExpressionSyntax objCreate && objCreate.Type.IsMissing; }

  /// <summary>
  /// True when the space at spacePosition directly follows a token that ends an expression or a
  /// type. For "x ", the space is x's trailing trivia, so FindToken returns x with span 0 to 1;
  /// since 1 ≤ 1 and the kind is identifier, the result is true.
  /// </summary>
  private static bool IsAfterExpressionOrType (SyntaxNode root, int spacePosition)
  {
    var prevtoken = root.FindToken(spacePosition);

    // A token ending after the space means the space does not trail that token, for instance
    // because it belongs to the next token's leading trivia.
    if (prevtoken.Span.End > spacePosition)
      return false;

    switch (prevtoken.Kind())
    {
      case SyntaxKind.CloseParenToken:
      case SyntaxKind.CloseBracketToken:
      case SyntaxKind.IdentifierToken:
      case SyntaxKind.NumericLiteralToken:
      case SyntaxKind.CharacterLiteralToken:
      case SyntaxKind.StringLiteralToken:
        return true;
      case SyntaxKind.GreaterThanToken:
        // A '>' only counts when it closes a type argument list, not when it is a comparison
        // operator.
        return prevtoken.Parent is TypeArgumentListSyntax; // `Action<int> $`
    }

    return false;
  }

  /// <summary>
  /// True when the caret sits right after an identifier that is itself being declared, as in "int
  /// cou" or "foreach (var ite", where no list should pop up.
  /// </summary>
  private static bool IsDeclaringName (SyntaxNode root, int position)
  {
    var prevtoken = root.FindToken(position - 1);

    // The token just left of the caret must be an identifier ending exactly at the caret; any
    // character between them gives false.
    if (!(prevtoken.IsKind(SyntaxKind.IdentifierToken) && prevtoken.Span.End == position))
      return false;

    switch (prevtoken.Parent)
    {
      case VariableDeclaratorSyntax vds:
        return vds.Identifier == prevtoken;
      case SingleVariableDesignationSyntax svds:
        return svds.Identifier == prevtoken;
      case ParameterSyntax ps:
        return ps.Identifier == prevtoken;
      case ForEachStatementSyntax fes:
        return fes.Identifier == prevtoken;
      case CatchDeclarationSyntax cds:
        return cds.Identifier == prevtoken;
    }

    return false;
  }

  ///<remarks>
  /// This takes the SyntaxNode from where our caret is and return the proper completion provider
  /// for any specific cases that should be handled before scope around provider.
  /// </remarks>
  protected virtual IProvider GetProviderByNode (CompletionContext context, SyntaxTree tree, SyntaxNode node)
  {
    // Stays true unless the node is an initializer or an identifier. While true, a space or '('
    // typed without an explicit request ends with no list after the switch.
    var declareName = true;

    switch (node)
    {
      //
      // Names and Namespaces
      //
      case UsingDirectiveSyntax:
      case NamespaceDeclarationSyntax: // `namespace Foo`
        return GetNamespaceProvider(context);
      case LocalDeclarationStatementSyntax lds:

        // A top-level "using" local declaration is taken as a using directive being typed, so only
        // namespaces are offered.
        if (IsUsingDirectiveSyntax(lds))
          return GetNamespaceProvider(context);

        // `string foo = $`
        // `var foo = $`
        if (node.FirstAncestorOrSelf<VariableDeclarationSyntax>() is { Type: { } type } vd && vd.Variables.Select(v => v.Identifier) is { } ids)
        {
          // An explicit declared type filters the right-hand side to fitting symbols. With "var",
          // only the names are passed, so Assign finds no target type and lists by kind instead.
          // The declared names are passed so the variable is not suggested as its own value.
          if (!type.IsVar)
            return GetAssignProvider(context, type, ids);
          else
            return GetAssignProvider(context, ids);
        }

        break;

      // `string foo = new $`
      // `var foo = new $`
      case ObjectCreationExpressionSyntax:

        // Same as a declaration, but isNew is set, which limits the list to classes, structs and
        // namespaces and enables array-type entries.
        if (node.FirstAncestorOrSelf<VariableDeclarationSyntax>() is { Type: { } newType } newVd && newVd.Variables.Select(v => v.Identifier) is { } newIds)
        {
          if (!newType.IsVar)
            return GetAssignProvider(context, newType, newIds, true);
          else
            return GetAssignProvider(context, newIds, true);
        }

        // "new" with no type yet and no declaration above, as in "return new " or "Foo(new ",
        // still gets creatable types.
        if (IsNewWithoutType(node))
          return GetAssignProvider(context, Enumerable.Empty<SyntaxToken>(), true);

        break;

      //
      // Overrides
      //
      case PropertyDeclarationSyntax pds:
        // Property, method and incomplete member declarations only open the override list when
        // they carry the override modifier.
        if (TryGetOverrideProvider(context, tree, pds, out var pdsp))
          return pdsp;
        break;
      case MethodDeclarationSyntax mds:
        if (TryGetOverrideProvider(context, tree, mds, out var mdsp))
          return mdsp;
        break;
      case IncompleteMemberSyntax ims:
        if (TryGetOverrideProvider(context, tree, ims, out var imsp))
          return imsp;
        break;

      //
      // Assignments
      //
      // `= $` in variable, parameter, field and property declarations
      case EqualsValueClauseSyntax:

        // Ancestors are tried in this order: variable declaration, parameter default, field,
        // property initializer. The first one found supplies the target type and the names.
        if (node.FirstAncestorOrSelf<VariableDeclarationSyntax>() is { Type: { } initType } initVd && initVd.Variables.Select(v => v.Identifier) is { } initIds)
        {
          if (!initType.IsVar)
            return GetAssignProvider(context, initType, initIds);
          else
            return GetAssignProvider(context, initIds);
        }

        // `string foo(int a = $`
        if (node.FirstAncestorOrSelf<ParameterSyntax>() is { Type: { } parameterType } ps)
        {
          // A parameter default such as "int a = " is filtered to the parameter's type.
          if (!parameterType.IsVar)
            return GetAssignProvider(context, parameterType, ps.Identifier);
          else
            return GetAssignProvider(context, ps.Identifier);
        }

        // `string foo = $;` as a field
        if (node.FirstAncestorOrSelf<FieldDeclarationSyntax>() is { Declaration: { Type: { } fieldType } fieldDecl } && fieldDecl.Variables.Select(v => v.Identifier) is { } fieldIds)
        {
          if (!fieldType.IsVar)
            return GetAssignProvider(context, fieldType, fieldIds);
          else
            return GetAssignProvider(context, fieldIds);
        }

        // `string Foo { get; } = $`
        if (node.FirstAncestorOrSelf<PropertyDeclarationSyntax>() is { Type: { } propertyType } propDecl)
        {
          if (!propertyType.IsVar)
            return GetAssignProvider(context, propertyType, propDecl.Identifier);
          else
            return GetAssignProvider(context, propDecl.Identifier);
        }

        break;

      // `something = $`
      case ExpressionStatementSyntax ess:
        // For "something = " parsed as a statement, only a simple identifier on the left produces
        // a typed provider; anything else falls through.
        if (ess.Expression is AssignmentExpressionSyntax essAssign && TryGetAssignProvider(context, essAssign, out var essp))
          return essp;
        break;
      case AssignmentExpressionSyntax aes:
        if (TryGetAssignProvider(context, aes, out var aep))
          return aep;
        break;

      //
      // Inits
      //
      // `$` for new lists/arrays must be checked before argument and after other initializer checks
      case InitializerExpressionSyntax initializer:
        // Inside an initializer, a space after '{' or ',' should still list members, so the
        // declare-name suppression is turned off.
        declareName = false;
        if (TryGetInitProvider(context, initializer, out var iep))
          return iep;
        break;

      // `foo.fGab($)`
      // `foo.fGab(i1: $)`
      case ArgumentSyntax arg:
        // "Foo(new " lands on an argument whose object creation has no type yet, and it gets
        // creatable types.
        if (IsNewWithoutType(arg.Expression))
          return GetAssignProvider(context, Enumerable.Empty<SyntaxToken>(), true);

        if (arg.FirstAncestorOrSelf<InvocationExpressionSyntax>() is not { } invocation)
          break;
        var symbolI = context.Model.GetSymbolInfo(invocation);
        var argListI = invocation.ChildNodes().OfType<ArgumentListSyntax>().LastOrDefault();
        if (argListI == null)
          break;
        // The index is the last argument's position in the list: "Bar(a, b" has two arguments and
        // index 1, and an empty list is clamped to 0.
        var indexI = argListI.ChildNodes().OfType<ArgumentSyntax>().Count() - 1;
        indexI = indexI < 0 ? 0 : indexI;
        // An argument already written with "out" or "ref" restricts the Invoke provider to
        // by-reference parameters.
        var isRefI = arg.RefKindKeyword.IsKind(SyntaxKind.OutKeyword) || arg.RefKindKeyword.IsKind(SyntaxKind.RefKeyword);
        // CandidateSymbols holds the overloads Roslyn could not choose among while the call is
        // still incomplete; these are the ones offered.
        return GetInvokeProvider(context, symbolI.CandidateSymbols.OfType<IMethodSymbol>(), indexI, isRefI);
      case ArgumentListSyntax args:
        // SyntaxFacts.GetText(SyntaxKind.OpenParenToken)
        // Token.Parent : ArgumentList.Parent : "CandidateSymbols"
        // Comma in next search node
        // OpenParen in next search node
        var parental = args.Ancestors(true).FirstOrDefault(IsArgumentListSyntaxParent);

        if (parental is null)
          break;

        var symbolP = context.Model.GetSymbolInfo(parental);
        // Uses the same index rule as a single argument: "Bar(" has no arguments yet and index 0.
        // Whether the argument is by reference is unknown here, so isRef is null.
        var indexP = args.ChildNodes().OfType<ArgumentSyntax>().Count() - 1;
        indexP = indexP < 0 ? 0 : indexP;
        return GetInvokeProvider(context, symbolP.CandidateSymbols.OfType<IMethodSymbol>(), indexP, null);

      //
      // Switch cases
      //
      case SwitchSectionSyntax ss:
        // A case label is offered values of the switch expression's type, such as its enum members
        // or true and false.
        if (ss.FirstAncestorOrSelf<SwitchStatementSyntax>() is not { } switchSyntax)
          break;
        var typeInfo = context.Model.GetTypeInfo(switchSyntax.Expression);
        if (typeInfo.Type is null)
          break;
        return CreateSwitchCaseProvider(context, typeInfo.Type);

      //
      // Returns
      //
      case ReturnStatementSyntax returnDecl:
        // Returning  with no other tokens present
        if (returnDecl.FirstAncestorOrSelf<MethodDeclarationSyntax>() is { ReturnType: { } methodReturnType })
          return methodReturnType.IsKind(SyntaxKind.VoidKeyword) ? GetReturnProvider(context) : GetReturnProvider(context, methodReturnType);
        // Reached only when no method declaration encloses the return, for example a local
        // function inside top-level statements. A void return type gives a Return provider without
        // a type, which lists nothing.
        if (returnDecl.FirstAncestorOrSelf<LocalFunctionStatementSyntax>() is not { ReturnType: { } lfsReturn })
          break;

        return lfsReturn.IsKind(SyntaxKind.VoidKeyword) ? GetReturnProvider(context) : GetReturnProvider(context, lfsReturn);

      //
      // Bases
      //
      case BaseListSyntax: // : Base, Interfaces

        // The caret is directly in a base list, for example after "class A : ".
        return GetBasesProvider(context);

      //
      // no captures
      //
      case BracketedArgumentListSyntax: // [$]
        return Empty.Provider;
      //
      // other leaf end nodes, this to keeps us from showing snippets in unwanted locations, like string inits `"str$"`
      //
      case LiteralExpressionSyntax:
      // The caret is inside a literal or interpolated string text, so nothing is offered and
      // neither snippets nor symbols show up in string text.
      case InterpolatedStringTextSyntax: // `{}` part in `{}$$""`
      case InterpolatedStringExpressionSyntax: // `"$String"`
        return Empty.Provider;
      case IdentifierNameSyntax ins:
        // An identifier inside an object initializer lists the members still to assign; elsewhere
        // it falls through with declare-name suppression off.
        declareName = false;
        // `foo$` if the next character is `(`
        if (TryGetInitProvider(context, ins, out var iap))
          return iap;
        break;
    }

    // Declaring new name test, needs to be after
    if ((context.Character == SPACE || (context.Character == PARENTHESIS_OPEN && !context.BeforeTyping)) && declareName && !context.IsExplicit)
    {
      // A space or '(' typed where a new name or parameter list may follow, as in "int " or "void
      // Foo(", shows nothing. BeforeTyping lets a '(' through.
      return Empty.Provider;
    }

    if (!context.IsExplicit)
    {
      // On other characters too, typing the name being declared shows nothing unless the list was
      // requested explicitly.
      if (IsDeclaringName(tree.GetRoot(), context.Position))
        return Empty.Provider;
    }

    return GetAnyProvider(context);
  }

  /// <summary>
  /// Used when the node found starts on an earlier line than the caret, so it reflects earlier code
  /// and only the cases that still hold there are checked. There is no declare-name suppression for
  /// spaces here.
  /// </summary>
  protected virtual IProvider GetNextLineProviderByNode (CompletionContext context, SyntaxTree tree, SyntaxNode node)
  {
    switch (node)
    {
      case LiteralExpressionSyntax: // "Strings that created by `method("a$` are actually here as `"a"`"

      // Interior of interpolated strings
      case InterpolatedStringTextSyntax: // `{}` part in `{}$$""`
      case InterpolatedStringExpressionSyntax: // `"$String"`

        return Empty.Provider;
      case InitializerExpressionSyntax init:
        if (TryGetInitProvider(context, init, out var lp))
          return lp;
        break;
      case IdentifierNameSyntax ins:
        // `foo$` if the next character is `(`
        if (TryGetInitProvider(context, ins, out var ip))
          return ip;
        break;
    }

    if (!context.IsExplicit)
    {
      if (IsDeclaringName(tree.GetRoot(), context.Position))
        return Empty.Provider;
    }

    return GetAnyProvider(context);
  }
  #endregion

  #region Helper methods

  /// <summary>
  /// Per-item hook applied to every provider's output; the base accepts all items, and a subclass
  /// can override it to drop some.
  /// </summary>
  protected virtual bool PassesCompletion (CompletionInfo completion)
  {
    return true;
  }

  /// <summary>
  /// Only "identifier = " is handled. SyntaxGenerator turns the identifier's type back into syntax
  /// so Assign can look it up like a declared type. Member accesses or unknown types on the left
  /// return false.
  /// </summary>
  protected virtual bool TryGetAssignProvider (CompletionContext context, AssignmentExpressionSyntax? assignment, out IProvider? provider)
  {
    provider = null;

    // Names
    if ((assignment!).Left is IdentifierNameSyntax id &&
      context.Model.GetTypeInfo(id).Type is { } type &&
      SyntaxGenerator.GetGenerator(context.Document) is { } generator &&
      generator.TypeExpression(type) is TypeSyntax typeSyntax)
    {
      // A qualified result such as "System.Drawing.Color" is cut to "Color", because
      // TryGetTypeName refuses qualified names and GetTypeSymbols would then find nothing.
      if (typeSyntax is QualifiedNameSyntax qns)
        typeSyntax = qns.Right;

      // Make sure we pass on filter from here so we only show compatible types with our Return types!
      provider = GetAssignProvider(context, typeSyntax, id.Identifier);
      return true;
    }

    return false;
  }
  /// <summary>
  /// An identifier that is directly part of an assignment is left alone; otherwise the nearest
  /// enclosing initializer decides.
  /// </summary>
  protected virtual bool TryGetInitProvider (CompletionContext context, IdentifierNameSyntax id, out IProvider? provider)
  {
    provider = null;

    // Filter out assignments
    if (id.Parent is AssignmentExpressionSyntax aes)
      return false;

    if (id.FirstAncestorOrSelf<InitializerExpressionSyntax>() is { } init)
      return TryGetInitProvider(context, init, out provider);

    return false;
  }

  // I need the next line for the member names, so take both context and syntax nodes that we use below
  protected virtual bool TryGetInitProvider (CompletionContext context, InitializerExpressionSyntax init, out IProvider? provider)
  {
    // An initializer that is itself an assignment's value, such as a nested "Items = { ... }",
    // returns false. Otherwise the object being created, either explicitly typed or a target-typed
    // "new() { }", gives the type whose members are listed.
    provider = null;

    // Filter out assignments
    if (init.Parent is AssignmentExpressionSyntax aes)
      return false;

    // Note: AnonymousObjectCreationExpressionSyntax is the `new { Foo = "" }` style syntax
    if (init.FirstAncestorOrSelf<ObjectCreationExpressionSyntax>() is not ExpressionSyntax objectCreation)
      objectCreation = init.FirstAncestorOrSelf<ImplicitObjectCreationExpressionSyntax>();

    if (objectCreation is { } ocs &&
      context.Model.GetTypeInfo(ocs).Type is { } objectType)
    {
      // The initializer's existing expressions are passed so that members already assigned are
      // skipped.
      provider = GetInitProvider(context, objectType, init.Expressions);
      return true;
    }

    return false;
  }

  /// <summary>
  /// The override modifier may sit on a property, method or incomplete member; only a member inside
  /// a class declaration opens the list.
  /// </summary>
  protected virtual bool TryGetOverrideProvider (CompletionContext context, SyntaxTree tree, MemberDeclarationSyntax memberDeclr, out IProvider? provider)
  {
    provider = null;

    // `public override` does not parse as a member at all,
    // but `override $` does with keyword token
    foreach (var modifier in memberDeclr.Modifiers)
    {
      if (modifier.IsKind(SyntaxKind.OverrideKeyword))
      {
        if (memberDeclr.FirstAncestorOrSelf<ClassDeclarationSyntax>() is { } classSyntax)
        {
          // The modifier's columns come from the tree's text while the line comes from the editor
          // caret, so the range assumes the keyword is on the caret's line.
          var linespan = tree.GetText().Lines.GetLinePositionSpan(modifier.Span);
          var linenum = context.PositionGetter().LineNumber;
          // Columns are shifted by one from Roslyn's zero-based character offsets: "override" at
          // columns 4 to 12 gives 5 to 13.
          var range = new TextRange(linenum, linespan.Start.Character + 1, linenum, linespan.End.Character + 1);
          provider = GetOverrideProvider(context, classSyntax, range);
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Each factory is virtual so a subclass can substitute its own provider. Every factory except
  /// the directive factory creates a new provider for the request's context.
  /// </summary>
  protected virtual IProvider GetAnyProvider (CompletionContext context)
  {
    return new Any(context);
  }
  protected virtual IProvider GetMembersProvider (CompletionContext context)
  {
    return new Members(context);
  }
  protected virtual IProvider GetMembersProvider (CompletionContext context, IProviderFilter filter)
  {
    return new Members(context, filter);
  }
  protected virtual IProvider GetDirectiveProvider (CompletionContext context)
  {
    return Directive.Provider;
  }

  protected virtual IProvider GetNamespaceProvider (CompletionContext context)
  {
    return new Namespace(context);
  }
  protected virtual IProvider GetAssignProvider (CompletionContext context, SyntaxToken id, bool isNew = false)
  {
    return new Assign(context, id, isNew);
  }
  protected virtual IProvider GetAssignProvider (CompletionContext context, IEnumerable<SyntaxToken> ids, bool isNew = false)
  {
    return new Assign(context, ids, isNew);
  }
  protected virtual IProvider GetAssignProvider (CompletionContext context, TypeSyntax type, SyntaxToken id, bool isNew = false)
  {
    return new Assign(context, type, id, isNew);
  }
  protected virtual IProvider GetAssignProvider (CompletionContext context, TypeSyntax type, IEnumerable<SyntaxToken> ids, bool isNew = false)
  {
    return new Assign(context, type, ids, isNew);
  }
  protected virtual IProvider GetInitProvider (CompletionContext context, ITypeSymbol type, IEnumerable<ExpressionSyntax> expressions)
  {
    return new Init(context, type, expressions);
  }
  protected virtual IProvider GetOverrideProvider (CompletionContext context, ClassDeclarationSyntax declr, TextRange range)
  {
    return new Override(context, declr, range);
  }
  protected virtual IProvider GetInvokeProvider (CompletionContext context, IEnumerable<IMethodSymbol> overloads, int index, bool? isRef)
  {
    return new Invoke(context, overloads, index, isRef);
  }
  protected virtual IProvider CreateSwitchCaseProvider (CompletionContext context, ITypeSymbol type)
  {
    return new Case(context, type);
  }
  protected virtual IProvider GetReturnProvider (CompletionContext context)
  {
    return new Return(context);
  }
  protected virtual IProvider GetReturnProvider (CompletionContext context, TypeSyntax type)
  {
    return new Return(context, type);
  }
  protected virtual IProvider GetBasesProvider (CompletionContext context)
  {
    return new Bases(context);
  }

  /// <summary>
  /// Returns the first trivia, in token order, whose span contains the target. A zero-width span at
  /// the end of a comment counts, so a caret right after "// note" is treated as inside the
  /// comment.
  /// </summary>
  private bool TryFindTriviaContainingSpan (SyntaxNode root, TextSpan targetSpan, out SyntaxTrivia trivia)
  {
    trivia = default;

    foreach (var token in root.DescendantTokens())
    {
      foreach (var item in token.LeadingTrivia.Concat(token.TrailingTrivia))
      {
        if (item.Span.Contains(targetSpan))
        {
          trivia = item;
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Snippet bodies use numbered tab stops with optional defaults, and a repeated number such as
  /// ${1} in the for loop mirrors one edit into every place it appears. The "zzkw_" prefix puts
  /// snippets among the keywords. Keyword sort text continues with a digit while these continue
  /// with a letter, so in ordinal order the snippets follow every keyword.
  /// </summary>
  private static IEnumerable<CompletionInfo> GetSnippetCompletionItems (string indent, string newLine)
  {
    yield return new CompletionInfo("if", string.Empty, "if block", "zzkw_if2", string.Join(newLine, [
    "if (${1:true})",
    "{",
    indent + "${2}",
    "}"]), CompletionKind.Snippet);

    yield return new CompletionInfo("for", string.Empty, "for block", "zzkw_for2", string.Join(newLine, [
      "for (int ${1:i} = 0; ${1} < ${2:length}; ${1}++)",
      "{",
      indent + "${3}",
      "}"]), CompletionKind.Snippet);

    yield return new CompletionInfo("foreach", string.Empty, "foreach block", "zzkw_foreach2", string.Join(newLine, [
      "foreach (${1:var} ${2:item} in ${3:collection})",
      "{",
      indent + "${4}",
      "}"]), CompletionKind.Snippet);

    yield return new CompletionInfo("while", string.Empty, "while block", "zzkw_while2", string.Join(newLine, [
      "while (${1:true})",
      "{",
      indent + "${2}",
      "}"]), CompletionKind.Snippet);

    // The condition is tab stop 1 although it comes last in the text, so the cursor visits it
    // before the body.
    yield return new CompletionInfo("do", string.Empty, "do-while block", "zzkw_do2", string.Join(newLine, [
      "do",
      "{",
      indent + "${2}",
      "} while (${1:true});"]), CompletionKind.Snippet);

    yield return new CompletionInfo("switch", string.Empty, "switch block", "zzkw_switch2", string.Join(newLine, [
      "switch (${1:switch_on})",
      "{",
      indent + "default:",
      "}"]), CompletionKind.Snippet);
  }

  // Add more as needed here, used in method finder below
  private static bool IsArgumentListSyntaxParent (SyntaxNode node)
  {
    // Nodes whose argument list the ArgumentListSyntax case treats as a call site.
    return node is ObjectCreationExpressionSyntax || node is InvocationExpressionSyntax;
  }

  private static bool IsUsingDirectiveSyntax (LocalDeclarationStatementSyntax node)
  {
    // Matches a "using" local declaration directly at top level. Inside a method body the parent
    // is a block, so "using var x" there is not matched.
    return node.UsingKeyword.IsKind(SyntaxKind.UsingKeyword) && (node.Parent is GlobalStatementSyntax || node.Parent is CompilationUnitSyntax);
  }

  /// <summary>
  /// Counts double quotes before the caret and treats an odd count as inside a string. Foo("ab has
  /// one quote and counts as inside, while Foo("ab", has two and does not.
  /// </summary>
  private static bool PositionIsInsideStringLiteral (string code, int position)
  {
    // The length check keeps Substring within the text; otherwise the answer is false.
    if (code is not null && code.Length >= position)
      return code.Substring(0, position).Count(c => '"' == c) % 2 == 1;

    return false;
  }

  /// <summary>
  /// Determines the active paramater.
  /// Returns the target argument list, as well as the invocation expression syntax node (and roslyn defined argument syntax instance) for given completion item
  /// </summary>
  /// <param name="node"></param>
  /// <param name="index"></param>
  /// <param name="argumentList"></param>
  /// <param name="activeparam"></param>
  private static void FindActiveParameter (SyntaxNode? node, int index, out int activeparam, out SyntaxNode? activeNode, out ArgumentListSyntax? argumentList)
  {
    // These defaults hold when no enclosing call, creation or attribute contains the caret: index
    // 0, the starting node itself, and no argument list.
    activeNode = node;
    activeparam = 0;
    argumentList = null;
    // Walks up the parents and stops at the first construct whose parentheses hold the caret. In
    // "Outer(Inner(", Inner wins; after "Outer(Inner(), ", Inner's close paren precedes the caret
    // and the walk goes on to Outer.
    while (node != null)
    {
      // SyntaxFacts.GetText(SyntaxKind.OpenParenToken)
      // Token.Parent : ArgumentList.Parent : "CandidateSymbols"
      // Comma in next search node
      // OpenParen in next search node
      if (node is InvocationExpressionSyntax ies && ies.ArgumentList is { } argList && IsInParentheses(argList.OpenParenToken, argList.CloseParenToken, index))
      {
        // The last argument is taken as the active one: "Foo(a, b" has two arguments and gives 1,
        // and "Foo(" has none, so int.Max lifts -1 to 0.
        activeparam = int.Max(ies.ArgumentList.Arguments.Count - 1, 0);
        // For an invocation, the callee expression such as "obj.Method" is what GetMemberGroup
        // needs to list the overloads.
        activeNode = ies.Expression;
        argumentList = argList;
        break;
      }

      // We get the candidates from here to pretty it up
      if (node is ObjectCreationExpressionSyntax oces && oces.ArgumentList is { } objectArgList && IsInParentheses(objectArgList.OpenParenToken, objectArgList.CloseParenToken, index))
      {
        activeparam = int.Max(oces.ArgumentList.Arguments.Count - 1, 0);
        activeNode = oces;
        argumentList = objectArgList;
        break;
      }

      // When editing an attribute, two commas do not fire an argument list.
      // So this should help with that, and give us signature help on Attribute lists with 2+ commas like this: `[MyAttr("a", $$)]`
      if (node is AttributeSyntax asyn)
      {
        // For attributes no argument list is returned, so OrderByArguments leaves their
        // constructors in the order found.
        if (asyn.ArgumentList is { } attributeArgs && IsInParentheses(attributeArgs.OpenParenToken, attributeArgs.CloseParenToken, index))
        {
          activeparam = int.Max(asyn.ArgumentList.Arguments.Count - 1, 0);
          activeNode = asyn;
          break;
        }
      }

      node = node.Parent;
    }
  }

  /// <summary>
  /// The caret is inside when it is after the open paren and no later than the close paren's start,
  /// or anywhere after an open paren whose close paren is missing. With "(" at 10 and ")" at 14,
  /// positions 11 to 14 are inside and 10 is not.
  /// </summary>
  private static bool IsInParentheses (SyntaxToken open, SyntaxToken close, int position)
  { return position > open.SpanStart && (close.IsMissing || position <= close.SpanStart); }

  // https://github.com/OmniSharp/omnisharp-roslyn/blob/0e5e1ef9f3796d426901c57712b18996f9513374/tests/OmniSharp.Roslyn.CSharp.Tests/SignatureHelpFacts.cs#L741
  // <summary>
  /// Determines the best index when the user has entered more commas than available parameters or method overloads
  /// </summary>
  /// <param name="methods"></param>
  /// <param name="argumentList"></param>
  /// <param name="activeParam"></param>
  private static IMethodSymbol[] OrderByArguments (IMethodSymbol[] methods, ArgumentListSyntax? argumentList, int activeParam, SemanticModel model)
  {
    // Ranks overloads for signature help; a single method or none is returned as is.
    if (methods.Length < 2)
      return methods;

    // Typed empty returns only first overloaded constructor because of missing args/types/etc.
    // This should help show all overload variants from empty places
    if (argumentList is null || argumentList.Arguments.All(a => a.Expression.IsMissing))
      return methods;

    // Ordering: overloads that fit (score 0 or more) come first, then higher scores, then fewer
    // parameters among fitting ones, then their original order. For "Foo(1" with Foo(int),
    // Foo(int, int) and Foo(string), both int overloads score 2, the shorter one wins the tie, and
    // Foo(string) scores -1 and goes last.
    return methods
      .Select((method, order) => (method, order, fit: FitArguments(method, argumentList, activeParam, model)))
      .OrderByDescending(m => m.fit >= 0)
      .ThenByDescending(m => m.fit)
      .ThenBy(m => m.fit < 0 ? 0 : m.method.Parameters.Length)
      .ThenBy(m => m.order)
      .Select(m => m.method)
      .ToArray();
  }

  /// <summary>
  /// Scores how well the typed arguments fit an overload, or returns -1 when they cannot fit. Each
  /// matching ref kind adds 1, an exact type adds 2, and an implicit conversion adds 1. Empty
  /// arguments, and arguments whose type is unknown or generic, add nothing.
  /// </summary>
  private static int FitArguments (IMethodSymbol method, ArgumentListSyntax argumentList, int activeParam, SemanticModel model)
  {
    var parameters = method.Parameters;
    var lastParam = parameters.Length > 0 ? parameters[^1] : null;
    var lastParamIsParams = lastParam?.IsParams == true;
    // An active argument beyond the last parameter only fits when that parameter is a params
    // array.
    if (activeParam >= parameters.Length && !lastParamIsParams)
    {
      return -1;
    }
    int score = 0;
    for (int i = 0; i < argumentList.Arguments.Count; i++)
    {
      var asn = argumentList.Arguments[i];
      // Check for type named parameter syntax
      var name = asn.NameColon;
      // A named argument such as "x: 1" is matched by name, and a positional one by index. Extra
      // positional arguments go to a trailing params parameter; when none applies, the overload
      // does not fit.
      var param = name is not null ? parameters.FirstOrDefault(p => p.Name == name.Name.Identifier.ValueText) : i < parameters.Length ? parameters[i] : lastParamIsParams ? lastParam : null;
      if (param is null)
        return -1;

      // A placeholder argument, such as the empty slot after a trailing comma, neither scores nor
      // disqualifies.
      if (asn.Expression.IsMissing)
        continue;

      var argRef = asn.RefKindKeyword.IsKind(SyntaxKind.OutKeyword) ? RefKind.Out : asn.RefKindKeyword.IsKind(SyntaxKind.RefKeyword) ? RefKind.Ref : asn.RefKindKeyword.IsKind(SyntaxKind.InKeyword) ? RefKind.In : RefKind.None;
      // When either side is by reference, the kinds must match exactly: "ref x" against an out
      // parameter gives -1. An "in" parameter given a plain argument goes to the type check
      // instead.
      if (argRef != RefKind.None || param.RefKind is RefKind.Out || param.RefKind is RefKind.Ref)
      {
        if (argRef != param.RefKind)
          return -1;
        score++;
      }
      else
      {
        var type = model.GetTypeInfo(asn.Expression).Type;
        var paramType = param.Type;
        // A params array given single elements is checked against its element type, so Log("a", 1)
        // against params object[] compares 1 with object.
        if (param.IsParams && paramType is IArrayTypeSymbol arr && type is not IArrayTypeSymbol)
        {
          paramType = arr.ElementType;
        }
        // Unknown or error types, and parameters that mention type parameters, are skipped without
        // scoring, because no conversion to an uninferred T can be judged.
        if (type is not null && type.TypeKind != TypeKind.Error && !HasTypeParameter(paramType))
        {
          var conversion = model.ClassifyConversion(asn.Expression, paramType);
          if (!conversion.Exists || !conversion.IsImplicit)
            return -1;
          // An int argument scores 2 against an int parameter and 1 against long, and it makes the
          // overload fail against string.
          score += type.Equals(paramType, SymbolEqualityComparer.Default) ? 2 : 1;
        }
      }
    }

    return score;
  }

  /// <summary>
  /// True when the type is a type parameter or contains one through array elements or type
  /// arguments: List&lt;T[]&gt; gives true and List&lt;int&gt; gives false.
  /// </summary>
  private static bool HasTypeParameter (ITypeSymbol? type)
  {
    if (type is ITypeParameterSymbol)
      return true;
    if (type is IArrayTypeSymbol arr)
      return HasTypeParameter(arr.ElementType);
    // An unconstructed or non-generic named type has empty type arguments and yields false here.
    return type is INamedTypeSymbol { TypeArguments: ImmutableArray<ITypeSymbol> { IsDefaultOrEmpty: false } tas } && tas.Any(HasTypeParameter);
  }
  #endregion

  #region Helper Classes

  /// <summary>
  /// Each provider produces the completion list for one request context.
  /// </summary>
  protected interface IProvider
  {
    Task<IEnumerable<CompletionInfo>> GetCompletionsAsync();
  }

  /// <summary>
  /// Decides, per symbol and its mapped kind, whether it may be listed; Members and Bases use it.
  /// </summary>
  protected interface IProviderFilter
  {
    bool Passes (ISymbol symbol, CompletionKind kind);
  }

  /// <summary>
  /// Read-only snapshot of one completion request, shared by the chosen provider and its helpers.
  /// </summary>
  protected sealed class CompletionContext
  {
    public CSharpCompletionProvider Provider;

    public readonly Document Document;
    public readonly SemanticModel Model;

    public readonly int PositionBefore;
    public readonly int Position;
    public readonly char Character;
    public readonly bool IncludeSnippets;
    /// <summary>
    /// Called lazily for the editor's caret line, which is used when building the override
    /// replacement range.
    /// </summary>
    public readonly Func<TextPosition> PositionGetter;
    /// <summary>
    /// True when the user asked for the list rather than it opening on a typed character; explicit
    /// requests bypass most suppression rules.
    /// </summary>
    public readonly bool IsExplicit;
    /// <summary>
    /// Lets a '(' through the declare-name suppression and, like IsExplicit, turns NothingTyped
    /// off.
    /// </summary>
    public readonly bool BeforeTyping;

    public CompletionContext (CSharpCompletionProvider provider, Document document, SemanticModel model, int position, char c, bool includeSnippets, Func<TextPosition> posGetter, bool isExplicit = false, bool beforeTyping = false)
    {
      Provider = provider;
      Model = model;
      Document = document;
      PositionBefore = position - 1;
      Position = position;
      Character = c;
      IncludeSnippets = includeSnippets;
      PositionGetter = posGetter;
      IsExplicit = isExplicit;
      BeforeTyping = beforeTyping;
    }

    // `|` is always space, as we cannot detect ctrl key presses alone since its not a character based input! 
    // So must check for caret position `(|` vs `m_editor.SetText("");`
    public bool NothingTyped => !IsExplicit && !BeforeTyping && (Character == PARENTHESIS_OPEN || Character == SPACE);
  }

  /// <summary>
  /// Base for all completion providers. It holds the request context and the shared helpers that
  /// gather recommended symbols, map them to completion kinds and build entries.
  /// </summary>
  protected abstract class Provider : IProvider
  {
    /// <summary>
    /// Null for the Empty and Directive singletons, which do not read it.
    /// </summary>
    protected readonly CompletionContext m_context;

    public abstract Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ();

    protected Provider (CompletionContext context)
    { m_context = context; }

    // NOTE - This will give us all types. 'SemanticModel.GetTypeInfo` will refine those further. However, there are items that are not captured by these symbols.
    protected async Task<IEnumerable<ISymbol>> GetRecommendedSymbolsAsync (bool includeLocals = true)
    {
      // Collects recommendations at the caret and drops nameless ones and duplicates. It then
      // optionally adds the types and local functions declared in this tree.
      var symbols = new List<ISymbol>();
      // Cache to avoid listing things that are generics, since only one version of the symbol can be shown
      var seen = new SeenCache();

      var recs = await Recommender.GetRecommendedSymbolsAtPositionAsync(m_context.Document, m_context.Position);
      foreach (var symbol in recs)
      {
        if (!string.IsNullOrWhiteSpace(symbol.Name))
        {
          var assName = m_context.Model.Compilation.AssemblyName;

          // skip $$ method symbols if using toplevel
          switch (symbol)
          {
            // Parameters of the top-level entry method are dropped.
            case IParameterSymbol p when (p.ContainingSymbol?.Name ?? string.Empty).StartsWith("<Main>$"):
              continue;
            // Only the first overload of each method name is kept, since the list shows names, not
            // signatures.
            case IMethodSymbol msb when seen.IsSeen(msb):
              continue;
            // Types from the document's own assembly are dropped here and re-added from the syntax
            // tree by GetRecommendedLocalSymbols when includeLocals is set. Generic types are kept
            // once per name.
            case INamedTypeSymbol nsb when symbol.ContainingAssembly?.Name == assName || seen.IsSeen(nsb):
              continue;
          }
          symbols.Add(symbol);
        }
      }
      // Get local types and methods, these aren't found above for some reason, but we pass a flag to check
      if (includeLocals)
        symbols.AddRange(GetRecommendedLocalSymbols(seen));

      return symbols;
    }

    /// <summary>
    /// Lazily yields the named types, then the local functions, declared anywhere in the current
    /// tree. It shares the seen cache with the recommendation pass, so duplicates by name are
    /// skipped.
    /// </summary>
    protected IEnumerable<ISymbol> GetRecommendedLocalSymbols (SeenCache seen)
    {
      var nodes = m_context.Model.SyntaxTree.GetRoot().DescendantNodes();

      foreach (var classNode in nodes.OfType<TypeDeclarationSyntax>().Select(typeNode => m_context.Model.GetDeclaredSymbol(typeNode)).OfType<INamedTypeSymbol>())
      {
        // Non-generic types are never marked as seen, so every declared non-generic type is
        // yielded.
        if (!seen.IsSeen(classNode))
          yield return classNode;
      }

      // Done inside the scopes, in other places we just check if seen before showing
      foreach (var funcNode in nodes.OfType<LocalFunctionStatementSyntax>().Select(typeNode => m_context.Model.GetDeclaredSymbol(typeNode)).OfType<IMethodSymbol>())
      {
        // Local functions are yielded regardless of scope, so one declared in another method is
        // also listed.
        if (!seen.IsSeen(funcNode))
          yield return funcNode;
      }
    }

    /// <summary>
    /// Maps a type written in the code to candidate symbols. It first looks the name up at the
    /// caret ("List&lt;int&gt;" looks up "List", and "int" looks up "Int32"), then falls back to
    /// binding the syntax. A null, qualified or unmapped type gives none.
    /// </summary>
    protected IEnumerable<ITypeSymbol> GetTypeSymbols (TypeSyntax type)
    {
      if (TryGetTypeName(type, out var name))
      {
        // Lookup by name can return more than one type, and all of them are kept as targets.
        var symbols = m_context.Model.LookupSymbols(m_context.Position, null, name);
        var types = symbols.OfType<ITypeSymbol>();
        if (types?.Any() == true)
          return types.ToArray();

        // Fallback for names the lookup misses, such as array syntax "Foo[]", whose text is not a
        // symbol name.
        var symbol = m_context.Model.GetTypeInfo(type).Type;
        if (symbol is not null)
          return [symbol];
      }

      return Enumerable.Empty<ITypeSymbol>();
    }

    /// <summary>
    /// Checks identity, implemented interfaces and, for classes, the base chain. Numeric and
    /// user-defined conversions are not considered, so int is not assignable to long here.
    /// </summary>
    protected static bool IsAssignableTo (ITypeSymbol candidate, ITypeSymbol target)
    {
      if (SymbolEqualityComparer.Default.Equals(candidate, target))
        return true;

      // https://learn.microsoft.com/en-us/dotnet/api/microsoft.codeanalysis.isymbol.allinterfaces
      // When called on ITypeSymbol objects that represent anything but an interface, it returns all the interfaces that their base type implements.

      if (candidate.AllInterfaces.Contains(target, SymbolEqualityComparer.Default))
        return true;

      if (candidate.TypeKind == TypeKind.Class)
      {
        for (var basetype = candidate.BaseType; basetype is not null; basetype = basetype.BaseType)
        {
          if (SymbolEqualityComparer.Default.Equals(basetype, target))
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Maps a symbol to the kind the editor shows. It returns false for symbols it cannot place,
    /// such as conversion operators, destructors or labels, and callers then leave those out.
    /// </summary>
    protected static bool TryParseCompletionKind (ISymbol symbol, out CompletionKind kind)
    {
      kind = CompletionKind.Class;
      switch (symbol)
      {
        case INamespaceSymbol:
        case IAssemblySymbol:
        case IModuleSymbol:
          kind = CompletionKind.Module;
          return true;
        case ILocalSymbol:
          kind = CompletionKind.Variable;
          return true;
        case IAliasSymbol:
          kind = CompletionKind.Variable;
          return true;
        case ITypeSymbol type:
          switch (type.TypeKind)
          {
            case TypeKind.Class:
              kind = CompletionKind.Class;
              return true;
            case TypeKind.Struct:
              kind = CompletionKind.Struct;
              return true;
            case TypeKind.Delegate:
              kind = CompletionKind.Class;
              return true;
            case TypeKind.Interface:
              kind = CompletionKind.Interface;
              return true;
            case TypeKind.Array:
              kind = CompletionKind.Class;
              return true;
            case TypeKind.Dynamic:
              kind = CompletionKind.Class;
              return true;
            case TypeKind.Enum:
              kind = CompletionKind.Enum;
              return true;
            case TypeKind.TypeParameter:
              kind = CompletionKind.TypeParameter;
              return true;
            case TypeKind.Module:
              kind = CompletionKind.Module;
              return true;
            case TypeKind.Pointer:
              kind = CompletionKind.Class;
              return true;
            case TypeKind.Error:
              kind = CompletionKind.Class;
              return true;
            case TypeKind.Submission:
              kind = CompletionKind.Class;
              return true;
            case TypeKind.FunctionPointer:
              kind = CompletionKind.Class;
              return true;
            default:
              break;
          }
          break;
        case IFieldSymbol:
          kind = CompletionKind.Field;
          return true;
        case IPropertySymbol:
          kind = CompletionKind.Property;
          return true;
        case IMethodSymbol method:
          switch (method.MethodKind)
          {
            case MethodKind.LocalFunction:
              kind = CompletionKind.Function;
              return true;
            case MethodKind.DeclareMethod:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.PropertyGet:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.PropertySet:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.Ordinary:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.ReducedExtension:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.ExplicitInterfaceImplementation:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.EventAdd:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.EventRaise:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.EventRemove:
              kind = CompletionKind.Method;
              return true;
            case MethodKind.BuiltinOperator:
              kind = CompletionKind.Operator;
              return true;
            case MethodKind.UserDefinedOperator:
              kind = CompletionKind.Operator;
              return true;
            case MethodKind.Constructor:
              kind = CompletionKind.Constructor;
              return true;
            case MethodKind.StaticConstructor:
              kind = CompletionKind.Constructor;
              return true;
          }
          break;
        case IEventSymbol:
          kind = CompletionKind.Event;
          return true;
        case IParameterSymbol:
          kind = CompletionKind.Variable;
          return true;
        case INamespaceOrTypeSymbol type:
          kind = type.IsNamespace ? CompletionKind.Module : CompletionKind.Class;
          return true;
      }
      return false;
    }
    /// <summary>
    /// Plain entry: the display name doubles as sort text, so these entries order alphabetically,
    /// and the namespace goes into the description.
    /// </summary>
    protected static CompletionInfo CreateCompletion (ISymbol symbol, CompletionKind kind)
    {
      var name = GetName(symbol);

      return new CompletionInfo(name, string.Empty, GetDescription(symbol), name, GetCommitText(symbol), kind);
    }

    /// <summary>
    /// Builds entries for a symbol against the expected target types. Matching entries get a
    /// numbered sort prefix from sortIndex, which lists them before plain name-sorted entries, and
    /// the index advances for each one.
    /// </summary>
    protected static IEnumerable<CompletionInfo> CreateTypeCompletions (ISymbol symbol, IEnumerable<ITypeSymbol> targets, CompletionKind kind, ref int sortIndex)
    {
      var completions = new List<CompletionInfo>();

      // A local whose type fits a target is listed first and nothing else is built for it; locals
      // that do not fit become plain entries below.
      if (symbol is ILocalSymbol lv)
      {
        var vartype = lv.Type;
        if (vartype is not null && targets.Any(t => IsAssignableTo(vartype, t)))
        {
          var name = GetName(lv);
          completions.Add(new CompletionInfo(name, string.Empty, string.Empty, $"{sortIndex:D4}_" + name, GetCommitText(symbol), kind));
          sortIndex++;
          return completions;
        }
      }

      // When the symbol is an enum but no target is an enum, such as an enum type while assigning
      // an int, nothing is listed.
      if (CompletionKind.Enum == kind && targets.All(t => t.TypeKind != TypeKind.Enum))
      {
        // NOTE - Foo f = $fSomeField, fSomeProp etc
        // show only types, or fields with enum of our target case like `m_editor.Select(m_editor.LineCount - 1, m_editor.GetVisibleLineLength(m_editor.LineCount - 1) + 1)`
        return completions;
      }

      // Type vs TypeSymbol, could be generic!
      if (symbol is ITypeSymbol type && targets.Any(t => IsAssignableTo(type, t)))
      {
        // A fitting type is listed with a number, together with its enum members if it is an enum;
        // any other symbol becomes a plain entry sorted by name.
        foreach (var completion in CreateTypeCompletions(type, kind, ref sortIndex))
          completions.Add(completion);
      }
      else
        completions.Add(CreateCompletion(symbol, kind));

      return completions;
    }
    /// <summary>
    /// Emits the type itself and, for enums, one entry per constant field, each with the next sort
    /// number. With sortIndex 3, the enum type gets "0003_" and its first constant "0004_".
    /// </summary>
    protected static IEnumerable<CompletionInfo> CreateTypeCompletions (ITypeSymbol symbol, CompletionKind kind, ref int sortIndex)
    {
      var completions = new List<CompletionInfo>();
      var name = GetName(symbol);

      completions.Add(new CompletionInfo(name, string.Empty, GetDescription(symbol), $"{sortIndex:D4}_" + name, GetCommitText(symbol), kind));
      sortIndex++;

      if (CompletionKind.Enum == kind)
      {
        // NOTE - Foo f = FooEnum.A; - yes this is how enums arguments work in api etc
        foreach (var field in symbol.GetMembers().OfType<IFieldSymbol>().Where(f => f.HasConstantValue))
        {
          var nn = field.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
          completions.Add(new CompletionInfo(nn, string.Empty, string.Empty, $"{sortIndex:D4}_" + nn, nn, CompletionKind.EnumMember));
          sortIndex++;
        }
      }

      return completions;
    }

    /// <summary>
    /// Only enum types assignable to a target count as likely values; providers use this to trim
    /// the list when nothing has been typed yet.
    /// </summary>
    protected static bool IsLikelyValue (ISymbol symbol, IEnumerable<ITypeSymbol> targets)
    {
      if (symbol is ITypeSymbol type && type.TypeKind == TypeKind.Enum && targets.Any(t => IsAssignableTo(type, t)))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Adds "true" and "false" under one shared sort number and advances it once. With sortIndex 0,
    /// both get "0000_", and name order then puts false first.
    /// </summary>
    protected static void AppendBoolKeywords (IList<CompletionInfo> completions, ref int sortIndex)
    {
      // NOTE - Sometimes bools are not put in scope, or we are in a new section that doesn't include them, so we add them back in at the end here, for `var withOffset = showOffsets && state.Location.TryLookupLine(range.Start.Line`
      completions.Add(new CompletionInfo("true", string.Empty, string.Empty, $"{sortIndex:D4}_" + "true", "true", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("false", string.Empty, string.Empty, $"{sortIndex:D4}_" + "false", "false", CompletionKind.Keyword));
      sortIndex += 1;
    }

    /// <summary>
    /// Produces the simple name that symbol lookup needs. Predefined keywords become their System
    /// type names, generic names drop their type arguments, qualified names are refused, and other
    /// syntax uses its text.
    /// </summary>
    protected static bool TryGetTypeName (TypeSyntax type, out string name)
    {
      name = null;
      switch (type)
      {
        case QualifiedNameSyntax qualifiedNameSyntax:
          return false;
        case GenericNameSyntax gns:
          name = gns.Identifier.Text;
          return true;
        case PredefinedTypeSyntax pts:
          // Only these keywords are mapped; others, such as object, fall out of the switch and
          // return false.
          switch (pts.Keyword.RawKind)
          {
            case (int)SyntaxKind.BoolKeyword:
              name = nameof(Boolean);
              return true;
            case (int)SyntaxKind.ByteKeyword:
              name = nameof(Byte);
              return true;
            case (int)SyntaxKind.ShortKeyword:
              name = nameof(Int16);
              return true;
            case (int)SyntaxKind.UShortKeyword:
              name = nameof(UInt16);
              return true;
            case (int)SyntaxKind.IntKeyword:
              name = nameof(Int32);
              return true;
            case (int)SyntaxKind.UIntKeyword:
              name = nameof(UInt32);
              return true;
            case (int)SyntaxKind.LongKeyword:
              name = nameof(Int64);
              return true;
            case (int)SyntaxKind.ULongKeyword:
              name = nameof(UInt64);
              return true;
            case (int)SyntaxKind.DoubleKeyword:
              name = nameof(Double);
              return true;
            case (int)SyntaxKind.FloatKeyword:
              name = nameof(Single);
              return true;
            case (int)SyntaxKind.DecimalKeyword:
              name = nameof(Decimal);
              return true;
            case (int)SyntaxKind.StringKeyword:
              name = nameof(String);
              return true;
            case (int)SyntaxKind.CharKeyword:
              name = nameof(Char);
              return true;
          }
          break;
        default:
          // For an identifier, the text is the name itself, such as "Color"; for arrays or
          // nullables it is the full text, which name lookup does not find.
          if (type is not null)
          {
            name = type.ToString();
            return true;
          }
          break;
      }

      return false;
    }
    // A method is always a method group of one, so just get its element type
    protected static ITypeSymbol GetElementType (IArrayTypeSymbol symbol)
    {
      // For enumerables/collections, just get the "right most" element
      var element = symbol.ElementType;
      // Jagged arrays are unwrapped to the innermost element, so int[][] gives int.
      while (element is IArrayTypeSymbol arr)
      {
        element = arr.ElementType;
      }
      return element;
    }

    /// <summary>
    /// Types use their minimal display, such as "List&lt;T&gt;" or "int[]"; other symbols use their
    /// plain name.
    /// </summary>
    protected static string GetName (ISymbol s)
    {
      if (s is ITypeSymbol type)
        return type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);

      return s.Name;
    }

    protected static string GetCommitText (ISymbol s)
    {
      switch (s)
      {
        case INamedTypeSymbol type:

          // A generic type commits its bare name, so "List<T>" inserts "List".
          if (type.IsGenericType)
            return type.Name; // will automatically add `<>` inside the editor upon insertion, just leaving it named it typed things like `A.ToList()`
          return GetName(s); // in editor will prepend type name to typed method names when name is prepared for commit
        case IArrayTypeSymbol arr:

          // Arrays commit their element type's name, so "Foo[]" commits "Foo".
          return GetName(GetElementType(arr));
      }

      // Default to commit name
      return GetName(s);
    }

    /// <summary>
    /// Uses the namespace of a named type, or of an array's innermost element type, as the
    /// description. Types in the global namespace and all other symbols get an empty description.
    /// </summary>
    protected static string GetDescription (ISymbol s)
    {
      switch (s)
      {
        case INamedTypeSymbol type when type.ContainingNamespace?.OriginalDefinition is INamespaceSymbol ns:
          return ns.IsGlobalNamespace ? string.Empty : ns.ToDisplayString();
        case IArrayTypeSymbol arr when GetElementType(arr).ContainingNamespace?.OriginalDefinition is INamespaceSymbol ns:
          return ns.IsGlobalNamespace ? string.Empty : ns.ToDisplayString();
      }

      return string.Empty;
    }

    // Could contains array or interation checks but method names works for now
    protected class SeenCache : HashSet<string>
    {
      /// <summary>
      /// Method keys carry a "()" suffix, so a method and a generic type of the same name are
      /// tracked separately. The second overload of a name reports seen because Add returns false.
      /// </summary>
      public bool IsSeen (IMethodSymbol symbol)
      {
        return !Add(symbol.Name + "()");
      }

      /// <summary>
      /// Non-generic types are not tracked and report unseen every time.
      /// </summary>
      public bool IsSeen (INamedTypeSymbol symbol)
      {
        // Filter out things like T0, T1, etc used in unbound generics
        if (symbol.IsGenericType)
        {
          if (Contains(symbol.Name))
            return true;

          Add(symbol.Name);
        }

        return false;
      }
    }
  }

  /// <summary>
  /// Provider that lists nothing; one shared instance serves every suppressed case.
  /// </summary>
  protected class Empty : Provider
  {
    private Empty () : base(null) { }
    public override Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      return Task.FromResult(Enumerable.Empty<CompletionInfo>());
    }

    public static Empty Provider { get; } = new Empty();
  }

  /// <summary>
  /// General-purpose provider: every recommended and locally declared symbol, keywords unless a '.'
  /// or '(' was typed, and snippets on request.
  /// </summary>
  protected class Any : Provider
  {
    /// <summary>
    /// Locals, parameters and local functions get "0_" plus their name as sort text, which sorts
    /// before plain names starting with a letter, so in-scope names list first.
    /// </summary>
    const string SCOPE_SORT_PREFIX = "0_";

    public Any (CompletionContext context) : base(context) { }

    public override async Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      var cinfos = new List<CompletionInfo>();

      foreach (var symbol in await GetRecommendedSymbolsAsync())
      {
        if (TryParseCompletionKind(symbol, out var kind))
          cinfos.Add(IsDeclaredInScope(symbol) ? CreateScopeCompletion(symbol, kind) : CreateCompletion(symbol, kind));
      }

      // don't show keywords on dot, and don't show them on open paren
      if (DOT != m_context.Character && PARENTHESIS_OPEN != m_context.Character)
      {
        // Keywords whose text already appears as a symbol entry are left out, so no name is listed
        // twice.
        var listed = new HashSet<string>(cinfos.Select(c => c.Text), StringComparer.Ordinal);

        cinfos.AddRange((await GetKeywordsAsync()).Where(k => !listed.Contains(k.Text)));

        if (m_context.IncludeSnippets)
          cinfos.AddRange(GetSnippetCompletionItems("\t", "\n"));
      }

      return cinfos;
    }

    /// <summary>
    /// Returns every keyword unless keyword fitting is on. In that case it asks Roslyn's completion
    /// service which keywords fit at the caret and reuses the prebuilt entries for them.
    /// </summary>
    private async Task<IEnumerable<CompletionInfo>> GetKeywordsAsync ()
    {
      var all = m_context.Provider.m_keywords;
      if (!RhinoCode.CompleteFittingKeywords)
        return all;

      try
      {
        // With no completion service for the document, the full list is returned; a null
        // completion list gives no keywords at all.
        var service = CompletionService.GetService(m_context.Document);
        if (service is null)
          return all;

        var completions = await service.GetCompletionsAsync(m_context.Document, m_context.Position, CompletionTrigger.Invoke);
        if (completions is null)
          return Enumerable.Empty<CompletionInfo>();

        var index = new Dictionary<string, CompletionInfo>(StringComparer.Ordinal);
        // Indexing by text keeps the first prebuilt entry for a duplicated keyword.
        foreach (var kw in all)
        {
          if (!index.ContainsKey(kw.Text))
            index[kw.Text] = kw;
        }

        var result = new List<CompletionInfo>();
        foreach (var item in completions.ItemsList)
        {
          // Only items the service tags as keywords are kept, in the service's order.
          if (!item.Tags.Contains("Keyword")) continue;
          var text = item.DisplayText;
          // A keyword missing from the prebuilt list gets sort number 9999, which places it after
          // every listed keyword with a lower index.
          result.Add(index.TryGetValue(text, out var existing) ? existing : new CompletionInfo(text, string.Empty, string.Empty, KEYWORD_SORT_PREFIX + "9999_" + text, text, CompletionKind.Keyword));
        }

        return result;
      }
      catch (Exception ex)
      {
        // Any failure is logged and the full keyword list is used instead, so completion still
        // produces keywords.
        RhinoCode.Logger.Error($"Error getting C# keywords at caret | {ex}");
        return all;
      }
    }

    private static bool IsDeclaredInScope (ISymbol symbol)
    {
      switch (symbol)
      {
        case ILocalSymbol: return true;
        case IParameterSymbol: return true;
        case IMethodSymbol method when MethodKind.LocalFunction == method.MethodKind: return true;
      }

      return false;
    }

    private static CompletionInfo CreateScopeCompletion (ISymbol symbol, CompletionKind kind)
    {
      var name = GetName(symbol);

      return new CompletionInfo(name, string.Empty, GetDescription(symbol), SCOPE_SORT_PREFIX + name, GetCommitText(symbol), kind);
    }
  }

  /// <summary>
  /// Provider used after a dot: recommended members without the tree's own types and local
  /// functions, optionally narrowed by a filter.
  /// </summary>
  protected class Members : Provider
  {
    protected readonly IProviderFilter m_filter;

    public Members (CompletionContext context) : base(context) { }
    public Members (CompletionContext context, IProviderFilter filter) : base(context) { m_filter = filter; }

    public override async Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      var cinfos = new List<CompletionInfo>();

      // includeLocals is false because locally declared types and functions are not members of the
      // expression before the dot.
      foreach (var symbol in await GetRecommendedSymbolsAsync(false))
      {
        if (TryParseCompletionKind(symbol, out var kind))
        {
          // Filter null or null success
          if (m_filter is null || m_filter.Passes(symbol, kind))
            cinfos.Add(CreateCompletion(symbol, kind));
        }
      }

      return cinfos;
    }
  }

  protected class Directive : Provider
  {
    private Directive () : base(null) { }
    public override Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      return Task.FromResult(s_directives.AsEnumerable());
    }

    /// <summary>
    /// Sort text groups the names: 0x for symbol definitions, 1x for regions and 3x for conditional
    /// sections, each in its usual order.
    /// </summary>
    private static readonly CompletionInfo[] s_directives = [
      new("define", string.Empty, string.Empty, "01", "define", CompletionKind.Keyword),
      new("undef", string.Empty, string.Empty, "02", "undef", CompletionKind.Keyword),
      new("region", string.Empty, string.Empty, "11", "region", CompletionKind.Keyword),
      new("endregion", string.Empty, string.Empty, "12", "endregion", CompletionKind.Keyword),
      new("if", string.Empty, string.Empty, "31", "if", CompletionKind.Keyword),
      new("elif", string.Empty, string.Empty, "32", "elif", CompletionKind.Keyword),
      new("else", string.Empty, string.Empty, "33", "else", CompletionKind.Keyword),
      new("endif", string.Empty, string.Empty, "34", "endif", CompletionKind.Keyword)
    ];

    public static Directive Provider { get; } = new Directive();

  }

  /// <summary>
  /// Lists only namespace-like symbols, for example after "using" or "namespace".
  /// </summary>
  protected class Namespace : Provider
  {
    public Namespace (CompletionContext context) : base(context) { }

    public override async Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      var cinfos = new List<CompletionInfo>();

      foreach (var symbol in await GetRecommendedSymbolsAsync())
      {
        if (TryParseCompletionKind(symbol, out var kind))
        {
          // The Module kind covers namespaces as well as assembly and module symbols; everything
          // else is skipped.
          if (CompletionKind.Module != kind)
            continue;

          // NOTE - namespaces are tough because each namespace is its own symbol on a per assembly basis
          // so, we display the name as `zlib` and set the commit text as `zlib`, but sort by the full namespace
          // to make sure we get all the results in one continuous section with proper indexing. :p
          // This fixes things like `System.Text.Encoding` not showing up after typing `E` in `using System.Te`
          var fullns = symbol.ToDisplayString(s_nsformat);
          cinfos.Add(new CompletionInfo(symbol.Name, string.Empty, string.Empty, GetNamespaceSortText(fullns), symbol.Name, kind));
        }
      }

      return cinfos;
    }

    protected virtual string GetNamespaceSortText (string name) { return name; }

    private static readonly SymbolDisplayFormat s_nsformat = SymbolDisplayFormat.FullyQualifiedFormat.WithGlobalNamespaceStyle(SymbolDisplayGlobalNamespaceStyle.Omitted);
  }

  /// <summary>
  /// Handles the right-hand side of an assignment or initializer. It lists values fitting the
  /// target type when that type is known, and otherwise lists symbols filtered by kind.
  /// </summary>
  protected class Assign : Provider
  {
    /// <summary>
    /// False for "var" declarations and untyped "new", where m_type stays null.
    /// </summary>
    protected readonly bool m_hasType;
    protected readonly bool m_isNew;
    protected readonly TypeSyntax m_type;
    /// <summary>
    /// Names being assigned. A local with one of these names is not offered, so "int x = " does not
    /// suggest x.
    /// </summary>
    protected readonly string[] m_ids;

    public Assign (CompletionContext context, SyntaxToken id, bool isNew = false) : base(context)
    {
      m_isNew = isNew;
      m_ids = [id.Text];
    }

    public Assign (CompletionContext context, IEnumerable<SyntaxToken> ids, bool isNew = false) : base(context)
    {
      m_isNew = isNew;
      m_ids = ids.Select(i => i.Text).ToArray();
    }

    public Assign (CompletionContext context, TypeSyntax type, SyntaxToken id, bool isNew = false) : base(context)
    {
      m_hasType = true;
      m_type = type;
      m_isNew = isNew;
      m_ids = [id.Text];
    }

    public Assign (CompletionContext context, TypeSyntax type, IEnumerable<SyntaxToken> ids, bool isNew = false) : base(context)
    {
      m_hasType = true;
      m_type = type;
      m_isNew = isNew;
      m_ids = ids.Select(i => i.Text).ToArray();
    }

    /// <summary>
    /// A null type, or a type whose name cannot be looked up, gives no targets and falls back to
    /// kind-based listing.
    /// </summary>
    public override Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      var types = GetTypeSymbols(m_type);

      if (types.Any())
        return GetSpecificCompletionsAsync(types.ToArray());

      return GetAnyCompletionsAsync();
    }

    /// <summary>
    /// After "new", only classes, structs and namespaces are listed. Otherwise interfaces, enums
    /// and variable-like kinds are listed too, while fields, properties and methods are left out.
    /// </summary>
    private bool CanShowOnAssignRightHand (CompletionKind kind)
    {
      if (m_isNew)
      {
        // NOTE - allow return type news if possible
        return kind == CompletionKind.Class || CompletionKind.Struct == kind || CompletionKind.Module == kind;
      }

      // NOTE - only show when new, or when we don't show this on creation lines
      return kind == CompletionKind.Class || CompletionKind.Struct == kind || CompletionKind.Interface == kind || CompletionKind.Enum == kind || CompletionKind.Module == kind || CompletionKind.Constant == kind || CompletionKind.Variable == kind || CompletionKind.Value == kind;
    }

    /// <summary>
    /// Kind-based listing for when no target type is known. When nothing was typed and this is not
    /// a "new", only the bool keywords (if any) are returned.
    /// </summary>
    private async Task<IEnumerable<CompletionInfo>> GetAnyCompletionsAsync ()
    {
      var sortIndex = 0;
      var cinfos = new List<CompletionInfo>();
      var needsKeywords = !TryAppendBoolKeywords(cinfos, ref sortIndex);

      // NOTE - Any completion `Foo f = $` would return
      // all symbols.
      if (m_context.NothingTyped && !m_isNew)
        return cinfos;

      foreach (var symbol in await GetRecommendedSymbolsAsync())
      {
        if (symbol is ILocalSymbol local && m_ids.Contains(local.Name)) continue;

        if (TryParseCompletionKind(symbol, out var kind) && CanShowOnAssignRightHand(kind))
        {
          // For unknown types, type name can appear after `Foo f = `, something like `Foo f = new F`, ints assignment to bools
          cinfos.Add(CreateCompletion(symbol, kind));
        }
      }

      // The keyword tail is added only when the target is not bool, since true and false already
      // cover that case.
      if (needsKeywords)
        TryAppendKeywords(cinfos, ref sortIndex);

      return cinfos;
    }
    /// <summary>
    /// Target-typed listing: bool keywords, array types after "new", fitting symbols numbered
    /// first, then the keyword tail.
    /// </summary>
    private async Task<IEnumerable<CompletionInfo>> GetSpecificCompletionsAsync (IEnumerable<ITypeSymbol> targets)
    {
      var sortIndex = 0;
      var cinfos = new List<CompletionInfo>();
      var needsKeywords = !TryAppendBoolKeywords(cinfos, ref sortIndex);
      TryAppendArrayTypeCompletions(cinfos, targets, ref sortIndex); // unless the input is an array type detection, keyword will always show after this and be duplicated by needsKeywords later

      // With nothing typed and no "new", only enum types that fit a target are listed, so "Color c
      // = " shows the enum type before anything is typed.
      var holdBackBaseUnknowns = m_context.NothingTyped && !m_isNew;

      // NOTE - var x = $ or above, where a type is passed along, we need to filter the options to only those valid, and also handle variables that are same type!
      foreach (var symbol in await GetRecommendedSymbolsAsync())
      {
        if (symbol is ILocalSymbol local && m_ids.Contains(local.Name)) continue;

        // NOTE - We want enum things named same as types, like Colors for `Color c = Colors.Red;`
        if (holdBackBaseUnknowns && !IsLikelyValue(symbol, targets)) continue;

        if (TryParseCompletionKind(symbol, out var kind) && CanShowOnAssignRightHand(kind))
        {
          foreach (var completion in CreateTypeCompletions(symbol, targets, kind, ref sortIndex))
          {
            cinfos.Add(completion);
          }
        }
      }

      // The keyword tail is skipped both for bool targets and while the list is held back.
      if (needsKeywords && !holdBackBaseUnknowns)
        TryAppendKeywords(cinfos, ref sortIndex);

      return cinfos;
    }

    /// <summary>
    /// Recognizes bool written as the keyword or as a "Boolean" or "bool" identifier; a qualified
    /// "System.Boolean" is not matched.
    /// </summary>
    private bool TryAppendBoolKeywords (List<CompletionInfo> completions, ref int sortIndex)
    {
      // NOTE - `Foo f = $` we need to show bools specifically here
      if (m_hasType)
      {
        if (m_type is PredefinedTypeSyntax p && p.Keyword.IsKind(SyntaxKind.BoolKeyword))
        {
          AppendBoolKeywords(completions, ref sortIndex);
          return true;
        }
        else if (m_type is IdentifierNameSyntax id)
        {
          switch (id.ToString())
          {
            case nameof(Boolean):
            case "bool":
              AppendBoolKeywords(completions, ref sortIndex);
              return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// After "new", each array target offers its display name, such as "Foo[]", committing the
    /// element name "Foo". Elements whose kind cannot be mapped are skipped.
    /// </summary>
    private bool TryAppendArrayTypeCompletions (List<CompletionInfo> completions, IEnumerable<ITypeSymbol> targets, ref int sortIndex)
    {
      bool appendedBracket = false;

      if (m_isNew)
      {
        // don't allow array creation on members or class identifiers for new arrays not assigned to a var
        // NOTE - Foo upper = new ClassType[$] - anywhere brackets can appear we show candidates with the appropriate commit
        foreach (var atype in targets.OfType<IArrayTypeSymbol>())
        {
          var type = GetElementType(atype);
          if (TryParseCompletionKind(type, out var kind))
          {
            var name = GetName(atype);
            var completion = new CompletionInfo(name, string.Empty, GetDescription(atype), $"{sortIndex:D4}_" + name, GetCommitText(atype), kind);

            completions.Add(completion);
            sortIndex++;
            appendedBracket = true;
          }
        }
      }

      return appendedBracket;
    }

    /// <summary>
    /// Adds value-producing keywords, none after "new". "new" and "default" get sort numbers and
    /// list first; the rest sort by name.
    /// </summary>
    private bool TryAppendKeywords (List<CompletionInfo> completions, ref int sortIndex)
    {
      // NOTE - only show `new Class` keywords by request, `Foo f = new $`
      if (m_isNew)
        return false;

      completions.Add(new CompletionInfo("new", string.Empty, string.Empty, $"{sortIndex:D4}_" + "new", "new", CompletionKind.Keyword));
      sortIndex++;
      completions.Add(new CompletionInfo("default", string.Empty, string.Empty, $"{sortIndex:D4}_" + "default", "default", CompletionKind.Keyword));
      sortIndex++;
      // NOTE - added remainder for completeness
      completions.Add(new CompletionInfo("await", string.Empty, string.Empty, "await", "await", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("delegate", string.Empty, string.Empty, "delegate", "delegate", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("null", string.Empty, string.Empty, "null", "null", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("sizeof", string.Empty, string.Empty, "sizeof", "sizeof", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("typeof", string.Empty, string.Empty, "typeof", "typeof", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("nameof", string.Empty, string.Empty, "nameof", "nameof", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("checked", string.Empty, string.Empty, "checked", "checked", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("unchecked", string.Empty, string.Empty, "unchecked", "unchecked", CompletionKind.Keyword));
      completions.Add(new CompletionInfo("stackalloc", string.Empty, string.Empty, "stackalloc", "stackalloc", CompletionKind.Keyword));

      return true;
    }
  }

  protected class Init : Provider
  {
    /// <summary>
    /// Postfixes for initializer members: a plain assignment, or an assignment followed by an
    /// opening brace for collection initialization.
    /// </summary>
    protected const string ASSIGN = " =";
    protected const string ASSIGN_COL = " = {";

    protected readonly ITypeSymbol m_type;
    /// <summary>
    /// Names already assigned in the initializer; "new Foo { A = 1, " holds A. Only simple
    /// identifier left-hand sides are collected.
    /// </summary>
    protected readonly string[] m_skip;

    public Init (CompletionContext context, ITypeSymbol type, IEnumerable<ExpressionSyntax> expressions) : base(context)
    {
      m_type = type;
      m_skip = expressions.OfType<AssignmentExpressionSyntax>().Select(e => e.Left).OfType<IdentifierNameSyntax>().Select(i => i.Identifier.Text).ToArray();
    }

    public override Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      var cinfos = new List<CompletionInfo>();
      // Lookup within the created type at the caret, keeping only public members.
      var symbols = m_context.Model.LookupSymbols(m_context.Position, m_type).Where(s => s.DeclaredAccessibility == Accessibility.Public);

      foreach (var symbol in symbols)
      {
        var name = GetName(symbol);
        if (m_skip.Contains(name)) continue;

        switch (symbol)
        {
          // Writable instance fields; static and readonly fields cannot appear in an object
          // initializer.
          case IFieldSymbol { IsStatic: false, IsReadOnly: false } field:
            cinfos.Add(CreateInitCompletion(name, field, CompletionKind.Field, ASSIGN));
            break;
          case IPropertySymbol prop:
            // A read-only property is still offered when its type supports collection
            // initialization: "List<int> Items { get; }" offers "Items = {". A settable collection
            // property gets the brace postfix too.
            var collectionInit = CanUseCollectionInit(m_context, prop.Type as INamedTypeSymbol);
            if (prop is { IsStatic: false } && (!prop.IsReadOnly || collectionInit))
              cinfos.Add(CreateInitCompletion(name, prop, CompletionKind.Property, collectionInit ? ASSIGN_COL : ASSIGN));
            break;
        }
      }

      return Task.FromResult(cinfos.AsEnumerable());
    }

    /// <summary>
    /// True when the type has an instance Add method, or an extension Add that reduces onto it; a
    /// null or non-named type gives false.
    /// </summary>
    protected static bool CanUseCollectionInit (CompletionContext context, INamedTypeSymbol type)
    {
      if (type is null)
        return false;

      var members = context.Model.LookupSymbols(context.Position, type, "Add").OfType<IMethodSymbol>().Where(m => m.MethodKind is MethodKind.Ordinary && !m.IsStatic);
      // Extension Add methods in scope are reduced to the type; ones that cannot apply reduce to
      // null and are dropped.
      var extensions = context.Model.LookupSymbols(context.Position, null, "Add").OfType<IMethodSymbol>().Where(m => m.IsExtensionMethod).Select(m => m.ReduceExtensionMethod(type)).Where(m => m is not null);
      return members.Concat(extensions).Any();
    }

    /// <summary>
    /// Display and commit text carry the postfix, as in "Name =", while the sort text is the bare
    /// name.
    /// </summary>
    protected static CompletionInfo CreateInitCompletion (string name, ISymbol symbol, CompletionKind kind, string initPostfix)
    {
      var desc = GetDescription(symbol);
      var commit = GetCommitText(symbol) + initPostfix;

      return new CompletionInfo(name + initPostfix, string.Empty, desc, name, commit, kind);
    }
  }

  /// <summary>
  /// Lists base-class members that the class at the caret can still override, each committing a
  /// generated override member over the given range.
  /// </summary>
  protected class Override : Provider
  {
    protected readonly ClassDeclarationSyntax m_declr;
    protected readonly TextRange m_range;

    public Override (CompletionContext context, ClassDeclarationSyntax declr, TextRange range) : base(context)
    {
      m_declr = declr;
      m_range = range;
    }

    public override Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      if (m_context.Model.GetDeclaredSymbol(m_declr) is { } ids)
      {
        var cinfos = new List<CompletionInfo>();
        // The class's own members are used to drop base members it already overrides.
        var members = ids.GetMembers();

        foreach (var symbol in GetOverridableProperties(ids, members))
          cinfos.Add(CreateCompletion(symbol));

        foreach (var symbol in GetOverridableMethods(ids, members))
          cinfos.Add(CreateCompletion(symbol));

        return Task.FromResult(cinfos.AsEnumerable());
      }

      return Task.FromResult(Enumerable.Empty<CompletionInfo>());
    }

    /// <summary>
    /// Properties sort with "0_", ahead of methods with "1_". The filter text is "override Name",
    /// which matches what the user has already typed.
    /// </summary>
    private CompletionInfo CreateCompletion (IPropertySymbol property)
    {
      var name = property.Name;
      var sort = "0_" + name;
      var show = "override " + name;
      var commit = GenerateCommitText(property);

      return new CompletionInfo(name, string.Empty, string.Empty, sort, show, commit, CompletionKind.Property, m_range);
    }

    private CompletionInfo CreateCompletion (IMethodSymbol method)
    {
      // Method names include the parameter list, such as "ToString()", so overloads become
      // distinct entries.
      var name = method.ToDisplayString(s_methodformat); // includes params
      string sort;
      switch (method.Name)
      {
        case "Equals":
        case "GetHashCode":
        case "GetType":
        case "ReferenceEquals":
        case "ToString":
        case "Dispose":
          // "_" orders after the digits that start the other override sort texts, so these common
          // object and disposal methods list last.
          sort = "_zzz_" + method.Name; // NOTE: all completions start with 0-9 chars, so we easily move these below everything
          break;
        default:
          sort = "1_" + method.Name;
          break;
      }
      var show = "override " + name;
      var commit = GenerateCommitText(method);

      return new CompletionInfo(name, string.Empty, string.Empty, sort, show, commit, CompletionKind.Method, m_range);
    }

    // Copied from https://github.com/dotnet/roslyn/blob/13d9fb9fb541cf1dd108c2c45ba69abd46439131/src/EditorFeatures/CSharp/OverridesAndConstraints/CSharpOverrideCompletionProvider.cs#L73
    private static IEnumerable<IPropertySymbol> GetOverridableProperties (INamedTypeSymbol classType, ImmutableArray<ISymbol> members)
    {
      // Walks the base chain from the nearest base upward. It keeps virtual, abstract or override
      // properties that are public or protected and not yet overridden here.
      var results = new List<IPropertySymbol>();
      var unsealedProperties = new HashSet<string>();
      INamedTypeSymbol? baseType = classType.BaseType;

      var implementedProperties = members.OfType<IPropertySymbol>().ToArray();

      while (baseType != null)
      {
        foreach (var prop in baseType.GetMembers().OfType<IPropertySymbol>())
        {
          if (prop.IsVirtual || prop.IsAbstract || prop.IsOverride)
          {
            if (!unsealedProperties.Contains(prop.ToDisplayString(s_format)))
            {
              if (prop.DeclaredAccessibility is Accessibility.Public or Accessibility.Protected)
              {
                if (!implementedProperties.Any(m => m.OverriddenProperty is IPropertySymbol overridden && SymbolEqualityComparer.Default.Equals(overridden, prop)))
                {
                  // A sealed override records its signature, so the same property further up, seen
                  // later in the walk, is not offered. With A.P virtual and B sealing it, a class
                  // deriving from B gets no P.
                  if (prop.IsSealed)
                    unsealedProperties.Add(prop.ToDisplayString(s_format));
                  else
                    results.Add(prop);
                }
              }
            }
          }
        }

        baseType = baseType.BaseType;
      }

      // Duplicates of the same symbol are removed.
      return results.ToHashSet<IPropertySymbol>(SymbolEqualityComparer.Default).AsEnumerable();
    }

    // Copied from https://github.com/dotnet/roslyn/blob/13d9fb9fb541cf1dd108c2c45ba69abd46439131/src/EditorFeatures/CSharp/OverridesAndConstraints/CSharpOverrideCompletionProvider.cs#L108
    private static IEnumerable<IMethodSymbol> GetOverridableMethods (INamedTypeSymbol classType, ImmutableArray<ISymbol> members)
    {
      // Same walk as for properties, also leaving out event add and remove accessors.
      var results = new List<IMethodSymbol>();
      var unsealedMethods = new HashSet<string>();
      INamedTypeSymbol? baseType = classType.BaseType;

      var implementedMethods = members.OfType<IMethodSymbol>().ToArray();

      while (baseType != null)
      {
        foreach (var method in baseType.GetMembers().OfType<IMethodSymbol>())
        {
          // NOTE: Abstract methods are always virtual
          if (method.IsVirtual || method.IsAbstract || method.IsOverride)
          {
            if (MethodKind.EventAdd != method.MethodKind &&
              MethodKind.EventRemove != method.MethodKind)
            {
              if (method.DeclaredAccessibility is Accessibility.Public or Accessibility.Protected)
              {
                if (!unsealedMethods.Contains(method.ToDisplayString(s_format)) &&
                  !implementedMethods.Any(m => m.OverriddenMethod is IMethodSymbol impl && SymbolEqualityComparer.Default.Equals(impl, method)))
                {
                  if (method.IsSealed)
                    unsealedMethods.Add(method.ToDisplayString(s_format));
                  else
                    results.Add(method);
                }
              }
            }
          }
        }

        baseType = baseType.BaseType;
      }

      return results.ToHashSet<IMethodSymbol>(SymbolEqualityComparer.Default).AsEnumerable();
    }

    /// <summary>
    /// Builds the committed property body. For a public virtual int Count with get and set, the
    /// lines are "public override int Count", "{", "\tget =&gt; base.Count;", "\tset =&gt;
    /// base.Count = value;" and "}", each ended by the platform newline.
    /// </summary>
    private static string GenerateCommitText (IPropertySymbol property)
    {
      var sb = new StringBuilder();

      if (TryGetAccess(property, out var access, false))
      {
        sb.Append(access);
        sb.Append(SPACE);
      }

      sb.Append("override ");
      sb.AppendLine(property.ToDisplayString(s_format));
      sb.AppendLine("{");
      sb.Append('\t');

      // An accessor keeps its own modifier only when it is non-public and differs from the
      // property's, as in "protected set"; public accessors get none because skipPublic is set.
      if (TryGetAccess(property.GetMethod, out var getAccess, true) && getAccess != access)
      {
        sb.Append(getAccess);
        sb.Append(SPACE);
      }

      sb.Append("get => base.");
      sb.Append(property.Name);
      sb.AppendLine(";");

      // Read-only properties get only the getter.
      if (!property.IsReadOnly)
      {
        sb.Append('\t');

        if (TryGetAccess(property.SetMethod, out var setAccess, true) && setAccess != access)
        {
          sb.Append(setAccess);
          sb.Append(SPACE);
        }

        sb.Append("set => base.");
        sb.Append(property.Name);
        sb.AppendLine(" = value;");
      }

      sb.Append('}');
      return sb.ToString();
    }

    /// <summary>
    /// Builds the committed method body. Abstract methods throw NotImplementedException; others
    /// forward every argument to base, so "protected override bool Try(int a, out string s)" gets
    /// the body "return base.Try(a, out s);".
    /// </summary>
    private static string GenerateCommitText (IMethodSymbol method)
    {
      var sb = new StringBuilder();

      if (TryGetAccess(method, out var access, false))
      {
        sb.Append(access);
        sb.Append(SPACE);
      }

      sb.Append("override ");
      sb.AppendLine(method.ToDisplayString(s_format));
      sb.AppendLine("{");
      sb.Append('\t');

      if (method.IsAbstract)
      {
        sb.AppendLine("throw new NotImplementedException();");
      }
      else
      {
        if (method.ReturnsVoid)
          sb.Append("base." + method.Name);
        else
          sb.Append("return base." + method.Name);

        sb.Append('(');
        // Arguments are passed in declaration order with their modifier and separated by ", "; no
        // separator follows the last one.
        for (int i = 0; i < method.Parameters.Length; i++)
        {
          var param = method.Parameters[i];
          switch (param.RefKind)
          {
            case RefKind.Ref:
              sb.Append("ref ");
              break;
            case RefKind.In:
              sb.Append("ref readonly ");
              break;
            case RefKind.Out:
              sb.Append("out ");
              break;
          }
          sb.Append(param.Name);
          if (i != method.Parameters.Length - 1)
            sb.Append(", ");
        }
        sb.AppendLine(");");
      }

      sb.Append('}');
      return sb.ToString();
    }

    /// <summary>
    /// Maps declared accessibility to its keywords. With skipPublic, public yields nothing;
    /// accessibilities outside the cases, such as NotApplicable, give false.
    /// </summary>
    private static bool TryGetAccess (ISymbol s, out string access, bool skipPublic = false)
    {
      access = null;
      switch (s.DeclaredAccessibility)
      {
        case Accessibility.Public:
          if (!skipPublic)
          {
            access = "public";
            return true;
          }
          break;
        case Accessibility.Private:
          access = "private";
          return true;
        case Accessibility.Protected:
          access = "protected";
          return true;
        case Accessibility.Internal:
          access = "internal";
          return true;
        case Accessibility.ProtectedOrInternal:
          access = "protected internal";
          return true;
        case Accessibility.ProtectedAndInternal:
          access = "private protected";
          return true;
      }
      return false;
    }

    /// <summary>
    /// Declaration text for generated members, also used as the key for sealed signatures:
    /// parameters with ref kinds and types, and special types as keywords.
    /// </summary>
    private static readonly SymbolDisplayFormat s_format = SymbolDisplayFormat.MinimallyQualifiedFormat.WithMemberOptions(SymbolDisplayMemberOptions.IncludeParameters | SymbolDisplayMemberOptions.IncludeRef | SymbolDisplayMemberOptions.IncludeType).WithMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.UseSpecialTypes);
    /// <summary>
    /// Display name for override entries: the name and parameters, without the return type.
    /// </summary>
    private static readonly SymbolDisplayFormat s_methodformat = SymbolDisplayFormat.MinimallyQualifiedFormat.WithMemberOptions(SymbolDisplayMemberOptions.IncludeParameters).WithMiscellaneousOptions(SymbolDisplayMiscellaneousOptions.UseSpecialTypes);
  }

  /// <summary>
  /// Lists values for the argument being typed in a call, based on the parameter at that index
  /// across the candidate overloads.
  /// </summary>
  protected class Invoke : Provider
  {
    protected readonly IMethodSymbol[] m_overloads;
    protected readonly bool? m_isRef;
    protected readonly int m_index = -1;

    public Invoke (CompletionContext context, IEnumerable<IMethodSymbol> overloads, int index, bool? isRef) : base(context)
    {
      m_overloads = overloads.ToArray();
      m_index = index;
      m_isRef = isRef;
    }

    /// <summary>
    /// Gathers ref and out keywords, bool keywords and target types from every overload that has a
    /// parameter at the index, then lists recommended symbols against those targets.
    /// </summary>
    public override async Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      var cinfos = new List<CompletionInfo>();
      var sortIndex = 0;
      var ref_done = false;
      var out_done = false;
      var bool_done = false;
      var targets = new HashSet<ITypeSymbol>(SymbolEqualityComparer.Default);

      // NOTE: get the correct arg count
      var overloads = m_overloads.Where(c => c.Parameters.Length > m_index).ToArray();

      // Overloads with too few parameters are dropped, including ones that would take the argument
      // through a params array; if none are left, the result is empty.
      foreach (var method in overloads)
      {
        var param = method.Parameters[m_index];

        if (m_isRef is true && param.RefKind != RefKind.Ref && param.RefKind != RefKind.Out)
          continue;

        var type = param.Type;
        switch (param.RefKind)
        {
          // NOTE - This does not show up in completions for invocations because `AsSpan` has no partial named symbol etc. We have to type ref out etc ourselfs with nothing more, then we go from there
          case RefKind.Ref:
            // "ref" is offered once, however many overloads want it, and only while no ref or out
            // has been typed.
            if (m_isRef is not true && !ref_done)
            {
              ref_done = true;
              cinfos.Add(new CompletionInfo("ref", string.Empty, string.Empty, $"{sortIndex:D4}_" + "ref", "ref", CompletionKind.Keyword));
              sortIndex++;
            }
            break;
          case RefKind.Out:
            if (m_isRef is not true && !out_done)
            {
              out_done = true;
              cinfos.Add(new CompletionInfo("out", string.Empty, string.Empty, $"{sortIndex:D4}_" + "out", "out", CompletionKind.Keyword));
              sortIndex++;

              // NOTE: Returns a completion that has text inserted like "out var ", so that in the else branch
              // the completion is based on the var's type. Make sure things are properly ordered in the set.
              var val = "out " + type.ToDisplayString(s_signatureFormat) + " "; // if `SPACE` is after expected
              // "out T " pre-fills the declared type, as in "out int ", so the next completion
              // works from that type.
              cinfos.Add(new CompletionInfo(val, string.Empty, string.Empty, $"{sortIndex:D4}_" + val, val, CompletionKind.Snippet));
              sortIndex++;
            }
            break;
        }
        // NOTE - special bools
        if (type.SpecialType == SpecialType.System_Boolean && !bool_done)
        {
          bool_done = true;
          AppendBoolKeywords(cinfos, ref sortIndex);
          // The extra increment leaves a gap in the sort numbers, which is harmless because only
          // relative order matters.
          sortIndex++;
        }
        // Targets collect every overload's parameter type at the index, so a symbol fitting any of
        // them is listed first.
        targets.Add(type);
      }

      var nothingTyped = m_context.NothingTyped;

      if (overloads.Length > 0)
      {
        foreach (var symbol in await GetRecommendedSymbolsAsync())
        {
          // NOTE - in method params always suggest things like explicit casts
          // `Point<int> p => Point<int> a = (Point<int>)p;`
          // `int i => int c = (int)i;`
          if (nothingTyped && !IsExpectedArgument(symbol, targets)) continue;

          if (TryParseCompletionKind(symbol, out var kind))
          {
            foreach (var completion in CreateTypeCompletions(symbol, targets, kind, ref sortIndex))
            {
              cinfos.Add(completion);
            }
          }
        }
      }

      return cinfos;
    }

    /// <summary>
    /// With nothing typed, only these pass: enum types fitting a target, and locals of a fitting
    /// type once ref or out has been typed.
    /// </summary>
    private bool IsExpectedArgument (ISymbol symbol, IEnumerable<ITypeSymbol> targets)
    {
      switch (symbol)
      {
        case ITypeSymbol: return IsLikelyValue(symbol, targets);
        case ILocalSymbol lv when m_isRef is true: return targets.Any(t => IsAssignableTo(lv.Type, t)); // `ref value` param requires type to fit
      }
      return false;
    }
  }

  /// <summary>
  /// Lists values for a case label against the switch expression's type. With nothing typed, only
  /// fitting enum types show, and those then expand to their members.
  /// </summary>
  protected class Case : Provider
  {
    protected readonly ITypeSymbol m_type;
    public Case (CompletionContext context, ITypeSymbol type) : base(context) { m_type = type; }

    public override async Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      var sortIndex = 0;
      var cinfos = new List<CompletionInfo>();
      TryAppendBoolKeywords(cinfos, ref sortIndex);

      var holdBack = m_context.NothingTyped;
      ITypeSymbol[] targets = [m_type];
      // NOTE - case `Color.|` will return a color with our enum type as the argument since it returns `Any` with targets of actual type
      foreach (var symbol in await GetRecommendedSymbolsAsync())
      {
        // NOTE - We want enum things named same as types, like Colors for `Color c = Colors.Red;`
        if (holdBack && !IsLikelyValue(symbol, targets)) continue;

        if (TryParseCompletionKind(symbol, out var kind))
        {
          foreach (var completion in CreateTypeCompletions(symbol, targets, kind, ref sortIndex))
          {
            cinfos.Add(completion);
          }
        }
      }

      return cinfos;
    }

    private bool TryAppendBoolKeywords (IList<CompletionInfo> completions, ref int sortIndex)
    {
      // NOTE - `Foo f = $` we need to show bools specifically here
      if (m_type.SpecialType == SpecialType.System_Boolean)
      {
        AppendBoolKeywords(completions, ref sortIndex);
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Lists values for a return statement against the enclosing return type; without a type, as for
  /// void, nothing is listed.
  /// </summary>
  protected class Return : Provider
  {
    protected readonly bool m_hasType;
    protected readonly TypeSyntax m_type;

    public Return (CompletionContext context) : base(context) { }
    public Return (CompletionContext context, TypeSyntax type) : base(context) { m_hasType = true; m_type = type; }


    public override Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      // A type that cannot be looked up also gives an empty list rather than kind-based listing.
      var types = GetTypeSymbols(m_type);

      if (types.Any())
        return GetSpecificCompletionsAsync(types.ToArray());

      return Task.FromResult(Enumerable.Empty<CompletionInfo>());
    }

    private async Task<IEnumerable<CompletionInfo>> GetSpecificCompletionsAsync (IEnumerable<ITypeSymbol> targets)
    {
      var sortIndex = 0;
      var cinfos = new List<CompletionInfo>();
      TryAppendBoolKeywords(cinfos, ref sortIndex);
      var holdBackBaseUnknowns = m_context.NothingTyped;

      foreach (var symbol in await GetRecommendedSymbolsAsync())
      {
        // With nothing typed, only fitting enum types pass; otherwise every mappable symbol is
        // built against the targets.
        if (!holdBackBaseUnknowns || IsLikelyValue(symbol, targets))
        {
          if (TryParseCompletionKind(symbol, out var kind))
          {
            foreach (var completion in CreateTypeCompletions(symbol, targets, kind, ref sortIndex))
            {
              cinfos.Add(completion);
            }
          }
        }
      }

      return cinfos;
    }

    private bool TryAppendBoolKeywords (IList<CompletionInfo> completions, ref int sortIndex)
    {
      // Only the "bool" keyword form is recognized here, not a "Boolean" identifier.
      if (m_hasType && m_type is PredefinedTypeSyntax p && p.Keyword.IsKind(SyntaxKind.BoolKeyword))
      {
        AppendBoolKeywords(completions, ref sortIndex);
        return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Lists candidates for a base list: unsealed classes and interfaces, plus namespaces for
  /// qualified names.
  /// </summary>
  protected class Bases : Provider
  {
    public Bases (CompletionContext context) : base(context) { }


    public override async Task<IEnumerable<CompletionInfo>> GetCompletionsAsync ()
    {
      var cinfos = new List<CompletionInfo>();

      foreach (var symbol in await GetRecommendedSymbolsAsync())
      {
        if (TryParseCompletionKind(symbol, out var kind))
        {
          if (!Filter.Passes(symbol, kind))
            continue;

          cinfos.Add(CreateCompletion(symbol, kind));
        }
      }

      return cinfos;
    }

    /// <summary>
    /// Shared filter instance, also used after a dot inside a base list.
    /// </summary>
    public static IProviderFilter Filter { get; } = new F();

    private sealed class F : IProviderFilter
    {
      public bool Passes (ISymbol symbol, CompletionKind kind)
      {
        switch (kind)
        {
          case CompletionKind.Class:
          case CompletionKind.Interface:
            // Symbols that are not named types count as unsealed and pass.
            return false == ((symbol as INamedTypeSymbol)?.IsSealed ?? false);
          case CompletionKind.Module:
            return true;
        }

        return false;
      }
    }
  }

  #endregion

  #region Documentation

  private class DocumentationItem
  {
    public string Name { get; }
    public string Documentation { get; }
    public DocumentationItem (string name, string documentation)
    {
      Name = name;
      Documentation = documentation;
    }
  }

  /// <summary>
  /// Mutable form used while parsing. Its Name is set when the element opens, and text is appended
  /// to Documentation until another element takes over.
  /// </summary>
  private class DocumentationItemBuilder
  {
    public string Name { get; set; }
    public StringBuilder Documentation { get; set; }
    public DocumentationItemBuilder ()
    {
      Documentation = new StringBuilder();
    }

    public DocumentationItem ConvertToDocumentedObject ()
    {
      return new DocumentationItem(Name, Documentation.ToString());
    }
  }

  /// <summary>
  /// Parsed documentation comment, split into summary, parameter, type parameter, returns, remarks,
  /// example, value and exception texts.
  /// </summary>
  private class DocumentationComment
  {
    /// <summary>
    /// Shared instance in which every text and every array is empty; it is returned for missing or
    /// unreadable XML.
    /// </summary>
    public static DocumentationComment Empty { get; } = new DocumentationComment();

    public string SummaryText { get; }
    public DocumentationItem[] TypeParamElements { get; }
    public DocumentationItem[] ParamElements { get; }
    public string ReturnsText { get; }
    public string RemarksText { get; }
    public string ExampleText { get; }
    public string ValueText { get; }

    public DocumentationItem[] Exception { get; }

    public DocumentationComment (
        string summaryText = "",
        DocumentationItem[] typeParamElements = null,
        DocumentationItem[] paramElements = null,
        string returnsText = "",
        string remarksText = "",
        string exampleText = "",
        string valueText = "",
        DocumentationItem[] exception = null)
    {
      SummaryText = summaryText;
      TypeParamElements = typeParamElements ?? [];
      ParamElements = paramElements ?? [];
      ReturnsText = returnsText;
      RemarksText = remarksText;
      ExampleText = exampleText;
      ValueText = valueText;
      Exception = exception ?? [];
    }

    /// <summary>
    /// Reads the XML node by node and directs text into the builder chosen by the most recent
    /// recognized element. The target stays set after that element closes, and references are
    /// converted into short names.
    /// </summary>
    public static DocumentationComment From (string xmlDocumentation, string lineEnding)
    {
      if (string.IsNullOrEmpty(xmlDocumentation)) return Empty;

      // Wrapping in a root element lets XML with several top-level elements be read as one
      // document.
      var reader = new StringReader("<docroot>" + xmlDocumentation + "</docroot>");
      var summary = new StringBuilder();
      var typeParamDictionary = new List<DocumentationItemBuilder>();
      var paramDictionary = new List<DocumentationItemBuilder>();
      var returns = new StringBuilder();
      var remarks = new StringBuilder();
      var example = new StringBuilder();
      var value = new StringBuilder();
      var exceptionDictionary = new List<DocumentationItemBuilder>();

      try
      {
        using var xmlReader = XmlReader.Create(reader);
        xmlReader.Read();
        string name = null;
        StringBuilder currStringBuilder = null;
        string finishText = null;

        do
        {
          if (xmlReader.NodeType == XmlNodeType.Element)
          {
            // Element names are compared in lower case, so "Summary" and "summary" are handled
            // alike.
            name = xmlReader.Name.ToLowerInvariant();
            switch (name)
            {
              case "filterpriority":
                xmlReader.Skip();
                continue;
              case "since":
                // Text after a "since" element is dropped until another element sets a target.
                currStringBuilder = null;
                continue;
              case "remarks":
                currStringBuilder = remarks;
                continue;
              case "example":
                currStringBuilder = example;
                continue;
              case "exception":
                // Exception entries take their name from the cref, so
                // "T:System.ArgumentNullException" becomes "ArgumentNullException".
                var exception = new DocumentationItemBuilder();
                exception.Name = GetCref(xmlReader["cref"]).TrimEnd();
                currStringBuilder = exception.Documentation;
                exceptionDictionary.Add(exception);
                continue;
              case "returns":
                currStringBuilder = returns;
                continue;
              case "summary":
                currStringBuilder = summary;
                continue;
              case "seealso":
              case "see":
              case "xref":
                if (name == "seealso")
                {
                  currStringBuilder?.Append("See also: ");
                }
                // The display text is the shortened cref or, for "see", a langword such as "null".
                // Xref elements use their uid with any trailing '*' removed.
                string displayText = name == "xref" ? GetCref(xmlReader["uid"]?.TrimEnd('*')) : GetCref(xmlReader["cref"]) + xmlReader["langword"];
                // An empty element is written at once. For an element with content, the text is
                // kept pending and used at the end element only if no inner text arrived.
                if (xmlReader.IsEmptyElement)
                {
                  if (null != currStringBuilder)
                    currStringBuilder.Append(displayText);
                }
                else
                  finishText = displayText;
                continue;
              case "paramref":
                if (null != currStringBuilder)
                  currStringBuilder.Append(xmlReader["name"]);
                continue;
              case "param":
                var param = new DocumentationItemBuilder();
                // Parameter names are trimmed line by line so they match symbol names in
                // GetParameterText.
                param.Name = TrimMultiLineString(xmlReader["name"], lineEnding);
                currStringBuilder = param.Documentation;
                paramDictionary.Add(param);
                continue;
              case "typeparamref":
                if (null != currStringBuilder)
                  currStringBuilder.Append(xmlReader["name"]);
                continue;
              case "typeparam":
                var typeParam = new DocumentationItemBuilder();
                typeParam.Name = TrimMultiLineString(xmlReader["name"], lineEnding);
                currStringBuilder = typeParam.Documentation;
                typeParamDictionary.Add(typeParam);
                continue;
              case "value":
                currStringBuilder = value;
                continue;
              case "para":
              case "br":
                // Paragraph and line-break elements insert the requested line ending into the
                // current text.
                if (null != currStringBuilder)
                  currStringBuilder.Append(lineEnding);
                continue;
              default:
                // Unlisted elements such as "c" or "code" do not change the target, so their text
                // flows into the surrounding section.
                continue;
            }
          }
          else if (xmlReader.NodeType == XmlNodeType.Text && currStringBuilder is not null)
          {
            finishText = null;
            // Text directly after a "code" element start is kept verbatim; all other text has its
            // whitespace collapsed by AppendText.
            if (string.Equals(name, "code", StringComparison.OrdinalIgnoreCase))
            {
              // XmlReader has turned "\n    \n    \n" to "\n\n\n"
              currStringBuilder.Append(xmlReader.Value);
            }
            else
            {
              // XmlReader turns "\t" into " "
              AppendText(currStringBuilder, xmlReader.Value, lineEnding);
            }
          }
          else if (xmlReader.NodeType == XmlNodeType.EndElement)
          {
            // Pending see or xref text is appended when its element closes without inner text.
            if (finishText is not null)
              currStringBuilder?.Append(finishText);
            finishText = null;
          }
        } while (xmlReader.Read());
      }
      catch (Exception)
      {
        // Malformed XML discards everything parsed so far and returns the empty comment.
        return Empty;
      }

      return new DocumentationComment(summary.ToString(), [.. typeParamDictionary.Select(s => s.ConvertToDocumentedObject())], [.. paramDictionary.Select(s => s.ConvertToDocumentedObject())], returns.ToString(), remarks.ToString(), example.ToString(), value.ToString(), [.. exceptionDictionary.Select(s => s.ConvertToDocumentedObject())]);
    }

    /// <summary>
    /// Exact, case-sensitive name match. The first matching param element wins, and a missing one
    /// gives an empty string.
    /// </summary>
    public string GetParameterText (string name)
    {
      return Array.Find(ParamElements, parameter => parameter.Name == name)?.Documentation ?? string.Empty;
    }

    public string GetTypeParameterText (string name)
    {
      return Array.Find(TypeParamElements, typeParam => typeParam.Name == name)?.Documentation ?? string.Empty;
    }

    /// <summary>
    /// Collapses each whitespace run to one space and drops leading space when the builder is empty
    /// or already ends in a space or the line ending. "Gets" followed by "\n   the value " becomes
    /// "Gets the value ".
    /// </summary>
    private static void AppendText (StringBuilder sb, string value, string lineEnding)
    {
      var appendValue = Regex.Replace(value, @"\s+", " ");
      // The tail comparison reads the last lineEnding.Length characters, clamped so that a shorter
      // builder compares its whole content.
      if (sb.Length == 0 || sb[sb.Length - 1] == ' '
          || sb.ToString(Math.Max(0, sb.Length - lineEnding.Length), Math.Min(sb.Length, lineEnding.Length)) == lineEnding)
        appendValue = appendValue.TrimStart();

      sb.Append(appendValue);
    }

    /// <summary>
    /// Splits on "\n" and "\r\n", drops empty lines, trims each line and rejoins with the given
    /// line ending; the trim also removes any stray "\r".
    /// </summary>
    private static string TrimMultiLineString (string input, string lineEnding)
    {
      var tokens = input.Split(["\n", "\r\n"], StringSplitOptions.RemoveEmptyEntries);
      return string.Join(lineEnding, tokens.Select(l => l.Trim()));
    }

    /// <summary>
    /// Shortens a cref for display by dropping the kind prefix such as "T:", any parameter list and
    /// the generic arity. Types, namespaces and unprefixed names keep only their last segment:
    /// "T:System.Collections.Generic.List`1" gives "List". Members keep type and name:
    /// "M:System.String.Join(System.String,System.String[])" gives "String.Join". Null or blank
    /// input gives "".
    /// </summary>
    private static string GetCref (string cref)
    {
      if (cref == null || cref.Trim().Length == 0) return "";

      // Convert cref value (ex: T:Full.TypeName) into qualified type name
      //
      // NOTE: Some fully-qualified types may not be qualified
      // enough for some documents (e.g. a namespace may not have a System using, but won't properly be `System.Console`)
      //
      bool isAssumeStripCrefType = cref.Length > 2 && cref[1] == ':' && cref[0] is not 'T' and not 'N';
      // Members, and any other one-letter prefix except "T:" and "N:", keep their containing type
      // in the result.
      string stripCref = cref.Length > 2 && cref[1] == ':' ? cref.Substring(2) : cref;
      int parenPos = stripCref.IndexOf('(');
      if (parenPos >= 0)
        stripCref = stripCref.Substring(0, parenPos);
      // Removes arity markers such as "`1" or "``2".
      string normalized = Regex.Replace(stripCref, @"`+\d+", string.Empty);
      string[] parts = normalized.Split('.');
      if (parts.Length == 1)
        return normalized;
      // A name without dots, such as "Foo", comes back as is.
      if (isAssumeStripCrefType)
        return parts[^2] + "." + parts[^1];

      return parts[^1];
    }
  }
  #endregion
}
