/*
 * Builds a package-selection panel from three rows: a header with a search label, tip dot, source
 * label and environment drop-down; a search field beside a library-browse button; and a grid of
 * candidate packages. Nearly every control binds to an IEditorPackageSpec data context, with
 * search text, environment index and candidate index bound two-way. Keys link the search field and
 * grid: Down moves into the grid, Up on the first row moves back, Escape raises Escaped. Changing
 * the environment index runs OnCurrentEnvironsChanged, which shows or hides the browse button.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Environments;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System;
using System.Linq;

namespace RhinoCodeEditor.Components;

/// <summary>
///   <para>Represents a combo component for package specifications.</para>
/// </summary>
public class PackageSpecBox : BaseTableLayout
{


  #region properties

  /// <summary>
  ///   <para>Represents a data binding action to set and get the <see cref="ShowTipDots"/> value.</para>
  /// </summary>
  public BindableBinding<PackageSpecBox, bool> ShowTipDotsBinding => new(this, Binding.Property<bool>(nameof(ShowTipDots)));

  /// <summary>
  ///   <para>Determines if tip dots should be shown or not.</para>
  /// </summary>
  public bool ShowTipDots
  {
    get => m_showTips;
    set
    {
      // Returning on an equal value means no change notification is raised, so bound tip dots are
      // not updated needlessly.
      if (m_showTips == value)
        return;

      m_showTips = value;
      OnPropertyChanged(nameof(ShowTipDots));
    }
  }

  #endregion


  #region fields

  /// <summary>
  /// Holds the search field and browse button; its spacing is switched in OnCurrentEnvironsChanged.
  /// </summary>
  protected readonly TableLayout m_searchBox;
  protected readonly SearchBox m_searchField;
  protected readonly Button m_libOpenButton;

  protected IEditorTipCard m_card;
  protected string m_tip;
  protected bool m_showTips;

  #endregion


  #region events

  /// <summary>
  ///   <para>Represents an event that is invoked when the Escape key is pressed.</para>
  /// </summary>
  public event EventHandler<KeyEventArgs> Escaped;

  /// <summary>
  ///   <para>Represents an event that is invoked when the button for opening a library file path is clicked.</para>
  /// </summary>
  public event EventHandler<EventArgs> LibraryFileOpenClicked;

  #endregion


  public PackageSpecBox()
  {
    m_searchField = new SearchBox(100d);
    // The button starts hidden and is made visible only while the user library environment is
    // current.
    m_libOpenButton = new Button
    {
      Size = new Size(80, Ruler.ButtonHeight),
      Visible = false
    };

    m_tip = string.Empty;
    // Tip dots are shown by default until ShowTipDots is set to false.
    m_showTips = true;

    Style = "dialogs.tableLayout";
    m_searchBox = new TableLayout
    {
      Rows =
      {
        new TableRow
        {
          Cells =
          {
            new TableCell
            {
              ScaleWidth = true,
              Control = m_searchField
            },
            new StackLayout
            {
              Items =
              {
                null,
                m_libOpenButton
              }
            }
          }
        }
      }
    };

    var tipDot = new TipDot();
    // Card, tip and enabled state come from the model, while visibility and theme follow this
    // control's own properties.
    tipDot.CardBinding.BindDataContext((IEditorPackageSpec m) => m.TipCard);
    tipDot.TipBinding.BindDataContext((IEditorPackageSpec m) => m.Tip);
    tipDot.EnabledBinding.BindDataContext((IEditorPackageSpec m) => m.IsValid);
    tipDot.VisibleBinding.Bind(this, c => c.ShowTipDots);
    tipDot.ThemeBinding.Bind(this, c => c.Theme);

    var searchLabel = new Label
    {
      Style = "dialogs.leftLabel"
    };
    searchLabel.TextBinding.BindDataContext((IEditorPackageSpec m) => m.SearchLabelText);

    var packageSourceLabel = new Label
    {
      Style = "dialogs.rightLabel"
    };
    packageSourceLabel.TextBinding.BindDataContext((IEditorPackageSpec m) => m.PackageSourceLabelText);

    var environsDropDown = new ChoiceListDropDown();
    // The forward conversion casts the model's choice list to an object sequence for the
    // drop-down; the back conversion yields null.
    environsDropDown.DataStoreBinding
      .Convert(e => (IChoiceListAspect<EnvironsChoice>)null, e => e?.CastEnumerableOfObject())
      .BindDataContext((IEditorPackageSpec m) => m.Environs);
    // Two-way, so picking an item writes the index back into the model's Environs.CurrentIndex.
    environsDropDown.SelectedIndexBinding.BindDataContext((IEditorPackageSpec m) => m.Environs.CurrentIndex, DualBindingMode.TwoWay);
    environsDropDown.ItemImageBinding = Binding.Delegate((EnvironsChoice e) => GetEnvironsChoiceImage(e));
    environsDropDown.ItemTextBinding = Binding.Delegate((EnvironsChoice e) => GetEnvironsChoiceTitle(e));
    environsDropDown.ItemKeyBinding = Binding.Delegate((EnvironsChoice e) => $"{e.Environs.Id.Taxon}");
    environsDropDown.ThemeBinding.Bind(this, c => c.Theme);

    var candidates = new PackageGridView();
    // The delegate binding reads SelectedRow and subscribes to SelectedRowsChanged, so a grid
    // selection flows to Candidates.CurrentIndex and model changes flow back through the setter.
    candidates.BindDataContext
    (
      Binding.Delegate
      (
        (PackageGridView gv) => gv.SelectedRow,
        (gv, i) =>
        {
          // With a null or empty store the model index is ignored. For example, index 2 on a
          // filled grid selects and scrolls to row 2, and index -1 clears the selection.
          if (gv.DataStore is null || !gv.DataStore.Any())
            return;

          // A non-negative index different from the current row is applied to the grid; one equal
          // to the current row is skipped, and a negative index clears the selection instead.
          if (i >= 0 && gv.SelectedRow != i)
          {
            gv.SelectRow(i);
            gv.ScrollToRow(i);
          }
          else if (i < 0)
            gv.UnselectAll();

        },
        (gv, h) => gv.SelectedRowsChanged += h,
        (gv, h) => gv.SelectedRowsChanged -= h
      ),
      Binding.Property((IEditorPackageSpec m) => m.Candidates.CurrentIndex),
      DualBindingMode.TwoWay
    );
    candidates.BindDataContext((PackageGridView c) => c.Enabled, (IEditorPackageSpec m) => m.IsValid);
    candidates.InstalledTextBinding.BindDataContext((IEditorPackageSpec m) => m.PackageInstalledText);
    candidates.UpgradeAvailableTextBinding.BindDataContext((IEditorPackageSpec m) => m.PackageUpgradeAvailableText);
    candidates.EnvironsChoiceBinding.BindDataContext((IEditorPackageSpec m) => m.Environs.Current);
    // Same conversion as the environment list: the model's candidate list becomes an object
    // sequence, and nothing is written back.
    candidates.DataStoreBinding
      .Convert(e => (IChoiceListAspect<IPackageInfo>)null, e => e?.CastEnumerableOfObject())
      .BindDataContext((IEditorPackageSpec m) => m.Candidates);
    candidates.ThemeBinding.Bind(this, c => c.Theme);
    candidates.KeyDown += (s, e) =>
    {
      // Pairs with the Down handler on the search field: Up on the first row returns focus there
      // instead of leaving the grid's selection at row 0.
      if (e.Key is Keys.Up && candidates.SelectedRow == 0)
      {
        m_searchField.Focus();
        e.Handled = true;
      }
    };

    m_libOpenButton.BindDataContext((Button c) => c.Text, (IEditorPackageSpec m) => m.LibraryBrowseText);
    m_libOpenButton.Click += (s, e) =>
      LibraryFileOpenClicked?.Invoke(s, e);

    m_searchField.BindDataContext((SearchBox c) => c.Enabled, (IEditorPackageSpec m) => m.IsValid);
    m_searchField.TextBinding.BindDataContext((IEditorPackageSpec m) => m.SearchTerm, DualBindingMode.TwoWay);
    m_searchField.PlaceholderTextBinding.BindDataContext((IEditorPackageSpec m) => m.SearchPlaceholder);
    m_searchField.StatusBinding.BindDataContext((IEditorPackageSpec m) => m.SearchTermStatus);
    m_searchField.ThemeBinding.Bind(this, c => c.Theme);
    m_searchField.KeyDown += (s, e) =>
    {
      switch (e.Key)
      {
        case Keys.Down:
          // Moves to the first candidate only when the model reports candidates; Down returns
          // either way, so it never reaches OnKeyDown.
          if ((GetModel() as IPackageSpecAspect)?.Candidates.Count > 0)
          {
            candidates.SelectRow(0);
            candidates.Focus();
            e.Handled = true;
          }
          return;

        case Keys.Escape:
          // Escape is marked handled so it is not processed further after Escaped is raised.
          Escaped?.Invoke(this, e);
          e.Handled = true;
          return;
      }
      // Keys other than Down and Escape fall through to this control's own key handling.
      OnKeyDown(e);
    };

    // Header row; an empty cell separates the label and tip dot from the source label and
    // drop-down.
    Rows.Add(new TableLayout
    {
      Style = "dialogs.tableLayout",
      Rows =
      {
        new TableRow
        {
          Cells =
          {
            new StackLayout { Style = "dialogs.horizStackLayout", Orientation = Orientation.Horizontal, Items = { searchLabel, tipDot } },
            null,
            packageSourceLabel,
            environsDropDown
          }
        }
      }
    });
    Rows.Add(m_searchBox);
    // ScaleHeight lets the candidate grid take the remaining vertical space.
    Rows.Add(new TableRow { Cells = { candidates }, ScaleHeight = true });

    // A setter-only delegate binding: any change to Environs.CurrentIndex calls
    // OnCurrentEnvironsChanged, and nothing is read back.
    this.BindDataContext(Binding.Delegate<PackageSpecBox, int>(null, (ps, _) => ps.OnCurrentEnvironsChanged()), Binding.Property((IEditorPackageSpec m) => m.Environs.CurrentIndex));
  }

  /// <summary>
  /// Sets DataContext only after the parameterless constructor has created every binding.
  /// </summary>
  public PackageSpecBox(IEditorPackageSpec model) : this() => DataContext = model;


  #region methods

  public override void Focus() => m_searchField.Focus();

  protected IEditorPackageSpec GetModel() => DataContext as IEditorPackageSpec;

  /// <summary>
  /// A choice whose environ is the shared one shows only the environs name; any other shows the
  /// name followed by the environ id in parentheses.
  /// </summary>
  protected virtual string GetEnvironsChoiceTitle(EnvironsChoice choice) =>
    choice.Environs.Shared == choice.Environ ?
    choice.Environs.Id.Name :
    $"{choice.Environs.Id.Name} ({choice.Environ.Id})";

  protected virtual Image GetEnvironsChoiceImage(EnvironsChoice choice)
  {
    if (choice is null)
      return null;

    // Icons are looked up in the theme by environs id; null is returned when no theme is set or no
    // icon matches.
    if (Theme?.TryGetIcon(choice.Environs.Id, out Icon icon) ?? false)
      return icon;

    return null;
  }

  protected virtual void OnCurrentEnvironsChanged()
  {
    if (GetModel() is IEditorPackageSpec m && m.TryGetCurrentEnvirons(out var env))
    {
      // Only the user library environs shows the browse button and gets 5 px of horizontal
      // spacing; any other gets none. The search field is refocused in both cases.
      bool usr = env.Environs.Id == Rhino.Runtime.Code.Environments.LibraryFileEnvirons.User.Id;
      m_libOpenButton.Visible = usr;
      m_searchBox.Spacing = usr ? new Size(5, 0) : Size.Empty;
      m_searchField.Focus();
    }
  }

  #endregion
}
