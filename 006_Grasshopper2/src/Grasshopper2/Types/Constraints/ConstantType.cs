/*
 * Enumerates two constant kinds, a number or a point.
 */
namespace Grasshopper2.Types.Constraints
{
	public enum ConstantType
	{
		Number,
		Point
	}
}
