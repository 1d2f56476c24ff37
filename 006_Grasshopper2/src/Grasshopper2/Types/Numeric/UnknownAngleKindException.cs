using System;

namespace Grasshopper2.Types.Numeric
{
	/// <summary>
	/// An unknown angle kind was provided.
	/// </summary>
	public sealed class UnknownAngleKindException : InvalidCastException
	{
		/// <inheritdoc cref="UnknownAngleKindException"/>
		public UnknownAngleKindException(AngleKind kind)
		  : base("Unrecognised angle kind: " + kind)
		{ }
	}
}
