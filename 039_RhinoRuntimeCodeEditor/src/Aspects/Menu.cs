/*
 * Base types for menu models. Menu holds an id and a visibility flag, stores null strings as empty
 * ones, and raises property notifications only when a value actually changes. GroupMenu adds a
 * title, a description and an ordered list of child menus, which can include nested groups.
 * CommandMenu pairs a menu with a command object.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor.Aspects
{

public abstract class Menu : Binder, IMenu
{
	protected string m_id = string.Empty;
	protected bool m_visible = true;

	public virtual string Id
	{
		get => m_id;
		// A null id is stored as empty, so Id never returns null, and setting null when the id is
		// already empty raises nothing.
		protected set
		{
			string id = value ?? "";
			if( m_id != id) {
				m_id = id;
				OnPropertyChanged( "Id" );
			}
		}
	}

	public bool Visible
	{
		get => m_visible;
		set
		{
			if( m_visible != value ) {
				m_visible = value;
				OnPropertyChanged( "Visible" );
			}
		}
	}

	protected Menu( string id )
	{
		Id = id;
	}
}

public abstract class SeparatorMenu : Menu
{
	protected SeparatorMenu( string id ) : base( id ) { }
}


public abstract class GroupMenu : Menu, IGroupMenu
{
	protected string m_title = string.Empty;
	protected string m_descr = string.Empty;
	protected readonly List<IMenu> m_menus;

	public virtual string Title
	{
		get => m_title;
		protected set
		{
			string title = value ?? "";
			if( m_title != title) {
				m_title = title;
				OnPropertyChanged( "Title" );
			}
		}
	}

	public virtual string Description
	{
		get => m_descr;
		protected set
		{
			string descr = value ?? "";
			if( m_descr != descr) {
				m_descr = descr;
				OnPropertyChanged( "Description" );
			}
		}
	}

	IEnumerable<IMenu> IGroupMenu.Menus => Menus;

	public IEnumerable<IMenu> Menus => m_menus;

	protected GroupMenu( string id, string title ) : base( id )
	{
		m_menus = new List<IMenu>( );
		Title = title;
	}

	protected GroupMenu( string id, string title, IEnumerable<IMenu> menus ) : base( id )
	{
		m_menus = new List<IMenu>( menus );
		Title = title;
	}

	/// <summary>
	/// Groups go into the same list as plain items, so groups and items keep their combined order
	/// of insertion.
	/// </summary>
	public void AddGroup( IGroupMenu group )
	{
		m_menus.Add( group );
	}

	public void Add( IMenu item )
	{
		m_menus.Add( item );
	}

	public void Insert( int index, IMenu item )
	{
		m_menus.Insert( index, item );
	}
}

public abstract class CommandMenu<TCommand> : Menu, ICommandMenu<TCommand>
{

	public TCommand Command { get; }

	public CommandMenu( string id, TCommand command ) : base( id )
	{
		Command = command;
	}
}

}
