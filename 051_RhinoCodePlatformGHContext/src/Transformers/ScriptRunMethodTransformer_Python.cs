using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.GH.Context.Specifiers;

namespace RhinoCodePlatform.GH.Context.Transformers;

/// <summary>
/// Provides transformation of "def" to "def RunScript" method signature to the expected one from inputs and outputs.
/// </summary>
public sealed class ScriptRunMethodTransformer_Python : TextTransformer
{
    /// <summary>
    /// The maximum character count for single line RunScript method signature.
    /// </summary>
    private const int RUNSCRIPT_MAX_WIDTH = 80;

    /// <summary>
    /// The RunScript method signature that we preferred to use, "self" is added intentionally.
    /// </summary>
    private const string RUNSCRIPT_FORMAT = "def RunScript(self{0})";


    private readonly Regex _finder;
    private readonly Regex _paramsFinder;

    private readonly bool _marshInputs;


    /// <summary>
    /// Initializes new instance of <see cref="ScriptRunMethodTransformer_Python"/> class.
    /// </summary>
    public ScriptRunMethodTransformer_Python(Regex finder, Regex paramsFinder, bool marshInputs)
    {
        _finder = finder ?? throw new ArgumentNullException(nameof(finder));
        _paramsFinder = paramsFinder ?? throw new ArgumentNullException(nameof(paramsFinder));
        _marshInputs = marshInputs;
    }


    public bool Transform(ICode code, string text, out string xformedText)
    {
        // set the default value of out parameter
        xformedText = text;

        // if the RunScript signature is varg, stop transforming
        if (ScriptRunMethodSpecifier_Python.TryGetRunScriptParameters(_paramsFinder, text,
          out string parameters, out bool varg) && varg) return false;

        // filter hidden parameters then combine them into a parameter list
        var inputs = code.Inputs.OfType<ScriptParam>().Where(p => !p.IsHidden).ToArray();

        // Type hints are only written for Python 3; other versions get bare parameter names.
        bool v3 = code.LanguageSpec.Version.Major == 3;

        var sb = new StringBuilder();

        // The leading comma separates the inputs from self in the format string.
        if (inputs.Length > 0) sb.Append(", ");
        for (int i = 0; i < inputs.Length; i++)
        {
            var p = inputs[i];
            sb.Append(p.Name);

            if (v3 && p.ValueType != ParamType.Any)
            {
                // NOTE: support Python 3 syntax for typed parameters as hint
                // see https://www.python.org/dev/peps/pep-0484/
                // see https://www.python.org/dev/peps/pep-0526/
                // note: use colon (:) to connect parameter name and type
                if (p.ValueType.Type == typeof(string)) sb.Append(": str");
                else if (p.ValueType.Type == typeof(double) || p.ValueType.Type == typeof(float)) sb.Append(": float");
                else
                {
                    // Collection type names are turned into Python subscript form, e.g.
                    // List<double> becomes List[float]; item-access names are left as they are.
                    string vt = p.ValueType.IsPrimitive ? p.ValueType.Name : p.ValueType.FullName;
                    if (ScriptParamAccess.Item != p.Access)
                    {
                        vt = vt.Replace("<double>", "[float]");
                        vt = vt.Replace("<string>", "[str]");
                        vt = vt.Replace("<object>", "[object]");

                        vt = vt.Replace("<", "[").Replace(">", "]");
                    }
                    // With marshalled inputs a list parameter is written as a Python list, e.g.
                    // IList[float] becomes list[float]; a name without a bracket is the item type,
                    // e.g. Int32 becomes list[Int32].
                    if (ScriptParamAccess.List == p.Access && _marshInputs) vt = vt.Contains('[') ? "list" + vt.Substring(vt.IndexOf('[')) : "list[" + vt + "]";

                    sb.Append(": " + vt);
                }
            }
            if (i < inputs.Length - 1) sb.Append(", ");
        }

        // now create final RunScript signature
        string runScript = string.Format(RUNSCRIPT_FORMAT, sb);

        // NOTE: break line if RunScript signature's width is too long
        if (runScript.Length > RUNSCRIPT_MAX_WIDTH)
        {
            string indent = text.GetIndentation();
            string newline = text.GetLineEnding();

            // Wrapping splits on every comma, including commas inside a type hint, and indents
            // continuation lines three levels.
            runScript = string.Join("," + newline + indent + indent + indent,
              runScript.Split(',').Select(s => s.Trim()));
        }

        // No rewrite when the exact signature already appears in the text, which also keeps an
        // already wrapped signature stable.
        if (text.Contains(runScript)) return false;

        xformedText = _finder.Replace(text, runScript);
        return true;
    }

    /// <inheritdoc />
    public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
    {
        // updates when only the RunScript signature is presented
        xformedText = null;
        // Without a RunScript match there is nothing to replace, so the text is left untouched and
        // the out value stays null.
        return _finder.IsMatch(text) && Transform(code, text, out xformedText);
    }

}
