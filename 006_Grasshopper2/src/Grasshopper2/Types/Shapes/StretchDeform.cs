using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;

namespace Grasshopper2.Types.Shapes
{
	/// <summary>
	/// Represents a space morph type which stretches shapes along an axis.
	/// </summary>
	[IoId("00000000-7a85-4487-a6cb-66e06de1c107")]
	public sealed class StretchDeform : Deform
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StretchDeform"/> class that stretches an axis to a given length.
		/// </summary>
		public StretchDeform(Line axis, double length)
		{
			Axis = axis;
			Length = length;
		}

		public StretchDeform(IReader reader)
		{
			Axis = reader.Line("Axis");
			Length = reader.Number64("Length");
		}

		public override void Store(IWriter writer)
		{
			writer.Line("Axis", Axis);
			writer.Number64("Length", Length);
		}

		public override string ToString()
		{
			return "Stretch";
		}

		/// <summary>
		/// Shows current axis length against target, e.g. an axis of 2 stretched to 5 reads "2 to
		/// 5".
		/// </summary>
		public override string? ToStringDetails()
		{
			string sourceLength = NumberFormat.Honest.Format(Axis.Length);
			string targetLength = NumberFormat.Honest.Format(Length);
			return sourceLength + " to " + targetLength;
		}

		public override bool IsValid(out string? reasonWhyNot)
		{
			const double tol = 1E-16;
			if (!Axis.IsValid)
			{
				reasonWhyNot = "Axis is invalid.";
				return false;
			}
			// Zero, negative and non-finite targets are rejected because the stretch needs a
			// positive finite length.
			if (double.IsNaN(Length) || double.IsInfinity(Length) || Length <= tol)
			{
				reasonWhyNot = "Target length is invalid.";
				return false;
			}

			reasonWhyNot = null;
			return true;
		}

		/// <summary>
		/// The axis of stretch motion.
		/// </summary>
		public Line Axis { get; }

		/// <summary>
		/// The target length of the axis.
		/// </summary>
		public double Length { get; }

		public override SpaceMorph CreateMorph()
		{
			// Only the axis end points and target length reach the morph, which makes the stored
			// state exactly Axis and Length.
			return new StretchSpaceMorph(Axis.From, Axis.To, Length);
		}
	}
}
