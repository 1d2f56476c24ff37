/*
 * Builds boxes by placing a new box against a chosen face of an input box. There is one new box
 * per entry in the face twig. Each result becomes the starting box for the next face, so offsets
 * chain outward. A missing size is carried as NaN, which Offset reads as the current box's extent
 * along that face's axis.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Data.Garden;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes;

[IoId("25e2c971-1533-4527-bc87-09e16b9aaa6d")]
public sealed class BoxOffset : Component
{
	public BoxOffset()
		: base(new Nomen("Box Offset", "Create a box based on the side-offset of another box.", "S2F", "S2F", 0, Rank.Hidden, null))
	{
	}

	public BoxOffset(IReader reader)
		: base(reader)
	{
	}

	protected override void AddInputs(InputAdder inputs)
	{
		Box pearl = new Box(Plane.WorldXY, new Interval(-1.0, 1.0), new Interval(-2.0, 2.0), new Interval(0.0, 1.0));
		inputs.AddBox("Box", "Bx", "Box whose faces to offset.", Access.Item, Requirement.MustExist).Set(pearl);
		inputs.AddEnum("Face", "Fa", "Index of face to offset.", BoxOffsetFace.Z1, Access.Twig, Requirement.MustExist);
		inputs.AddNumber("Size", "Sz", "Offset width, leave blank to reuse the original box dimensions.", Access.Item, Requirement.MayBeMissing);
	}

	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddBox("Boxes", "Bx", "Boxes from offset.", Access.Twig);
	}

	protected override void Process(IDataAccess access)
	{
		access.GetItem<Box>(0, out var box);
		access.GetTwig<int>(1, out var faces);
		if (!access.GetItem<double>(2, out var size))
		{
			// Offset receives size by value, so each call re-derives a NaN size from its own box
			// rather than reusing the first extent.
			size = double.NaN;
		}
		Pear<Box>[] pears = new Pear<Box>[faces.LeafCount];
		for (int i = 0; i < faces.LeafCount; i++)
		{
			// A null entry keeps a null slot in the output and does not advance the running box.
			if (faces[i] == null)
			{
				pears[i] = null;
				continue;
			}
			// Faces X1 then X1 on X [-1,1] with no size give X [1,3], then X [3,5].
			box = Offset(box, (BoxOffsetFace)faces.ItemAt(i), size);
			pears[i] = Garden.Pear(box, null);
		}
		access.SetTwig(0, Garden.TwigFromPears(pears));
	}

	private static Box Offset(Box box, BoxOffsetFace face, double size)
	{
		Interval x = box.X;
		Interval y = box.Y;
		Interval z = box.Z;
		// Only the chosen axis interval changes, and it extends away from the box from the touched
		// face. Any value outside these six cases leaves the box unchanged.
		switch (face)
		{
		case BoxOffsetFace.X0:
			if (double.IsNaN(size))
			{
				size = x.Length;
			}
			x = new Interval(x.T0 - size, x.T0);
			break;
		case BoxOffsetFace.X1:
			if (double.IsNaN(size))
			{
				size = x.Length;
			}
			x = new Interval(x.T1, x.T1 + size);
			break;
		case BoxOffsetFace.Y0:
			if (double.IsNaN(size))
			{
				size = y.Length;
			}
			y = new Interval(y.T0 - size, y.T0);
			break;
		case BoxOffsetFace.Y1:
			if (double.IsNaN(size))
			{
				size = y.Length;
			}
			y = new Interval(y.T1, y.T1 + size);
			break;
		case BoxOffsetFace.Z0:
			if (double.IsNaN(size))
			{
				size = z.Length;
			}
			z = new Interval(z.T0 - size, z.T0);
			break;
		case BoxOffsetFace.Z1:
			if (double.IsNaN(size))
			{
				size = z.Length;
			}
			z = new Interval(z.T1, z.T1 + size);
			break;
		}
		return new Box(box.Plane, x, y, z);
	}
}
