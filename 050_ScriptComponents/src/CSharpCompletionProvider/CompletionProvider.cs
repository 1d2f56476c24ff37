/*
 * Answers C# completion and signature-help requests for a script editor. Each request parses the
 * whole text, compiles it with the stored references and usings, and queries Roslyn's semantic
 * model at the caret. Completion chooses its candidate symbols from the token just before the
 * caret: members after a dot, otherwise the symbols in scope. It then removes duplicate names and
 * asks Functions for sort keys and preselection. Signature help finds the nearest enclosing
 * argument list and lists the overloads or public constructors it could call. Instances keep no
 * per-request state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ed.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpCompletionProvider
{
  /// <summary>
  /// C# completion and signature help for the script editor, on Roslyn's semantic model of the editor's
  /// whole text compiled against the script's assemblies. Members of the expression before a dot, or
  /// the symbols in scope; ranked and preselected by <see cref="Functions"/>.
  /// </summary>
  public class CompletionProvider
  {
    /// <summary>
    /// Built once per provider, so every request compiles against the same assemblies.
    /// </summary>
    private readonly List<MetadataReference> _references;
    /// <summary>
    /// Passed to the compilation options as global usings, so namespaces the text does not import
    /// still resolve.
    /// </summary>
    private readonly IList<string> _usings;

    private CompletionProvider(IList<string> usings, IEnumerable<string> assemblyLocations)
    {
      _usings = usings;
      // CreateFromFile reads each path now, so a path that cannot be loaded makes Create throw,
      // not a later request.
      _references = assemblyLocations.Select(path => (MetadataReference)MetadataReference.CreateFromFile(path)).ToList();
    }

    /// <summary>
    /// Loads the compiler once, so the first completion does not wait for it.
    /// </summary>
    public static void Init()
    {
      // Parsing an empty text is enough to load the Roslyn parser assemblies.
      CSharpSyntaxTree.ParseText(string.Empty);
    }

    public static CompletionProvider Create(IList<string> usings, IEnumerable<string> assemblyLocations)
    {
      return new CompletionProvider(usings, assemblyLocations);
    }

    /// <summary>
    /// Completions at a 0-based line and column of the text.
    /// </summary>
    public Task<List<CompletionItem>> GetCompletion(string code, int line, int column, int triggerLength, char trigger)
    {
      var (model, tree) = Analyze(code);
      var position = tree.GetText().Lines[Math.Max(0, Math.Min(line, tree.GetText().Lines.Count - 1))].Start + column;
      position = Math.Max(0, Math.Min(position, code.Length));
      // Position minus one finds the token that ends at the caret: with the caret right after
      // "x.", this is the dot.
      var token = tree.GetRoot().FindToken(Math.Max(0, position - 1));
      var lineText = tree.GetText().Lines.GetLineFromPosition(position).ToString();
      var isUsing = Functions.LineIsAUsingDirective(lineText);

      IEnumerable<ISymbol> symbols;
      // For "Math." the expression names a type, so its static members are listed; for "name." on
      // a string it has no such symbol, so the members of its type are listed.
      if (token.IsKind(SyntaxKind.DotToken) && token.Parent is MemberAccessExpressionSyntax access)
      {
        var target = model.GetSymbolInfo(access.Expression).Symbol as INamespaceOrTypeSymbol ?? model.GetTypeInfo(access.Expression).Type;
        symbols = target == null ? Enumerable.Empty<ISymbol>() : model.LookupSymbols(position, target);
      }
      else if (token.IsKind(SyntaxKind.DotToken) && token.Parent is QualifiedNameSyntax qualified)
      {
        // A qualified name such as "System.Collections." in a using line only looks at the left
        // part as a namespace or type.
        var target = model.GetSymbolInfo(qualified.Left).Symbol as INamespaceOrTypeSymbol;
        symbols = target == null ? Enumerable.Empty<ISymbol>() : model.LookupSymbols(position, target);
      }
      else
      {
        // On a using line, only namespaces and types are offered, since nothing else can follow
        // "using".
        symbols = isUsing ? model.LookupNamespacesAndTypes(position) : model.LookupSymbols(position);
      }

      // The text before the caret is what Functions.Preselect compares each name with.
      var before = code.Substring(0, position);
      // Grouping by name keeps the first symbol of each group, so an overloaded method appears
      // once, with the first overload's detail.
      var items = symbols
        .Where(s => s.CanBeReferencedByName)
        .GroupBy(s => s.Name)
        .Select(g => g.First())
        .Select(s =>
        {
          var detail = (s.Kind == SymbolKind.Local ? "(local variable) " : s.Kind == SymbolKind.Parameter ? "(parameter) " : string.Empty) + s.ToDisplayString();
          return new CompletionItem
          {
            Label = s.Name,
            Kind = s.Kind.ToString(),
            Detail = detail,
            SortText = Functions.sortText(s.Kind == SymbolKind.Namespace ? "namespace " + detail : detail, s.Name, isUsing),
            InsertText = s.Name,
            Preselect = Functions.Preselect(before, s.Name)
          };
        })
        .OrderBy(i => i.SortText, StringComparer.Ordinal)
        .ToList();
      // All the work is done synchronously; the returned task is already complete.
      return Task.FromResult(items);
    }

    /// <summary>
    /// The signatures of the call around a 0-based offset of the text: the active parameter, the
    /// active signature and each signature as (index, label, description, parameters as (documentation, label)).
    /// </summary>
    public Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)> ProvideSignatureHelp(string code, int offset)
    {
      var (model, tree) = Analyze(code);
      offset = Math.Max(0, Math.Min(offset, code.Length));
      // The nearest argument list that encloses the token before the offset is the call that gets
      // help, which matters for nested calls.
      var arguments = tree.GetRoot().FindToken(Math.Max(0, offset - 1)).Parent?.AncestorsAndSelf().OfType<ArgumentListSyntax>().FirstOrDefault();
      var signatures = new List<(int, string, string, IList<(string, string)>)>();
      if (arguments == null)
        return Task.FromResult((0, 0, (IList<(int, string, string, IList<(string, string)>)>)signatures));

      // A call gets its whole member group, so every overload is listed; "new T(" gets T's public
      // instance constructors; any other argument list gets nothing.
      var methods = arguments.Parent is InvocationExpressionSyntax invocation
        ? model.GetMemberGroup(invocation.Expression).OfType<IMethodSymbol>()
        : arguments.Parent is ObjectCreationExpressionSyntax creation && model.GetTypeInfo(creation).Type is INamedTypeSymbol type
          ? type.InstanceConstructors.Where(c => c.DeclaredAccessibility == Accessibility.Public)
          : Enumerable.Empty<IMethodSymbol>();
      foreach (var method in methods)
      {
        var parameters = method.Parameters.Select(p => (p.ToDisplayString(), p.Name)).ToList();
        // The index is the signature's place in this list; the documentation is empty when the
        // symbol has none.
        signatures.Add((signatures.Count, method.ToDisplayString(), method.GetDocumentationCommentXml() ?? string.Empty, (IList<(string, string)>)parameters));
      }

      var spans = arguments.Arguments.Select(a => (a.Span.Start, a.Span.End));
      var active = Functions.ActiveParameterIndex(spans, offset);
      // The active signature is always reported as 0, the first entry.
      return Task.FromResult((active, 0, (IList<(int, string, string, IList<(string, string)>)>)signatures));
    }

    private (SemanticModel, SyntaxTree) Analyze(string code)
    {
      // A null text is parsed as empty, so requests never fail on null.
      var tree = CSharpSyntaxTree.ParseText(code ?? string.Empty);
      // Every request builds a fresh library compilation, so no state carries over between calls.
      var compilation = CSharpCompilation.Create("Completion", new[] { tree }, _references,
        new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, usings: _usings));
      return (compilation.GetSemanticModel(tree), tree);
    }
  }
}
