/*
 * Base for document objects that never solve: their state is reported as irrelevant, expiring does
 * nothing, and computing yields no data.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using GrasshopperIO;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;

namespace Grasshopper2.Doc
{
	/// <summary>
	/// Specialized <see cref="DocumentObject"/> to create an object who doesn't
	/// solve.
	/// </summary>
	public abstract class InertObject : DocumentObject
	{
		protected InertObject(Nomen nomen)
			: base(nomen)
		{
		}

		public override ObjectSolutionState State => ObjectSolutionState.Irrelevant;

		public override void Expire()
		{
		}

		public override SolutionData Compute(Solution solution, CallStack stack)
		{ 
			// No work is done here; the empty result still carries the calling solution's id.
			return SolutionData.Empty(solution.Id);
		}
	}
}
