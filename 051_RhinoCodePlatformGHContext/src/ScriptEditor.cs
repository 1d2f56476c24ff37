using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context;

/// <summary>
/// Represents a script editor.
/// </summary>
/// <typeparam name="TOwner">The type of the owner.</typeparam>
public abstract class ScriptEditor<TOwner> : IScriptEditor where TOwner : IScriptObject
{
    protected readonly Guid m_editorGroup;
    protected readonly TOwner m_scriptObj;

    #region properties

    /// <summary>
    /// Represents the default bounds of a script editor.
    /// </summary>
    public Rectangle DefaultBounds { get; } = new Rectangle(0, 0, 550, 600);
    /// <summary>
    /// Gets or sets the start bounds of the script editor.
    /// </summary>
    public Rectangle StartBounds { get; set; } = Rectangle.Empty;
    /// <summary>
    /// Gets whether the editor clears its console automatically.
    /// </summary>
    public bool AutoClearConsole => m_model?.Codes.AutoClearTerminal ?? false;

    #endregion

    #region fields

    protected readonly string s_editorTitle = "Script Editor";

    protected ScriptEditorForm m_form;
    protected ScriptEditorVM m_model;

    protected bool? m_canShowAgain;

    #endregion

    #region constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ScriptEditor{TOwner}"/> class.
    /// </summary>
    /// <param name="editorGroup">The editor group.</param>
    /// <param name="scriptObject">The script object.</param>
    public ScriptEditor(Guid editorGroup, TOwner scriptObject)
    {
        m_editorGroup = editorGroup;
        m_scriptObj = scriptObject;
        StartBounds = DefaultBounds;
    }

    #endregion

    #region abstract members

    protected abstract ScriptEditorVM CreateScriptEditorVM(RhinoCodeEditor.UI.ThemeRegistry themes, LaunchConfigs configs);
    protected abstract ScriptEditorForm CreateScriptEditorForm(Window owner, Size? startSize, Point? startLocation);
    protected abstract IDebugControls GetDebugControls();

    #endregion

    #region implementation

    /// <summary>
    /// Begins the editing of a script.
    /// </summary>
    /// <param name="window">The owner window of the script editor.</param>
    /// <param name="script">The script.</param>
    /// <param name="culture">The culture.</param>
    /// <param name="defaultCulture">The default culture.</param>
    public bool BeginEdit(Window window, Script script, CultureInfo culture, CultureInfo defaultCulture)
    {
        // Only one editor per owner; a second request just focuses the existing window and reports
        // false.
        if (HasEditor)
        {
            FocusEditor();
            return false;
        }

        // When the script has no code in a known language, its text is shown as read-only plain
        // text; if no plain-text language is registered either, editing cannot start.
        if (script.GetCode() is { } code)
        {
            CreateEditor(window, culture, defaultCulture).Codes.TryAdd(code, AddOptions.Managed());
        }
        else
        {
            if (RhinoCode.Languages.WherePasses(LanguageSpec.PlainText).FirstOrDefault() is { } pt_lang)
            {
                CreateEditor(window, culture, defaultCulture).Codes.TryAdd
                (
                    pt_lang.CreateCode(script.Text), AddOptions.ManagedReadOnly()
                );
            }
            else throw new LanguageMissingException(script.LanguageSpec);
        }

        // A fresh editor is not in the hidden-by-Hide state, so ShowAgain must not reopen it.
        m_canShowAgain = null;
        // Any move, resize, focus change or close-to-hide redraws the owning object.
        m_form.LocationChanged += OnEditorChanged;
        m_form.SizeChanged += OnEditorChanged;
        m_form.GotFocus += OnEditorChanged;
        m_form.LostFocus += OnEditorChanged;
        m_form.HideOnClosed += OnEditorChanged;

        m_form.BeginEdit();

        return true;
    }
    /// <summary>
    /// Focuses on the editor.
    /// </summary>
    public bool FocusEditor()
    {
        if (HasEditor)
        {
            m_form.Focus();
            m_canShowAgain = null;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Ends the editing of the script.
    /// </summary>
    public bool EndEdit()
    {
        if (HasEditor)
        {
            m_canShowAgain = null;

            // Unhook every handler before disposing, so the shared preferences and the form hold
            // no references to a disposed model.
            EditorPrefs.Shared.Stored -= OnPrefsStored;
            m_model.Options.Changed -= OnOptionsChanged;

            m_form.LocationChanged -= OnEditorChanged;
            m_form.SizeChanged -= OnEditorChanged;
            m_form.GotFocus -= OnEditorChanged;
            m_form.LostFocus -= OnEditorChanged;
            m_form.HideOnClosed -= OnEditorChanged;

            // Detach the model from the form before ending the edit and disposing both.
            m_form.DataContext = null;
            m_form.EndEdit();

            m_form.Dispose(); m_form = null;
            m_model.Dispose(); m_model = null;

            return true;
        }

        return false;
    }
    /// <summary>
    /// Shows the editor if it has an editor.
    /// </summary>
    public void Show()
    {
        if (HasEditor)
        {
            m_form.Visible = true;
            m_canShowAgain = null;
        }
    }
    /// <summary>
    /// Shows the editor if it has an editor and if it can.
    /// </summary>
    public void ShowAgain()
    {
        // Only reopens a window that Hide closed; any Show, Focus, BeginEdit or EndEdit in between
        // clears this flag.
        if (m_canShowAgain is true)
        {
            m_canShowAgain = null; Show();
        }
    }
    /// <summary>
    /// Hides the editor if it has an editor.
    /// </summary>
    public void Hide()
    {
        if (HasVisibleEditor)
        {
            m_form.Visible = false;
            m_canShowAgain = true;
        }
    }
    #endregion

    #region editor behavior

    /// <summary>
    /// The editor has a valid editor.
    /// </summary>
    public bool HasEditor => m_form != null && !m_form.IsDisposed;
    /// <summary>
    /// The editor has a valid and visible window.
    /// </summary>
    public bool HasVisibleEditor =>
        HasEditor is true && Application.Instance?.Invoke(() => m_form.Visible) is true;

    #endregion

    #region notifications

    /// <summary>
    /// Gets the standard output stream for a given build kind.
    /// </summary>
    /// <param name="buildKind">The build kind.</param>
    public Stream GetStandardOutput(BuildKind buildKind)
    {
        // When no editor is visible, output goes to a separate run stream instead of the editor
        // console.
        return HasVisibleEditor is true
            ? m_model.Terminal.GetStdout(buildKind, false)
            : new RunContextStream();
    }
    /// <summary>
    /// Gets the standard error output stream for a given build kind.
    /// </summary>
    /// <param name="buildKind">The build kind.</param>
    public Stream GetStandardError(BuildKind buildKind)
    {
        return HasVisibleEditor is true
            ? m_model.Terminal.GetStderr(buildKind, false)
            : new RunContextStream();
    }
    /// <summary>
    /// Notifies the user of a compile error.
    /// </summary>
    /// <param name="code">The code.</param>
    /// <param name="contextId">The context ID.</param>
    /// <param name="compileEx">The exception.</param>
    public void NotifyCompileError(Code code, ContextIdentity contextId, CompileException compileEx)
    {
        // Errors are reported only to a visible editor, and on the UI thread, since they reset the
        // result shown on the code item.
        if (HasVisibleEditor is true)
            Application.Instance?.Invoke(() =>
            {
                if (m_model.Codes.TryFind(code, out RhinoCodeEditor.Aspects.CodeItem item))
                    item.ResetResult(RunResult.Errored(contextId, BuildKind.None, compileEx));
            });
    }
    /// <summary>
    /// Notifies the user of an exception that occurred during the execution of a specific code.
    /// </summary>
    /// <param name="code">The <see cref="Code"/> object representing the code that caused the exception.</param>
    /// <param name="contextId">The <see cref="ContextIdentity"/> object representing the context in which the code was executed.</param>
    /// <param name="exception">The <see cref="ExecuteException"/> object representing the exception that occurred.</param>
    public void NotifyExecuteError(Code code, ContextIdentity contextId, ExecuteException exception)
    {
        if (HasVisibleEditor is true)
            Application.Instance?.Invoke(() =>
            {
                if (m_model.Codes.TryFind(code, out RhinoCodeEditor.Aspects.CodeItem item))
                    item.ResetResult(RunResult.Errored(contextId, BuildKind.None, exception));
            });
    }
    /// <summary>
    /// Clears the output.
    /// </summary>
    public void ClearOutput()
    {
        // Safe to call with no editor; the null model makes this a no-op.
        Application.Instance?.Invoke(() => m_model?.Terminal.Clear());
    }

    #endregion

    #region editor bounds

    /// <summary>
    /// Gets the window.
    /// </summary>
    public Window GetWindow() => m_form;
    /// <summary>
    /// Gets the screen.
    /// </summary>
    public Screen GetScreen() => m_form?.Screen ?? Screen.PrimaryScreen;
    /// <summary>
    /// Gets the bounds.
    /// </summary>
    public Rectangle GetBounds() => m_form?.Bounds ?? Rectangle.Empty;

    #endregion

    #region event handlers

    protected void OnEditorChanged(object sender, EventArgs e)
    {
        m_scriptObj.ReDraw();
    }

    #endregion

    #region editor implementation

    protected ScriptEditorVM CreateEditor(Window window, CultureInfo culture, CultureInfo defaultCulture)
    {
        // Each editor session gets a fresh ID inside the shared editor group. Platform output and
        // error writing are turned off; output is sent through the streams returned here instead.
        var config = new LaunchConfigs(Guid.NewGuid(), m_editorGroup)
        {
            DebugControls = GetDebugControls(),
            DefaultCulture = defaultCulture,
            Culture = culture,
            EditorHost = new Rhino.Runtime.Code.Platform.Host("PriviZa", "Grasshopper", Rhino.RhinoApp.Version),
            PlatformWriteOutputs = false,
            PlatformWriteErrors = false
        };

        var editorSize = StartBounds.Size;
        var editorRect = m_scriptObj.GetBounds();
        Point? editorPoint = default;

        var edWidth = editorSize.Width; var edHeight = editorSize.Height;

        var screen = Screen.FromRectangle(editorRect);

        var left = (int)screen.WorkingArea.X;
        // Rightmost usable X for the editor: working-area width less editor width and a 50 margin.
        // With width 1920 and editor 550 this is 1320. Clamped so it never falls below the left
        // edge.
        var right = (int)screen.WorkingArea.Width - edWidth - 50;
        right = right < left ? left : right;

        var top = (int)screen.WorkingArea.Y;
        // Lowest usable Y: working-area height less editor height and a 100 margin, clamped to the
        // top edge. With height 1080 and editor 600 this is 380.
        var bottom = (int)screen.WorkingArea.Height - edHeight - 100;
        bottom = bottom < top ? top : bottom;

        // First try to place the editor to the left of the block, 50 units away, and 100 units
        // above its top, with Y held between top and bottom.
        var posX = editorRect.X - edWidth - 50;
        var posY = editorRect.Y - 100;
        posY = posY < top ? top : posY; posY = posY > bottom ? bottom : posY;

        // Prefer the left side only when it starts right of the working-area edge; otherwise fall
        // to the right side of the block. If neither test passes, the location stays null and the
        // form picks its own.
        if (posX > left)
        {
            editorPoint = new Point(posX, posY);
        }
        else if (posX < right)
        {
            posX = editorRect.X + editorRect.Width + 50;
            editorPoint = new Point(posX, posY);
        }

        m_model = CreateScriptEditorVM(RhinoCodeEditor.UI.ThemeRegistry.Service, config);
        m_model.Title = s_editorTitle;

        // Legacy preferences are ported before loading, so the load below sees them.
        RhinoCodeEditor.Aspects.MainEditorState<RhinoCodeEditor.Aspects.IMainEditor>.TryPortLegacy(m_model, RhinoCodeEditor.Aspects.EditorPrefs.Shared, Rhino.RhinoApp.Version);

        m_model.TryLoadPrefs(RhinoCodeEditor.Aspects.EditorPrefs.Shared);

        // Opening with the console grows the stored window height by 50 so the console panel has
        // room.
        if (m_model.Options.GeneralOptionsAspect.OpenConsoleOnEdit is true)
        {
            var winSize = m_model.Bounds;
            var panel = new Bounds(winSize.X, winSize.Y, winSize.Width, winSize.Height + 50);
            m_model.Bounds = panel;
            m_model.ShowConsole = true;
        }

        m_model.Options.Changed += OnOptionsChanged;
        EditorPrefs.Shared.Stored += OnPrefsStored;

        m_model.Commands.BuildCommands();
        m_model.MenuBar.BuildMenus();

        // The form is created after the model is fully configured, then bound both ways: the
        // form's data context is the model and the model knows its window.
        m_form = CreateScriptEditorForm(window, editorSize, editorPoint);
        m_form.DataContext = m_model;
        m_model.Window = m_form;
        return m_model;
    }

    protected void OnOptionsChanged(Rhino.Runtime.Code.Editor.Aspects.IOptionsAspect aspect, Rhino.Runtime.Code.Editor.Aspects.OptionsChangedArgs args)
    {
        // Only applied changes are written to the shared preferences.
        if (args.IsApplied is false) return;
        
        m_model.StorePrefs(RhinoCodeEditor.Aspects.EditorPrefs.Shared);

        // Detach our own handler while storing, so the store raised by this editor does not reload
        // the preferences it has just written back into the same model.
        EditorPrefs.Shared.Stored -= OnPrefsStored;
        EditorPrefs.Shared.TryStore();
        EditorPrefs.Shared.Stored += OnPrefsStored;
    }
    protected virtual void OnPrefsStored(RhinoCodeEditor.Aspects.EditorPrefs prefs)
    {
        // Suspend the options handler during load; otherwise applying loaded preferences would
        // raise Changed and store them again, looping between the two handlers.
        m_model.Options.Changed -= OnOptionsChanged;
        m_model.LoadPrefs(prefs);
        m_model.Options.Changed += OnOptionsChanged;
    }

    #endregion
}
