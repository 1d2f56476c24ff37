/*
 * Builds a titled group box that holds seven three-state toggles for the main editor's general
 * options. Each toggle follows the box's Card, ShowTipDots and Theme one way, so changing those on
 * the box restyles every row. When the box's data context becomes a TModel, each toggle gets one
 * aspect of that model as its own data context. Any other context, including null, clears all
 * seven.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// TModel must implement IMainGeneralOptions so that the header binding and OnDataContextChanged
  /// can read its header text and the seven aspects from it.
  /// </summary>
  public class MainOptionsBox<TModel> : EditorGroupBox where TModel : IMainGeneralOptions
  {
    protected readonly Toggle3 m_minOnExec;
    protected readonly Toggle3 m_recUndoOnExec;
    protected readonly Toggle3 m_watchBrowsers;
    protected readonly Toggle3 m_watchFiles;
    protected readonly Toggle3 m_promptFiles;
    protected readonly Toggle3 m_showBanner;
    protected readonly Toggle3 m_keepOnTop;

    public MainOptionsBox()
    {
      // Every toggle is wired the same way. Three one-way bindings pull Card, ShowTipDots and
      // Theme from this box, so the toggles never write those values back.
      m_minOnExec = new Toggle3();
      m_minOnExec.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      m_minOnExec.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      m_minOnExec.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      m_recUndoOnExec = new Toggle3();
      m_recUndoOnExec.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      m_recUndoOnExec.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      m_recUndoOnExec.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      m_watchBrowsers = new Toggle3();
      m_watchBrowsers.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      m_watchBrowsers.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      m_watchBrowsers.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      m_watchFiles = new Toggle3();
      m_watchFiles.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      m_watchFiles.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      m_watchFiles.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      m_promptFiles = new Toggle3();
      m_promptFiles.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      m_promptFiles.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      m_promptFiles.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      m_showBanner = new Toggle3();
      m_showBanner.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      m_showBanner.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      m_showBanner.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      m_keepOnTop = new Toggle3();
      m_keepOnTop.CardBinding.Bind(this, (c) => c.Card, DualBindingMode.OneWay);
      m_keepOnTop.ShowTipDotsBinding.Bind(this, (c) => c.ShowTipDots, DualBindingMode.OneWay);
      m_keepOnTop.ThemeBinding.Bind(this, (c) => c.Theme, DualBindingMode.OneWay);

      // The header text is bound through the data context, so MainOptionsHeader is read only while
      // the context is a TModel.
      TextBinding.BindDataContext((TModel m) => m.MainOptionsHeader, DualBindingMode.OneWay);

      // The order of the rows sets the on-screen order of the toggles, from top to bottom.
      var table = new TableLayout
      {
        Style = "dialogs.tableContent",
        Rows =
        {
          m_minOnExec,
          m_recUndoOnExec,
          m_watchBrowsers,
          m_watchFiles,
          m_promptFiles,
          m_showBanner,
          m_keepOnTop
        }
      };

      Content = table;
    }

    protected override void OnDataContextChanged(System.EventArgs e)
    {
      base.OnDataContextChanged(e);

      // A context of any other type is treated like null, so the toggles are left without data
      // rather than bound to an object of the wrong type.
      if (DataContext is TModel vm)
      {
        m_minOnExec.DataContext = vm.MinimizeOnExecuteAspect;
        m_recUndoOnExec.DataContext = vm.RecordUndoOnExecuteAspect;
        m_watchBrowsers.DataContext = vm.WatchLibrariesAspect;
        m_watchFiles.DataContext = vm.WatchFilesAspect;
        m_promptFiles.DataContext = vm.PromptExpiredAspect;
        m_showBanner.DataContext = vm.ShowBannerAspect;
        m_keepOnTop.DataContext = vm.KeepOnTopAspect;
      }
      else
      {
        // All seven are cleared so that no toggle keeps showing an aspect from a previous model.
        m_keepOnTop.DataContext = null;
        m_showBanner.DataContext = null;
        m_promptFiles.DataContext = null;
        m_watchFiles.DataContext = null;
        m_watchBrowsers.DataContext = null;
        m_recUndoOnExec.DataContext = null;
        m_minOnExec.DataContext = null;
      }
    }
  }
}
