/*
 * Shows an editor's key bindings as a filterable grid, with a search box and a key-capture box
 * above it. The panel's DataContext is expected to be a TModel. The assign and reset commands and
 * the KeysVM flow one way from it into this panel's properties, and from those into the grid
 * through the grid's own bindings. The grid gets the model's Keys object as its DataContext. The
 * search text is bound both ways to Keys.SearchTerm.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using System.ComponentModel;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Command = Rhino.Runtime.Code.Editor.Commands.Command;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor;
using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Panel displaying key bindings for an editor.
  /// </summary>
  public class KeysOptionsPanel<TModel> : EditorPanel where TModel : class, IEditorKeyOptions
  {
    /// <summary>
    /// Created once and placed in the layout; its bindings are wired in the constructor, so
    /// replacing the instance later would leave the new grid unbound.
    /// </summary>
    protected readonly KeysGridView<IKeyBindingsAspect> m_keysGrid = new KeysGridView<IKeyBindingsAspect>();
    protected KeysVM m_keysVM;
    protected Rhino.Runtime.Code.Editor.Commands.IOneCommand<ParentAt, KeyBinding> m_assignOneCmd;
    protected Rhino.Runtime.Code.Editor.Commands.IOneCommand<KeyBinding> m_resetOneCmd;
    protected string m_capturing = string.Empty;

    /// <summary>
    /// Binding for the one-line assign command.
    /// </summary>
    public BindableBinding<KeysOptionsPanel<TModel>, Rhino.Runtime.Code.Editor.Commands.IOneCommand<ParentAt, KeyBinding>> AssignOneCommandBinding
      => new BindableBinding<KeysOptionsPanel<TModel>, Rhino.Runtime.Code.Editor.Commands.IOneCommand<ParentAt, KeyBinding>>(this, Binding.Property((KeysOptionsPanel<TModel> m) => m.AssignOneCommand));

    /// <summary>
    /// The one-line assign command.
    /// </summary>
    public Rhino.Runtime.Code.Editor.Commands.IOneCommand<ParentAt, KeyBinding> AssignOneCommand
    {
      get { return m_assignOneCmd; }
      set
      {
        // Skips unchanged assignments so PropertyChanged, which the grid's AssignOneCommandBinding
        // follows, is raised only on a real change.
        if (m_assignOneCmd == value) return;
        m_assignOneCmd = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Binding for the one-line reset command.
    /// </summary>
    public BindableBinding<KeysOptionsPanel<TModel>, Rhino.Runtime.Code.Editor.Commands.IOneCommand<KeyBinding>> ResetOneCommandBinding
      => new BindableBinding<KeysOptionsPanel<TModel>, Rhino.Runtime.Code.Editor.Commands.IOneCommand<KeyBinding>>(this, Binding.Property((KeysOptionsPanel<TModel> m) => m.ResetOneCommand));

    /// <summary>
    /// The one-line reset command.
    /// </summary>
    public Rhino.Runtime.Code.Editor.Commands.IOneCommand<KeyBinding> ResetOneCommand
    {
      get { return m_resetOneCmd; }
      set
      {
        // Same guard as AssignOneCommand; the grid's ResetOneCommandBinding picks up a new command
        // through this notification.
        if (m_resetOneCmd == value) return;
        m_resetOneCmd = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Binding for the aspect.
    /// </summary>
    public BindableBinding<KeysOptionsPanel<TModel>, KeysVM> KeysAspectBinding
      => new BindableBinding<KeysOptionsPanel<TModel>, KeysVM>(this, Binding.Property((KeysOptionsPanel<TModel> m) => m.KeysAspect));

    /// <summary>
    /// The aspect to display here.
    /// </summary>
    public KeysVM KeysAspect
    {
      get { return m_keysVM; }
      set
      {
        // A new KeysVM reaches the grid's KeysAspectBinding only through this notification.
        if (m_keysVM == value) return;
        m_keysVM = value;
        OnPropertyChanged();
      }
    }

    /// <inheritdoc/>
    public KeysOptionsPanel()
    {
      #region SearchBox

      var searchBox = new SearchBox(100) { };
      // TwoWay, so text typed here updates the model's search term and a term set on the model
      // shows in the box.
      searchBox.TextBinding.BindDataContext((TModel m) => m.Keys.SearchTerm, DualBindingMode.TwoWay);
      searchBox.PlaceholderTextBinding.BindDataContext((TModel m) => m.SearchPlaceholder, DualBindingMode.OneWay);
      searchBox.ThemeBinding.Bind(this, t => t.Theme);

      // Key presses in the inner text box are handed, with their event args, to MaybeCancelDialog.
      searchBox.InnerTextBox.KeyDown += OnSearchBoxKeyDown;

      #endregion

      #region KeysBox

      var keysCatcher = new KeysBox { Width = 100 };
      keysCatcher.ThemeBinding.Bind(this, t => t.Theme);
      // When key capture is cancelled, focus goes back to the search box.
      keysCatcher.Cancelled += () =>
      {
        searchBox.Focus();
      };

      #endregion

      #region Table

      m_keysGrid.KeysAspectBinding.Bind(this, c => c.KeysAspect);
      m_keysGrid.AssignOneCommandBinding.Bind(this, c => c.AssignOneCommand);
      m_keysGrid.ResetOneCommandBinding.Bind(this, c => c.ResetOneCommand);
      m_keysGrid.ThemeBinding.Bind(this, c => c.Theme);

      #endregion

      #region Bindings

      // These read from the DataContext into the panel's own properties; the setters'
      // notifications then feed the grid bindings set up above, and OneWay means nothing is
      // written back to the model.
      AssignOneCommandBinding.BindDataContext((IEditorKeyOptions m) => m.AssignOneCommand, DualBindingMode.OneWay);
      ResetOneCommandBinding.BindDataContext((IEditorKeyOptions m) => m.ResetOneCommand, DualBindingMode.OneWay);
      KeysAspectBinding.BindDataContext((IEditorKeyOptions m) => m.KeysAspect, DualBindingMode.OneWay);

      #endregion

      #region Layout

      // The first row keeps its natural height and splits its width between the search and capture
      // boxes; the second row scales to fill the remaining height with the grid.
      Content = new TableLayout
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow
          {
            ScaleHeight = false,
            Cells =
            {
              new TableLayout
              {
                Style = "dialogs.tableLayout",
                Rows = { new TableRow { Cells = { new TableCell { ScaleWidth = true, Control = searchBox }, new TableCell { ScaleWidth = true, Control = keysCatcher } } } }
              }
            }
          },
          new TableRow
          {
            ScaleHeight = true,
            Cells =
            {
              m_keysGrid
            }
          }
        }
      };

      #endregion
    }

    protected override void OnDataContextChanged(System.EventArgs e)
    {
      base.OnDataContextChanged(e);
      // The grid is given the model's Keys rather than the whole model; a DataContext that is not
      // a TModel, null included, clears the grid's context instead of leaving an old Keys object
      // in place.
      if (DataContext is TModel o) m_keysGrid.DataContext = o.Keys;
      else m_keysGrid.DataContext = null;
    }

    void OnSearchBoxKeyDown(object s, KeyEventArgs e) => MaybeCancelDialog(e);
  }
}
