using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Expressions;
using Grasshopper2.Parameters;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;

namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// Post-compile static analysis for generated logic. Walks the syntax tree
    /// looking for direct calls to the parameter-access API and verifies that
    /// any explicit type argument on the call matches the declared type of the
    /// parameter the call indexes into, so mismatches like
    /// <c>data.access.GetItem&lt;Curve&gt;(0)</c> when parameter 0 was declared
    /// as <c>Parameter&lt;double&gt;</c> are reported as errors.
    ///
    /// Scope of the check:
    ///  - Only literal-integer first-argument indexing (data.access.GetItem(0),
    ///    GetTwig(2), GetTree(0)) is verified. Variable indices or methods
    ///    without a generic type argument are skipped.
    ///  - Only the three "single value out" methods are checked.
    ///  - The check is best-effort.
    /// </summary>
    internal static class AiParameterTypeChecker
    {
        /// <summary>
        /// Matching is ordinal, so only these exact spellings are checked; any other method on the
        /// receiver passes through without a report.
        /// </summary>
        static readonly HashSet<string> CheckableMethodNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "GetItem",
            "GetTwig",
            "GetTree",
        };

        /// <summary>
        /// Never returns null. A null tree, model or input array, or an empty one, gives an empty
        /// array. Otherwise there is at most one error per offending call, in the order the calls
        /// appear in the syntax tree.
        /// </summary>
        public static CodeDiagnostic[] Check(SyntaxTree tree, SemanticModel model, IParameter[] inputs)
        {
            if (tree == null || model == null || inputs == null || inputs.Length == 0)
                return Array.Empty<CodeDiagnostic>();

            // declaredTypes[i] lines up with inputs[i]. A null entry means the declared type could
            // not be found, and that index is never checked.
            var declaredTypes = ExtractValueTypes(inputs);
            var diagnostics = new List<CodeDiagnostic>();

            foreach (var invocation in tree.GetRoot().DescendantNodes().OfType<InvocationExpressionSyntax>())
            {
                if (!(invocation.Expression is MemberAccessExpressionSyntax memberAccess)) continue;
                // The receiver must be a bare identifier spelled exactly "access". The match is
                // purely on syntax, so any local or parameter with that name qualifies.
                if (!(memberAccess.Expression is IdentifierNameSyntax receiver)) continue;
                if (receiver.Identifier.Text != "access") continue;

                var methodName = memberAccess.Name.Identifier.Text;
                if (!CheckableMethodNames.Contains(methodName)) continue;

                if (invocation.ArgumentList.Arguments.Count < 1) continue;
                if (!(invocation.ArgumentList.Arguments[0].Expression is LiteralExpressionSyntax indexLiteral)) continue;
                // ValueText must parse as an int. A literal such as 1.5, or one larger than
                // int.MaxValue, is skipped rather than reported.
                if (!int.TryParse(indexLiteral.Token.ValueText, out var index)) continue;
                // Out-of-range indices produce no report here.
                if (index < 0 || index >= declaredTypes.Length) continue;

                var declaredType = declaredTypes[index];
                if (declaredType == null) continue;

                var symbolInfo = model.GetSymbolInfo(invocation);
                // Falls back to the first candidate when binding is ambiguous or fails, so a call
                // that does not fully resolve can still be checked.
                var methodSymbol = symbolInfo.Symbol as IMethodSymbol
                                   ?? symbolInfo.CandidateSymbols.OfType<IMethodSymbol>().FirstOrDefault();
                if (methodSymbol == null) continue;
                // TypeArguments holds inferred arguments as well as explicit ones, so GetItem(0,
                // out double x) is checked as <double>. Only non-generic methods are skipped.
                if (methodSymbol.TypeArguments.Length == 0) continue;

                var argumentType = methodSymbol.TypeArguments[0];
                // An unresolved type argument is left alone, so this check adds nothing on top of
                // a call that already fails to bind.
                if (argumentType.TypeKind == TypeKind.Error) continue;

                var argumentName = NormaliseTypeName(argumentType);
                var declaredName = NormaliseTypeName(declaredType);

                // Non-alias types compare by simple name only, without namespace. For example, a
                // Curve declared on the input and a GetItem<Curve> call compare equal.
                if (string.Equals(argumentName, declaredName, StringComparison.Ordinal))
                    continue;

                // LinePosition values are zero-based, so the first line of the source reports as
                // line 0.
                var span = invocation.GetLocation().GetLineSpan();
                diagnostics.Add(CodeDiagnostic.CreateError(
                    $"Parameter type mismatch on input parameter {index}: the parameter holds {declaredName} " +
                    $"but the access.{methodName} call resolved to <{argumentName}>. " +
                    $"Change the call's generic argument (or the type of the `out` variable) to {declaredName}.",
                    invocation.SpanStart,
                    invocation.Span.Length,
                    span.StartLinePosition.Line,
                    span.StartLinePosition.Character));
            }

            return diagnostics.ToArray();
        }

        /// <summary>
        /// Walk the runtime parameter array and pull out each parameter's
        /// declared value type. Returns <c>null</c> at indices whose runtime
        /// parameter is not a known <c>Parameter&lt;T&gt;</c>; the check skips
        /// those indices rather than guessing.
        /// </summary>
        private static Type[] ExtractValueTypes(IParameter[] parameters)
        {
            // Slots start as null and stay null for null parameters or ones with no Parameter<T>
            // in their base chain.
            var result = new Type[parameters.Length];

            for (var i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (p == null) continue;

                // Walks up the base chain so a subclass that closes Parameter<T> still yields its
                // T; the nearest closed Parameter<> wins.
                for (var t = p.GetType(); t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Parameter<>))
                    {
                        result[i] = t.GetGenericArguments()[0];
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This overload and the ITypeSymbol one below must produce the same alias set. An alias
        /// added to only one makes every use of that type report a mismatch.
        /// </summary>
        private static string NormaliseTypeName(Type t)
        {
            // Map runtime .NET type names to their C# alias forms so a runtime
            // Parameter<double> matches a source-level GetItem<double>. Anything
            // else falls through to the type's own Name.
            switch (t.FullName)
            {
                case "System.Boolean":  return "bool";
                case "System.Byte":     return "byte";
                case "System.SByte":    return "sbyte";
                case "System.Char":     return "char";
                case "System.Decimal":  return "decimal";
                case "System.Double":   return "double";
                case "System.Single":   return "float";
                case "System.Int32":    return "int";
                case "System.UInt32":   return "uint";
                case "System.Int64":    return "long";
                case "System.UInt64":   return "ulong";
                case "System.Int16":    return "short";
                case "System.UInt16":   return "ushort";
                case "System.Object":   return "object";
                case "System.String":   return "string";
                default:                return t.Name;
            }
        }

        private static string NormaliseTypeName(ITypeSymbol s)
        {
            switch (s.SpecialType)
            {
                case SpecialType.System_Boolean: return "bool";
                case SpecialType.System_Byte:    return "byte";
                case SpecialType.System_SByte:   return "sbyte";
                case SpecialType.System_Char:    return "char";
                case SpecialType.System_Decimal: return "decimal";
                case SpecialType.System_Double:  return "double";
                case SpecialType.System_Single:  return "float";
                case SpecialType.System_Int32:   return "int";
                case SpecialType.System_UInt32:  return "uint";
                case SpecialType.System_Int64:   return "long";
                case SpecialType.System_UInt64:  return "ulong";
                case SpecialType.System_Int16:   return "short";
                case SpecialType.System_UInt16:  return "ushort";
                case SpecialType.System_Object:  return "object";
                case SpecialType.System_String:  return "string";
                default:                         return s.Name;
            }
        }
    }
}
