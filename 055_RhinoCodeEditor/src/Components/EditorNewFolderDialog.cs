/*
 * Builds a small dialog that asks for a folder name, with its title, texts, tip card, enabled
 * state and tip dots all bound through the data context to an IEditorMakePath model. The text box
 * writes Name back to the model, the button is enabled by CanCreate and submits the dialog, and
 * Escape in the text box cancels it. The second constructor sets the model as DataContext only
 * after the first has built every binding, so the bindings pick the model up from the start.
 */
using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  public class EditorNewFolderDialog : EditorDialog
  {
    public EditorNewFolderDialog(Window owner) : base(owner)
    {
      MinimumSize = new Size(350, 100);
      // Width is fixed at 350, and the height of -1 leaves the height for the layout to decide.
      Size = new Size(350, -1);

      TipDot dot = new TipDot();
      dot.CardBinding.Bind(this, c => c.Card);
      dot.TipBinding.BindDataContext((IEditorMakePath m) => m.Tip);
      dot.ShowDotBinding.Bind(this, c => c.ShowTipDots);
      dot.ThemeBinding.Bind(this, c => c.Theme);

      var pathLabel = new Label { Style = "dialogs.leftLabel" };
      pathLabel.TextBinding.BindDataContext((IEditorMakePath m) => m.NameLabelText);

      var textbox = new SafeTextBox();
      textbox.TextBinding.BindDataContext((IEditorMakePath m) => m.Name, DualBindingMode.TwoWay);
      textbox.ThemeBinding.Bind(this, c => c.Theme);
      // Text in the name box is not selected automatically when it gets focus.
      textbox.InnerTextBox.AutoSelectMode = AutoSelectMode.Never;
      // Escape is marked handled and cancels the dialog directly from inside the text box.
      textbox.InnerTextBox.KeyDown += (s, e) => { if (Keys.Escape == e.Key) { e.Handled = true; Cancel(); } };

      var button = new SimpleButton
      {
        Height = Ruler.ButtonHeight,
      };
      button.TextBinding.BindDataContext((IEditorMakePath m) => m.ButtonText);
      // While the model reports CanCreate as false, the button is disabled and cannot submit.
      button.EnabledBinding.BindDataContext((IEditorMakePath m) => m.CanCreate);
      button.Click += (s, e) => Submit();

      TitleBinding.BindDataContext((IEditorMakePath m) => m.Title);
      CardBinding.BindDataContext((IEditorMakePath m) => m.TipCard);
      // OneWayToSource sends the dialog's ShowTipDots value to the model's ShowPanelTipDots and
      // never reads it back; the tip dot above reads ShowTipDots from the dialog itself.
      ShowTipDotsBinding.BindDataContext((IEditorMakePath m) => m.ShowPanelTipDots, DualBindingMode.OneWayToSource);

      Content = new TableLayout
      {
        Rows =
        {
          new TableLayout
          {
            Style = "dialogs.tableContent",
            Rows =
            {
              new StackLayout
              {
                Style = "dialogs.horizStackLayout",
                Items = { pathLabel, dot, null },
              },

              null,

              textbox,

              button,
            },
          },

          m_statusBar,
        },
      };

      // The name box asks for focus at construction, and the button is set as the default button,
      // so Enter activates it.
      textbox.Focus();
      DefaultButton = button;
    }

    public EditorNewFolderDialog(Window owner, IEditorMakePath vm) : this(owner) { DataContext = vm; }

    /// <summary>
    /// Returns null when the data context is unset or is not an IEditorMakePath.
    /// </summary>
    protected IEditorMakePath GetModel() { return DataContext as IEditorMakePath; }
  }
}
