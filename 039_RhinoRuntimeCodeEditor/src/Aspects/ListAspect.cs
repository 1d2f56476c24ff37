/*
 * Provides observable list wrappers for the editor's aspects. ListAspectSortedList keeps its items
 * in comparer order by re-sorting after adds and replacements. It reports changes through Count
 * and Item[] property notifications plus CollectionChanged events, with one single-item event per
 * element for multi-item operations. ListAspect wraps an IListAspectList, re-raises the list's
 * CollectionChanged as its own and adds HasItems and Count notifications. Its generic shortcuts
 * build a ListAspectList when no list is given, and disposing it unsubscribes from the list before
 * resetting it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{

/// <summary>
/// Order is decided by the comparer, so the position-based Insert, Move and ReplaceMove throw
/// NotSupportedException instead of placing items.
/// </summary>
public class ListAspectSortedList<T> : ListProxy<List<T>, T>, IListAspectList<T>
{
	protected readonly IComparer<T> m_comparer;

	#region Properties

	public bool IsReadOnly { get; } = true;

	public int Count => m_items.Count;

	public T this[ int index ]
	{
		get => m_items[ index ];
		// The indexer setter re-sorts and raises a Replace event carrying the pre-sort slot.
		set
		{
			var oldItem = m_items[ index ];
			m_items[ index ] = value;
			// With a null comparer nothing is re-sorted and the new value stays at index.
			TrySortGroups( );

			OnCollectionItemsChanged( );
			OnCollectionChanged( new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Replace,
				value, oldItem, index ) );
		}
	}

	#endregion


	#region Events

	public event NotifyCollectionChangedEventHandler CollectionChanged;

	public event EventHandler CollectionReordered;

	#endregion


	#region Costructors

	public ListAspectSortedList( IComparer<T> comparer ) : base( new List<T>( ) )
	{
		m_comparer = comparer;
	}

	public ListAspectSortedList( IComparer<T> comparer, IEnumerable<T> items ) :
		base( new List<T>( items ) )
	{
		m_comparer = comparer;
	}

	#endregion


	#region IListAspectList

	public int IndexOf( T item ) => m_items.IndexOf( item );

	public bool Contains( T item ) => m_items.Contains( item );

	public bool ContainsIndex( int index ) => index >= 0 && index < m_items.Count;

	/// <summary>
	/// For any index outside 0..Count-1 this returns false with item left as default, where the
	/// indexer would throw.
	/// </summary>
	public bool TryGetItemAt( int index, out T item )
	{
		item = default;
		if( ContainsIndex( index ) ) {
			item = this[ index ];
			return true;
		}

		return false;
	}

	public void ForEach( System.Action<T> action )
	{
		foreach( var item in m_items ) {
			action( item );
		}
	}

	public void Insert( int index, T item )
	{
		throw new System.NotSupportedException( "Insert operation is not supported on a sorted list" );
	}

	public void Move( int oldIndex, int newIndex )
	{
		throw new System.NotSupportedException( "Move operation is not supported on a sorted list" );
	}

	public void ReplaceMove( T oldItem, T newItem, int newIndex )
	{
		throw new System.NotSupportedException( "Move operation is not supported on a sorted list" );
	}

	/// <summary>
	/// The item is appended and then sorted, so the Add event carries no index and subscribers must
	/// look up where the item landed.
	/// </summary>
	public void Add( T item )
	{
		m_items.Add( item );
		TrySortGroups( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		OnCollectionChanged( new NotifyCollectionChangedEventArgs(
			NotifyCollectionChangedAction.Add, item ) );
	}

	/// <summary>
	/// Only the first equal item is removed, and the remaining order is unchanged, so no re-sort is
	/// needed.
	/// </summary>
	public bool Remove( T item )
	{
		if( m_items.Remove( item ) ) {
			OnCollectionCountChanged( );
			OnCollectionItemsChanged( );
			SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Remove, new[ ] { item } );
			return true;
		}

		return false;
	}

	public void RemoveAt( int index )
	{
		if( ContainsIndex( index ) ) {
			var item = m_items[index];
			m_items.RemoveAt( index );
			OnCollectionCountChanged( );
			OnCollectionItemsChanged( );
			SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Remove, new[ ] { item } );
		}
	}

	/// <summary>
	/// The input is enumerated once into an array and appended without calling TrySortGroups. An
	/// empty input raises no notifications at all.
	/// </summary>
	public void AddMany( IEnumerable<T> items )
	{
		var itemArray = items.ToArray( );
		if( itemArray.Length != 0 ) {
			m_items.AddRange( itemArray );
			OnCollectionCountChanged( );
			OnCollectionItemsChanged( );
			SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Add, itemArray );
		}
	}

	/// <summary>
	/// Each requested item removes only its first occurrence, and items that are not found are
	/// skipped. For example, [a, a, b] with input [a, a] becomes [b]. Events are raised only after
	/// all removals, and only if something was removed.
	/// </summary>
	public void RemoveMany( IEnumerable<T> items )
	{
		var removedItems = new List<T>( );
		foreach( var item in items.ToArray( ) ) {
			var index = m_items.IndexOf( item );
			if( index >= 0 ) {
				m_items.RemoveAt( index );
				removedItems.Add( item );
			}
		}

		if( removedItems.Any( ) ) {
			OnCollectionCountChanged( );
			OnCollectionItemsChanged( );
			SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Remove, removedItems );
		}
	}

	/// <summary>
	/// Count and Item[] are notified even when the list was already empty, followed by one Remove
	/// event per former item.
	/// </summary>
	public void RemoveAny( )
	{
		var items = m_items.ToArray( );
		m_items.Clear( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		int i = items.Length == 0 ? -1 : 0;
		SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Remove, items, i );
	}

	/// <summary>
	/// If oldItem is absent nothing changes and no event is raised. Otherwise newItem takes the old
	/// slot before sorting.
	/// </summary>
	public void Replace( T oldItem, T newItem )
	{
		var index = m_items.IndexOf( oldItem );
		if( index >= 0 ) {
			m_items.RemoveAt( index );
			m_items.Insert( index, newItem );
			TrySortGroups( );

			OnCollectionItemsChanged( );
			OnCollectionChanged( new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Replace,
				oldItem, newItem, index ) );
		}
	}

	/// <summary>
	/// The change is reported in two phases: Remove events for every old item, then an Add event
	/// for newItem after sorting. Count and Item[] are notified after each phase.
	/// </summary>
	public void ReplaceAny( T newItem )
	{
		var oldItems = m_items.ToArray( );
		m_items.Clear( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		int index = oldItems.Length == 0 ? -1 : 0;
		SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Remove, oldItems, index );

		m_items.Add( newItem );
		TrySortGroups( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Add, new[ ] { newItem }, 0 );
	}

	/// <summary>
	/// Both sequences are copied to arrays before Clear, so passing this list's own enumeration
	/// still yields the old items.
	/// </summary>
	public void ReplaceAny( IEnumerable<T> items )
	{
		var oldItems = m_items.ToArray( );
		var newItems = items.ToArray( );
		m_items.Clear( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		int oldIndex = oldItems.Length == 0 ? -1 : 0;
		SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Remove, oldItems, oldIndex );

		m_items.AddRange( newItems );
		TrySortGroups( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		int newIndex = newItems.Length == 0 ? -1 : 0;
		SafeTriggerCollectionChanged( NotifyCollectionChangedAction.Add, newItems, newIndex );
	}

	/// <summary>
	/// The Reset overloads report a single Reset event instead of per-item events, so subscribers
	/// must re-read the whole list.
	/// </summary>
	public void Reset( )
	{
		m_items.Clear( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		OnCollectionChanged( new NotifyCollectionChangedEventArgs(
			NotifyCollectionChangedAction.Reset ) );
	}
	public void Reset( T newItem )
	{
		m_items.Clear( );
		m_items.Add( newItem );
		TrySortGroups( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		OnCollectionChanged( new NotifyCollectionChangedEventArgs(
			NotifyCollectionChangedAction.Reset ) );
	}

	public void Reset( IEnumerable<T> items )
	{
		m_items.Clear( );
		m_items.AddRange( items );
		TrySortGroups( );

		OnCollectionCountChanged( );
		OnCollectionItemsChanged( );
		OnCollectionChanged( new NotifyCollectionChangedEventArgs(
			NotifyCollectionChangedAction.Reset ) );
	}
	#endregion


	#region ICollection

	public void Clear( ) => RemoveAny( );

	public void CopyTo( T[] array, int arrayIndex ) => m_items.CopyTo( array, arrayIndex );

	#endregion


	#region IEnumerable

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator( )
	{
		return GetEnumerator( );
	}

	public IEnumerator<T> GetEnumerator( )
	{
		return m_items.GetEnumerator( );
	}

	#endregion

	/// <summary>
	/// With no comparer nothing happens. Otherwise List.Sort runs, which is unstable, so equal
	/// items may swap. CollectionReordered then fires after every sort, even if the order did not
	/// change.
	/// </summary>
	protected void TrySortGroups( )
	{
		if( m_comparer == null ) {
			return;
		}

		m_items.Sort( m_comparer );
		CollectionReordered?.Invoke( this, EventArgs.Empty );
	}

	protected void OnCollectionCountChanged( )
	{
		OnPropertyChanged( "Count" );
	}

	protected void OnCollectionItemsChanged( )
	{
		OnPropertyChanged( "Item[]" );
	}

	protected void OnCollectionChanged( NotifyCollectionChangedEventArgs args )
	{
		CollectionChanged?.Invoke( this, args );
	}

	/// <summary>
	/// A multi-item change is split into one single-item event per element, so subscribers only
	/// ever see single-item Add or Remove args.
	/// </summary>
	protected void SafeTriggerCollectionChanged( NotifyCollectionChangedAction action,
		System.Collections.IList items, int index )
	{
		foreach( object item in items ) {
			OnCollectionChanged( new NotifyCollectionChangedEventArgs( action, item ) );
		}
	}

	protected void SafeTriggerCollectionChanged( NotifyCollectionChangedAction action,
		System.Collections.IList items )
	{
		foreach( object item in items ) {
			OnCollectionChanged( new NotifyCollectionChangedEventArgs( action, item ) );
		}
	}

}

/// <summary>
/// Exposes a list of T to consumers that expect TOut; the constraint T : TOut lets each item be
/// handed out as TOut.
/// </summary>
public class ListAspect<TList, T, TOut> : ListProxy<TList, T>, IListAspect<TOut>
	where TList : IListAspectList<T>
	where T : TOut
{

	#region Properties

	public bool HasItems => Count > 0;

	public int Count
	{
		get
		{
			var items = m_items;
			return items.Count;
		}
	}

	#endregion


	#region Events

	public event NotifyCollectionChangedEventHandler CollectionChanged;

	#endregion


	#region Constructors

	/// <summary>
	/// The handler is attached here so the wrapped list's changes surface as this aspect's events;
	/// Dispose detaches it.
	/// </summary>
	protected ListAspect( TList list ) : base( list )
	{
		var items = m_items;
		items.CollectionChanged += OnItemsCollectionChanged;
	}

	#endregion


	#region IListAspect<TOut>

	IEnumerable<TOut> IListAspect<TOut>.GetItems( )
	{
		return GetItems( ).Cast<TOut>( );
	}

	public IEnumerable<T> GetItems( )
	{
		return m_items;
	}

	TOut IListAspect<TOut>.GetItemAt( int index )
	{
		return GetItemAt( index );
	}

	public T GetItemAt( int index )
	{
		var items = m_items;
		return items[ index ];
	}

	public void ForEach( Action<T> action )
	{
		var items = m_items;
		items.ForEach( action );
	}

	IEnumerable<TOut> IListAspect<TOut>.CastEnumerable( )
	{
		return CastEnumerable( ).Cast<TOut>( );
	}

	public IEnumerable<object> CastEnumerableOfObject( )
	{
		return CastEnumerable( ).Cast<object>( );
	}

	public IEnumerable<T> CastEnumerable( )
	{
		return m_items;
	}

	#endregion


	#region Public

	/// <summary>
	/// A NotSupportedException from a subscriber is swallowed so the HasItems and Count
	/// notifications still go out. Any other exception propagates and skips them.
	/// </summary>
	protected virtual void OnCollectionChanged( NotifyCollectionChangedEventArgs args )
	{
		try {
			CollectionChanged?.Invoke( this, args );
		}
		catch( NotSupportedException ) {
		}

		OnPropertyChanged( "HasItems" );
		OnPropertyChanged( "Count" );
	}

	protected virtual void OnItemsCollectionChanged( object sender,
		NotifyCollectionChangedEventArgs e )
	{
		OnCollectionChanged( e );
	}

	#endregion

	#region IEnumerable

	public virtual IEnumerator<T> GetEnumerator( )
	{
		var items = m_items;
		return items.GetEnumerator( );
	}

	#endregion


	#region IDisposable

	/// <summary>
	/// The handler is removed before the reset, so clearing the list during disposal raises no
	/// events through this aspect.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing ) {
			var items = m_items;
			items.CollectionChanged -= OnItemsCollectionChanged;
			items = m_items;
			items.Reset( );
		}

		base.Dispose( disposing );
	}

	#endregion

}

/// <summary>
/// Without an argument a ListAspectList&lt;T&gt; is created; passing a list lets another
/// IListAspectList, such as ListAspectSortedList, be wrapped instead.
/// </summary>
public class ListAspect<T, TOut> : ListAspect<IListAspectList<T>, T, TOut> where T : TOut
{
	public ListAspect( ) : base( new ListAspectList<T>( ) ) { }

	public ListAspect( IEnumerable<T> items ) : base( new ListAspectList<T>( items ) ) { }

	public ListAspect( IListAspectList<T> list ) : base( list ) { }
}

/// <summary>
/// Shortcut for when the exposed item type is the stored type.
/// </summary>
public class ListAspect<T> : ListAspect<T, T>
{
	public ListAspect( ) { }

	public ListAspect( IEnumerable<T> items ) : base( items ) { }

	public ListAspect( IListAspectList<T> list ) : base( list ) { }
}

}
