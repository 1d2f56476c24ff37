/*
 * A display cache with an empty bounding box that reports no faces and no wires, and whose draw
 * overrides do nothing.
 */
using Grasshopper2.Doc;

using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Display
{
	internal sealed class EmptyDisplayCache : DisplayCache
	{
		public EmptyDisplayCache(IDocumentObject obj, SolutionId solution) :
			base(obj, solution, BoundingBox.Empty)
		{ }

		public override bool HasFaces => false;
		public override bool HasWires => false;
		internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises) { }
		internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises) { }
	}
}
