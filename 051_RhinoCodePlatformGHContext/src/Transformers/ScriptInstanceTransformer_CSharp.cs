using System;
using System.Text;
using System.Text.RegularExpressions;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

namespace RhinoCodePlatform.GH.Context.Transformers
{
    /// <summary>
    /// Rewrites a GH C# ScriptInstance to a runnable C# code for execution.
    /// </summary>
    public sealed class ScriptInstanceTransformer_CSharp : TextTransformer
    {
        private readonly Regex _instanceFinder;
        private readonly string _instanceBase;
        private readonly Func<string, string[]> _rewriteLine;

        /// <summary>
        /// Computes Script Instance info of the text and code.
        /// </summary>
        /// <param name="code">The Code containing the text.</param>
        /// <param name="text">The text for inspection.</param>
        /// <param name="previous">The previous text instance.</param>
        /// <param name="instanceFinder">The script matcher for the current language.</param>
        /// <param name="solveFinder">The solve replaceable text finder for the current language.</param>
        /// <param name="displayFinder">The display replaceable text finder for the current language.</param>
        /// <returns>
        /// The script instance info.
        /// </returns>
        public static ScriptInstanceInfo GetInstanceInfo(
          ICode code,
          string text,
          ScriptInstanceInfo previous,
          Regex instanceFinder,
          Regex solveFinder,
          Regex displayFinder)
        {
            // Each finder is tested against the whole text, not line by line.
            bool hasInstance = instanceFinder.IsMatch(text);
            bool hasSolve = solveFinder.IsMatch(text);
            bool hasDisplay = displayFinder.IsMatch(text);

            // The transition compares with the previous info: gaining an instance gives ToSDKMode,
            // losing one gives ToScriptMode, and otherwise it is None.
            var transition = previous.HasInstance
              ? (hasInstance ? ScriptModeTransition.None : ScriptModeTransition.ToScriptMode)
              : (hasInstance ? ScriptModeTransition.ToSDKMode : ScriptModeTransition.None);

            var instanceInfo = new ScriptInstanceInfo(code,
              hasInstance: hasInstance,
              hasSolveOverrides: hasSolve,
              hasPreviewOverrides: hasDisplay,
              transition: transition);

            return instanceInfo;
        }

        /// <summary>
        /// Create a new Text Transformer.
        /// </summary>
        /// <param name="instanceFinder">The script matcher for the current language.</param>
        /// <param name="instanceBase">The script base type for the current language.</param>
        /// <param name="rewriteLine">A callback rewriting a line of the text being transformed</param>
        public ScriptInstanceTransformer_CSharp(Regex instanceFinder, string instanceBase,
          Func<string, string[]> rewriteLine = null)
        {
            _instanceFinder = instanceFinder
              ?? throw new ArgumentNullException(nameof(instanceFinder));

            _instanceBase = instanceBase
              ?? throw new ArgumentNullException(nameof(instanceBase));

            _rewriteLine = rewriteLine;
        }

        /// <summary>
        /// Transform a C# script text for Grasshopper.
        /// </summary>
        /// <param name="context">The build context to work with.</param>
        /// <param name="code">The code to work with.</param>
        /// <param name="text">The text to transform.</param>
        /// <param name="xformedText">The transformed text for execution.</param>
        /// <returns></returns>
        public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
        {
            // Positions are 1-based source line numbers that the line converter uses to map
            // transformed lines back to the editor.
            int position = 1;
            var xformedCode = new StringBuilder();
            var xformedConverter = new TextLineConverter();

            // Every line that matches the instance finder is rewritten, so several matching lines
            // each get an injected class declaration.
            foreach (var line in text.ToLines(true))
            {
                // Replace ScriptInstance class declaration
                // partial class Script_Instance : GH_ScriptInstance
                // to
                // public class Script_Instance : <instance base>
                if (_instanceFinder.IsMatch(line))
                {
                    // do this so that GH does not overwrite with this new class type
                    xformedCode.Append("__context__.Outputs[\"__gh_scriptinstance__\"] = new Script_Instance();");

                    // declare class with script instance as base class
                    xformedCode.Append("public class Script_Instance : " + _instanceBase);
                    // Keeps an opening brace that was on the declaration line; otherwise the brace
                    // on the next source line is passed through unchanged.
                    if (line.TrimEnd().EndsWith("{"))
                    {
                        xformedCode.AppendLine(" {");
                    }
                    else
                    {
                        xformedCode.AppendLine();
                    }
                }
                else
                {
                    // A null result from the callback, or no callback at all, keeps the line as it
                    // is.
                    var lines = _rewriteLine?.Invoke(line);
                    if (lines is not null)
                    {
                        foreach (var xline in lines)
                            xformedCode.AppendLine(xline);

                        // When one source line becomes N lines, the later mappings shift by N-1;
                        // for example, 3 lines from line 5 means Move(5, 2).
                        if (lines.Length > 1)
                            xformedConverter.Move(position, lines.Length - 1);
                    }
                    else
                    {
                        xformedCode.AppendLine(line);
                    }
                }

                position++;
            }

            // position has moved one past the last line, so this passes the real last line number.
            xformedConverter.End(position - 1);
            // The position converter is set as a side effect of Transform, so errors in the
            // transformed text can be mapped back to the user's lines.
            base.PositionConverter = xformedConverter;
            xformedText = xformedCode.ToString();
            return true;
        }
    }
}
