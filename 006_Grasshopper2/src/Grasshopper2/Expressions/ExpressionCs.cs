/*
 * Turns a formula written with mathematical symbols into C# source for a `CompiledExpression`
 * class, then compiles that source in memory with Roslyn. The text passes through fixed stages in
 * order: user comments are removed, exotic symbols become marker comments or plain C#, a lone
 * expression gets `return` and `;`, the result is pasted into a class template, and the text is
 * parsed. Syntax rewriters then turn the markers into calls to `Grasshopper2.Expressions.Methods`,
 * map shorthand method names, and declare each unresolved identifier as a `dynamic` local read
 * from the resolver. The markers must be written before parsing because the rewriters read them
 * back from trailing comment trivia. `CSharpifySyntax` throws on failure, while
 * `TryCSharpifyAsBestAsPossible` returns the text of the last stage that worked plus a comment
 * naming the stage that failed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;

namespace Grasshopper2.Expressions
{
  public static class ExpressionCs
  {
    #region compiling

    /// <summary>
    /// Characters that, as the first non-whitespace character after '!', show that an operand
    /// follows, so the '!' is read as logical not rather than a factorial.
    /// </summary>
    static readonly char[] _noFactorial = "(_".ToCharArray();
    /// <summary>
    /// Characters that, as the first non-whitespace character after '!', show that no operand
    /// follows, so the '!' is a postfix factorial.
    /// </summary>
    static readonly HashSet<char> _yesFactorial = new HashSet<char>(",.:;)]+-*/<>=~%");
    /// <summary>
    /// Runs of these superscript digits are wrapped in a marker comment and later become a `Raise`
    /// call with an integer exponent.
    /// </summary>
    static readonly HashSet<char> _superscript = new HashSet<char>("⁰¹²³⁴⁵⁶⁷⁸⁹");
    /// <summary>
    /// Symbols rewritten by `ConsumeExoticConstants`: pi and phi stay as identifiers, and the
    /// fractions become decimal literals or exact divisions.
    /// </summary>
    static readonly HashSet<char> _constants = new HashSet<char>("πφɸ½¼¾⅓⅔⅛⅜⅝⅞");
    /// <summary>
    /// Lookup used by `ShorthandRewriter`, keyed by the source text of an invocation target.
    /// </summary>
    static readonly MethodMap _methodMap = new MethodMap();

    /// <summary>
    /// Compiles the tree as a DLL against the standard references plus file references to the
    /// standard assemblies. Emitting goes to memory and the bytes are loaded as a new assembly, so
    /// every call loads another assembly. On failure it throws `CompilationException` with a
    /// plain-language message.
    /// </summary>
    internal static Assembly CompileCode(SyntaxTree code)
    {
      if (code == null)
        throw new ArgumentNullException(nameof(code));

      var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary);

      var references = new List<MetadataReference>(CodeCompiler.StandardReferences);
      foreach (var assembly in CodeCompiler.StandardAssemblies)
        references.Add(MetadataReference.CreateFromFile(assembly));

      var compilation = CSharpCompilation.Create("ExpressionCS", new[] { code }, references, options);

      using (var ms = new MemoryStream())
      {
        var emitResult = compilation.Emit(ms);
        if (!emitResult.Success)
          throw new CompilationException(DescribeCompilationFailure(emitResult.Diagnostics));

        ms.Seek(0, SeekOrigin.Begin);
        // The emitted image is loaded from its bytes, so no file is written to disk.
        return Assembly.Load(ms.ToArray());
      }
    }

    /// <summary>
    /// Reports only the first diagnostic, in Roslyn's order, that is an unsuppressed error. Known
    /// error ids map to short user-facing sentences, and any other id passes through the compiler's
    /// own message.
    /// </summary>
    private static string DescribeCompilationFailure(IEnumerable<Diagnostic> diagnostics)
    {
      Diagnostic first = null;
      foreach (var diagnostic in diagnostics)
      {
        if (diagnostic.IsSuppressed || diagnostic.Severity != DiagnosticSeverity.Error)
          continue;
        first = diagnostic;
        break;
      }
      if (first == null)
        return "This expression could not be compiled.";

      var message = first.GetMessage();

      switch (first.Id)
      {
        // The offending token is quoted in the message. For example, "Invalid expression term ')'"
        // yields ")", which selects the missing-value message.
        case "CS1525": // Invalid expression term 'X'
          var term = QuotedTerm(message);
          switch (term)
          {
            case ";":
            case "}":
            // `QuotedTerm` returns an empty string when the message has no quoted part, and that
            // case is treated as an unfinished expression.
            case string emptyTerm when emptyTerm.Length == 0:
              return "This expression is unfinished.";
            case ")":
              return "A value is missing inside the brackets.";
            default:
              return $"'{term}' cannot be used here.";
          }
        case "CS1026": // ) expected
          return "A bracket has not been closed.";
        case "CS1001": // Identifier expected
          return "A name is missing.";
        case "CS1010": // Newline in constant
          return "A quote has not been closed.";
        case "CS0193":
          return "The '*' operator needs a value on either side of it.";
        case "CS0201": // Only assignment, call, increment, decrement, await and new object expressions can be used as a statement
        case "CS1513": // } expected
        case "CS1002": // ; expected
          return "This does not read as a single expression. Look for a missing operator, or a stray bracket or comma.";
        default:
          return message;
      }
    }

    /// <summary>
    /// Returns the text between the last two apostrophes in the message. For "Invalid expression
    /// term ')'", `close` is the final quote and `open` is the one before it, so the substring is
    /// ")". If there are fewer than two quotes, it returns an empty string.
    /// </summary>
    private static string QuotedTerm(string message)
    {
      if (string.IsNullOrEmpty(message))
        return string.Empty;

      var close = message.LastIndexOf('\'');
      if (close < 1)
        return string.Empty;

      var open = message.LastIndexOf('\'', close - 1);
      if (open < 0)
        return string.Empty;

      return message.Substring(open + 1, close - open - 1);
    }

    #endregion

    #region public entry points

    /// <summary>Transforms Grasshopper2 computational grammar into CSharp grammar.</summary>
    public static SyntaxTree CSharpifySyntax(string code)
    {
      // The stage order matters. The rewriters treat multi-line comments as markers, so user
      // comments are stripped before the exotic markers are inserted. `return` and `;` are added
      // before templating, because the template copies the code verbatim into a method body that
      // must return `object`.
      if (code == null)
        throw new ArgumentNullException(nameof(code));
      code = Prose.RemoveCsComments(code);
      code = ConvertExoticsToComments(code);
      code = InjectReturnAndSemicolon(code);
      code = InjectCodeIntoTemplate(code);
      // Exotic markers are resolved before undefined identifiers, so that the semantic pass sees
      // the final calls such as `Methods.Raise` instead of marker trivia.
      return ReplaceUndefineds(ReplaceExotics(TokenizeCode(code)));
    }

    /// <summary>Transforms Grasshopper2 computational grammar into CSharp grammar.</summary>
    public static string CSharpifyCode(string code) => CSharpifySyntax(code).ToString();

    /// <summary>Tries to CSharpify a code as best as possible. Unlike <see cref="CSharpifyCode"/>,
    /// this method will not throw, and will return partial compilable results on failure.</summary>
    public static string TryCSharpifyAsBestAsPossible(string code)
    {
      // Runs the same stages as `CSharpifySyntax`, but checks each one. A null or whitespace
      // result, or an exception, stops the process and returns the text from the previous stage
      // plus a `//` comment, so the output still parses as C#.
      if (string.IsNullOrWhiteSpace(code))
        return "// Empty expressions cannot be compiled.";

      code = Prose.RemoveCsComments(code);
      if (string.IsNullOrWhiteSpace(code))
        return "// Expressions containing only comments cannot be compiled.";

      #region exotics to comments

      // A whitespace-only result is treated as a failed conversion, and the unconverted text is
      // returned.
      var exotics = ConvertExoticsToComments(code);
      if (string.IsNullOrWhiteSpace(exotics))
        return code + Environment.NewLine + "// Failed to convert exotic operators into C#-compliant comments.";
      code = exotics;

      #endregion

      #region C#ify

      var csharpified = InjectReturnAndSemicolon(code);
      if (string.IsNullOrWhiteSpace(csharpified))
        return code + Environment.NewLine + "// Failed to insert 'return' statement and C#-compliant statement endings.";
      code = csharpified;

      csharpified = InjectCodeIntoTemplate(code);
      if (string.IsNullOrWhiteSpace(csharpified))
        return code + Environment.NewLine + "// Failed to inject expression into class template.";
      code = csharpified;

      #endregion

      #region tokenize code

      SyntaxTree tokenized;

      try
      {
        // `TokenizeCode` wraps any exception as `ParsingException`. The catch below turns that
        // into a trailing comment instead of letting it propagate.
        tokenized = TokenizeCode(code);
        if (tokenized == null)
          return code + Environment.NewLine + "// Failed to tokenize the C# code.";
        code = tokenized.ToString();
      }
      catch (Exception ex)
      {
        return
          code + Environment.NewLine +
          "// Failed to tokenize the C# code:" + Environment.NewLine +
          ex.Message;
      }

      #endregion

      #region exotics to C#

      try
      {
        tokenized = ReplaceExotics(tokenized);
        if (tokenized == null)
          return code + Environment.NewLine + "// Failed to replace exotic operators with C# compliant code.";
        code = tokenized.ToString();
      }
      catch (Exception ex)
      {
        return
          code + Environment.NewLine +
          "// Failed to replace exotic operators with C# compliant code:" + Environment.NewLine +
          ex.Message;
      }

      #endregion

      #region resolve undefineds

      try
      {
        tokenized = ReplaceUndefineds(tokenized);
        if (tokenized == null)
          return code + Environment.NewLine + "// Failed to replace undefined identifiers with resolver statements.";
        code = tokenized.ToString();
      }
      catch (Exception ex)
      {
        return
          code + Environment.NewLine +
          "// Failed to replace undefined identifiers with resolver statements:" + Environment.NewLine +
          ex.Message;
      }

      #endregion

      return code;
    }

    #endregion

    #region helpers

    /// <summary>
    /// Wraps the statements in a `CompiledExpression` class that implements `IExpressionRuntime`.
    /// `UndeclaredDeclarer` later finds the `Process` body and the `Undeclareds` getter by those
    /// exact names, so renaming either one here means renaming it there as well.
    /// </summary>
    static string InjectCodeIntoTemplate(string code)
    {
      var builder = new CodeBuilder();
      builder.AddLine("using System;");
      builder.AddLine("using Rhino;");
      builder.AddLine("using Rhino.Geometry;");
      builder.AddLine("using Grasshopper2;");
      builder.AddLine("using Grasshopper2.Extensions;");
      builder.AddLine();
      builder.AddLine("public sealed class CompiledExpression : Grasshopper2.Expressions.IExpressionRuntime");
      using (builder.Scope())
      {
        // The body reads input values by name through the `__resolver` parameter. The declarations
        // that do this are inserted later at the top of this block.
        builder.AddLine("public object Process(Grasshopper2.Expressions.Resolver __resolver)");
        using (builder.Scope())
        {
          builder.AddLine(code);
          builder.EnsureNewLine();
        }
        builder.AddLine();
        builder.AddLine("public System.Collections.Generic.IEnumerable<string> Undeclareds");
        using (builder.Scope())
        {
          builder.AddLine("get");
          using (builder.Scope())
          {
            // `yield break` makes the getter a valid iterator that yields nothing, and gives
            // `UndeclaredDeclarer` a statement to replace with one `yield return` per name.
            builder.AddLine("yield break;"); // iterator stub
          }
        }
      }
      return builder.ToString();
    }

    /// <summary>Injects 'return' statement and 'semicolon' ending. Single lines only.</summary>
    static string InjectReturnAndSemicolon(string code)
    {
      // Multi-line code is left unchanged, so statements written over several lines must supply
      // their own `return`.
      if (!code.IsSingleLineString())
        return code;

      code = code.Trim();
      // Whitespace-only input becomes `return null;`, so the `Process` method still compiles.
      if (code.Length == 0)
        return "return null;";
      // If a standalone `return` keyword already appears outside literals, the code is assumed to
      // be complete statements and is not altered.
      if (SmellsLikeValidCSharp(code))
        return code;
      // A leading "return" counts as the keyword only if the next character is not a letter, digit
      // or underscore. For example, "radius*2" becomes "return radius*2;", and "returnValue+1" is
      // also prefixed because 'V' follows "return".
      if (!code.StartsWith("return", StringComparison.Ordinal) ||
        (code.Length > 6 && (char.IsLetterOrDigit(code[6]) || code[6] == '_')))
        code = "return " + code;
      if (!code.EndsWith(";", StringComparison.Ordinal))
        code = code + ";";

      return code;
    }

    /// <summary>
    /// Literal spans are blanked with spaces first, so a "return" inside a string does not count. A
    /// match counts only when there is no letter or digit on either side of it. For example, "y =
    /// 2; return y" gives true, while "returned*2" keeps searching and gives false.
    /// </summary>
    static bool SmellsLikeValidCSharp(string code)
    {
      var literals = Prose.MaskCsCode(code);
      var purity = literals.Apply(code, ' ');
      var purityChars = new Prose.CharIndexer(purity);
      for (int index = 0; ;)
      {
        index = purity.IndexOf("return", index, StringComparison.Ordinal);
        if (index < 0)
          break;

        if (!char.IsLetterOrDigit(purityChars[index - 1]) &&
          !char.IsLetterOrDigit(purityChars[index + 6]))
          return true;

        // The search resumes after the rejected match, so every occurrence is tested.
        index += "return".Length;
      }

      return false;
    }

    /// <summary>
    /// Builds the output in a single left-to-right pass. Each `ConsumeExoticCharacter` call returns
    /// the next index to read and always advances by at least one character. The capacity is
    /// doubled because marker comments make the text longer.
    /// </summary>
    static string ConvertExoticsToComments(string code)
    {
      var literals = Prose.MaskCsCode(code, false, false, true, true);
      var builder = new StringBuilder(code.Length * 2);
      var indexer = new Prose.CharIndexer(code);
      for (int index = 0; index < code.Length;)
        index = ConsumeExoticCharacter(indexer, index, literals, builder);

      return builder.ToString();
    }

    private static int ConsumeExoticCharacter(Prose.CharIndexer indexer, int index, Prose.Mask literals, StringBuilder builder)
    {
      // Masked spans, as chosen by the `MaskCsCode` flags above, are copied verbatim in one step,
      // so symbols inside them are never converted.
      if (literals.IsMasked(index))
      {
        var i = index;
        for (; i < indexer.Length; i++)
        {
          if (!literals.IsMasked(i))
            break;
          builder.Append(indexer[i]);
        }
        return i;
      }

      var c = indexer[index];
      switch (c)
      {
        case '·': // Middle Dot
          builder.Append("*/*dot*/");
          return index + 1;
        case '×': // Multiplication Sign (for binary operator)
          builder.Append("*/*cross*/");
          return index + 1;
        // Σ and Π become fully qualified method names, so "Σ(1,2,3)" parses as an ordinary
        // invocation.
        case 'Σ': // Summation Sign
          builder.Append("Grasshopper2.Expressions.Methods.Sum");
          return index + 1;
        case 'Π': // N-ary Product Sign (No version for binary operator)
          builder.Append("Grasshopper2.Expressions.Methods.Prod");
          return index + 1;
        case '!':
          if (IsExoticFactorial(indexer, index))
          {
            builder.Append("/*factorial*/");
            return index + 1;
          }
          // A '!' that is not a factorial falls through and is copied unchanged, leaving C#'s `!`
          // and `!=` intact.
          break;
      }

      if (_superscript.Contains(c))
        return ConsumeExoticExponent(indexer, index, builder);
      if (_constants.Contains(c))
        return ConsumeExoticConstants(indexer, index, builder);

      builder.Append(c);
      return index + 1;
    }

    /// <summary>
    /// Looks at the first non-whitespace character after '!'. For example, "n!+1" stops at '+' and
    /// gives true, "a != b" gives false, "!x" gives false because of 'x', and a '!' at the very end
    /// gives true. Characters that are in neither set are skipped and the scan goes on.
    /// </summary>
    private static bool IsExoticFactorial(Prose.CharIndexer indexer, int index)
    {
      // Operator '! =' operator, e.g. x != y
      if (indexer[index + 1] == '=')
        return false;
      // Operator '! ' unary operator, e.g. Sqrt(x!)
      if (index > 0 && char.IsWhiteSpace(indexer[index - 1]))
        return false;
      // Look for following terms
      for (int i = index + 1; i < indexer.Length; i++)
      {
        var c = indexer[i];
        if (char.IsWhiteSpace(c)) continue;
        if (char.IsLetterOrDigit(c)) return false;
        if (_noFactorial.Contains(c)) return false;
        if (_yesFactorial.Contains(c)) return true;
      }
      // End of formula, assume yes
      return true;
    }

    private static int ConsumeExoticExponent(Prose.CharIndexer indexer, int index, StringBuilder builder)
    {
      var exotic = indexer[index];
      builder.Append("/*");
      builder.Append(exotic);
      var i = index + 1;
      for (; i < indexer.Length; i++)
      {
        var j = indexer[i];
        if (_superscript.Contains(j))
          builder.Append(j);
        else break;
      }
      builder.Append("*/");
      return i;
    }

    /// <summary>
    /// Checks the last character already written to the output, not the previous input character.
    /// If that is a digit or a constant, pi and phi get an implicit " * " and fractions get " + ",
    /// read as a mixed number. For example, "2π" becomes "2 * π" and "1½" becomes "1 + 0.5".
    /// </summary>
    private static int ConsumeExoticConstants(Prose.CharIndexer indexer, int index, StringBuilder builder)
    {
      var constant = indexer[index];
      var multiplicand = "";
      var summand = "";
      if (builder.Length > 0)
      {
        var preChar = builder[builder.Length - 1];
        if (char.IsDigit(preChar) || _constants.Contains(preChar))
        {
          multiplicand = " * ";
          summand = " + ";
        }
      }
      switch (constant)
      {
        case 'π':
          builder.Append(multiplicand + "π");
          return index + 1;
        // Both phi glyphs are written as 'φ', so only one spelling reaches `UndeclaredDetector`.
        case 'ɸ':
        case 'φ':
          builder.Append(multiplicand + "φ");
          return index + 1;
        case '½':
          builder.Append(summand + "0.5");
          break;
        case '¼':
          builder.Append(summand + "0.25");
          break;
        case '¾':
          builder.Append(summand + "0.75");
          break;
        case '⅓':
          // Thirds are written as exact double divisions in brackets, because they have no finite
          // decimal literal.
          builder.Append(summand + "(1.0 / 3.0)");
          break;
        case '⅔':
          builder.Append(summand + "(2.0 / 3.0)");
          break;
        case '⅛':
          builder.Append(summand + "0.125");
          break;
        case '⅜':
          builder.Append(summand + "0.375");
          break;
        case '⅝':
          builder.Append(summand + "0.625");
          break;
        case '⅞':
          builder.Append(summand + "0.875");
          break;
        default:
          builder.Append(constant);
          break;
      }
      return index + 1;
    }

    /// <summary>
    /// `ParseText` records syntax errors as diagnostics in the tree instead of throwing. Any
    /// exception that does occur is rethrown as `ParsingException` with the same message.
    /// </summary>
    static SyntaxTree TokenizeCode(string code)
    {
      try
      {
        var tree = CSharpSyntaxTree.ParseText(code);
        if (tree == null)
          throw new ParsingException("Code could not be parsed successfully into a syntax tree.");
        return tree;
      }
      catch (Exception ex)
      {
        throw new ParsingException(ex.Message);
      }
    }

    /// <summary>
    /// If the rewriter returns null, the failure is logged and the unrewritten tree is passed on,
    /// so the later stages still run.
    /// </summary>
    static SyntaxTree ReplaceExotics(SyntaxTree tree)
    {
      var root = tree.GetRoot();
      var rewriter = new ExoticRewriter();
      var result = rewriter.Visit(root);
      if (result == null)
      {
        Logger.Add(Level.Error, string.Format("Expression exotic replace failed for: {0}", tree));
        result = root;
      }
      return result.SyntaxTree;
    }

    /// <summary>
    /// Makes three passes over the tree: shorthand method names are mapped first, then a semantic
    /// pass collects unresolved names, then declarations and the name list are inserted. Each pass
    /// keeps the previous root if it returns null.
    /// </summary>
    static SyntaxTree ReplaceUndefineds(SyntaxTree tree)
    {
      var root = tree.GetRoot();

      // shorthand methods
      var shorthand = new ShorthandRewriter();
      var replaced1 = shorthand.Visit(root);
      root = replaced1 ?? root;

      // identify undeclareds
      var compilation = CSharpCompilation.Create("Expression", new[] { root.SyntaxTree }, CodeCompiler.StandardReferences);
      var semanticModel = compilation.GetSemanticModel(root.SyntaxTree);
      var detector = new UndeclaredDetector(semanticModel);
      var replaced2 = detector.Visit(root);
      root = replaced2 ?? root;
      // The declarer runs only when at least one name was collected, so otherwise the template's
      // `yield break` stub stays in place.
      if (detector.Undeclareds.Count > 0)
      {
        var declarer = new UndeclaredDeclarer(detector.Undeclareds.ToArray());
        var replaced3 = declarer.Visit(root);
        root = replaced3 ?? root;
      }
      return root.SyntaxTree;
    }

    private static SyntaxNode CreateMethodInvoke(string name, params ExpressionSyntax[] arguments)
    {
      var argument = CreateMethodArguments(arguments);
      return SyntaxFactory.InvocationExpression(CreateMethodExpression(name), argument);
    }

    /// <summary>
    /// Turns a dotted name into nested member accesses. For example, "A.B.C" becomes `(A.B).C`,
    /// with each segment as an identifier.
    /// </summary>
    private static ExpressionSyntax CreateMethodExpression(string method)
    {
      var parts = method
        .Split('.')
        .Convert(SyntaxFactory.IdentifierName);

      ExpressionSyntax expression = parts[0];
      var i = 1;
      while (i < parts.Length)
      {
        expression = SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, expression, parts[i]);
        i++;
      }
      return expression;
    }

    /// <summary>
    /// The list holds n arguments and n-1 commas, and every caller in this class passes one or two
    /// arguments. Outer brackets are removed from each argument because the commas already separate
    /// them, so `((a+b))` is passed as `a+b`.
    /// </summary>
    static ArgumentListSyntax CreateMethodArguments(params ExpressionSyntax[] arguments)
    {
      var separated = new List<SyntaxNodeOrToken>(arguments.Length * 2 - 1);
      foreach (var argument in arguments)
      {
        if (separated.Count > 0)
          separated.Add(SyntaxFactory.Token(SyntaxKind.CommaToken));

        ExpressionSyntax argumentExpression = argument;
        while (argumentExpression is ParenthesizedExpressionSyntax parenthesized)
          argumentExpression = parenthesized.Expression;

        separated.Add(SyntaxFactory.Argument(argumentExpression));
      }
      return SyntaxFactory.ArgumentList(SyntaxFactory.Token(SyntaxKind.OpenParenToken),
        SyntaxFactory.SeparatedList<ArgumentSyntax>(separated),
        SyntaxFactory.Token(SyntaxKind.CloseParenToken));
    }

    #endregion

    #region exotics

    /// <summary>
    /// Markers written by `ConvertExoticsToComments` arrive as trailing multi-line comments on the
    /// node or token in front of them. This rewriter visits children first, peels those comments
    /// off, and replaces nodes with method calls.
    /// </summary>
    private sealed class ExoticRewriter : CSharpSyntaxRewriter
    {
      /// <summary>
      /// Reads trailing trivia from the front up to the first multi-line comment. Other trivia
      /// before it is dropped, and any trivia after it stays on the remainder so `ReplaceExotic`
      /// can peel the next marker.
      /// </summary>
      private static string PeelOffTrivium(SyntaxNode node, out SyntaxNode remainder)
      {
        remainder = node;
        if (!node.HasTrailingTrivia)
          return null;
        // An argument list never yields a marker here. A marker after a closing bracket is taken
        // from the enclosing invocation, which shares the same trailing trivia.
        if (node.IsKind(SyntaxKind.ArgumentList))
          return null;

        var trivia = node.GetTrailingTrivia();
        while (trivia.Count > 0)
        {
          var t = trivia[0];
          trivia = trivia.RemoveAt(0);
          if (t.IsKind(SyntaxKind.MultiLineCommentTrivia))
          {
            var text = t.ToString();
            text = text.Substring(2, text.Length - 4); // strip the /* and */ delimiters
            remainder = remainder.WithoutTrailingTrivia();
            if (trivia.Count > 0)
              remainder = remainder.WithTrailingTrivia(trivia);
            return text;
          }
        }
        return null;
      }

      private static string PeelOffTrivium(SyntaxToken token, out SyntaxToken remainder)
      {
        remainder = token;
        if (!token.HasTrailingTrivia)
          return null;

        var trivia = token.TrailingTrivia;
        while (trivia.Count > 0)
        {
          var t = trivia[0];
          trivia = trivia.RemoveAt(0);
          if (t.IsKind(SyntaxKind.MultiLineCommentTrivia))
          {
            var text = t.ToString();
            text = text.Substring(2, text.Length - 4); // strip the /* and */ delimiters
            // Tokens are immutable, so the token is rebuilt with the same kind, text and leading
            // trivia but only the trivia that follows the peeled comment.
            remainder = SyntaxFactory.Token(token.LeadingTrivia, token.Kind(), token.Text, token.ValueText, trivia);
            return text;
          }
        }
        return null;
      }

      /// <summary>
      /// Only expressions can become factorial arguments. Any other node kind throws
      /// `ParsingException`, which the best-effort path reports as a comment.
      /// </summary>
      private static SyntaxNode Factorialise(SyntaxNode node)
      {
        if (node is ExpressionSyntax expSyntax)
          return Factorialise(expSyntax);
        throw new ParsingException(string.Format("Factorial operator cannot be associated with a {0} node.", node.Kind()));
      }

      private static SyntaxNode Factorialise(ExpressionSyntax node)
      {
        return CreateMethodInvoke("Grasshopper2.Expressions.Methods.Factorial", node.WithoutTrivia());
      }

      private static SyntaxNode Exponentialise(SyntaxNode node, string trivium)
      {
        if (node is ExpressionSyntax expSyntax)
          return Exponentialise(expSyntax, trivium);
        throw new ParsingException(string.Format("Exponents cannot be associated with a {0} node.", node.Kind()));
      }

      private static SyntaxNode Exponentialise(ExpressionSyntax node, string trivium)
      {
        if (Maths.Parse(Prose.UndoSuperscript(trivium), out int exponent))
        {
          var expoNode = SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(exponent));
          return CreateMethodInvoke("Grasshopper2.Expressions.Methods.Raise", node.WithoutTrivia(), expoNode);
        }
        return node;
      }

      /// <summary>
      /// Writes the value as `new System.Numerics.BigInteger(new byte[] { ... })` from
      /// `ToByteArray`, which is little-endian two's complement. For example, 3000000000
      /// (0xB2D05E00) gives {0, 94, 208, 178, 0}, where the final 0 keeps the value positive.
      /// </summary>
      private static SyntaxNode ConstructBigInt(System.Numerics.BigInteger value)
      {
        var systemIdentifier = SyntaxFactory.IdentifierName("System");
        var numericsIdentifier = SyntaxFactory.IdentifierName("Numerics");
        var bigIntegerIdentifier = SyntaxFactory.IdentifierName("BigInteger");
        var bigIntegerName = SyntaxFactory.QualifiedName(SyntaxFactory.QualifiedName(systemIdentifier, numericsIdentifier), bigIntegerIdentifier);
        var arguments = SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(ConstructByteArray(value.ToByteArray()))));
        return SyntaxFactory.ObjectCreationExpression(bigIntegerName).WithArgumentList(arguments).NormalizeWhitespace();
      }

      private static ArrayCreationExpressionSyntax ConstructByteArray(byte[] bytes)
      {
        var expressions = new List<SyntaxNodeOrToken>();
        foreach (var b in bytes)
        {
          if (expressions.Count > 0)
            expressions.Add(SyntaxFactory.Token(SyntaxKind.CommaToken));
          expressions.Add(SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(b)));
        }
        var initializer = SyntaxFactory.InitializerExpression(SyntaxKind.ArrayInitializerExpression, SyntaxFactory.SeparatedList<ExpressionSyntax>(expressions));
        return SyntaxFactory.ArrayCreationExpression(SyntaxFactory.ArrayType(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.ByteKeyword)))
          .WithRankSpecifiers(SyntaxFactory.SingletonList(SyntaxFactory.ArrayRankSpecifier(SyntaxFactory.SingletonSeparatedList((ExpressionSyntax)SyntaxFactory.OmittedArraySizeExpression()))))).WithInitializer(initializer);
      }

      /// <summary>
      /// Peels markers one at a time. A factorial marker ends the loop immediately with a
      /// `Factorial` call. An exponent marker replaces the node and the loop looks for another
      /// marker, and it stops when no marker is left.
      /// </summary>
      private static SyntaxNode ReplaceExotic(SyntaxNode node)
      {
        while (true)
        {
          var trivium = PeelOffTrivium(node, out node);
          if (string.IsNullOrEmpty(trivium))
            return node;
          if (string.Equals(trivium, "factorial", StringComparison.OrdinalIgnoreCase))
            return Factorialise(node);
          node = Exponentialise(node, trivium);
        }
      }

      /// <summary>
      /// Operands are rewritten first through the base visit, then the operator token's marker is
      /// checked. Dot and cross markers turn the whole expression into a two-argument call on the
      /// rewritten left and right sides.
      /// </summary>
      public override SyntaxNode VisitBinaryExpression(BinaryExpressionSyntax node)
      {
        var replaced = base.VisitBinaryExpression(node);
        if (replaced is BinaryExpressionSyntax binaryExpression)
        {
          var trivium = PeelOffTrivium(binaryExpression.OperatorToken, out var remain);
          if (trivium != null)
          {
            if (string.Equals(trivium, "dot", StringComparison.OrdinalIgnoreCase))
            {
              return ExpressionCs.CreateMethodInvoke("Grasshopper2.Expressions.Methods.DotProduct", binaryExpression.Left, binaryExpression.Right);
            }
            if (string.Equals(trivium, "cross", StringComparison.OrdinalIgnoreCase))
            {
              return ExpressionCs.CreateMethodInvoke("Grasshopper2.Expressions.Methods.CrossProduct", binaryExpression.Left, binaryExpression.Right);
            }
          }
          // Division becomes `Methods.Divide` unless either operand is a floating-point literal.
          // For example, "1/2" becomes `Divide(1, 2)`, while "1.0/2" stays as C# division.
          if (binaryExpression.IsKind(SyntaxKind.DivideExpression))
          {
            // A division that already has syntax errors, such as a missing operand, is left as it
            // is so the compiler reports it.
            if (!binaryExpression.ContainsDiagnostics && !IsFloatingPointLiteral(binaryExpression.Left) && !IsFloatingPointLiteral(binaryExpression.Right))
            {
              return ExpressionCs.CreateMethodInvoke("Grasshopper2.Expressions.Methods.Divide", binaryExpression.Left.WithoutTrailingTrivia(), binaryExpression.Right.WithoutTrailingTrivia());
            }
          }
        }

        return replaced;
      }

      /// <summary>
      /// Unwraps brackets and unary plus or minus, then checks the runtime type of the literal's
      /// value. For example, "-(2.5)" and "3f" give true, while "2" gives false because its value
      /// is an int.
      /// </summary>
      private static bool IsFloatingPointLiteral(ExpressionSyntax node)
      {
        while (true)
        {
          if (node is ParenthesizedExpressionSyntax parenthesized)
          {
            node = parenthesized.Expression;
            continue;
          }

          if (node is PrefixUnaryExpressionSyntax unary &&
            (unary.IsKind(SyntaxKind.UnaryPlusExpression) || unary.IsKind(SyntaxKind.UnaryMinusExpression)))
          {
            node = unary.Operand;
            continue;
          }

          break;
        }

        if (node is LiteralExpressionSyntax numeric && numeric.IsKind(SyntaxKind.NumericLiteralExpression))
        {
          var value = numeric.Token.Value;
          return value is double || value is float || value is decimal;
        }

        return false;
      }

      /// <summary>
      /// Trailing trivia is removed before the operand is visited, so the markers apply to the
      /// whole unary expression. For example, "-x²" becomes `Raise(-x, 2)`, not `-Raise(x, 2)`.
      /// Trivia that is not a multi-line comment is discarded.
      /// </summary>
      public override SyntaxNode VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
      {
        var triv = node.GetTrailingTrivia();
        var replaced = base.VisitPrefixUnaryExpression(node.WithoutTrailingTrivia());
        while (triv.Count > 0)
        {
          var part = triv[0];
          triv = triv.RemoveAt(0);
          if (part.IsKind(SyntaxKind.MultiLineCommentTrivia))
          {
            replaced = replaced.WithTrailingTrivia(part);
            replaced = ReplaceExotic(replaced);
          }
        }
        return replaced;
      }

      /// <summary>
      /// Integer literals outside the int range become `BigInteger` constructions, with underscore
      /// digit separators removed before parsing. For example, 3000000000 becomes a `BigInteger`,
      /// while "1.5" or "0xFF" fail `TryParse` and stay as they are.
      /// </summary>
      public override SyntaxNode VisitLiteralExpression(LiteralExpressionSyntax node)
      {
        var expression = base.VisitLiteralExpression(node);
        if (expression.IsKind(SyntaxKind.NumericLiteralExpression))
        {
          if (System.Numerics.BigInteger.TryParse(expression.WithoutTrivia().ToString().Replace("_", string.Empty), out System.Numerics.BigInteger number))
          {
            if (int.MinValue > number || number > int.MaxValue)
              expression = ConstructBigInt(number);
          }
        }
        // Markers that follow the literal are then applied, so "5!" becomes `Factorial(5)`.
        return ReplaceExotic(expression);
      }

      /// <summary>
      /// For invocations, brackets and member accesses, the marker applies to the whole construct.
      /// For example, "f(x)²" becomes `Raise(f(x), 2)`.
      /// </summary>
      public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
      {
        return ReplaceExotic(base.VisitInvocationExpression(node));
      }

      public override SyntaxNode VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
      {
        return ReplaceExotic(base.VisitParenthesizedExpression(node));
      }

      public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
      {
        // A member name must stay a simple name; its markers are applied to the whole member access.
        if (node.Parent is MemberAccessExpressionSyntax access && access.Name == node)
          return base.VisitIdentifierName(node);
        return ReplaceExotic(base.VisitIdentifierName(node));
      }

      public override SyntaxNode VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
      {
        return ReplaceExotic(base.VisitMemberAccessExpression(node));
      }
    }

    /// <summary>
    /// Replaces an invocation's target with the mapped expression when its source text matches a
    /// key in `_methodMap`, and keeps the original arguments. The base visit then runs on the
    /// result, so nested calls are mapped too.
    /// </summary>
    private sealed class ShorthandRewriter : CSharpSyntaxRewriter
    {
      public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
      {
        if (_methodMap.TryGetValue(node.Expression.ToString(), out ExpressionSyntax expression))
          node = SyntaxFactory.InvocationExpression(expression, node.ArgumentList);
        return base.VisitInvocationExpression(node);
      }
    }

    /// <summary>
    /// Collects identifiers that bind to no symbol and no candidate symbols, and rewrites the pi
    /// and phi names into `Grasshopper2.Maths` constants instead of collecting them.
    /// </summary>
    private sealed class UndeclaredDetector : CSharpSyntaxRewriter
    {
      private readonly HashSet<string> _undeclareds;
      private readonly SemanticModel _model;

      public UndeclaredDetector(SemanticModel model) : base(false)
      {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _undeclareds = new HashSet<string>();
      }

      public HashSet<string> Undeclareds => _undeclareds;

      public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
      {
        var info = _model.GetSymbolInfo(node);
        if (info.Symbol != null)
          return node;
        if (info.CandidateSymbols.Any())
          return node;

        var parent = node.Parent;
        // An unknown method name is not treated as a variable. It is left for the compiler to
        // report.
        if (parent.IsKind(SyntaxKind.InvocationExpression))
          return node;
        if (parent.IsKind(SyntaxKind.SimpleMemberAccessExpression))
        {
          // don't process beyond the left segment of X.Y.Z expressions
          if (parent is MemberAccessExpressionSyntax memberAccess)
          {
            // Only the leftmost segment of a member access can be collected. For example, in
            // "pt.X" with `pt` unknown, `pt` is added but `X` is not.
            if (memberAccess.Expression.Span != node.Span)
              return node;
          }
        }

        var value = node.ToString();
        // The comparison ignores case, so "PI", "Pi" and "pi" all become `OnePi`.
        if (string.Equals(value, "π", StringComparison.OrdinalIgnoreCase) ||
          string.Equals(value, "pi", StringComparison.OrdinalIgnoreCase))
        {
          return SyntaxFactory.ParseExpression("Grasshopper2.Maths.OnePi");
        }
        if (string.Equals(value, "φ", StringComparison.OrdinalIgnoreCase) ||
          string.Equals(value, "ɸ", StringComparison.OrdinalIgnoreCase) ||
          string.Equals(value, "phi", StringComparison.OrdinalIgnoreCase))
        {
          return SyntaxFactory.ParseExpression("Grasshopper2.Maths.Phi");
        }

        // The set removes duplicates, so "x + x" declares and lists `x` only once.
        if (!string.IsNullOrWhiteSpace(node.Identifier.ToString()))
          _undeclareds.Add(node.Identifier.ToString());

        return node;
      }
    }

    /// <summary>
    /// Fills the two hooks left by `InjectCodeIntoTemplate`, found by the method name `Process` and
    /// the getter of the property `Undeclareds`. Both inserted parts come from the same array, in
    /// the same order.
    /// </summary>
    private sealed class UndeclaredDeclarer : CSharpSyntaxRewriter
    {
      private readonly string[] _undeclareds;

      public UndeclaredDeclarer(string[] undeclareds) : base(false) => _undeclareds = undeclareds;

      public override SyntaxNode VisitBlock(BlockSyntax node)
      {
        var parent = node.Parent;
        if (parent is MethodDeclarationSyntax method)
        {
          if (method.Identifier.Text == "Process")
            return VisitBlockUndeclaredDeclaration(node);
        }
        if (parent is AccessorDeclarationSyntax accessor)
        {
          if (accessor.IsKind(SyntaxKind.GetAccessorDeclaration) &&
          parent.Parent is AccessorListSyntax &&
          parent.Parent.Parent is PropertyDeclarationSyntax property)
          {
            if (property.Identifier.Text == "Undeclareds")
              return VisitBlockUndeclaredEnumeration(node);
          }
        }
        return base.VisitBlock(node);
      }

      private SyntaxNode VisitBlockUndeclaredEnumeration(BlockSyntax node)
      {
        // Copies the indentation of the block's first statement, which is the template's `yield
        // break`, and replaces every statement in the block. The getter then yields each collected
        // name in array order.
        var leadingTrivia = node.ChildNodes().First().GetLeadingTrivia();
        var list = new SyntaxList<StatementSyntax>();
        foreach (var item in _undeclareds)
        {
          var entree = SyntaxFactory.ParseStatement("yield return \"" + item + "\";")
            .WithLeadingTrivia(leadingTrivia)
            .WithTrailingTrivia(SyntaxFactory.LineFeed);
          list = list.Add(entree);
        }
        return node.WithStatements(list);
      }

      /// <summary>
      /// Puts one `dynamic` local per name in front of the existing statements, each read from the
      /// resolver by name at run time. For example, "x*2" becomes `dynamic x = __resolver["x"];`
      /// followed by `return x*2;`.
      /// </summary>
      private SyntaxNode VisitBlockUndeclaredDeclaration(BlockSyntax node)
      {
        var leadingTrivia = node.ChildNodes().First().GetLeadingTrivia();
        var list = new List<StatementSyntax>(_undeclareds.Length + 1);
        foreach (var item in _undeclareds)
        {
          var entree = SyntaxFactory.ParseStatement("dynamic " + item + " = __resolver[\"" + item + "\"];")
            .WithLeadingTrivia(leadingTrivia)
            .WithTrailingTrivia(SyntaxFactory.LineFeed);
          list.Add(entree);
        }
        return node.WithStatements(node.Statements.InsertRange(0, list));
      }
    }
    #endregion
  }
}
