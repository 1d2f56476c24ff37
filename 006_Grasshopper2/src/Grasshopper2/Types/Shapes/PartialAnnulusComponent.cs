/*
 * Produces a single partial annulus curve on a plane. Inner radius, width and sweep come from
 * fields sampled at the plane origin. The outer radius is the inner radius plus the width. The
 * values are rectified into valid ranges before the curve is built. When a display gradient is
 * pinned, the sweep factor picks a colour that is attached as display metadata.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Data.Garden;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes;

[IoId("1d81e2a5-84a8-4625-853f-51fb4094d6fc")]
public sealed class PartialAnnulusComponent : Component, IPinCushion
{
	public PartialAnnulusComponent()
		: base(new Nomen("Partial Annulus", "Create a partial annulus curve.", "S2F", "S2F", 0, Rank.Hidden, null))
	{
	}

	public PartialAnnulusComponent(IReader reader)
		: base(reader)
	{
	}

	protected override void AddInputs(InputAdder inputs)
	{
		inputs.AddPlane("Plane", "Pl", "Annulus plane.", Access.Item, Requirement.MustExist).Set(Plane.WorldXY);
		inputs.AddField("Inner Radius", "Ra", "Inner radius dimensions of partial annulus.", Access.Item, Requirement.MustExist).Set(1.0);
		inputs.AddField("Width", "Wd", "Width of annulus.", Access.Item, Requirement.MustExist).Set(1.0);
		inputs.AddField("Sweep", "Sw", "Angle sweep factor between zero and one.", Access.Item, Requirement.MustExist).Set(0.5);
	}

	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddCurve("Partial Annulus", "Pd", "Partial annulus curve.", Access.Item);
	}

	/// <summary>
	/// Lists the display gradient pin as the only supported pin; Process reads it by the same id.
	/// </summary>
	public IEnumerable<Guid> SupportedPins
	{
		get
		{
			yield return DisplayGradientPin.Id;
		}
	}

	protected override void Process(IDataAccess access)
	{
		access.GetItem<Plane>(0, out var plane);
		access.GetItem<Field>(1, out var radiusField);
		access.GetItem<Field>(2, out var widthField);
		access.GetItem<Field>(3, out var sweepField);
		// Every field is evaluated at the plane origin only, so a varying field contributes a
		// single value.
		double inner = radiusField.ScalarAt(plane.Origin);
		double outer = inner + widthField.ScalarAt(plane.Origin);
		double sweep = sweepField.ScalarAt(plane.Origin);
		access.RectifyNonNegative(ref inner, "inner radius");
		access.RectifyNonNegative(ref outer, "inner radius + width");
		// Sweep is clamped to the range zero to one, which is also the range passed to the
		// gradient below.
		access.RectifyDomain(ref sweep, (0.0, 1.0), "sweep factor");
		access.GetItem<Gradient>(DisplayGradientPin.Id, out var gradient);
		MetaData meta = MetaData.Empty;
		// Without a gradient the output carries empty metadata.
		if (gradient != null)
		{
			Color colour = gradient.ColourAt(sweep);
			meta = meta.Add(StandardNames.Display.Colour, colour);
		}
		PartialAnnulus annulus = new PartialAnnulus(plane, inner, outer, sweep);
		access.SetPear(0, Garden.Pear(annulus, meta));
	}
}
