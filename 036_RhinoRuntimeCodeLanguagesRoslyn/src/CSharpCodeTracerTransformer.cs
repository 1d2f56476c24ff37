/*
 * Parses C# text with the given language version, defining each of the build's compile guard
 * identifiers as a preprocessor symbol, then hands the tree to CSharpSyntaxTraceSprinkler to add
 * tracing. The instance Transform takes the language version from the wrapped code, keeps a line
 * converter built from the sprinkled tree, and returns that tree's text as the transformed source.
 */
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.Roslyn.Core;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.Roslyn
{
  public class CSharpCodeTracerTransformer : TextTransformer
  {
    #region Constructor
    public static SyntaxTree Transform(BuildOptions options, ICode code, LanguageVersion langVersion, string text)
    {
      var tree = CSharpSyntaxTree.ParseText(text, GetParseOptions(options, langVersion), string.Empty, Encoding.UTF8);
      return CSharpSyntaxTraceSprinkler.Sprinkle(options, code, tree);
    }

    public CSharpCodeTracerTransformer(CSharpCode code)
    {
      m_code = code;
    }
    #endregion

    #region ITextTransformer
    public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
    {
      var tree = Transform(context, code, m_code.LanguageVersion, text);

      // Built from the same tree whose text is returned, so the converter and xformedText describe
      // identical text.
      PositionConverter = new CSharpSyntaxLineConverter(tree);
      xformedText = tree.ToString();
      return true;
    }
    #endregion

    #region Fields / Methods
    protected readonly CSharpCode m_code;

    protected static CSharpParseOptions GetParseOptions(BuildOptions options, LanguageVersion langVersion)
    {
      // Guards become defined symbols, so #if blocks on them are kept when parsing.
      return CSharpParseOptions.Default.WithLanguageVersion(langVersion).
        WithPreprocessorSymbols(options.CompileGuards.Select(c => c.Identifier));
    }
    #endregion
  }
}
