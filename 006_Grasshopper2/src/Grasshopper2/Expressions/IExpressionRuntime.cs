/*
 * Processes against a Resolver and returns an object, and lists undeclared names; hidden from
 * editor completion.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Grasshopper2.Expressions
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IExpressionRuntime
    {
        object Process(Resolver resolver);

        IEnumerable<string> Undeclareds { get; }
   }
}
