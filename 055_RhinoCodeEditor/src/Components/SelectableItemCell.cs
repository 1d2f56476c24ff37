using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Represents a selectable item cell. See also <see cref="ItemCell{TDrawable, TItem}"/>.
  /// </summary>
  /// <typeparam name="TDrawable">The <see cref="BaseDrawable"/> type.</typeparam>
  public abstract class SelectableItemCell<TDrawable> : CustomCell, INotifyPropertyChanged
    where TDrawable : SelectableDrawable
  {
    /// <summary>
    /// Null until set; a null theme raises PropertyChanged but skips OnThemeChanged.
    /// </summary>
    protected Theme m_theme;

    /// <summary>
    /// Gets or sets the theme.
    /// </summary>
    public Theme Theme
    {
      get => m_theme;
      set
      {
        m_theme = value;
        OnPropertyChanged();

        if (m_theme is not null)
          OnThemeChanged();
      }
    }

    /// <summary>
    /// Create a new column from this cell.
    /// </summary>
    /// <returns></returns>
    public GridColumn CreateColumn()
    {
      // One column per cell instance; it fills the free width and cannot be resized or edited.
      return new GridColumn
      {
        DataCell = this,
        AutoSize = true,
        Resizable = false,
        Editable = false,
        Expand = true,
      };
    }

    /// <summary>
    /// Sealed so that subclasses can only change the drawable they create and how it is bound.
    /// </summary>
    protected sealed override Control OnCreateCell(CellEventArgs args)
    {
      var drawable = CreateDrawable();
      // Binds theme and selection first, so the drawable shows the current state from the start.
      BindDrawable(drawable, args);
      return drawable;
    }

    /// <summary>
    /// Creates a new instance of <typeparamref name="TDrawable"/>.
    /// </summary>
    /// <returns></returns>
    protected abstract TDrawable CreateDrawable();

    /// <summary>
    /// Performs bindings when creating a drawable.
    /// </summary>
    /// <param name="drawable"></param>
    /// <param name="args"></param>
    protected virtual void BindDrawable(TDrawable drawable, CellEventArgs args)
    {
      // Theme
      drawable.ThemeBinding.Bind(this, ic => ic.Theme);

      // Selected
      drawable.SelectedBinding.Bind(args, a => a.IsSelected);
    }
    /// <summary>
    /// Performs work when the <see cref="Theme"/> value has been changed. Do not change the value of the <see cref="Theme"/>.
    /// </summary>
    protected virtual void OnThemeChanged()
    { }

    /// <summary>
    /// Lets drawables bind to the cell's Theme and command properties.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}
