/*
 * Wraps one editor run action as a command. Execute awaits the editor's ExecuteCode with the
 * stored build kind. OnModelChanged recomputes CanExecute whenever the running state, debug
 * capability or preview state changes. Errors are logged and pushed as an editor message.
 */
namespace RhinoCodePlatform.GH.Context;

public class ScriptExecCommand : EditorCommand<ScriptEditorVM
>
{
    protected readonly BuildKind m_kind;
    #region Constructors

    public ScriptExecCommand(
        BuildKind runKind,
        string id,
        string title,
        string description
    ) {
        m_kind = runKind;
        Id = id;
        Title = title;
        Description = description;
    }

    #endregion

    public override void Bind(ScriptEditorVM editor)
    {
        base.Bind(editor);
        // Each of these property changes reruns OnModelChanged, which keeps CanExecute current.
        Bind(
            OnModelChanged,
            editor.Codes,
            nameof(editor.Codes.IsRunning)
        );
        Bind(
            OnModelChanged,
            editor.Codes,
            nameof(editor.Codes.CanDebug)
        );
        Bind(
            OnModelChanged,
            editor.Preview,
            nameof(editor.Preview.Previewing)
        );
    }

    public override async Task Execute(CancellationToken token)
    {
        try
        {
            await m_editor.ExecuteCode(m_kind);
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error(
                $"Error running gh script ({m_kind}) | {e}"
            );
            m_editor.Messages.Push(
                new(m_msgId,
                    GetErrorMessage()
                )
            );
        }
    }

    protected virtual void OnModelChanged()
    {
        // The command is disabled while code runs, while a preview is on, or when no code is
        // current.
        if (m_editor.Codes.IsRunning ||
            m_editor.Preview.Previewing ||
            !m_editor.Codes.TryGetCurrent(out var code))
        {
            CanExecute = false;
            return;
        }
        switch (m_kind)
        {
            case BuildKind.Debug:
                CanExecute = code.CanRun && code.CanDebug;
                break;
            // Any kind other than Debug, such as BuildKind.Run, falls through to Build and needs
            // only CanRun. For example, with CanRun true and CanDebug false, a Run command is
            // enabled but a Debug command is not.
            default:
            case BuildKind.Build:
                CanExecute = code.CanRun;
                break;
        }
    }

    protected override string GetErrorMessage()
    {
        return "Error Running Script";
    }
}
