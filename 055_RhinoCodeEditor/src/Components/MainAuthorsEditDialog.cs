/*
 * Builds a dialog for editing a list of authors, with an author selector above an author editor, a
 * Cancel/Apply row below them and a status bar at the bottom. Both child views share this dialog's
 * theme, tip card and tip-dot setting through bindings. Cancel calls SkipChanges on the view model
 * before closing, and Apply calls ApplyChanges before submitting, so the model decides what is
 * kept. The button captions, the title, the tip card and the tip-dot state all come from an
 * IMainAuthorsEditor view model set as the data context.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using System.Linq.Expressions;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Represents class for displaying main authors edit form.
  /// </summary>
  public class MainAuthorsEditDialog : EditorDialog
  {
    protected readonly AuthorsSelector<IMainAuthorsEditor> m_authors;
    protected readonly AuthorEditor<IMainAuthorsEditor> m_editor;

    /// <summary>
    /// Initializes a new instance of the <see cref="MainAuthorsEditDialog"/> class.
    /// </summary>
    public MainAuthorsEditDialog(Window owner) : base(owner)
    {
      m_authors = new AuthorsSelector<IMainAuthorsEditor>();
      m_editor = new AuthorEditor<IMainAuthorsEditor>();

      m_authors.ThemeBinding.Bind(this, c => c.Theme);
      m_authors.CardBinding.Bind(this, c => c.Card);
      m_authors.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);

      m_editor.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
      m_editor.CardBinding.Bind(this, c => c.Card);
      m_editor.ThemeBinding.Bind(this, c => c.Theme);

      var CancelButton = new SimpleButton() { Style = "dialogs.button" };
      CancelButton.TextBinding.BindDataContext((IMainAuthorsEditor m) => m.CancelButtonText);
      CancelButton.Click += (s, e) =>
      {
        // The model can be null when no view model is set, and in that case the dialog still
        // closes.
        var model = GetModel();
        model?.SkipChanges();
        Cancel();
      };

      var ApplyButton = new SimpleButton() { Style = "dialogs.button" };
      ApplyButton.TextBinding.BindDataContext((IMainAuthorsEditor m) => m.ApplyButtonText);
      ApplyButton.Click += (s, e) =>
      {
        var model = GetModel();
        model?.ApplyChanges();
        Submit();
      };

      CardBinding.BindDataContext((IMainAuthorsEditor m) => m.TipCard);
      TitleBinding.BindDataContext((IMainAuthorsEditor m) => m.Title);

      ShowTipDotsTipBinding.BindDataContext((IMainAuthorsEditor m) => m.ShowTipDotsButtonTip);
      // The binding is two-way, so turning tip dots on or off in the dialog writes the new value
      // back to the view model.
      ShowTipDotsBinding.BindDataContext((IMainAuthorsEditor m) => m.ShowTipDots, DualBindingMode.TwoWay);

      var table_panel = new TableLayout();
      table_panel.Style = "dialogs.tableContent";
      table_panel.Rows.Add(m_authors);
      table_panel.Rows.Add(m_editor);

      var ok_panel = new StackLayout() { Padding = new Padding(Ruler.Spacing, Ruler.Spacing, 0, 0) };
      ok_panel.Style = "dialogs.horizRightStackLayout";
      ok_panel.Items.Add(CancelButton);
      // The expanding slot pushes Apply to the far end of the row, away from Cancel.
      ok_panel.Items.Add(null); // expand
      ok_panel.Items.Add(ApplyButton);
      table_panel.Rows.Add(ok_panel);

      var main_table_panel = new TableLayout() { Rows = { new TableRow(table_panel) } };

      main_table_panel.Rows.Add(m_statusBar);

      Content = main_table_panel;

      // The width is fixed at 650, and a height of -1 leaves the height to the layout.
      Size = new Size(650, -1);

      // Apply is the default button, so pressing Enter applies the changes and submits the dialog.
      DefaultButton = ApplyButton;
      DefaultButton.Focus();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MainAuthorsEditDialog"/> class.
    /// </summary>
    public MainAuthorsEditDialog(Window owner, IMainAuthorsEditor vm) : this(owner)
    {
      // The data context is set after the base constructor has built all the bindings, so they
      // resolve against this view model.
      DataContext = vm;
    }

    /// <summary>
    /// Gets dialog attached view model.
    /// </summary>
    protected IMainAuthorsEditor GetModel()
    {
      return DataContext as IMainAuthorsEditor;
    }
  }
}
