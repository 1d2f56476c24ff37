/*
 * Builds a resizable options dialog with three tabs (editor, language and keys) that is bound to
 * an IMiniOptions view model. The constructor calls the virtual Create methods to build each tab.
 * It then places the tabs above a row of reset, OK and cancel buttons and a status bar, all
 * inherited from the base dialog. Every panel and box follows the dialog's Card, ShowTipDots and
 * Theme one way. When the data context changes, the dialog gives each tab one part of the model:
 * the general options, the language options adopted for the spec passed at construction, and the
 * key options.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public class MiniOptionsDialog : OptionsDialog<IMiniOptions>
  {
    /// <summary>
    /// The spec is kept so that each new view model can be adapted to it in OnDataContextChanged.
    /// </summary>
    protected readonly LanguageSpec m_spec;
    protected readonly OptionsTabPage m_editorOptionsTab;
    protected readonly OptionsTabPage m_langOptionsTab;
    protected readonly OptionsTabPage m_keysOptionsTab;

    public MiniOptionsDialog(Window owner, LanguageSpec spec) : base(owner)
    {
      m_spec = spec;
      // The virtual Create methods run from this constructor. An override therefore runs before a
      // subclass's own constructor body and cannot rely on fields that body sets, although m_spec
      // is already assigned at this point.
      m_editorOptionsTab = CreateEditorOptionsTab();
      m_langOptionsTab = CreateLanguageOptionsTab();
      m_keysOptionsTab = CreateKeysOptionsTable();

      var tabs = new TabControl();
      tabs.Pages.Add(m_editorOptionsTab);
      tabs.Pages.Add(m_langOptionsTab);
      tabs.Pages.Add(m_keysOptionsTab);
      // This binding uses the default two-way mode, so the model both chooses the open tab and
      // records it when the user switches tabs.
      tabs.SelectedIndexBinding.BindDataContext((IMiniOptions m) => m.CurrentIndex);

      // The width cannot shrink below its starting 550. The height can shrink by 50, from 600 down
      // to 550.
      Size = new Size(550, 600);
      MinimumSize = new Size(550, 550);
      Resizable = true;

      var table = new TableLayout
      {
        Rows =
        {
          new TableRow
          {
            // ScaleHeight makes this row take any extra height when the dialog is resized, so the
            // tabs grow while the button row keeps its size.
            ScaleHeight = true,
            Cells =
            {
              new TableLayout
              {
                Style = "dialogs.tableContent",
                Rows =
                {
                  new TableRow
                  {
                    ScaleHeight = true,
                    Cells = { tabs }
                  },
                  new StackLayout
                  {
                    Style = "dialogs.horizRightStackLayout",
                    Padding = new Padding(0, Ruler.Spacing, 0, 0),
                    Items =
                    {
                      m_reset,
                      null,
                      m_okay,
                      m_cancel
                    }
                  }
                }
              }
            }
          }
        }
      };

      // The status bar is added as its own row beneath the padded content table.
      table.Rows.Add(m_statusBar);

      Content = table;
    }

    protected virtual OptionsTabPage CreateEditorOptionsTab()
    {
      var scroller = new SimpleScroller() { Style = "dialogs.scrollerLayout" };

      var table = new TableLayout() { Style = "dialogs.tableContent" };
      table.Rows.Add(CreateSharedOptionsBox());
      table.Rows.Add(CreateMiniOptionsBox());
      // This null row takes up the leftover height, which keeps the two option boxes at the top of
      // the scroll area.
      table.Rows.Add(null);

      scroller.Content = table;

      var page = new OptionsTabPage(scroller);
      page.TextBinding.BindDataContext((IEditorGeneralOptions m) => m.Title, DualBindingMode.OneWay);
      page.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);
      return page;
    }

    protected virtual OptionsTabPage CreateLanguageOptionsTab()
    {
      var panel = new LanguageOptionsPanel<IEditorLanguageOptions>();
      panel.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      panel.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      panel.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      var scroller = new SimpleScroller() { Style = "dialogs.scrollerLayout" };
      var table = new TableLayout() { Style = "dialogs.tableContent" };
      table.Rows.Add(panel);
      scroller.Content = table;

      var page = new OptionsTabPage(scroller);
      page.TextBinding.BindDataContext((IEditorLanguageOptions m) => m.Title, DualBindingMode.OneWay);
      page.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);
      return page;
    }

    protected virtual OptionsTabPage CreateKeysOptionsTable()
    {
      var panel = new KeysOptionsPanel<IEditorKeyOptions>();
      panel.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      panel.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      panel.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      var table = new TableLayout() { Style = "dialogs.tableContent" };
      table.Rows.Add(panel);

      // Unlike the other two tabs, the keys panel goes straight into its page without a scroller.
      var page = new OptionsTabPage(table);
      page.TextBinding.BindDataContext((IEditorKeyOptions m) => m.Title, DualBindingMode.OneWay);
      page.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);
      return page;
    }

    protected virtual EditorGroupBox CreateSharedOptionsBox()
    {
      // Both boxes on the editor tab are typed to IMiniGeneralOptions. This matches the
      // GeneralOptionsAspect that the tab receives as its context, which the boxes inherit.
      var panel = new SharedOptionsBox<IMiniGeneralOptions>();
      panel.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      panel.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      panel.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);
      return panel;
    }

    protected virtual EditorGroupBox CreateMiniOptionsBox()
    {
      var panel = new MiniOptionsBox<IMiniGeneralOptions>();
      panel.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      panel.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      panel.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);
      return panel;
    }

    protected override void OnDataContextChanged(System.EventArgs e)
    {
      base.OnDataContextChanged(e);

      if (DataContext is IMiniOptions vm)
      {
        // DropVM is called before CacheVM stores the new model, and it is called again when the
        // context is cleared. Both methods are inherited from the base dialog.
        DropVM();
        CacheVM(vm);
        m_editorOptionsTab.DataContext = vm.GeneralOptionsAspect;
        // The language tab gets whatever Adopt returns for the stored spec rather than a fixed
        // aspect property, so its content depends on the language this dialog was opened for.
        m_langOptionsTab.DataContext = vm.Adopt(m_spec);
        m_keysOptionsTab.DataContext = vm.KeyOptionsAspect;
      }
      else
      {
        // Any context that is not an IMiniOptions clears all three tabs, so none of them keeps
        // showing the old model.
        m_keysOptionsTab.DataContext = null;
        m_langOptionsTab.DataContext = null;
        m_editorOptionsTab.DataContext = null;
        DropVM();
      }
    }
  }
}
