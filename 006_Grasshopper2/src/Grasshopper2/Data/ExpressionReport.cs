/*
 * Tallies successes, failures, and created or removed nulls, and collects warning and error
 * messages, as an IExpressionReport. Messages are kept in sets, so a repeated message is stored
 * once and its Add call returns false. Merge folds another report's counts and messages into this
 * one.
 */
using System.Collections.Generic;

namespace Grasshopper2.Data
{
    public sealed class ExpressionReport : IExpressionReport
    {
        public int Successes => _successes;
        private int _successes;

        public int Failures => _failures;
        private int _failures;

        public int NullsCreated => _nullsCreated;
        private int _nullsCreated;

        public int NullsRemoved => _nullsRemoved;
        private int _nullsRemoved;

        public int WarningCount => _warnings.Count;
        /// <summary>
        /// The iterator hands out messages one by one rather than the set itself. Adding a warning
        /// while this is being enumerated throws.
        /// </summary>
        public IEnumerable<string> Warnings
        {
            get
            {
                foreach (string warning in _warnings)
                {
                    yield return warning;
                }
            }
        }
        private readonly HashSet<string> _warnings = new HashSet<string>();


        public int ErrorCount => _errors.Count;
        public IEnumerable<string> Errors
        {
            get
            {
                foreach (string error in _errors)
                {
                    yield return error;
                }
            }
        }
        private readonly HashSet<string> _errors = new HashSet<string>();

        public void AddSuccess() => _successes++;
        public void AddFailure() => _failures++;
        public void AddNullCreated() => _nullsCreated++;
        public void AddNullRemoved() => _nullsRemoved++;

        public bool AddWarning(string message) => _warnings.Add(message);
        public bool AddError(string message) => _errors.Add(message);

        /// <summary>
        /// A null report is ignored. Counts add, so 3 failures merged with 2 give 5, while messages
        /// that are already present are not duplicated.
        /// </summary>
        public void Merge(IExpressionReport report)
        {
            if (report is null)
                return;

            _successes += report.Successes;
            _failures += report.Failures;
            _nullsCreated += report.NullsCreated;
            _nullsRemoved += report.NullsRemoved;

            foreach (string warning in report.Warnings)
            {
                _warnings.Add(warning);
            }

            foreach (string error in report.Errors)
            {
                _errors.Add(error);
            }
        }
    }
}
