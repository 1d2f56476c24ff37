/*
 * Declares an empty class holding only a parameterless constructor.
 */
namespace Grasshopper2.Doc
{
	public class Recipients
	{
		#region construction
		public Recipients()
		{
		}
		#endregion
	}
}
