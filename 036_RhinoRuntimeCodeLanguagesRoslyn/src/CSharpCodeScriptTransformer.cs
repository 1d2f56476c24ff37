/*
 * Turns script text into compilable C#. Directive lines are commented out, and the text is parsed
 * with the code's language version and the context's compile-guard symbols.
 * `CSharpSyntaxScriptClassMaker` then converts the tree, and a line converter over the result is
 * kept for mapping positions back.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.Roslyn.Core;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis;

namespace Rhino.Runtime.Code.Languages.Roslyn
{
    public class CSharpCodeScriptTransformer : TextTransformer
    {
        /// <summary>
        /// Matches `#r` or `#load` followed by whitespace, or `#region`/`#endregion`, at the start
        /// of any line. `Replace` prefixes each match with "// ", so `#r "a.dll"` becomes `// #r
        /// "a.dll"`.
        /// </summary>
        static readonly Regex s_directiveFinder
            = new Regex(@"^[ \t]*#[ \t]*(?:(?:r|load)\s|(?:region|endregion)\b)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        public static string TransformCompilerDirectives(string text)
        {
            return s_directiveFinder.Replace(text, "// $0");
        }

        public CSharpCode Code { get; }

        public CSharpCodeScriptTransformer(CSharpCode code)
        {
            Code = code;
        }

        public override bool Transform(BuildContext context, ICode code, string text, out string transformedText)
        {
            var options = CSharpParseOptions.Default
                .WithLanguageVersion(Code.LanguageVersion)
                .WithPreprocessorSymbols(context.CompileGuards.Select(c => c.Identifier));

            var tree = CSharpSyntaxTree.ParseText(TransformCompilerDirectives(text), options, "", Encoding.UTF8);

            // TRANSFORM
            tree = CSharpSyntaxScriptClassMaker.Convert(
                tree, code, Code.Text.GetExecSpecs().GetAsyncOrDefault(false));

            // XFORM: Line mapper, retrieval of original line in uncompiled source
            PositionConverter = new CSharpSyntaxLineConverter(tree);

            transformedText = tree.ToString();
            return true;
        }
    }
}
