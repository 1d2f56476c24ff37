/*
 * MainEditor builds the code editor window from a dashboard, a body of tabs, consoles and
 * browsers, and a status bar, and ties them to an IMainEditor data context through bindings.
 * InitForm first registers the bindings, then creates the three parts and the menu, then lays them
 * out. A change to Languages.IsUpsideDown swaps the content between the normal layout and a
 * language panel layout that reuses the stored status bar. For minimize-on-execute, bindings on
 * Codes.IsRunning and DebugControlsState recompute GetBeMinimized and push it into BeMinimized.
 * The setter either starts a delayed minimize or restores the window, and both paths share the
 * m_beMinimized and m_weMinimized flags.
 */
namespace RhinoCodeEditor;

using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;

using Aspects;
using Components;
using UI;

/// <summary>
/// Defines a form editor MainEditor class that is associated with a user control.
/// </summary>
public class MainEditor : CodeEditorForm<IMainEditor>
{
    #region [Members]

    /// <summary>
    /// The three parts are created once in InitForm and kept so that each layout swap can place the
    /// same instances again; Dispose disposes them.
    /// </summary>
    protected Control?                  m_dashboard     = null;
    protected Control?                  m_body          = null;
    protected Control?                  m_status        = null;

    /// <summary>
    /// True only after BeginMinimizeAsync itself called Minimize, so EndMinimize restores only a
    /// window this class minimized and never one the user minimized.
    /// </summary>
    protected bool                      m_weMinimized   = false;
    /// <summary>
    /// Backing value of BeMinimized; set true as soon as a minimize is requested, even when it is
    /// skipped, and read after the delay to cancel a pending minimize.
    /// </summary>
    protected bool                      m_beMinimized   = false;

    #endregion
    #region Bindings …

    /// <summary>
    /// Returns a new binding object on every get; InitForm uses it to feed converted model values
    /// into BeMinimized.
    /// </summary>
    public BindableBinding<MainEditor, bool>        BeMinimizedBinding
    {
        get => new(this, Binding.Property((MainEditor o) => o.BeMinimized));
    }

    #endregion
    #region Properties

    public bool                     BeMinimized
    {
        get => m_beMinimized;
        // Does nothing without a model; true starts the minimize without awaiting it, while false
        // restores synchronously.
        set
        {
            var vm  = GetModel();
            if (vm == null) return;

            if (value) _ = BeginMinimizeAsync(vm);
            else EndMinimize(vm);
        }
    }
    /// <summary>
    /// If BeMinimized turns false within this window, EndMinimize clears m_beMinimized and the
    /// pending Minimize is skipped; a run ending after 200 ms never minimizes the window.
    /// </summary>
    protected int                   m_minimizeDelayMS = 400;
    #endregion
    #region Constructor, init form, layout …

    /// <summary>
    /// Initializes a new instance of the <see cref="MainEditor"/> class.
    /// </summary>
    /// <param name="owner">The owner.</param>
    public MainEditor(Window owner) : base(owner)
        => SetStartSize(null, null);

    /// <summary>
    /// Form size constructor. Use this variation when the forms native size is used for target window size.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <param name="startSize">Size of the form at start.</param>
    /// <param name="minSize">Size of the minimum.</param>
    /// <param name="centerOnParent">Should the form be centered at parent.</param>
    public MainEditor(Window owner, Size? startSize = null, Size? minSize = null, bool? centerOnParent = null) : base(owner)
    {
        SetStartSize(startSize, minSize);
        // Centers only when centerOnParent is true and Owner is a Window; otherwise the location
        // is left unchanged.
        SetLocation(centerOnParent);
    }

    /// <summary>
    /// Location constructor. Use this variation when the forms native size is used for target window size.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <param name="startSize">Size of the form at start.</param>
    /// <param name="minSize">Size of the minimum.</param>
    /// <param name="startLocation">The form start location.</param>
    public MainEditor(Window owner, Size? startSize = null, Size? minSize = null, Point? startLocation = null) : base(owner)
    {
        SetStartSize(startSize, minSize);
        SetStartLocation(startLocation);
    }

    /// <summary>
    /// Initializes the form.
    /// </summary>
    protected override void InitForm()
    {
        base.InitForm();

        // OnCodesHasError receives each new HasRunFailures value.
        this.BindDataContext(
            Binding.Delegate(null, (MainEditor p, bool v) => p.OnCodesHasError(v)),
            Binding.Property((IMainEditor m) => m.Codes.HasRunFailures));

        this.BindDataContext(
            Binding.Delegate(null, (MainEditor p, bool v) => p.OnIsUpsideDownChanged(v)),
            Binding.Property((IMainEditor m) => m.Languages.IsUpsideDown));

        StayOnTopBinding.BindDataContext((IMainEditor m) => m.Options.GeneralOptionsAspect.KeepOnTop);

        // The converter ignores the incoming value and recomputes GetBeMinimized from the whole
        // model, so a change to either IsRunning or DebugControlsState reevaluates both; there is
        // no back conversion.
        BeMinimizedBinding.Convert<bool>(null, _ => GetBeMinimized())
            .BindDataContext((IMainEditor vm) => vm.Codes.IsRunning);

        BeMinimizedBinding.Convert<DebugControlsState>(null, _ => GetBeMinimized())
            .BindDataContext((IMainEditor vm) => vm.Codes.DebugControlsState);

        ThemeBinding.BindDataContext((IMainEditor vm) => vm.Theme);

        // The fields must be set before CreateLayout, which reads them.
        m_dashboard = CreateDashboard();
        m_body      = CreateBody();
        m_status    = CreateStatusBar();

        Menu        = CreateMenuBar();

        Content     = CreateLayout();
    }

    /// <summary>
    /// Creates the layout for the editor.
    /// </summary>
    protected virtual Control CreateLayout() => new TableLayout
    {
        Rows =
        {
            new TableRow { Cells = { m_dashboard! } },
            new TableRow { Cells = { m_body }, ScaleHeight = true },
            new TableRow { Cells = { m_status } },
        },
    };

    /// <summary>
    /// Creates the layout for the editor.
    /// </summary>
    protected virtual Control CreateUpsideDownLayout(out MainUpsideDownPanel upsidedown)
    {
        // A new panel is created each time upside-down mode turns on.
        var cntrl = new MainUpsideDownPanel();
        cntrl.ThemeBinding.Bind(this, p => p.Theme);
        upsidedown = cntrl;

        return new TableLayout
        {
            Rows =
            {
                new TableRow { Cells = { cntrl }, ScaleHeight = true },
                new TableRow { Cells = { m_status } },
            },
        };
    }

    /// <summary>
    /// Creates the editors menu bar.
    /// </summary>
    protected virtual MenuBar CreateMenuBar()
    {
        var menuBar     = new EditorMenuBar();
        menuBar.ThemeBinding.Bind(this, p => p.Theme);
        return menuBar;
    }

    /// <summary>
    /// Creates the editors dashboard.
    /// </summary>
    protected virtual Control CreateDashboard()
    {
        var dashboard   = new MainDashboard();
        dashboard.ThemeBinding.Bind(this, p => p.Theme);
        return dashboard;
    }

    /// <summary>
    /// Creates the editors main body.
    /// </summary>
    protected virtual Control CreateBody()
    {
        var editorTabs = new EditorTabs();
        editorTabs.NewCommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeNewTabCommand);
        editorTabs.CloseCommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeCloseOneCommand);
        editorTabs.ThemeBinding.Bind(this, p => p.Theme);

        var contexts    = new MainContexts();
        contexts.ThemeBinding.Bind(this, p => p.Theme);

        var topCodes    = new MainCodesDrop(editorTabs, contexts);
        topCodes.ThemeBinding.Bind(this, p => p.Theme);

        var bottomDrop  = new EditorDrop();
        var bottomCodes = new MainCodesDrop(bottomDrop);
        bottomDrop.ThemeBinding.Bind(this, p => p.Theme);
        // OneWayToSource lets the drag state of bottomCodes drive the drop border of bottomDrop.
        bottomCodes.IsDragDroppingBinding.Bind(bottomDrop, d => d.ShowDropBorder, DualBindingMode.OneWayToSource);
        bottomCodes.ThemeBinding.Bind(this, p => p.Theme);

        var console     = new MainConsoles();
        // Developer mode is on when the filter's integer value exceeds 1: 2 gives true, 1 gives
        // false.
        console.DeveloperModeBinding.Convert<CommandExposureFilter>(null, to => (int)to > 1)
            .BindDataContext((IMainEditor m) => m.Commands.ExposureFilter);
        console.ThemeBinding.Bind(this, p => p.Theme);

        var browsers    = new MainBrowsers();
        browsers.ThemeBinding.Bind(this, p => p.Theme);

        // The console splitter holds the console and both code drops, and the browser splitter
        // wraps it, so the outermost splitter becomes the body.
        var consoleSplit= new MainConsoleSplitter(console, topCodes, bottomCodes);
        consoleSplit.ThemeBinding.Bind(this, p => p.Theme);

        var browseSplit = new MainBrowserSplitter(browsers, consoleSplit);
        browseSplit.ThemeBinding.Bind(this, p => p.Theme);

        return browseSplit;
    }

    /// <summary>
    /// Creates the editors status bar.
    /// </summary>
    protected virtual Control CreateStatusBar()
    {
        var statusBar   = new MainStatusBar();
        statusBar.ThemeBinding.Bind(this, p => p.Theme);
        return statusBar;
    }

    #endregion
    #region Misc Bindings …

    protected void OnCodesHasError(bool hasErrors)
    {
        // Brings the window forward only when failures appear while the window lacks focus.
        if (hasErrors && !HasFocus)
            this.BringToFront();
    }

    protected void OnIsUpsideDownChanged(bool isUpsideDown)
    {
        var vm  = GetModel();
        if (vm == null) return;

        if (isUpsideDown)
        {
            // Shows the watched languages when watching is on, otherwise every known language.
            bool are    = vm.Languages.IsWatchingLanguages;

            var langs   = are
                        ? vm.Languages.GetWatchingLanguages()
                        : vm.Languages.GetKnownLanguages();

            // Turning the mode off rebuilds the normal layout from the same stored parts.
            var layout  = CreateUpsideDownLayout(out var panel);
            panel.ShowLanguages(langs, are, !are);
            Content = layout;
        }
        else Content = CreateLayout();
    }

    protected bool GetBeMinimized()
    {
        // Without a model the window is never minimized.
        var vm  = GetModel();
        if (vm == null) return false;

        // Minimizes only while running with the option on, and never in the Active (debugging) state,
        // so the window stays visible for that state.
        return vm.Options.GeneralOptionsAspect.MinimizeOnExecute
            && vm.Codes.IsRunning
            && DebugControlsState.Active != vm.Codes.DebugControlsState;
    }

    /// <summary>
    /// Sets the location.
    /// </summary>
    protected void SetLocation(bool? centerOnParent)
    {
        if (centerOnParent.GetValueOrDefault())
            if (Owner is Window owner)
                Location = owner.Bounds.AtCenter(ClientSize);
    }

    #endregion
    #region Methods

    protected async Task BeginMinimizeAsync(IMainEditor vm)
    {
        bool isMinimize    = vm.Options.GeneralOptionsAspect.MinimizeOnExecute;

        // Still records the request so EndMinimize sees it, but leaves m_weMinimized false, so
        // nothing is restored later.
        if (m_beMinimized || !isMinimize || !Loaded || !Visible || WindowState == WindowState.Minimized)
        {
            m_beMinimized   = true;
            return;
        }

        var owner       = Owner;
        // Moves focus to the owner before the editor window is minimized.
        if (owner != null && !owner.HasFocus)
            owner.Focus();

        m_beMinimized   = true;

        // Waits before minimizing so that short runs do not make the window flicker.
        await Task.Delay(m_minimizeDelayMS);

        // Rechecks the flag, since EndMinimize may have cleared it during the delay.
        if (m_beMinimized)
        {
            m_weMinimized   = true;
            Minimize();
        }
    }

    protected void EndMinimize(IMainEditor vm)
    {
        bool isMinimize    = vm.Options.GeneralOptionsAspect.MinimizeOnExecute;

        // Restores only when this class minimized the window, the request is still active, the
        // option is still on, the form is loaded and the window is still minimized; if the user
        // restored the window during the run, only the flags are cleared.
        if (!(m_weMinimized && m_beMinimized && isMinimize && Loaded) || WindowState != WindowState.Minimized)
        {
            m_weMinimized   = false;
            m_beMinimized   = false;
            return;
        }

        m_weMinimized   = false;
        m_beMinimized   = false;

        // Focuses the current code's editor widget, then focuses the form to bring it back from
        // minimized.
        vm.Codes.Current?.Editor.GetWidget<Control>().Focus();

        if (Loaded && WindowState == WindowState.Minimized)
            this.Focus();
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Disposes the menu and the three stored parts before the base form, including any
            // part not currently placed in a layout.
            Menu?.Dispose();
            m_dashboard!.Dispose();
            m_body!.Dispose();
            m_status!.Dispose();
        }

        base.Dispose(disposing);
    }
}
