/*
 * Abstract tab strip, stacked vertically beside a content panel, that switches between the
 * editor's browser trays. The current tray is bound to the CurrentBrowser of the IEditor data
 * context, with Project as the default. Each change calls OnCurrentBrowserChanged, which passes a
 * new tray to the derived SetCurrentTray. Derived classes create tabs through CreateTab and assign
 * the Project, Explorer and Templates trays, while Help is built here from the owner.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Editor.Panels.Browsers;

namespace RhinoCodeEditor.Components;

abstract class EditorBrowsers : BaseTrayContainer, ISplitterTray
{
    protected readonly Padding m_padding;
    protected readonly Panel m_container = new();

    protected BrowserTray m_browser;

    public HelpTray Help { get; }
    public ProjectTray Project { get; protected set; } = null!;
    public ExplorerTray Explorer { get; protected set; } = null!;
    public TemplatesTray Templates { get; protected set; } = null!;

    public abstract void FocusSearchBox();
    protected abstract void SetCurrentTray(BrowserTray browser);

    public EditorBrowsers(RCE owner)
        :base(new TrayTabs(Orientation.Vertical))
    {
        Help = new HelpTray(owner);
        // With no getter, reads fall back to Project. Sets go straight to OnCurrentBrowserChanged.
        var currentBrowser = Binding.Delegate<EditorBrowsers, BrowserTray>(null,
                                                                           (eb, t) => eb.OnCurrentBrowserChanged(t),
                                                                           defaultGetValue: BrowserTray.Project,
                                                                           defaultSetValue: BrowserTray.Project);
        this.BindDataContext(currentBrowser,
                             Binding.Property((IEditor m) => m.CurrentBrowser),
                             defaultControlValue: BrowserTray.Project,
                             defaultContextValue: BrowserTray.Project);
        Tabs.DrawSeparatorBinding.BindDataContext<IEditor>(m => m.ShowBrowser);
        Tabs.ThemeBinding.Bind(this, c => c.Theme);

        // The strip is vertical, so its width takes the theme's tray height.
        Tabs.Width = Theme.TrayHeight;
        TableLayout splitter = new();
        splitter.Rows.Add(new TableRow(Tabs, m_container) { ScaleHeight = true });

        Content = splitter;
    }

    protected TrayTab CreateTab()
    {
        var tab = Tabs.New();
        tab.ShowMarkerOnHighlight = true;
        tab.TabStyle = TabStyle.IconOnly;
        tab.Padding = m_padding;
        tab.ThemeBinding.Bind(this, c => c.Theme);
        return tab;
    }
    protected IEditor? GetModel()
    {
        return DataContext as IEditor;
    }
    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        BackgroundColor = Theme.FieldColor;
    }
    protected void OnCurrentBrowserChanged(BrowserTray browser)
    {
        // Skips a value equal to the current one, so an unchanged tray is not set again.
        if (m_browser != browser)
        {
            m_browser = browser;
            SetCurrentTray(m_browser);
        }
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Only Tabs and Help are disposed here. The other trays are not disposed by this
            // class.
            Tabs.Dispose();
            Help.Dispose();
        }
        base.Dispose(disposing);
    }
}
