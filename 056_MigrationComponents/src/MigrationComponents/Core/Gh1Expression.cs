/*
 * Attaches an expression to a parameter and composes it with any expression already present.
 */
using System.Text.RegularExpressions;
using Grasshopper2.Parameters;

namespace MigrationComponents.Core
{
    internal static class Gh1Expression
    {
        internal static void Wrap(IParameter? parameter, string expression)
        {
            if (parameter is not AbstractParameter target) return;

            string existing = target.ExpressionText;
            target.ExpressionText = string.IsNullOrWhiteSpace(existing)
                ? expression
                : Regex.Replace(expression, @"\bx\b", '(' + existing + ')');

            target.ExpressionEnabled = true;
        }
    }
}
