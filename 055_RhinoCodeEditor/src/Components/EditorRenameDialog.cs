/*
 * Builds a rename dialog whose controls are bound to a view model held in DataContext: a name box
 * with an extension drop-down, an auto-extend check box and a rename button that calls Submit.
 * NameField binds to IScriptEditAspect while the dialog binds to IEditorScriptRename. NameField
 * inherits the dialog's DataContext, so the bindings expect one model that implements both. When
 * IsExtensionOnly changes, NameField swaps between a layout holding only the drop-down and one
 * with the name box beside it, reusing the same two controls. Theme flows from the dialog into
 * each child through bindings.
 */
using System;
using System.Text;
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Composed components of panel for list selection and rename text box.
  /// </summary>
  public class NameField : BasePanel
  {
    protected readonly SafeTextBox m_name = new SafeTextBox();
    protected readonly ChoiceListDropDown m_exts = new ChoiceListDropDown();

    public NameField()
    {
      // Two-way, so typing updates the model's Name and changes to the model refresh the box.
      m_name.TextBinding.BindDataContext<IScriptEditAspect>(m => m.Name, DualBindingMode.TwoWay);
      // Inverse makes the box visible only while IsExtensionOnly is false.
      m_name.VisibleBinding.Inverse().BindDataContext<IScriptEditAspect>(m => m.IsExtensionOnly, DualBindingMode.OneWay);
      m_name.ThemeBinding.Bind<NameField>(this, c => c.Theme);
      // With Never, focusing the box does not select the existing name text.
      m_name.InnerTextBox.AutoSelectMode = AutoSelectMode.Never;
      // Lets the enclosing EditorDialog inspect each key press and decide whether to cancel; when
      // there is no such parent, the null check makes this do nothing.
      m_name.InnerTextBox.KeyDown += (s, e) => FindParent<EditorDialog>()?.MaybeCancelDialog(e);
      // The Extensions choice list is turned into a plain object sequence for the drop-down; a
      // null list stays null.
      m_exts.DataStoreBinding.Convert<IChoiceListAspect<string>>(null,
        e => e?.CastEnumerableOfObject()).BindDataContext<IScriptEditAspect>(m => m.Extensions, DualBindingMode.OneWay);
      // Selection follows Extensions.CurrentIndex both ways, so picking an item moves the model's
      // current extension.
      m_exts.SelectedIndexBinding.BindDataContext<IScriptEditAspect>(m => m.Extensions.CurrentIndex, DualBindingMode.TwoWay);
      m_exts.EnabledBinding.BindDataContext<IScriptEditAspect>(m => m.CanChooseExtension, DualBindingMode.OneWay);
      // Hidden when the model offers no extensions.
      m_exts.VisibleBinding.BindDataContext<IScriptEditAspect>(m => m.Extensions.HasItems, DualBindingMode.OneWay);
      m_exts.ThemeBinding.Bind<NameField>(this, c => c.Theme);
      // Each IsExtensionOnly value from the model rebuilds the panel through
      // OnExtensionOnlyChanged, which is the only place Content is assigned.
      this.BindDataContext(Binding.Delegate<NameField, bool>(null, (NameField c, bool ext) => OnExtensionOnlyChanged(ext)),
        Binding.Property<IScriptEditAspect, bool>(m => m.IsExtensionOnly), DualBindingMode.OneWay);
      m_name.Focus();
    }

    protected void OnExtensionOnlyChanged(bool isExtensionOnly) => this.Content = isExtensionOnly ? CreateExtLayout() : CreateLayout();

    protected TableLayout CreateExtLayout()
    {
      var layout = new TableLayout 
      { 
        Style = "dialogs.tableLayout",
        Rows =
       {
          new TableRow { Cells = { new TableCell { ScaleWidth = true, Control = m_exts } }},
       }
      };
      return layout;
    }

    protected TableLayout CreateLayout()
    {
      var layout = new TableLayout 
      { 
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow { Cells = { new TableCell { ScaleWidth = true, Control = m_name }, m_exts }},
        }
      };
      return layout;
    }
  }
  /// <summary>
  /// Eto form for renaming a file path.
  /// </summary>
  public class EditorRenameDialog : EditorDialog
  {
    public EditorRenameDialog(Window owner)
    : base(owner)
    {
      this.MinimumSize = new Size(350, 100);
      // A height of -1 leaves the height to the layout, while the width starts at 350.
      this.Size = new Size(350,-1);

      var dot = new TipDot();
      dot.CardBinding.Bind<EditorRenameDialog>(this, c => c.Card);
      dot.TipBinding.BindDataContext<IEditorScriptRename>(m => m.Tip);
      dot.ShowDotBinding.Bind<EditorRenameDialog>(this, c => c.ShowTipDots);
      dot.ThemeBinding.Bind<EditorRenameDialog>(this, c => c.Theme);

      var label = new Label { Style = "dialogs.leftLabel" };
      label.TextBinding.BindDataContext<IEditorScriptRename>(m => m.NameLabelText);

      var namefield = new NameField();
      namefield.ThemeBinding.Bind<EditorRenameDialog>(this, c => c.Theme);

      var extCheckbox = new PureCheckBox();
      extCheckbox.TextBinding.BindDataContext<IEditorScriptRename>(m => m.AutoExtendText);
      extCheckbox.EnabledBinding.BindDataContext<IEditorScriptRename>(m => m.CanAutoExtend);
      // Two-way, so ticking the box writes AutoExtend back to the model.
      extCheckbox.CheckedBinding.BindDataContext<IEditorScriptRename>(m => m.AutoExtend, DualBindingMode.TwoWay);
      extCheckbox.ThemeBinding.Bind<EditorRenameDialog>(this, c => c.Theme);

      var rename_pill = new SimpleButton { Height=Ruler.ButtonHeight };
      rename_pill.TextBinding.BindDataContext<IEditorScriptRename>(m => m.ButtonText);
      // The button is enabled only while the model reports CanRename.
      rename_pill.EnabledBinding.BindDataContext<IEditorScriptRename>(m => m.CanRename);
      rename_pill.Click += (s, e) =>
      {
        Submit();
      };

      this.TitleBinding.BindDataContext<IEditorScriptRename>(m => m.Title);
      this.CardBinding.BindDataContext<IEditorScriptRename>(m => m.TipCard);
      // Two-way, so toggling tip dots in the dialog is stored on the model.
      this.ShowTipDotsBinding.BindDataContext<IEditorScriptRename>(m => m.ShowPanelTipDots, DualBindingMode.TwoWay);
      this.Content =
        new TableLayout
        {
          Rows = 
          {
            new TableRow { Cells = 
            {
              new TableLayout
              {
                Style = "dialogs.tableContent",
                Rows =
                {
                  new StackLayout 
                  { 
                    Style="dialogs.horizStackLayout", 
                    Items = 
                      { 
                        label, 
                        dot, 
                        null 
                      } 
                  },
                  namefield,
                  new StackLayout 
                  {
                    Style="dialogs.horizRightStackLayout",
                    Items =
                    {
                      null,
                      extCheckbox
                    }
                  },
                  null,
                  rename_pill
                }
              }
            }},
            new TableRow {ScaleHeight=false, Cells =
            {
              m_statusBar
            }}
          }
        };
        // Pressing Enter activates the rename button.
        this.DefaultButton = rename_pill;
    }

    public EditorRenameDialog(Window owner, IEditorScriptRename vm)
      : this(owner)
    {
      // Setting DataContext fills every binding made by the other constructor, including those
      // inside NameField, which inherits this model.
      this.DataContext = vm;
    }

    protected IEditorScriptRename GetModel() => DataContext as IEditorScriptRename;

    private void OnRenameClick(object s, EventArgs e)
    {
      Submit();
    }
  }
}
