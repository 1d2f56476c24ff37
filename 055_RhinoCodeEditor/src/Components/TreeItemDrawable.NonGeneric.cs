/*
 * Draws a tree row that knows whether it can expand and whether it is selected, and provides a
 * generic cell that builds one such drawable per cell. Each flag setter raises a change and
 * repaints only when the value differs. The cell binds every drawable it makes to its own Theme
 * and to the grid's selection state for that cell.
 */
using Eto.Drawing;
using Eto.Forms;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Storage;
using Theme = RhinoCodeEditor.UI.Theme;
namespace RhinoCodeEditor.Components;

public class TreeItemDrawable : BaseDrawable
{
	protected bool m_isExpandable;
	protected bool m_selected;

	/// <summary>
	/// A new binding is built on each read, and it finds the property by the string "IsExpandable",
	/// which must match the property name.
	/// </summary>
	public BindableBinding<TreeItemDrawable, bool> ExpandableBinding => new BindableBinding<TreeItemDrawable, bool>(
		this, 
		Binding.Property<bool>("IsExpandable")
	);

	public bool IsExpandable
	{
		get => m_isExpandable;
		set { if (m_isExpandable != value) { m_isExpandable = value; OnPropertyChanged("IsExpandable"); Invalidate(); } }
	}

	public BindableBinding<TreeItemDrawable, bool> SelectedBinding => new BindableBinding<TreeItemDrawable, bool>(
		this,
		Binding.Property<bool>("IsSelected")
	);

	public bool IsSelected
	{
		get => m_selected;
		set { if (m_selected != value) { m_selected = value; OnPropertyChanged("IsSelected"); Invalidate(); } }
	}
}

public abstract class TreeItemCell<TDrawable> : CustomCell, INotifyPropertyChanged where TDrawable : TreeItemDrawable
{
	protected Theme m_theme;

	/// <summary>
	/// Every assignment raises a change, even for the same theme, but OnThemeChanged runs only for
	/// a non-null theme.
	/// </summary>
	public Theme Theme { get => m_theme; set { m_theme = value; OnPropertyChanged(); if (m_theme != null) OnThemeChanged(); } }

    /// <summary>
    /// Sealed, so subclasses change only CreateDrawable and BindDrawable, and binding always runs
    /// before the drawable is returned.
    /// </summary>
    protected sealed override Control OnCreateCell(CellEventArgs args)
    {
        TDrawable drawable = CreateDrawable();
        BindDrawable(drawable, args);

        return drawable;
    }

    protected abstract TDrawable CreateDrawable();

	protected virtual void BindDrawable(TDrawable drawable, CellEventArgs args)
	{
		drawable.ThemeBinding.Bind(this, ic => ic.Theme);
		// Selection flows from the cell arguments into IsSelected, which repaints the row when it
		// changes.
		drawable.SelectedBinding.Bind(args, a => a.IsSelected);
	}

	protected virtual void OnThemeChanged() { }

	public event PropertyChangedEventHandler PropertyChanged;

	protected void OnPropertyChanged([CallerMemberName] string memberName = null)
	{
		if (PropertyChanged != null)
			PropertyChanged(this, new PropertyChangedEventArgs(memberName));
	}
}
