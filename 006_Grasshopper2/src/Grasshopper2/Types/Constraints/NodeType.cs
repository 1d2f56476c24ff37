namespace Grasshopper2.Types.Constraints
{
	/// <summary>
	/// Defines a generic node type.
	/// </summary>
	public enum NodeType
	{
		/// <summary>
		/// Origin, Fixed and Free classify how a node may move.
		/// </summary>
		Origin,
		Fixed,
		Free
	}
}
