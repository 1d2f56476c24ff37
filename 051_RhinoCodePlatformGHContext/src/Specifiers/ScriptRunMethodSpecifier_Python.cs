using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.GH.Context.Specifiers;

/// <summary>
/// Provides python script param specification.  Performs analysis on code to determine
/// script inputs and outputs via the RunScript method.
/// </summary>
public sealed class ScriptRunMethodSpecifier_Python : ParamSpecifierByText
{
    /// <summary>
    /// Regex that locates Python list syntax in Python code.
    /// e.g list[Rhino.Geometry.Point3d] or list
    /// </summary>
    private static readonly Regex s_pythonAccessFinder = new("(list\\[(?<type>.+)\\]|list)");


    private readonly Regex _finder;
    private readonly Func<string, ParamType> _getParamType;
    private readonly Func<string, string> _convertTypeName;
    private readonly Regex _dotnetAccessFinder;
    private readonly string _treeTypeName;


    /// <summary>
    /// Locates the "RunScript" method signature from the specified argument, then outputs the params found.
    /// </summary>
    /// <param name="finder">Runscript signature regex finder.</param>
    /// <param name="text">Script source that contains the Runscript method.</param>
    /// <param name="parameters">Runscript parameter list.</param>
    /// <param name="hasStarArgs">True if the Runscript parameter list contains Python star-args syntax, false otherwise.</param>
    public static bool TryGetRunScriptParameters(Regex finder, string text,
      out string parameters, out bool hasStarArgs)
    {
        parameters = null;
        hasStarArgs = false;

        var match = finder.Match(text);
        if (match.Success)
        {
            parameters = match.Groups["params"].Value.Trim();
            // Any asterisk anywhere in the parameter text, including inside a type hint, counts as
            // star-args.
            hasStarArgs = parameters.Contains('*');
            return true;
        }

        return false; // nothing found
    }

    /// <summary>
    /// Initializes new instance of <see cref="ScriptRunMethodSpecifier_Python"/> Python language-specific class.
    /// </summary>
    /// <param name="finder">Pattern to used to locate RunScript method in scripts.</param>
    /// <param name="getParamType">Method delegate responsible for formatting language-specific param types.</param>
    /// <param name="convertTypeName">Language-specific method to format param type into .NET type names.</param>
    /// <param name="treeTypeName">Structure type that represents a tree in the target language.</param>
    /// <param name="listTypeNames">All .NET types that represent a list in the target language.</param>
    public ScriptRunMethodSpecifier_Python(Regex finder, Func<string, ParamType> getParamType, 
      Func<string, string> convertTypeName, string treeTypeName, params string[] listTypeNames)
    {
        _finder = finder ?? throw new ArgumentNullException(nameof(finder));
        _getParamType = getParamType ?? throw new ArgumentNullException(nameof(getParamType));

        _convertTypeName = convertTypeName ?? throw new ArgumentNullException(nameof(convertTypeName));
        _treeTypeName = treeTypeName ?? throw new ArgumentNullException(nameof(treeTypeName));

        // A single pattern covers every list name and the tree name, e.g.
        // "IEnumerable|GH_Structure" matches IEnumerable[object].
        string m = string.Join("|", listTypeNames.Append(_treeTypeName));
        _dotnetAccessFinder = new Regex($@"({m})\[(?<type>.+)\]");
    }


    /// <inheritdoc />
    protected override ParamSpecResult Parse(ICode code)
    {
        // find the runscript method as indicated by the script finder
        if (TryGetRunScriptParameters(_finder, code.Text, out string parameters, out bool hasStarArgs))
        {
            // Star-args signatures report the spec as invalid with no parameters, so callers
            // neither keep nor replace the current parameters.
            if (hasStarArgs) return new ParamSpecResult(false, false, // invalid only because we are not support star-args specs
              Array.Empty<ScriptParamSpec>(), Array.Empty<ScriptParamSpec>());

            bool isPy3 = LanguageSpec.Python3.Matches(code.LanguageSpec);

            var paramSpecs = new List<ScriptParamSpec>();
            foreach (string prm in parameters.Split(','))
            {
                // An empty piece from a trailing comma is skipped; a whitespace-only piece is not,
                // since trimming happens after this check.
                if (string.IsNullOrEmpty(prm)) continue; // covers trailing comma case, e.g RunScript(a,b,) which is valid in Python
                // This compares the untrimmed piece, so only a self written with no surrounding
                // spaces is skipped.
                if (prm == "self") continue; // just skip "self" - this should always have been included, but who knows?

                string param = prm.Trim();

                if (isPy3)
                {
                    // NOTE: support Python 3 syntax for typed parameters,
                    // see https://www.python.org/dev/peps/pep-0484/
                    // note: use colon (:) to connect parameter name and type
                    string typeName = typeof(object).Name;
                    var access = ScriptParamAccess.Item;

                    // Only the first colon separates name from type; a default value after "="
                    // stays in the type text.
                    string[] paramValues = param.Split(':');
                    if (paramValues.Length > 1)
                    {
                        param = paramValues[0].Trim();
                        typeName = paramValues[1].Trim();

                        // check if we need to convert this type name to a .NET type name
                        string convertedTypeName = _convertTypeName(typeName);
                        // A null conversion means the name is already usable and is kept as
                        // written.
                        if (convertedTypeName != null) typeName = convertedTypeName;

                        // pythonnet does not support syntax for marshalling .NET collections, so remove things like:
                        // - variable_name: IEnumerable[object]
                        // - variable_name: GH_Structure[object]
                        // - variable_name: list[Rhino.Geometry.Point3d]
                        var match = _dotnetAccessFinder.Match(typeName);
                        if (match != null && match.Success)
                        {
                            // Tree access is chosen when the type text contains the tree name
                            // anywhere, not only at the start.
                            access = typeName.Contains(_treeTypeName) ? ScriptParamAccess.Tree : ScriptParamAccess.List;
                            typeName = match.Groups["type"].Value;
                        }
                        else
                        {
                            // pythonnet supports syntax for marshalling .NET list type, it looks like this:
                            // - variable_name: list[Rhino.Geometry.Point3d] -> Rhino.Geometry.Point3d[]
                            // - variable_name: list -> System.Object[]
                            match = s_pythonAccessFinder.Match(typeName);
                            if (match != null && match.Success)
                            {
                                access = ScriptParamAccess.List;
                                typeName = match.Groups["type"].Value;
                            }
                        }
                    }

                    // An empty type group from a bare list is passed on unchanged to the type
                    // delegate.
                    paramSpecs.Add(new ScriptParamSpec(param, _getParamType(typeName), null, null, access));
                }
                else paramSpecs.Add(new ScriptParamSpec(param, null, null, null, null));
            }

            // Outputs are marked unspecified because Python RunScript parameters describe inputs
            // only.
            return new ParamSpecResult(true, false, paramSpecs, Enumerable.Empty<ScriptParamSpec>());
        }
        return ParamSpecResult.NotSpecified; // signature not found, spec unknown
    }

}
