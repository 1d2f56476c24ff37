using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Theme = RhinoCodeEditor.UI.Theme;
namespace RhinoCodeEditor.Components;
/// <summary>
/// Takes care of creation and update of drawable.
/// </summary>
public abstract class DebugItemCell<TDrawable, TItem> : CustomCell, INotifyPropertyChanged
  where TDrawable : DebugItemDrawable<TItem>
  where TItem : class, IDebugItem
{
  protected Theme m_theme;
  /// <summary>
  /// Gets or sets the current object that control visuals and functionality of the editor itself.
  /// </summary>
  /// <remarks>
  /// <i>This property is for internal use only.</i>
  /// </remarks>
  public Theme Theme
  {
    get => m_theme;
    set
    {
      // Setting null still raises change, but OnThemeChanged runs only for a non-null theme.
      m_theme = value;
      OnPropertyChanged();
      if (m_theme is not null)
        OnThemeChanged();
    }
  }
  /// <summary>
  /// Called when the <see cref="DebugItemCell{TDrawable, TItem}"/> requires a new <see cref="Cell"/> for representing the item.
  /// </summary>
  /// <param name="args">The parameters for the <see cref="GridColumn"/> the cell requires.</param>
  /// <returns>A <see cref="Cell"/> drawable that represents an item from a <see cref="TItem"/>.</returns>
  protected sealed override Control OnCreateCell(CellEventArgs args)
  {
    // Sealed so that every created drawable always passes through BindDrawable.
    var drawable = CreateDrawable();
    BindDrawable(drawable, args);
    return drawable;
  }
  /// <summary>
  /// Gets the custom <see cref="DebugItemDrawable{TItem}"/> representing this <see cref="DebugItemCell{TDrawable, TItem}"/>.
  /// </summary>
  /// <returns>The concrete instance of <see cref="DebugItemDrawable{TItem}"/>.</returns>
  protected abstract TDrawable CreateDrawable();
  /// <summary>
  /// Called when <see cref="OnCreateCell(CellEventArgs)"/> succeeded automatic creation of the drawable but not bound.
  /// </summary>
  /// <param name="drawable">Drawable to be bound.</param>
  /// <param name="args"><see cref="CellEventArgs"/> arguments for this cell.</param>
  protected virtual void BindDrawable(TDrawable drawable, CellEventArgs args)
  {
    // Each drawable follows the cell theme, and its selection stays in two-way sync with the grid
    // cell.
    drawable.Bind(c => c.Theme, this,
      ic => ic.Theme);
    drawable.Bind(c => c.IsSelected,
      args, a => a.IsSelected,
      DualBindingMode.TwoWay);
  }
  /// <summary>
  /// Called when the <see cref="Theme"/> previously set has changed.
  /// </summary>
  protected virtual void OnThemeChanged()
  {
  }

  #region INotifyPropertyChanged Implementation

  /// <summary>
  /// Occurs when a property has changed in this instance of <see cref="DebugItemCell{TDrawable, TItem}"/>.
  /// </summary>
  public event PropertyChangedEventHandler PropertyChanged;
  /// <summary>
  /// Fires off the <see cref="DebugItemCell{TDrawable, TItem}.PropertyChanged"/> event for a single property.
  /// </summary>
  /// <param name="memberName">Name of the property that has changed.</param>
  protected void OnPropertyChanged([CallerMemberName] string memberName = null)
  {
    // memberName is filled in with the calling property name when it is omitted.
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
  }

  #endregion
}
