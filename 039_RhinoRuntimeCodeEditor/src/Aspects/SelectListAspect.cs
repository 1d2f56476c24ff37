/*
 * List aspects that track a selection. SelectIndexListAspect stores the selection as an index,
 * clamped against a default index, and ChoiceListAspect exposes it as CurrentIndex and Current
 * with property notifications. SelectListAspect instead stores the selected item itself and
 * compares it with an equality comparer, so the selection follows the item when the list is
 * reordered. Each has generic shortcuts that build a ListAspectList.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rhino.Runtime.Code.Editor.Aspects
{
public class SelectIndexListAspect<TList, T, TOut> : ListAspect<TList, T, TOut>
	where TList : IListAspectList<T>
	where T : TOut
{

    #region Fields

    protected int m_defaultIndex;

	protected int m_selected;

	#endregion


	#region Constructors

	protected SelectIndexListAspect( TList list, int defaultIndex ) : base( list )
	{
		m_defaultIndex = defaultIndex;
		m_selected = defaultIndex;
	}

	#endregion


	#region Protected


	/// <summary>
	/// The selection counts only when the element at the index is non-null. A null item or an index
	/// outside the list both give false.
	/// </summary>
	protected bool TryGetSelectedValue( out T choice )
	{
		choice = default;
		var matched = m_items.ElementAtOrDefault( m_selected );
		if( matched != null ) {
			choice = matched;
			return true;
		}

		return false;
	}

	/// <summary>
	/// A null value restores the default index. A value not in the list gives IndexOf -1, which
	/// SetSelected then clamps.
	/// </summary>
	protected void SetSelectedFromValue( T current )
	{
		if( current == null ) {
			m_selected = m_defaultIndex;
			OnSelectedIndexChanged( );
			return;
		}

		var index = m_items.IndexOf( current );
		SetSelected( index );
	}

	/// <summary>
	/// OnSelectedIndexChanged is raised on every call, even when the clamped index equals the
	/// current one.
	/// </summary>
	protected virtual void SetSelected( int index )
	{
		m_selected = ListAspectList<T>.Clamp( index, m_defaultIndex, m_items.Count - 1 );
		OnSelectedIndexChanged( );
	}

	protected virtual void OnSelectedIndexChanged( )
	{
	}

	/// <summary>
	/// A selection whose index is still inside the list is kept; otherwise the selection falls back
	/// to the default index.
	/// </summary>
	protected void OnSelectedIndexExpired( )
	{
		if( m_items.ContainsIndex( m_selected ) ) {
			return;
		}

		SetSelected( m_defaultIndex );
	}

	#endregion

}

public class ChoiceListAspect<TList, T, TOut> : SelectIndexListAspect<TList, T, TOut>, IChoiceListAspect<TOut>
	where TList : IListAspectList<T>
	where T : TOut
{

    #region Properties

    public bool HasCurrent => Current != null;

	public int CurrentIndex
	{
		get => m_selected;
		set
		{
			// Assigning the current index does nothing and raises no notifications; the Current
			// setter has no such check.
			if( m_selected != value ) {
				SetSelected( value );
			}
		}
	}

	TOut IChoiceListAspect<TOut>.Current => Current;

	public T Current
	{
		get => m_items.ElementAtOrDefault( m_selected );
		set => SetSelectedFromValue( value );
	}

	#endregion


	#region Constructors

	protected ChoiceListAspect( TList list, int defaultIndex ) : base( list, defaultIndex )
	{
	}

	#endregion

	#region IListAspect<TOut>

	TOut IListAspect<TOut>.GetItemAt( int index )
	{
		return GetItemAt( index );
	}

	#endregion


	#region IChoiceListAspect<TOut>

	bool IChoiceListAspect<TOut>.TryGetCurrent( out TOut choice )
	{
		choice = default;
		if( TryGetCurrent( out var item ) ) {
			choice = item;
			return true;
		}

		return false;
	}

	public bool TryGetCurrent( out T choice )
	{
		return TryGetSelectedValue( out choice );
	}

	#endregion

	#region Protected

	/// <summary>
	/// All three properties depend on the index, so all are raised together.
	/// </summary>
	protected override void OnSelectedIndexChanged( )
	{
		OnPropertyChanged( "HasCurrent" );
		OnPropertyChanged( "CurrentIndex" );
		OnPropertyChanged( "Current" );
	}

	#endregion

}

public class ChoiceListAspect<T, TOut> : ChoiceListAspect<ListAspectList<T>, T, TOut>
	where T : TOut
{
	public ChoiceListAspect( int defaultIndex ) : base( new ListAspectList<T>( ), defaultIndex )
	{
	}

	public ChoiceListAspect( int defaultIndex, IEnumerable<T> items ) :
		base( new ListAspectList<T>( items ), defaultIndex )
	{
	}
}

public class ChoiceListAspect<T> : ChoiceListAspect<T, T>
{
	public ChoiceListAspect( int defaultIndex ) : base( defaultIndex ) { }

	public ChoiceListAspect( int defaultIndex, IEnumerable<T> items ) :
		base( defaultIndex, items ) { }
}

public class SelectListAspect<TList, T, TOut> : ListAspect<TList, T, TOut>, ISelectListAspect<TOut>
	where TList : IListAspectList<T>
	where T : TOut
{

    #region Fields

    protected readonly IEqualityComparer<T> m_comparer;

	protected int m_defaultIndex;

	protected T m_selected;

	#endregion


	#region Properties

	public bool HasSelected => Selected != null;

	TOut ISelectListAspect<TOut>.Selected
	{
		get => Selected;
		set
		{
			// Null and values that are not of type T are ignored, so the selection cannot be
			// cleared through the interface.
			if( value is T typedValue ) {
				Selected = typedValue;
			}
		}
	}

	public T Selected
	{
		get => m_selected;
		set
		{
			// Values equal under the comparer return early, so OnSelectedChanged and the
			// notifications fire only on a real change.
			if( m_comparer.Equals( m_selected, value ) ) {
				return;
			}

			m_selected = value;
			OnSelectedChanged( );
			OnPropertyChanged( "Selected" );
			OnPropertyChanged( "HasSelected" );
		}
	}

	#endregion


	#region Constructors

	protected SelectListAspect( TList list, int defaultIndex, IEqualityComparer<T> comparer ) :
		base( list )
	{
		m_defaultIndex = defaultIndex;
		m_comparer = comparer;
		// Starts at the default item. If the list has no item at the clamped index, Selected stays
		// default.
		SetSelected( defaultIndex );
	}

	#endregion


	#region Protected

	protected virtual int GetSelectedIndex( )
	{
		// With no selection this returns the default index. A selected item that is no longer in
		// the list gives -1.
		return HasSelected ? m_items.IndexOf( m_selected ) : m_defaultIndex;
	}

	/// <summary>
	/// True with the current index only when selected equals the current selection under the
	/// comparer; otherwise false with index -1.
	/// </summary>
	protected bool GetIndexOfIfCurrent( T selected, out int index )
	{
		index = -1;

		if( m_comparer.Equals( m_selected, selected ) ) {
			index = GetSelectedIndex( );
			return true;
		}

		return false;
	}

	protected virtual void SetSelected( int index )
	{
		var clamped = ListAspectList<T>.Clamp( index, m_defaultIndex, m_items.Count - 1 );
		if( m_items.TryGetItemAt( clamped, out var match ) ) {
			Selected = match;
		}
	}

	protected virtual void OnSelectedChanged( )
	{
	}

	#endregion

}

public class SelectListAspect<T, TOut> : SelectListAspect<ListAspectList<T>, T, TOut> where T : TOut
{
	public SelectListAspect( int defaultIndex, IEqualityComparer<T> comparer ) :
		base( new ListAspectList<T>( ), defaultIndex, comparer )
	{
	}

	/// <summary>
	/// Compares selections with the default equality comparer for T.
	/// </summary>
	public SelectListAspect( int defaultIndex ) :
		this( defaultIndex, EqualityComparer<T>.Default )
	{
	}

	public SelectListAspect( int defaultIndex, IEnumerable<T> items, IEqualityComparer<T> comparer ) :
		base( new ListAspectList<T>( items ), defaultIndex, comparer )
	{
	}
}

public class SelectListAspect<T> : SelectListAspect<T, T>
{
	public SelectListAspect( int defaultIndex, IEqualityComparer<T> comparer ) :
		base( defaultIndex, comparer ) { }

	public SelectListAspect( int defaultIndex ) :
		base( defaultIndex ) { }

	public SelectListAspect( int defaultIndex, IEnumerable<T> items, IEqualityComparer<T> comparer )
		: base( defaultIndex, items, comparer ) { }
}

}
