/*
 * Provides an abstract side panel of browsers, with a vertical icon-only tab strip next to a
 * content panel. The model's ShowBrowser value drives both the expanded state and the tab
 * separator, and its TipCard value feeds Card. The help view follows the model's Help object
 * whenever the data context changes. Subclasses add tabs through CreateTab and supply
 * FocusSearchBox and SetCurrentTray.
 */
using System;

using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public abstract class EditorBrowsers<TModel> : TrayContainer, ISplitterTray where TModel : class, IEditor
  {
    protected readonly Padding m_padding;
    protected readonly Panel m_container = new();
    protected readonly EditorHelp m_help;

    protected IEditorTipCard m_tipCardVM;

    /// <summary>
    /// Initializes a new instance of the <see cref="EditorBrowsers{TModel}"/> class.
    /// </summary>
    public EditorBrowsers(): base(new TrayTabs(Orientation.Vertical))
    {
      m_help = new EditorHelp();
      m_help.ThemeBinding.Bind(this, c => c.Theme);
      m_help.CardBinding.Bind(this, c => c.Card);

      Tabs.DrawSeparatorBinding.BindDataContext((TModel m) => m.ShowBrowser);
      Tabs.ThemeBinding.Bind(this, c => c.Theme);
      // Setting the strip's width to the tray height keeps the vertical strip as thick as a
      // horizontal tray.
      Tabs.Width = Ruler.TrayHeight;

      ExpandedBinding.BindDataContext((TModel m) => m.ShowBrowser);
      CardBinding.BindDataContext((TModel m) => m.TipCard);

      var tab_content_layout = new TableLayout()
      {
        Rows =
        {
          new TableRow(Tabs, m_container)
          { ScaleHeight = true }
        }
      };

      Content = tab_content_layout;
    }

    /// <summary>
    /// Gets binding for the <see cref="Card"/>.
    /// </summary>
    public BindableBinding<EditorBrowsers<TModel>, IEditorTipCard> CardBinding
    {
      get { return new BindableBinding<EditorBrowsers<TModel>, IEditorTipCard>(this, Binding.Property<IEditorTipCard>(nameof(Card))); }
    }

    public IEditorTipCard Card
    {
      get { return m_tipCardVM; }
      set
      {
        // Returning early on an equal value avoids a PropertyChanged event that would make bound
        // views refresh.
        if (m_tipCardVM == value) return;
        m_tipCardVM = value;
        OnPropertyChanged(nameof(Card));
      }
    }

    public abstract void FocusSearchBox();

    protected TModel GetModel()
    {
      return DataContext as TModel;
    }

    protected TrayTab CreateTab()
    {
      var tab = Tabs.New();
      return PrepareTab(tab);
    }

    /// <summary>
    /// Every tab shows a highlight marker and only its icon, and follows this container's theme.
    /// </summary>
    protected TrayTab PrepareTab(TrayTab tab)
    {
      tab.ShowHighlightMarker = true;
      tab.TabStyle = TabStyle.IconOnly;
      tab.Padding = m_padding;
      tab.ThemeBinding.Bind(this, c => c.Theme);
      return tab;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      var model = DataContext as TModel;
      // When the context is not a TModel, the help view is detached so it stops showing the
      // previous model's help.
      if (model != null) m_help.DataContext = model.Help;
      else m_help.DataContext = null;
    }

    protected abstract void SetCurrentTray(BrowserTray browser);

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      // The tab colors are applied only to the tabs that exist when the theme changes.
      foreach (var tab in Tabs)
      {
        tab.BackgroundColor = Theme.TrayBrowserTabColor;
        tab.HighlightColor = Theme.TrayBrowserActiveTabColor;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The help view and the tab strip are disposed before the base class runs its own
        // disposal.
        m_help.Dispose();
        Tabs.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
