using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

namespace RhinoCodePlatform.GH.Context.Specifiers;

/// <summary>
/// Provides C# script param specification.  Performs analysis on code to determine
/// script inputs and outputs via the RunScript method.
/// </summary>
public sealed class ScriptRunMethodSpecifier_CSharp : CodeSpecifier<ParamSpecResult>
{
    private readonly Regex _finder;
    private readonly Func<IEnumerable<string>, string, ParamType> _getParamType;

    private readonly string _treeTypeName;
    private readonly string[] _listTypeNames;

    /// <summary>
    /// Locates the RunScript method signature's parameter list into the specified argument.
    /// </summary>
    /// <param name="finder">Method signature pattern.</param>
    /// <param name="text">Text containing the RunScript method.</param>
    /// <param name="signatureStart">Starting position of the method's signature.</param>
    /// <param name="paramsStart">Starting position of the method's parameter list.</param>
    /// <param name="plist">Located parameter list of the method.</param>
    /// <returns>True if the parameter list and method signature are found, false otherwise.</returns>
    public static bool TryFindParams(Regex finder, string text,
      out int signatureStart, out int paramsStart, out ParameterListSyntax plist)
    {
        signatureStart = paramsStart = -1;
        plist = null;

        var match = finder.Match(text);
        while (match.Success)
        {
            // find start position of open paren token of named "RunScript" method
            int paramsPos = match.Index + match.Length - 1;

            // test if the open paren token found is really an open parenthesis in script code...
            var plistTest = SyntaxFactory.ParseParameterList(text, paramsPos, CSharpParseOptions.Default, false);

            // SyntaxTokens would be "missing" if the source didn't contain the text being parsed...
            if (!plistTest.OpenParenToken.IsMissing && !plistTest.CloseParenToken.IsMissing)
            {
                signatureStart = match.Index;
                paramsStart = paramsPos;
                plist = plistTest;
                return true;
            }

            // ignore any trivial matches, and iterate to next possible RunScript method match
            match = match.NextMatch();
        }

        return false; // nothing found
    }

    /// <summary>
    /// Initializes new instance of <see cref="ScriptRunMethodSpecifier_CSharp"/> C# language-specific class.
    /// </summary>
    /// <param name="finder">Pattern to used to locate RunScript method in scripts.</param>
    /// <param name="getParamType">Method delegate responsible for formatting language-specific param types.</param>
    /// <param name="treeTypeName">The "tree" structure type used by each language. It is used to locate TREE param access.</param>
    /// <param name="listTypeNames">Base types to consider is a list/array type e.g. typeof(object[]).Name.</param>
    public ScriptRunMethodSpecifier_CSharp(Regex finder, Func<IEnumerable<string>, string, ParamType> getParamType,
      string treeTypeName, params string[] listTypeNames) : base(ParamSpecResult.NotSpecified)
    {
        _finder = finder ?? throw new ArgumentNullException(nameof(finder));
        _getParamType = getParamType ?? throw new ArgumentNullException(nameof(getParamType));

        _treeTypeName = treeTypeName;
        _listTypeNames = listTypeNames ?? Array.Empty<string>();
    }

    /// <inheritdoc />
    protected override ParamSpecResult Parse(ICode code)
    {
        string text = code.Text;

        // this works for any language, and should be invalid unless a RunScript method signature exists
        if (!TryFindParams(_finder, text, out _, out _, out var plist))
            return ParamSpecResult.NotSpecified;

        var inputs = new List<ScriptParamSpec>();
        var outputs = new List<ScriptParamSpec>();

        // Imported namespaces let the type delegate resolve short and alias type names.
        var namespaces = text.GetImportedNamespaces(); // NOTE: must do this step for MS alias types
        foreach (var prm in plist.Parameters)
        {
            string name = prm.Identifier.ValueText;
            // A parameter without a type is treated as object.
            string typeName = prm.Type?.ToString() ?? typeof(object).Name;

            if (string.IsNullOrEmpty(name)) // spec does not include the param name
            {
                // e.g (IGH_DataAccess DA)
                // check for special case where the name is not present
                if (prm.Type is not IdentifierNameSyntax identifier) continue;

                // the type in this case is the name
                name = identifier.Identifier.ValueText;
                typeName = typeof(object).Name;
            }

            // These names are injected by the host and are not inputs or outputs.
            if (name == "ghenv" || name == "ghdoc") continue; // must filter these cases

            bool isOutput = prm.Modifiers.Any(SyntaxKind.RefKeyword) ||
              prm.Modifiers.Any(SyntaxKind.OutKeyword); // both ref/out keywords should be outputs!

            var access = ScriptParamAccess.Item;

            var genericName = GetGenericName(prm.Type);
            // Only single-argument generics map to tree or list access; other generics keep their
            // full type text as an item.
            if (genericName != null && genericName.TypeArgumentList.Arguments.Count == 1)
            {
                string typeArgument = genericName.TypeArgumentList.Arguments[0].ToString();

                string gnericName = genericName.Identifier.ValueText; // e.g GH_Structure, etc.

                if (_treeTypeName == gnericName)
                {
                    access = ScriptParamAccess.Tree;
                    typeName = typeArgument;
                }
                else if (Array.IndexOf(_listTypeNames, gnericName) >= 0)
                {
                    access = ScriptParamAccess.List;
                    typeName = typeArgument;
                }
            }

            var spec = new ScriptParamSpec(name, _getParamType(namespaces, typeName), null, null, access);
            if (isOutput) outputs.Add(spec);
            else inputs.Add(spec);
        }

        // Both inputs and outputs are reported as specified, since the C# signature declares both.
        return new ParamSpecResult(true, true, inputs, outputs);
    }

    /// <summary>
    /// Handles plain, namespace-qualified and alias-qualified generic names, e.g. List&lt;int&gt;,
    /// System.Collections.Generic.List&lt;int&gt; and
    /// global::System.Collections.Generic.List&lt;int&gt;.
    /// </summary>
    private static GenericNameSyntax GetGenericName(TypeSyntax type) => type switch
    {
        GenericNameSyntax qualifiedName => qualifiedName,
        QualifiedNameSyntax qualifiedName => qualifiedName.Right as GenericNameSyntax,
        AliasQualifiedNameSyntax aliasedName => aliasedName.Name as GenericNameSyntax,
        _ => null
    };
}
