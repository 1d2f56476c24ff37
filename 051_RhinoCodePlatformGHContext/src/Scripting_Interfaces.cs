using System.Globalization;
using System.IO;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Eto.Drawing;

namespace RhinoCodePlatform.GH.Context;

/// <summary>
/// A Rhino script command.
/// </summary>
public interface IScriptCommand 
{
    /// <summary>
    /// Gets the command associated with this script.
    /// </summary>
    Rhino.Commands.Command Command { get; }

    /// <summary>
    /// Gets the currently active Rhino document. Only valid
    /// during script execution.
    /// </summary>
    RhinoDoc Document { get; }

    /// <summary>
    /// Gets the command run mode. Interactive mode indicates that
    /// the command was started manually by the user. Scripted mode
    /// indicates that a command was started through a script.
    /// </summary>
    RunMode Mode { get; }

    /// <summary>
    /// Gets the <see cref="LanguageSpec"/> associated with the script.
    /// </summary>
    LanguageSpec LanguageSpec { get; }

    /// <summary>
    /// Called by the script command to update the arguments that
    /// are passed through to the script.
    /// </summary>
    void SetArguments(Rhino.Commands.Command command, RhinoDoc doc, RunMode mode);
}

/// <summary>
/// Script command to be used internally by
/// the execution system.
/// </summary>
public interface IScriptCommandProxy : IScriptCommand
{
    /// <summary>
    /// Gets the current <see cref="Code"/> instance.
    /// </summary>
    Code Code { get; }

    /// <summary>
    /// Sets the reference to the current <see cref="Code"/> instance.
    /// </summary>
    void SetCode(Code code);
}

/// <summary>
/// Script command attribute.
/// </summary>
public interface IScriptAttribute
{
    /// <summary>
    /// Shows the progress amount (0.0-1.0) of script execution.
    /// </summary>
    ///  This value is only valid when the <see cref="IScriptCommand.Mode"/> 
    ///  is set to <see cref="Rhino.Commands.RunMode.Interactive"/>.
    bool ShowProgress(float progress, string message);
}

// ----------------------------------------------------------------------------
// NOTE: The following interface defines the methods that a script editor
// is required to implement in order to function properly with the script
// commands etc.
// ----------------------------------------------------------------------------

public interface IScriptEditor
{
    /// <summary>
    /// Gets whether the editor is available for editing.
    /// This should be true when Rhino is running in normal mode.
    /// </summary>
    bool HasEditor { get; }

    /// <summary>
    /// Gets whether the editor is in a visible state.
    /// This should be true if <see cref="Show"/> was called
    /// most recently.
    /// </summary>
    bool HasVisibleEditor { get; }

    /// <summary>
    /// Called when the editor should begin editing a script.
    /// </summary>
    /// <param name="window">Parent window for this editor.</param>
    /// <param name="script"><see cref="Script"/> instance for this code stream.</param>
    /// <param name="culture">Current culture.</param>
    /// <param name="defaultCulture">Fallback culture used when an instance of
    /// <see cref="CultureInfo"/> cannot be found for language/script-locale.</param>
    bool BeginEdit(Window window, Script script, CultureInfo culture, CultureInfo defaultCulture);

    /// <summary>
    /// Called when the editor should stop editing a script.
    /// </summary>
    bool EndEdit();

    /// <summary>
    /// Show the callers.
    /// </summary>
    void Show();

    /// <summary>
    /// Show the callers in its previous state, and ask the user if the editing
    /// session should be resumed (where applicable).
    /// <para>This method is only used when <see cref="HasEditor"/> property is <c>false</c>.</para>
    /// </summary>
    void ShowAgain();

    /// <summary>
    /// Hide the callers.
    /// </summary>
    void Hide();

    /// <summary>
    /// Retrieve a stream that can be used to process output text.
    /// </summary>
    /// <param name="buildKind">The kind of build undertaken when creating the stream.</param>
    Stream GetStandardOutput(BuildKind buildKind);

    /// <summary>
    /// Retrieve a stream that can be used to process error text.
    /// </summary>
    /// <param name="buildKind">The kind of build undertaken when creating the stream.</param>
    Stream GetStandardError(BuildKind buildKind);

    /// <summary>
    /// Gets whether the editor should automatically clear the output or not.
    /// </summary>
    bool AutoClearConsole { get; }

    /// <summary>
    /// Clear the output.
    /// </summary>
    void ClearOutput();

    /// <summary>
    /// Manage compile/build exceptions that were thrown.
    /// </summary>
    /// <param name="code"><see cref="Code"/> instance.</param>
    /// <param name="contextId">Execution instance this operation belongs to.</param>
    /// <param name="exception"><see cref="CompileException"/> to handle.</param>
    void NotifyCompileError(Code code, ContextIdentity contextId, CompileException exception);

    /// <summary>
    /// Manage runtime/execute exceptions that were thrown.
    /// </summary>
    /// <param name="code"><see cref="Code"/> instance.</param>
    /// <param name="contextId">Execution instance this operation belongs to.</param>
    /// <param name="exception"><see cref="ExecuteException"/> to handle.</param>
    void NotifyExecuteError(Code code, ContextIdentity contextId, ExecuteException exception);

    /// <summary>
    /// Gets the current window this <see cref="IScriptEditor"/> instance is running on.
    /// </summary>
    Window GetWindow();

    /// <summary>
    /// Gets the current screen this <see cref="IScriptEditor"/> instance is running on.
    /// </summary>
    /// <returns>Screen object where the window is currently running on.</returns>
    Screen GetScreen();
    
    /// <summary>
    /// The default bounds for the editor window.
    /// </summary>
    Rectangle DefaultBounds { get; }

    /// <summary>
    /// The bounds to use when the editor window starts up.
    /// </summary>
    Rectangle StartBounds { get; set; }

    /// <summary>
    /// Gets the last saved window bounds for this particular <see cref="Language"/>,
    /// or empty bounds when the language does not contain recorded bounds. 
    /// </summary>
    Rectangle GetBounds();
}
