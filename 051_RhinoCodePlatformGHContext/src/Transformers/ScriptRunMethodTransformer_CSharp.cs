/*
 * Rewrites the parameter list of a C# RunScript method so that it matches the component's visible
 * inputs and outputs. Transform finds the existing list through
 * ScriptRunMethodSpecifier_CSharp.TryFindParams. ExpectedParamsMatch then builds the wanted
 * parameters, inputs first with no modifier and outputs after with "ref", and compares them in
 * order against the current ones, carrying comments over by parameter name. When everything
 * matches, the text is left alone; otherwise GetParamList renders a new list that replaces the old
 * one, parentheses included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Text;
using RhinoCodePlatform.GH.Context.Specifiers;

namespace RhinoCodePlatform.GH.Context.Transformers;

/// <summary>
/// Provides transformation of System.Void RunScript method signature to the expected one from inputs and outputs.
/// </summary>
public sealed class ScriptRunMethodTransformer_CSharp : TextTransformer
{
    /// <summary>
    /// Reference type flags.
    /// </summary>
    private const string
        OUTPARAM_MODIFIER = "ref"; // ReSharper disable ConstantConditionalAccessQualifier, ConstantNullCoalescingCondition
    /// <summary>
    /// The maximum characters allowed in a single line.
    /// </summary>
    private const int RUNSCRIPT_MAX_WIDTH = 80;

    /// <summary>
    /// Namespaces which aren't safe to use because they'll cause name ambiguity.
    /// </summary>
    private static readonly string[][] s_conflictingNamespaces = new[]
    {
        new[]{ "Eto.Drawing", "System.Drawing" },
    };

    /// <summary>
    /// Used by TryFindParams, which takes the last character of each match as the opening
    /// parenthesis of the parameter list.
    /// </summary>
    private readonly Regex _finder;


    /// <summary>
    /// Initializes new instance of <see cref="ScriptRunMethodTransformer_CSharp"/> class.
    /// Accepts a regular expression that finds the signature of the RunScript method in scripts.
    /// </summary>
    /// <param name="finder">The method signature finder for the specific language.</param>
    public ScriptRunMethodTransformer_CSharp(Regex finder)
    {
        _finder = finder ?? throw new ArgumentNullException(nameof(finder));
    }

    /// <inheritdoc />
    public bool Transform(ICode code, string text, out string xformedText)
    {
        // Defaults to the input, so every false return hands back the text unchanged.
        xformedText = text;

        // if the RunScript signature is missing, stop transforming
        if (!ScriptRunMethodSpecifier_CSharp.TryFindParams(_finder, text,
          out int signatureStart, out int paramsStart, out var plist)) return false;

        if (ExpectedParamsMatch(code, text, plist, out var prms, out bool hasComments))
            return false; // params match, no need to generate new ones

        string indent = GetIndent(text, signatureStart);
        string newline = text.GetLineEnding();

        // paramsStart - signatureStart is the width of the signature up to the opening
        // parenthesis; GetParamList adds it to the list's length for the line-width check.
        string newParams = GetParamList(prms, hasComments,
          paramsStart - signatureStart, newline, indent);

        // The parsed list's span is treated as relative to paramsStart, so adding paramsStart maps
        // it back into the text; the removed span includes both parentheses, which newParams
        // supplies again.
        xformedText = text
          .Remove(paramsStart + plist.Span.Start, plist.Span.Length)
          .Insert(paramsStart + plist.Span.Start, newParams);
        return true; // params are changed
    }

    /// <inheritdoc />
    public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
    {
        return Transform(code, text, out xformedText);
    }

    private static bool ExpectedParamsMatch(ICode code, string text, ParameterListSyntax plist,
      out List<RunScriptParam> prms, out bool hasComments)
    {
        // Hidden parameters never appear in the signature, and the order inputs-then-outputs is
        // the order the signature is expected to follow.
        var inputs = code.Inputs.OfType<ScriptParam>().Where(p => !p.IsHidden).ToArray();
        var outputs = code.Outputs.OfType<ScriptParam>().Where(p => !p.IsHidden).ToArray();

        string[] namespaces = GetSafeNamespaces(text.GetImportedNamespaces()).ToArray();
        SeparatedSyntaxList<ParameterSyntax> prmList = plist.Parameters;

        var prmIndices = new Dictionary<string, int>(prmList.Count);
        // Maps each existing parameter name to its position so comments can be found by name; with
        // duplicate names the later position wins.
        for (int i = 0; i < prmList.Count; i++) prmIndices[prmList[i].Identifier.ValueText] = i;

        // A count mismatch makes verified false before the loops, so Matches is never reached and
        // prmList[prms.Count] cannot index past the existing list.
        bool verified = prmList.Count == inputs.Length + outputs.Length;

        prms = new List<RunScriptParam>(inputs.Length + outputs.Length);
        hasComments = false;

        foreach (var param in inputs)
        {
            GetComments(plist, prmIndices, param.Name, out string[] notes, out string[] cmts);

            var prm = new RunScriptParam(string.Empty,
              GetTypeName(namespaces, param), param.Name, notes, cmts);

            // prms.Count is the position this parameter is about to take, so it is compared with
            // the existing parameter at that same position; once verification fails, the rest of
            // the list is still built for the rewrite.
            if (verified) verified = prm.Matches(prmList[prms.Count]);

            prms.Add(prm);
            hasComments |= prm.IsCommented;
        }

        foreach (var param in outputs)
        {
            GetComments(plist, prmIndices, param.Name, out string[] notes, out string[] cmts);

            // Outputs always get "ref"; because Matches compares modifier text, an existing "out"
            // parameter fails the match and is rewritten as "ref".
            var prm = new RunScriptParam(OUTPARAM_MODIFIER,
              GetTypeName(namespaces, param), param.Name, notes, cmts);

            if (verified) verified = prm.Matches(prmList[prms.Count]);

            prms.Add(prm);
            hasComments |= prm.IsCommented;
        }

        return verified;
    }

    private static void GetComments(ParameterListSyntax plist, Dictionary<string, int> indexLookup, string name, 
      out string[] notes, out string[] comments)
    {
        // set bogus defaults
        notes = Array.Empty<string>();
        comments = Array.Empty<string>();

        // A parameter that is new to the signature has no comments to carry over.
        if (!indexLookup.TryGetValue(name, out int index)) return;

        var prms = plist.Parameters;
        var prm = prms[index];

        IEnumerable<SyntaxTrivia> commentPrefixes = prm.GetLeadingTrivia();
        IEnumerable<SyntaxTrivia> commentSuffixes = prm.GetTrailingTrivia();

        // A comment written after a comma belongs to the separator's trailing trivia, not to the
        // parameter, so it has to be added here.
        if (index < prms.SeparatorCount) // get any comment after separator
            commentSuffixes = commentSuffixes.Concat(prms.GetSeparator(index).TrailingTrivia);

        // A comment after the last parameter sits in the closing parenthesis's leading trivia.
        if (index == prms.Count - 1) // get any comment after last param
            commentSuffixes = commentSuffixes.Concat(plist.CloseParenToken.LeadingTrivia);

        notes = GetComments(commentPrefixes).ToArray();
        comments = GetComments(commentSuffixes).ToArray();
    }

    private static IEnumerable<string> GetComments(IEnumerable<SyntaxTrivia> trivias)
    {
        foreach (var trivia in trivias)
        {
            if (trivia.IsKind(SyntaxKind.SingleLineCommentTrivia) ||
                trivia.IsKind(SyntaxKind.MultiLineCommentTrivia))
            {
                yield return trivia.ToString();
            }
        }
    }

    private static IEnumerable<string> GetSafeNamespaces(IEnumerable<string> namespaces)
    {
        var set = new HashSet<string>(namespaces);

        foreach (string[] conflicts in s_conflictingNamespaces)
        {
            string baseNs = conflicts[0];
            // A group is removed only when its first namespace is imported: importing both
            // Eto.Drawing and System.Drawing removes both, while importing System.Drawing alone
            // keeps it.
            if (!set.Contains(baseNs)) continue;

            foreach (string conflictingNs in conflicts) set.Remove(conflictingNs);
        }

        return set.AsEnumerable();
    }

    private static string GetIndent(string text, int position)
    {
        // Starts at the first character of the signature's line, or at 0 when the signature opens
        // the text.
        int index = position > 0
          ? text.LastIndexOf('\n', position - 1)+1
          : 0;

        int start = index;
        for (; start < position; start++)
        {
            char c = text[start];
            if (c != ' ' && c != '\t') break;
        }

        // The leading whitespace is doubled for the parameters; for example, four spaces become
        // eight. When the signature has no leading whitespace, two tabs are used.
        if (start > index)
        {
            string prefix = text.Substring(index, start - index);
            return prefix + prefix;
        }

        return "\t\t";
    }

    private static string GetParamList(List<RunScriptParam> prms, bool hasComments,
      int prefixLength, string newline, string indent)
    {
        string sp = $"({string.Join(", ", prms.Select(p => p.ToString()))})";

        // For example, a 22-character prefix and a 60-character list give 82, which is over 80, so
        // the list is split one parameter per line; any carried comment forces the split too.
        if (hasComments || ((prefixLength + sp.Length) > RUNSCRIPT_MAX_WIDTH))
        {
            int end = prms.Count - 1;

            var sb = new StringBuilder("(");
            for (int i = 0; i < prms.Count; i++)
            {
                var prm = prms[i];
                bool last = i == end;

                // Leading comments go on their own lines above the parameter, and trailing
                // comments follow its comma on the same line.
                foreach (string cmt in prm.Notes)
                    sb.Append(newline).Append(indent).Append(cmt);

                sb.Append(newline).Append(indent).Append(prm);

                if (!last) sb.Append(',');
                if (prm.Comments.Length > 0)
                {
                    sb.Append(' ').Append(string.Join(" ", prm.Comments));
                    // After a trailing comment on the last parameter, the closing parenthesis
                    // moves to a new line so that a single-line comment does not swallow it.
                    if (last) sb.Append(newline).Append(indent);
                }
            }

            sb.Append(')');
            sp = sb.ToString();
        }

        return sp;
    }

    private static string GetTypeName(IEnumerable<string> namespaces, Param param)
    {
        // Non-strict parameters and parameters of type Any are both declared as object.
        return !param.IsStrict || param.ValueType == ParamType.Any
          ? "object"
          : param.ValueType.GetShortTypeName(namespaces);
    }

    /// <summary>
    /// Provides RunScript parameter comparison and formatting.
    /// </summary>
    private readonly struct RunScriptParam
    {
        public readonly string Modifier;
        public readonly string Type;
        public readonly string Name;

        /// <summary>
        /// Should contain <see cref="SyntaxKind.SingleLineCommentTrivia"/>
        /// or <see cref="SyntaxKind.MultiLineCommentTrivia"/> as separate string values.
        /// </summary>
        public readonly string[] Notes;

        /// <summary>
        /// Should contain <see cref="SyntaxKind.SingleLineCommentTrivia"/>
        /// or <see cref="SyntaxKind.MultiLineCommentTrivia"/> as separate string values.
        /// </summary>
        public readonly string[] Comments;

        public bool IsCommented => Notes.Length > 0 || Comments.Length > 0;

        public RunScriptParam(string modifier, string type, string name, string[] notes, string[] comments)
        {
            this.Modifier = modifier;
            this.Type = type;
            this.Name = name;

            this.Notes = notes;
            this.Comments = comments;
        }

        public bool Matches(ParameterSyntax prm)
        {
            // Requires identical name, identical type text and identical space-joined modifiers,
            // so an input matches only an existing parameter that has no modifier.
            if (prm.Identifier.ValueText == Name) // if name matches
                if ((prm.Type?.ToString() ?? string.Empty) == Type) // and type matches
                    return string.Join(" ", prm.Modifiers.Select(m => m.ValueText)) == Modifier; // all text matches
            return false;
        }

        public override string ToString()
        {
            return Modifier.Length > 0
              ? $"{Modifier} {Type} {Name}"
              : $"{Type} {Name}";
        }
    }
}
