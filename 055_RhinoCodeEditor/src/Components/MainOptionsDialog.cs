/*
 * Shows all main option sets in one window, with a grid of groups on the left and, on the right, a
 * page for the group the IMainOptions model marks as current. Three pages (general, language and
 * key options) are built once in the constructor. A binding on CurrentIndex calls
 * OnCurrentIndexChanged, which swaps the matching page into m_group. The general and key pages get
 * their data contexts when the model is set. The language page is given the current language
 * aspect each time a language group is selected. Apply commits only the current group's changes.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Presents all main option sets together in groups.
/// </summary>
public class MainOptionsDialog : OptionsDialog<IMainOptions>
{
  #region Construction

  protected readonly Button     m_apply       ;
  /// <summary>
  /// Host panel whose Content is replaced by one of the three page containers as the current group
  /// changes.
  /// </summary>
  protected readonly Panel      m_group       ;

  protected readonly GroupGridView<IMainOptions>
                                m_groupGrid   ;

  /// <summary>
  /// These pages are created once and reused. Switching groups only swaps which one is shown, so
  /// their controls and bindings persist between visits.
  /// </summary>
  protected readonly Container  m_generalOptionsTable ;
  protected readonly Container  m_langOptionsTable    ;
  protected readonly Container  m_keysOptionsTable    ;

  public MainOptionsDialog(Window owner) : base(owner)
  {
    m_group     = new()
    { Padding = new(Ruler.Spacing, 0, 0, 0) };
    m_groupGrid = new();

    m_apply     = new SimpleButton()
    {
      Style     = "dialogs.button",
      MinimumSize = new (100, -1),
    };
    m_apply.TextBinding.BindDataContext((IMainOptions m) => m.ApplyButtonText);
    // Apply does not close the dialog; it commits the current group through OnApplyOptions, which
    // subclasses may override.
    m_apply.Click += (s, e) => OnApplyOptions();

    m_groupGrid.ThemeBinding.Bind(this, c => c.Theme);
    m_groupGrid.Width = 150;

    m_generalOptionsTable = CreateEditorOptionsTable();
    m_langOptionsTable    = CreateLanguageOptionsTable ();
    m_keysOptionsTable    = CreateKeysOptionsTable ();

    // The delegate binding has no getter and ignores the int it receives. It only uses changes to
    // the model's CurrentIndex as a trigger to swap pages.
    this.BindDataContext(
      Binding.Delegate<MainOptionsDialog, int>(null, (c, _) => c.OnCurrentIndexChanged()),
      Binding.Property((IMainOptions m) => m.CurrentIndex));

    // The group grid's width of 150 is added to the page width, so the dialog opens at 750 by 600
    // with a minimum of 700 by 550.
    Size        = new (600 + m_groupGrid.Width, 600);
    MinimumSize = new (550 + m_groupGrid.Width, 550);

    Resizable = true;
    var layout = new TableLayout
    {
      Rows =
      {
        new TableRow
        {
          ScaleHeight = true,
          Cells =
          {
            new TableLayout
            {
              Style = "dialogs.tableContent",
              Rows  =
              {
                new TableRow // Groups to pages.
                {
                  Cells =
                  {
                    m_groupGrid,
                    new TableCell
                    {
                      ScaleWidth = true,
                      Control = new TableLayout
                      {
                        Style = "dialogs.tableLayout",
                        Rows =
                        {
                          new TableRow
                          {
                            ScaleHeight = true,
                            Cells = { m_group },
                          },
                          // OK, Cancel Buttons
                          new StackLayout
                          {
                            Padding = new (Ruler.Spacing, Ruler.Spacing, 0, 0),
                            Style   = "dialogs.horizRightStackLayout",
                            Items   =
                            {
                              m_apply            ,  m_reset          ,
                              null               ,  m_okay           ,
                              m_cancel           ,
                            },
                          },
                        },
                      },
                    }
                  }
                },
              }
            }
          }
        },
        m_statusBar
      },
    };

    Content = layout;

    // Keyboard focus starts in the group grid, so groups can be browsed without clicking first.
    m_groupGrid.Focus();
  }

  #endregion

  /// <summary>
  /// Prepares a table of Editor options.
  /// </summary>
  protected virtual Container CreateEditorOptionsTable()
  {
    var tableLayout = new TableLayout()
    {
      Style = "dialogs.tableLayout",
      Rows =
      {
        CreateSharedOptionsBox(),
        CreateMainOptionsBox(),
        null, // Y-scale
      }
    };

    return new SimpleScroller()
    {
      Content = tableLayout
    };
  }

  /// <summary>
  /// Prepares a table of Language options.
  /// </summary>
  protected virtual Container CreateLanguageOptionsTable()
  {
    // This panel's data context is assigned in OnCurrentIndexChanged rather than in
    // OnDataContextChanged, because one panel serves every language group.
    var tableLayout = new LanguageOptionsPanel<IEditorLanguageOptions>();
    tableLayout.CardBinding.      Bind(this, c => c.Card       );
    tableLayout.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
    tableLayout.ThemeBinding.     Bind(this, c => c.Theme      );

    return new SimpleScroller()
    {
      Content = new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows  =
        {
          tableLayout,
        }
      }
    };
  }

  /// <summary>
  /// Prepares a table of Code editor key definitions.
  /// </summary>
  protected virtual Container CreateKeysOptionsTable()
  {
    var panel = new KeysOptionsPanel<IEditorKeyOptions>();
    panel.CardBinding.Bind      (this, c => c.Card       );
    panel.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
    panel.ThemeBinding.Bind     (this, c => c.Theme      );

    // Unlike the general and language pages, the keys page is returned without a scroller around
    // it.
    return new TableLayout()
    {
      Style = "dialogs.tableLayout",
      Rows  =
      {
        panel,
      }
    };
  }

  /// <summary>
  /// Prepares a section of shared options.
  /// </summary>
  protected virtual EditorGroupBox CreateSharedOptionsBox()
  {
    var panel = new SharedOptionsBox<IMainGeneralOptions>();
    panel.CardBinding.      Bind(this, c => c.Card       );
    panel.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
    panel.ThemeBinding.     Bind(this, c => c.Theme      );
    return panel;
  }

  /// <summary>
  /// Prepares a section of Editor-only options.
  /// </summary>
  protected virtual EditorGroupBox CreateMainOptionsBox()
  {
    var uiBox = new MainOptionsBox<IMainGeneralOptions>();
    uiBox.CardBinding.      Bind(this, c => c.Card       );
    uiBox.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
    uiBox.ThemeBinding.     Bind(this, c => c.Theme      );
    return uiBox;
  }

  #region Methods

  protected override void OnDataContextChanged(EventArgs e)
  {
    base.OnDataContextChanged(e);

    if (DataContext is IMainOptions model)
    {
      DropVM ();
      CacheVM(model);
      // The language page is not set here; it receives its aspect only when a language group
      // becomes current.
      m_generalOptionsTable.DataContext = model.GeneralOptionsAspect;
      m_keysOptionsTable   .DataContext = model.KeyOptionsAspect;
    }
    else
    {
      // Clearing all three pages detaches them from the previous model's aspects when no
      // IMainOptions model is bound.
      m_generalOptionsTable.DataContext = null;
      m_langOptionsTable   .DataContext = null;
      m_keysOptionsTable   .DataContext = null;
      DropVM();
    }
  }

  /// <summary>
  /// Only the current group's changes are applied, and other groups keep their pending edits. With
  /// no model or no current group, nothing happens.
  /// </summary>
  protected virtual void OnApplyOptions()
    => GetModel()?.Current?.ApplyChanges();

  protected void OnCurrentIndexChanged()
  {
    var model = GetModel();
    if (model == null)
      return;

    var option = model.Current ;

    // A Current value that matches none of these types leaves the shown page unchanged.
    switch (option)
    {
      case IGeneralOptionsAspect:
        m_group.Content = m_generalOptionsTable;
        break;

      case ILanguageOptionsAspect langOptions:
        m_group.Content = m_langOptionsTable;
        // Because a single page serves every language group, its DataContext is reassigned to the
        // selected aspect on each switch.
        m_langOptionsTable.DataContext = langOptions;
        break;

      case IEditorKeyOptions keyBindings:
        // The keys page already has KeyOptionsAspect as its data context from
        // OnDataContextChanged, so only the page itself is swapped in.
        m_group.Content = m_keysOptionsTable;
        break;
    }
  }

  #endregion
}
