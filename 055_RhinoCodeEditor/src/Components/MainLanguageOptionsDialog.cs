/*
 * Shows an options dialog for a single language. Its page is obtained by asking the bound
 * IEditorOptions model to adopt the LanguageSpec given at construction. Whenever the DataContext
 * changes, the adopted language options become the panel's data context and supply the window
 * title. Their PropertyChanged is watched so that later title changes also reach the window.
 * Apply, Reset and Cancel each forward to the model (ApplyChanges, ResetChanges, SkipChanges), and
 * Apply also submits the dialog.
 */
using System;
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class MainLanguageOptionsDialog : EditorDialog
{
  #region Construction

  /// <summary>
  /// Kept for the dialog's lifetime so that each new model can be asked to adopt the same language.
  /// </summary>
  protected readonly LanguageSpec m_spec   ;
  protected readonly LanguageOptionsPanel<IEditorLanguageOptions>
                                  m_opts   ;
  /// <summary>
  /// The language options currently subscribed to for title changes. It is null! until a model is
  /// first set, and DropVM resets it to null!.
  /// </summary>
  protected          IEditorLanguageOptions
                                  m_cachedvm = null!;

  public MainLanguageOptionsDialog(Window owner, LanguageSpec spec)
    : base(owner)
  {
    m_spec = spec;

    var apply  = new SimpleButton()
    {
      Style       = "dialogs.button",
      MinimumSize = new (100, -1),
    };
    apply.TextBinding.BindDataContext((IEditorOptions m) => m.OkButtonText);

    // Changes are applied before Submit, so the model already holds them when the dialog closes.
    // With no IEditorOptions model bound, only Submit runs.
    apply.Click += (s, e) =>
    {
      GetModel()?.ApplyChanges();
      Submit();
    };

    var cancel = new SimpleButton()
    {
      Style       = "dialogs.button",
      MinimumSize = new (80, -1)
    };
    cancel.TextBinding.BindDataContext((IEditorOptions m) => m.CancelButtonText);

    cancel.Click += (s, e) => Cancel();

    var reset = new SimpleButton()
    {
      Style       = "dialogs.button",
      MinimumSize = new (100, -1),
    };
    reset.TextBinding.BindDataContext((IEditorOptions m) => m.ResetButtonText);

    // Reset leaves the dialog open and only reverts the model's pending edits.
    reset.Click += (s, e) => GetModel()?.ResetChanges();

    // The panel takes its card, tip-dot and theme settings from this dialog, and the dialog takes
    // them from the model through the bindings below.
    m_opts = new();
    m_opts.CardBinding.      Bind(this, c => c.Card       );
    m_opts.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
    m_opts.ThemeBinding.     Bind(this, c => c.Theme      );

    CardBinding     .BindDataContext((IEditorOptions m) => m.TipCard    );
    MessagesBinding .BindDataContext((IEditorOptions m) => m.Messages   );
    // The binding is two-way, so toggling tip dots in the dialog writes back to the model's
    // ShowTipDots.
    ShowTipDotsBinding.BindDataContext((IEditorOptions m) => m.ShowTipDots, DualBindingMode.TwoWay);

    this.Size        = new (550, 600);
    this.MinimumSize = new (550, 550);
    Resizable        = true;

    var layout = new TableLayout()
    {
      Rows =
      {
        new TableRow // Groups to pages.
        {
          ScaleHeight = true,
          Cells =
          {
            new TableLayout // External layout
            {
              Style = "dialogs.tableContent",
              Rows =
              {
                new TableRow()
                {
                  ScaleHeight = true,
                  Cells =
                  {
                    new SimpleScroller()
                    {
                      Style   = "dialogs.scrollerLayout",
                      Content = m_opts
                    },
                  }
                },
                new StackLayout
                {
                  Padding = new(0, Ruler.Spacing, 0, 0),
                  Style = "dialogs.horizRightStackLayout",
                  Items =
                  {
                    reset, null, apply, cancel
                  },
                },
              }
            },
          }
        },
        m_statusBar
      },
    };
    Content = layout;

    DefaultButton = apply;
  }

  protected IEditorOptions? GetModel()
    => DataContext as IEditorOptions;
  #endregion

  #region Method
  protected override void OnDataContextChanged(EventArgs e)
  {
    base.OnDataContextChanged(e);

    if (DataContext is IEditorOptions model)
    {
      // Adopt is called on every DataContext change, so a new model yields its own aspect for the
      // same spec.
      var aspect = model.Adopt(m_spec);

      // The old aspect is unsubscribed first; otherwise its title changes would keep rewriting
      // this window's title.
      DropVM();
      m_opts.DataContext = aspect;
      Title = aspect.Title;
      CacheVM(aspect);
    }
    else
    {
      Title = string.Empty;

      m_opts.DataContext = null;
      DropVM();
    }
  }

  protected override void OnCancelled()
  {
    base.OnCancelled();
    // Pending edits are discarded after the base cancel handling has run.
    GetModel()?.SkipChanges();

  }
  #endregion

  #region Implementation

  private  void CacheVM(IEditorLanguageOptions vm)
  {
    m_cachedvm = vm;
    m_cachedvm.PropertyChanged += OnLanagugeOptionsTitleChanged;
  }

  private  void DropVM()
  {
    // The null check lets DropVM run before any aspect has been cached, while m_cachedvm is still
    // null.
    if (m_cachedvm is { })
    {
      m_cachedvm.PropertyChanged -= OnLanagugeOptionsTitleChanged;
      m_cachedvm  = null!;
    }
  }

  private void OnLanagugeOptionsTitleChanged(object? sender, PropertyChangedEventArgs e)
  {
    // Other property changes on the aspect are ignored; only Title affects the window.
    if (e.PropertyName == nameof(IEditorLanguageOptions.Title))
    {
      // The title is read from the sender, and becomes empty when the sender is not language
      // options.
      Title = (sender as IEditorLanguageOptions)?.Title ?? string.Empty;
    }
  }
  #endregion
}
