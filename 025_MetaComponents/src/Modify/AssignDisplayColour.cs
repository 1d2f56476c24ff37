/*
 * Sets or clears the Display.Colour meta entry on a value. It also accepts a gradient pin, which
 * takes precedence over the Colour input. With a gradient, each iteration samples a colour at its
 * position along the gradient's domain, so a list of values receives a spread of colours. Without
 * a gradient, a supplied colour is stored, and a missing one removes both the Colour and Color
 * display entries.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Modify;

/// <summary>Component for adjusting the `Display.Colour` meta datum.</summary>
[IoId("00000000-c6c7-4dc9-b89a-579fdfe6bcd5")]
[Author("ObleDor")]
public sealed class AssignDisplayColour : Component, IPinCushion
{
	/// <summary>Initializes a new instance.</summary>
	public AssignDisplayColour()
		: base(
			new Nomen("Assign Display.Colour",
				"Assign the `Display.Colour` meta datum to a value, thus overriding the colour in which the " +
				"value is drawn in the viewports.", "Data", "Meta", 100, Rank.Normal)) { }

	/// <summary>Initializes a new instance from IO reader.</summary>
	public AssignDisplayColour(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		inputs.AddGeneric("Value", "Vl", "Value to assign meta data to.");
		inputs.AddColour("Colour", "Cl",
			"Constant colour to assign. Leave blank to remove existing constant colour meta data.",
			Access.Item, Requirement.MayBeMissing);
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddGeneric("Value", "Vl", "Value with assigned 'Display.Colour' meta datum.");
	}

	/// <summary>
	/// Implemented explicitly; the gradient pin is the only pin this component accepts.
	/// </summary>
	IEnumerable<Guid> IPinCushion.SupportedPins
	{
		get
		{
			yield return DisplayGradientPin.Id;
		}
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		access.GetIPear(0, out IPear? value);
		MetaData? md = value?.Meta;
		// A gradient pin that yields null falls through to the ordinary Colour-input handling.
		if (access.GetItem(DisplayGradientPin.Id, out Gradient? gradient) && gradient is not null)
		{
			// This maps the iteration to 0..1. For example, with 5 iterations, index 2 gives t =
			// 0.5. With a single iteration t is 0.
			double t = access.Iterations > 1 ? access.Index / (access.Iterations-1.0) : 0.0;
			// The sampling domain is the gradient's own parameter range, not a fixed 0..1.
			var (t0, t1) = gradient.IntrinsicDomain;
			// A domain narrower than 1e-16 is sampled at its start to avoid interpolating across a
			// degenerate range.
			if (t1 - t0 < 1e-16)
			{
				gradient.ColourAt(t0, out Colour colour);
				md += (StandardNames.Display.Colour, colour);
			}
			else
			{
				// Interpolates linearly across the domain; with domain (0, 10) and t = 0.5 the
				// sample is taken at 5.
				gradient.ColourAt((1.0 - t)*t0 + t*t1, out Colour colour);
				md += (StandardNames.Display.Colour, colour);
			}
			access.SetPear(0, Pear.WithMeta(value, md));
			// Returning here means the Colour input is never read while a gradient is present.
			return;
		}

		// A missing colour means removal.
		if (false == access.GetItem(1, out Colour colour0))
		{
			if (md is not null)
			{
				// Both the Colour and Color entries are removed, so a clear leaves neither key.
				md -= StandardNames.Display.Colour;
				md -= StandardNames.Display.Color;
			}

			access.SetPear(0, Pear.WithMeta(value, md));
		}
		else
		{
			// Only the Colour key is written, and any Display.Color entry is left as it was.
			md += (StandardNames.Display.Colour, colour0);
			access.SetPear(0, Pear.WithMeta(value, md));
		}
	}
}
