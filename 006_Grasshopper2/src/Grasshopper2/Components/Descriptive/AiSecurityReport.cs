using System;

namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// A single security violation found while walking generated source. Carries enough position
    /// data for a UI to point the user at the offending line.
    /// </summary>
    public sealed class AiSecurityViolation
    {
        /// <summary>
        /// Values are stored as given, without validation. Nothing here fixes whether line and
        /// column start at 0 or 1.
        /// </summary>
        public AiSecurityViolation(string bannedSymbol, string reason, int line, int column)
        {
            BannedSymbol = bannedSymbol;
            Reason       = reason;
            Line         = line;
            Column       = column;
        }

        /// <summary>The dotted name the model wrote (e.g. <c>System.IO.File.WriteAllText</c>).</summary>
        public string BannedSymbol { get; }

        /// <summary>Short human-readable reason (e.g. "spawn a process") presented alongside the
        /// symbol.</summary>
        public string Reason { get; }

        /// <summary>Line in the generated source.</summary>
        public int Line { get; }

        /// <summary>Column (character offset within the line) in the generated source.</summary>
        public int Column { get; }
    }

    /// <summary>The result of a static security check on generated source: any violations the
    /// walker found.</summary>
    public sealed class AiSecurityReport
    {
        public AiSecurityReport(AiSecurityViolation[] violations)
        {
            // A null array becomes empty, so Violations is never null and IsSafe is true for it.
            Violations = violations ?? Array.Empty<AiSecurityViolation>();
        }

        /// <summary>All violations the walker found. An empty array means the source is
        /// considered safe.</summary>
        public AiSecurityViolation[] Violations { get; }

        /// <summary>True when the source has no violations.</summary>
        public bool IsSafe => Violations.Length == 0;
    }
}
