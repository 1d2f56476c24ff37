/*
 * Models a menu bar as a ListAspect whose items are the top-level menus, with a lookup that finds
 * a group by id anywhere in the menu tree. Add and Insert through the interface accept only TMenu
 * instances and throw ArgumentTypeException for any other menu.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rhino.Runtime.Code.Editor.Aspects
{

public abstract class MenuBarAspect<TMenu>
						: ListAspect<TMenu, IMenu>, IMenuBarAspect
	where TMenu : IMenu
{

	protected MenuBarAspect( ) { }

	public virtual void StorePrefs( IAspectPrefs prefs ) { }

	public virtual void LoadPrefs( IAspectPrefs prefs ) { }

	#region IMenuBar

	public bool TryGetGroup( string id, out IGroupMenu menu )
	{
		return TryFindGroup( id, m_items.OfType<IMenu>( ), out menu );
	}

	void IMenuBarAspect.Add( IMenu menu )
	{
		if( menu is TMenu tmenu ) {
			Add( tmenu );
		}
		else {
			throw new ArgumentTypeException( "menu", typeof( TMenu ) );
		}
	}

	public void Add( TMenu menu )
	{
		m_items.Add( menu );
	}

	void IMenuBarAspect.Insert( int index, IMenu menu )
	{
		if( menu is TMenu tmenu ) {
			Insert( index, tmenu );
		}
		else {
			throw new ArgumentTypeException( "menu", typeof( TMenu ) );
		}
	}

	public void Insert( int index, TMenu menu )
	{
		m_items.Insert( index, menu );
	}

	#endregion

	/// <summary>
	/// Depth-first search in which each group's id is checked before its children. For [A{X}, X],
	/// the X nested in A is found before the top-level X.
	/// </summary>
	protected bool TryFindGroup( string id, IEnumerable<IMenu> menus, out IGroupMenu group )
	{
		group = null;

		foreach( var subGroup in menus.OfType<IGroupMenu>( ) ) {
			if( id == subGroup.Id ) {
				group = subGroup;
				return true;
			}

			if( TryFindGroup( id, subGroup.Menus, out group ) ) {
				return true;
			}
		}

		return false;
	}

}

public abstract class MenuBarAspect : MenuBarAspect<Menu>
{
	protected MenuBarAspect( ) { }
}

}
