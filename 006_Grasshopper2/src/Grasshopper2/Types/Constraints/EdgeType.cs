namespace Grasshopper2.Types.Constraints
{
	/// <summary>
	/// Describes an edge type.
	/// </summary>
	public enum EdgeType
	{
		/// <summary>
		/// None is the default and not a real geometric edge; the solve methods give it no case.
		/// </summary>
		None,
		Line,
		Circle,
		Arc
	}
}
