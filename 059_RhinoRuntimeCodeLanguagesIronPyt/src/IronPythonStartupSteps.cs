/*
 * Reports IronPython startup progress to the language's status object as the fraction of steps
 * begun so far.
 */
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages.IronPython2;

public readonly struct Step
{
    public string Message { get; }

    public Step(string message) => Message = message;
}

public sealed class IronPythonStartupSteps
{
    const int FIXED_STEPS = 3;

    public static Step CreatingPythonEnvionment { get; } = new Step("Creating Python Environment");
    public static Step InitializingEnvironments { get; } = new Step("Initializing Environments");
    public static Step InitializingUtilityScripts { get; } = new Step("Initializing Utility Scripts");
    public static Step DeployingPythonRuntime { get; } = new Step("Deploying Python");

    readonly ProgressStatus<ILanguage> _status;
    float _steps = 0;
    /// <summary>
    /// Three fixed steps plus the one the constructor adds give a total of four, so the first
    /// BeginStep reports 1/4 = 0.25. Float fields keep the division from truncating.
    /// </summary>
    float _totalSteps = FIXED_STEPS;

    public IronPythonStartupSteps(IIronPython python)
    {
        _totalSteps++;
        _status = python.Status;
    }

    public void BeginStep(Step step)
    {
        _steps++;
        _status.BeginStep(step.Message, _steps / _totalSteps);
    }

    public void BeginOptionalStep(Step step)
    {
        // The total grows before the step is counted. After three normal steps, an optional one
        // reports 4/5 instead of 4/4.
        _totalSteps++;
        BeginStep(step);
    }
}
