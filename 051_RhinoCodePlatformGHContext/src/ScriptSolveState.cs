using System.Threading;

using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.GH.Context
{

    /// <summary>
    /// Solve State of the script component.
    /// </summary>
    public sealed class ScriptSolveState
    {
        /// <summary>
        /// Create a state that represents an idle component.
        /// </summary>
        /// <returns>The idle state.</returns>
        public static ScriptSolveState Idle() => new ScriptSolveState();

        /// <summary>
        /// Create a state that represents solving
        /// since the script group conversion.
        /// </summary>
        /// <param name="beforeSolveError">The before solve errored state.</param>
        /// <param name="paramError">Any parameter errored state.</param>
        /// <returns>The state.</returns>
        public static ScriptSolveState WithScriptInput(bool beforeSolveError, bool paramError) =>
            new ScriptSolveState()
            {
                IsSolving = true,
                HasBeforeSolveError = beforeSolveError,
                HasParamError = paramError,
                HasError = beforeSolveError | paramError
            };

        /// <summary>
        /// Create a state that represents solving
        /// since the <see cref="RunGroup"/> has been run.
        /// </summary>
        /// <param name="group">The run group that was run.</param>
        /// <param name="context">The run context that was run in.</param>
        /// <param name="beforeSolveError">The before solve errored state.</param>
        /// <param name="paramError">Any parameter errored state.</param>
        /// <returns>The state.</returns>
        public static ScriptSolveState WithScript(RunGroup group, RunContext context,
          bool beforeSolveError, bool paramError) =>
            new ScriptSolveState()
            {
                IsSolving = true,
                HasBeforeSolveError = beforeSolveError,
                HasParamError = paramError,
                HasError = beforeSolveError | paramError,
                HasSolveContext = true,
                SolveGroup = group,
                SolveContext = context
            };

        /// <summary>
        /// Create a state that represents an error state.
        /// </summary>
        /// <param name="beforeSolveError">The before solve errored state.</param>
        /// <param name="paramError">Any parameter errored state.</param>
        /// <param name="diags">The diagnostics to use</param>
        /// <returns>The state.</returns>
        public static ScriptSolveState WithError(bool beforeSolveError, bool paramError,
            Diagnosis diags) =>
            new ScriptSolveState()
            {
                // we are not started to solve yet
                HasBeforeSolveError = beforeSolveError,
                HasParamError = paramError,
                HasError = beforeSolveError | paramError,

                // the resolved diagnostics
                Diags = diags ?? Diagnosis.Empty,
            };

        /// <summary>
        /// Lock to avoid concurrency when updating error state.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The diagnostics produced from any parameter or script errors.
        /// </summary>
        public Diagnosis Diags { get; private set; } = Diagnosis.Empty;

        /// <summary>
        /// Whether the component is currently solving.
        /// </summary>
        public bool IsSolving { get; private set; } = false;

        /// <summary>
        /// Whether the before-solve logic resulted in an error.
        /// </summary>
        /// <remarks>
        /// Before solve errors are always script errors.
        /// </remarks>
        public bool HasBeforeSolveError { get; private set; } = false;

        /// <summary>
        /// Whether the parameter assignment was in an error.
        /// </summary>
        /// <remarks>
        /// Parameter assignment errors are always script errors.
        /// </remarks>
        public bool HasParamError { get; private set; } = false;

        /// <summary>
        /// Whether this solve has an error.
        /// </summary>
        /// <remarks>
        /// For a given script, a before solve error or parameter error results in an error.
        /// </remarks>
        public bool HasError { get; private set; } = false;

        /// <summary>
        /// Whether the <see cref="RunGroup"/> has been run yet.
        /// </summary>
        /// <remarks>
        /// False when building but also when building failed.
        /// </remarks>
        public bool HasSolveContext { get; private set; } = false;

        /// <summary>
        /// The <see cref="RunGroup"/> of the last solve, if it was run.
        /// </summary>
        public RunGroup SolveGroup { get; private set; } = null;
        
        /// <summary>
        /// The <see cref="RunContext"/> of the last solve, if it was run.
        /// </summary>
        public RunContext SolveContext { get; private set; } = null;

        /// <summary>
        /// The iterations count during the current solve.
        /// </summary>
        public int Iterations { get; private set; } = -1;

        /// <summary>
        /// Set the number of iterations during the solve.
        /// </summary>
        /// <param name="iterations">The iterations count.</param>
        public void SetIterations(int iterations)
        {
            // Iterations stays -1 unless solving, so a value written outside a solve is ignored.
            if (IsSolving)
                Iterations = iterations;
        }

        /// <summary>
        /// Set an solve-time error state.
        /// </summary>
        /// <param name="errored">The error state.</param>
        public void SetError(bool errored)
        {
            // The lock makes concurrent solve-time updates safe. The flag is OR-combined, so once
            // true it stays true until a new state replaces this one; passing false never clears
            // it.
            lock (_lock)
                HasError |= errored;
        }

        /// <summary>
        /// Complete this solve else we are stuck solving forever...
        /// </summary>
        public void End()
        {
            // Clears the run group, the context and the iteration count as well as IsSolving, so
            // no references from a finished run are kept. HasError and Diags are left as they are.
            IsSolving = false;
            HasSolveContext = false;
            SolveGroup = null;
            SolveContext = null;
            Iterations = -1;
        }
    }
}
