/*
 * Records timings of a script component's solve phases, keyed by the STEP_ numbers, and formats
 * them as a text report. An EndStep overload also keeps the run context, whose build, run and
 * execute spans are listed under Solve. CreateReport stores the text that ToString returns and
 * then drops the context. As a result, each report uses only the context recorded since the
 * previous one.
 */
using System;
using System.Text;

using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.GH.Context
{
    public sealed class ScriptSolveMetrics : PerfMonitor
    {
        public const uint STEP_BEFORE = 1;
        public const uint STEP_SOLVE = 2;
        public const uint STEP_PRE_EXEC = 3;
        public const uint STEP_POST_EXEC = 4;
        public const uint STEP_AFTER = 5;

        RunContext _context = null;
        string _perfReport = string.Empty;

        public void EndStep(uint step, RunContext context)
        {
            // The timing is ended before the context is stored; each call replaces the earlier
            // context, so the last one wins.
            EndStep(step);
            _context = context;
        }

        public void CreateReport()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Performance Metrics:");

            sb.AppendLine($"- BeforeSolve  {GetTimeSpan(STEP_BEFORE)}");

            TimeSpan span = default;
            // Solve and its sub-lines appear only when a Solve span was recorded.
            if (TryGetTimeSpan(STEP_SOLVE, out span))
            {
                sb.AppendLine($"- Solve        {span}");
                sb.AppendLine($"  - Pre Exec   {GetTimeSpan(STEP_PRE_EXEC)}");
                sb.AppendLine($"  - Post Exec  {GetTimeSpan(STEP_POST_EXEC)}");

                var context = _context;
                if (context is not null)
                {
                    sb.AppendLine($"  - Code Build {context.LastBuildTimeSpan}");
                    sb.AppendLine($"  - Code Run   {context.LastRunTimeSpan}");
                    sb.AppendLine($"  - Code Exec  {context.LastExecuteTimeSpan}");
                }
            }

            sb.AppendLine($"- AfterSolve   {GetTimeSpan(STEP_AFTER)}");

            _perfReport = sb.ToString();
            // Clearing the context means a later report without a new EndStep omits the code
            // timings.
            _context = null;
        }

        /// <summary>
        /// Empty until CreateReport has run.
        /// </summary>
        public override string ToString() => _perfReport;
    }
}
