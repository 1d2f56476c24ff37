/*
 * Defines the code editor contract and a generic base that holds the launch options, the commands
 * aspect and the codes aspect passed at construction. Host is read from the options on each
 * access. Commands and Codes are exposed both as interface types and as the concrete generic
 * types. CanAddPackages notifies listeners only when its value changes, and GetCanAddPackages
 * computes a candidate value from the current code.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Editor;

public interface ICodeEditor : IAspect
{
    Rhino.Runtime.Code.Platform.Host Host { get; }
    ICommandsAspect Commands { get; }
    ICodesAspect Codes { get; }
    bool CanAddPackages { get; }
}

public abstract class CodeEditor<TEditor, TCommands, TCodes> : Aspect, ICodeEditor
    where TEditor : ICodeEditor
    where TCommands : ICommandsAspect
    where TCodes : ICodesAspect
{
    protected readonly LaunchOptions m_options;
    protected readonly TCommands m_commands;
    protected readonly TCodes m_codes;

    protected bool m_canAddPackages;

    public Host Host => m_options.EditorHost;

    /// <summary>
    /// The explicit implementation gives ICodeEditor callers the interface type, while direct
    /// callers get TCommands without a cast.
    /// </summary>
    ICommandsAspect ICodeEditor.Commands => m_commands;
    public TCommands Commands => m_commands;

    ICodesAspect ICodeEditor.Codes => m_codes;
    public TCodes Codes => m_codes;

    public bool CanAddPackages
    {
        get => m_canAddPackages;
        set
        {
            if (m_canAddPackages != value)
            {
                m_canAddPackages = value;
                OnPropertyChanged();
            }
        }
    }

    public CodeEditor(LaunchOptions options, TCommands commands, TCodes codes)
    {
        m_options = options;
        m_commands = commands;
        m_codes = codes;
    }

    /// <summary>
    /// True only when there is a current code, its CanRun is true and its HasEnviron is true. An
    /// empty or out-of-range code list therefore gives false. This method does not set
    /// CanAddPackages.
    /// </summary>
    protected virtual bool GetCanAddPackages()
    {
        return Codes.TryGetCurrent(out var code) && code.CanRun && code.HasEnviron;
    }
}
