/*
 * Tallies one expression evaluation, such as the one ITwig.Apply reports: successes, failures,
 * nulls created or removed, and warning and error texts. Merge takes in a second report.
 */
using System.Collections.Generic;

namespace Grasshopper.Data
{
    /// <summary>
    /// Reports the results of twig/tree expression evaluation.
    /// </summary>
    public interface IExpressionReport
    {
        int Successes { get; }
        int Failures { get; }
        int NullsCreated { get; }
        int NullsRemoved { get; }

        int WarningCount { get; }
        int ErrorCount { get; }
        IEnumerable<string> Warnings { get; }
        IEnumerable<string> Errors { get; }

        void Merge(IExpressionReport report);
    }
}
