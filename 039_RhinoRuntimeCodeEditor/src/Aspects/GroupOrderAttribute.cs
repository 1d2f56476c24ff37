using System;
using System.Reflection;

namespace Rhino.Runtime.Code.Editor.Aspects
{

/// <summary>
/// Applies only to interfaces, yet GetOrder reads the object's concrete type, so an attribute
/// placed on an interface is not found by it.
/// </summary>
[AttributeUsage( AttributeTargets.Interface, Inherited = true, AllowMultiple = false )]
public class GroupOrderAttribute : Attribute
{
	/// <summary>
	/// -1 when obj is null or has no attribute.
	/// </summary>
	public static int GetOrder( object obj ) => obj?.GetType( ).GetCustomAttribute<GroupOrderAttribute>( )?.Order ?? -1;

	public int Order { get; }

	public GroupOrderAttribute( int order )
	{
		Order = order;
	}
}

}
