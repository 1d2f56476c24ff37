/*
 * Turns script-restore progress reports into a progress bar and message on a script attribute, or
 * into console lines when console reporting is switched on. Each unfinished report moves an
 * internal fraction forward: the first jumps to 0.3, then 0.35, 0.40 and so on, held at 0.99. A
 * completed report resets the fraction to 0 and clears the text. The shown message is the override
 * when one was given, otherwise the report's own message.
 */
using System;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.GH.Context
{
    /// <summary>
    /// Progress Reporter to use when restoring a script
    /// </summary>
    /// <remarks>
    /// Note: All ProgressReporters must be thread safe!
    ///       This specific report expects the `progress` thread has been captured.
    ///       No synchronize is performed with the progress UI thread.
    /// </remarks>
    public class ScriptRestoreProgressReporter : ProgressReporter
    {
        /// <summary>
        /// START is the first value shown, INC the step per report, and END the cap that keeps the
        /// bar short of full while restoring.
        /// </summary>
        protected const float START = 0.3f;
        protected const float INC = 0.05f;
        protected const float END = 0.99f;

        protected readonly IScriptAttribute m_scriptAttr;
        protected readonly bool m_hasOverrideMessage;
        protected readonly string m_overrideMessage;

        /// <summary>
        /// Carries the fraction between reports; it is read and written without locking.
        /// </summary>
        protected float m_progress;

        public ScriptRestoreProgressReporter(IScriptAttribute scriptAttr)
          : base(false)
        {
            m_scriptAttr = scriptAttr;
        }

        public ScriptRestoreProgressReporter(IScriptAttribute scriptAttr, string overrideMessage)
          : this(scriptAttr)
        {
            m_overrideMessage = overrideMessage;
            // A null, empty or whitespace-only override counts as no override.
            m_hasOverrideMessage = !string.IsNullOrWhiteSpace(m_overrideMessage);
        }

        public override void Report(ProgressReport report)
        {
            // Console mode bypasses the bar completely and leaves m_progress untouched.
            if (RhinoCode.ReportProgressToConsole)
            {
                ReportToConsole(report);
                return;
            }

            if (report.IsComplete)
            {
                m_progress = 0;
                m_scriptAttr.ShowProgress(m_progress, string.Empty);
            }
            else
            {
                m_progress = NextProgress(m_progress);
                m_scriptAttr.ShowProgress(m_progress, m_hasOverrideMessage ? m_overrideMessage : report.Message);
            }
        }

        protected static void ReportToConsole(ProgressReport report)
        {
            // Empty or whitespace messages print nothing.
            if (string.IsNullOrWhiteSpace(report.Message))
                return;

            Rhino.RhinoApp.WriteLine(report.Message);
        }

        /// <summary>
        /// Example: 0 gives 0.3, 0.3 gives 0.35, and 0.98 gives 1.03, which is clamped to 0.99.
        /// </summary>
        protected static float NextProgress(float progress)
        {
            if (progress < START)
                progress = START;
            else
                progress += INC;

            if (progress > END)
                progress = END;

            return progress;
        }
    }
}
