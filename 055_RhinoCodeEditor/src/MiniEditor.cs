/*
 * Concrete small code editor window over an IMiniEditor model. The base constructor calls
 * InitForm, which builds a dashboard, a body and a status bar, stacks them in three rows under a
 * menu bar, and lets only the body row take spare height. Every part takes its theme one way from
 * the form's Theme, which itself follows the model. The body nests tabs and contexts in dropdowns,
 * those with consoles in one splitter, and that with browsers in an outer splitter.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using System;

namespace RhinoCodeEditor;

public class MiniEditor : CodeEditorForm<IMiniEditor>
{
    protected Control m_dashboard;
    protected Control m_body;
    protected Control m_status;

    /// <summary>
    /// Passing default for both sizes gives the 550 x 600 start size and the platform minimum; the
    /// window location is left to the system.
    /// </summary>
    public MiniEditor(Window owner) : base(owner)
    {
        SetStartSize(default, default);
        ThemeBinding.BindDataContext<IMiniEditor>(vm => vm.Theme, DualBindingMode.OneWay);
    }

    /// <summary>
    /// Size and location are applied after InitForm has built the content during the base
    /// constructor; a null location keeps the system placement.
    /// </summary>
    public MiniEditor(Window owner, Size? startSize = default, Size? minSize = default, Point? startLocation = default) : base(owner)
    {
        SetStartSize(startSize, minSize);
        SetStartLocation(startLocation);
        ThemeBinding.BindDataContext<IMiniEditor>(vm => vm.Theme, DualBindingMode.OneWay);
    }

    protected override void InitForm()
    {
        // The base bindings come first, then the parts that the layout below places.
        base.InitForm();
        m_dashboard = CreateDashboard();
        m_body = CreateBody();
        m_status = CreateStatusBar();

        this.Menu = CreateMenuBar();

        Content = CreateLayout();
    }

    protected virtual Control CreateLayout()
    {
        var layout = new TableLayout()
        {
            Rows =
            {
                new TableRow() { Cells = { m_dashboard } },
                new TableRow() { Cells = { m_body }, ScaleHeight = true },
                new TableRow() { Cells = { m_status } },
            }
        };
        return layout;
    }

    protected virtual MenuBar CreateMenuBar()
    {
        var menu = new EditorMenuBar();
        menu.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        return menu;
    }

    protected virtual Control CreateDashboard()
    {
        var d = new MiniDashboard();
        d.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        return d;
    }
    protected virtual Control CreateBody()
    {
        var tabs = new EditorTabs();
        // Closing a tab runs the model's command for closing a single code.
        tabs.CloseCommandBinding.BindDataContext<IMiniEditor>(m => m.Commands.CodeCloseOneCommand, DualBindingMode.OneWay);
        tabs.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var contexts = new MiniContexts();
        contexts.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var dropdowns = new MiniCodesDrop(tabs, contexts);
        dropdowns.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var consoles = new MiniConsoles();
        // Developer mode on the consoles follows the command exposure filter: any level above Public
        // turns it on.
        consoles.DeveloperModeBinding.Convert<Rhino.Runtime.Code.Editor.Commands.CommandExposureFilter>(null, f => f > Rhino.Runtime.Code.Editor.Commands.CommandExposureFilter.Public).BindDataContext<IMainEditor>(m => m.Commands.ExposureFilter, DualBindingMode.OneWay);
        consoles.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var browsers = new MiniBrowsers();
        browsers.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        // Consoles and code dropdowns share one splitter, which then sits beside the browsers in
        // the outer splitter.
        var editors = new MiniConsoleSplitter(consoles, dropdowns);
        editors.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        var layout = new MiniBrowserSplitter(browsers, editors);
        layout.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        return layout;
    }
    protected virtual Control CreateStatusBar()
    {
        var s = new MiniStatusBar();
        s.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
        return s;
    }

    /// <summary>
    /// Disposes the menu and the three parts this class created before the base form and its tip
    /// card.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Menu?.Dispose();
            m_dashboard.Dispose();
            m_body.Dispose();
            m_status.Dispose();
        }
        base.Dispose(disposing);
    }
}
