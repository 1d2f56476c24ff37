/*
 * Prepares C# text for code completion. TransformCompilerDirectives comments out #r and #load
 * directives and moves the caret by the resulting length change. Transform, when the code has
 * parameters, rebuilds the file as its usings, then a "Type name = default;" global statement for
 * each auto-declared input and each auto-declared output that is not also an input, then the
 * original members. This lets completion see the parameters as declared variables, and the caret
 * is shifted down by one line per added declaration.
 */
using System.Text.RegularExpressions;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.Roslyn
{
  public class CSharpCompleteTransformer : ISupportTextTransformer
  {
    public LanguageVersion LanguageVersion { get; }

    public CSharpCompleteTransformer(LanguageVersion version)
    {
      LanguageVersion = version;
    }

    private static readonly Regex s_directiveFinder = new Regex(@"#\s*(r|load)\s");
    public static string TransformCompilerDirectives(string text, int position, out int xformedPosition)
    {
      xformedPosition = position;
      // Only the first match locates the shift point; Replace below rewrites every directive.
      var match = s_directiveFinder.Match(text);
      if(match.Success)
      {
        // Replace the directive with a comment to enable intellisense
        var replacedText = s_directiveFinder.Replace(text, "// $1 ");

        // Compensate for strings being different lengths
        var capture = match.Groups[0].Captures[0];
        // The whole length change is applied once the caret is past the first directive's '#'; for
        // example "#r x" becomes "// r x", two characters longer, so caret 4 moves to 6.
        if (position >= (capture.Index + 1))
          xformedPosition = position + (replacedText.Length - text.Length);
        else
          xformedPosition = position;
        return replacedText;
      }
      return text;
    }

    public bool Transform(ICode code, string text, int position, out string xformedText, out int xformedPosition)
    {
      xformedText = null;
      xformedPosition = 0;

      // Position 0 stays 0.
      var workPosition = (position == 0) ? 0 : (position - 1); // Move it back one behind the cursor so it won't trigger accidentally
      if (code.HasParams() && text.TryGetPosition(workPosition, out Text.TextPosition textPos))
      {
        var options = CSharpParseOptions.Default.WithLanguageVersion(LanguageVersion);
        var tree = CSharpSyntaxTree.ParseText(text, options, string.Empty, System.Text.Encoding.UTF8);
        var root = (CompilationUnitSyntax)tree.GetRoot();
        var nodes = root.ChildNodes().ToArray();

        var usings = nodes.OfType<UsingDirectiveSyntax>().ToArray();
        var xform = SyntaxFactory.CompilationUnit();
        xform = xform.AddUsings(usings);

        var declarations = new List<MemberDeclarationSyntax>();

        foreach (var param in code.Inputs)
        {
          if (param.AutoDeclare)
          {
            // Non-strict parameters are declared as object.
            var typeName = param.IsStrict ? param.ValueType.FullName : "object";
            declarations.Add(SyntaxFactory.GlobalStatement(SyntaxFactory.ParseStatement(typeName + " " + param.Name + " = default;\n")));
          }
        }

        // Outputs that are also inputs were declared above, so they are skipped to avoid
        // duplicates.
        foreach (var param in code.Outputs.Except(code.Inputs))
        {
          if (param.AutoDeclare)
          {
            var typeName = param.IsStrict ? param.ValueType.FullName : "object";
            declarations.Add(SyntaxFactory.GlobalStatement(SyntaxFactory.ParseStatement(typeName + " " + param.Name + " = default;\n")));
          }
        }


        xformedText = CSharpSyntaxTree.Create(xform).ToString();
        // Text of the usings alone; a caret past its end lies in the members, which move down.
        var position_too_big = position > xformedText.Length;

        var declarationsArray = declarations.ToArray();
        xform = xform.AddMembers(declarationsArray);
        // Each declaration ends in a newline, so the shift equals the number of declarations in
        // lines.
        var shift_amount = declarationsArray.Length;

        var members = nodes.OfType<MemberDeclarationSyntax>().ToArray();
        xform = xform.AddMembers(members);
        // Keeps the original trailing trivia at the end of the file.
        xform = xform.WithEndOfFileToken(root.EndOfFileToken);

        xformedText = CSharpSyntaxTree.Create(xform).ToString();
        if (position_too_big)
        {
          if (xformedText.TryGetIndex(new TextPosition(textPos.LineNumber + shift_amount, textPos.ColumnNumber), out int indexFinal))
          {
            // Adds back the one character removed when workPosition was set.
            xformedPosition = position == 0 ? indexFinal : (indexFinal + 1);
            return true;
          }
          return false;

        }

        // A caret inside the usings is not moved by the inserted declarations.
        xformedPosition = position;
        return true;
      }

      // No parameters, or a caret that cannot be mapped to a line and column, leaves the text
      // untransformed.
      return false;
    }
  }
}
