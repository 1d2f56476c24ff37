using System;
using System.Reflection;

namespace Rhino.Runtime.Code.Editor.Aspects
{

/// <summary>
/// Applies only to interfaces; GetOrder looks through the interfaces implemented by the object's
/// type to find it.
/// </summary>
[AttributeUsage( AttributeTargets.Interface, Inherited = true, AllowMultiple = false )]
public class GroupOrderAttribute : Attribute
{
	/// <summary>
	/// -1 when obj is null or has no attribute.
	/// </summary>
	public static int GetOrder( object obj )
	{
		if ( obj is null ) return -1;
		foreach ( Type iface in obj.GetType( ).GetInterfaces( ) )
		{
			GroupOrderAttribute attr = iface.GetCustomAttribute<GroupOrderAttribute>( );
			if ( attr != null ) return attr.Order;
		}
		return -1;
	}

	public int Order { get; }

	public GroupOrderAttribute( int order )
	{
		Order = order;
	}
}

}
