using Grasshopper2.Data;

namespace Grasshopper2.Types
{
	public abstract partial class ScriptInstance
	{
		/// <summary>
		/// The script's own body, called by RunInternal with the inputs it read and the outputs it sets.
		/// </summary>
		protected abstract void Run(int[] A, string B, IPear C, out Pear<Rhino.Geometry.Mesh> M, out Rhino.Geometry.Point3d[] P);
	}
}
