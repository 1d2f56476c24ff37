using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

// ReSharper disable CommentTypo

namespace SurfaceComponents.Analysis
{
	/// <summary>
	/// Extract the U and V degrees of a surface.
	/// </summary>
	[IoId("00000000-a7fd-46f5-a2bf-7538778564f3")]
	[Author("ComponentAuthor")]
	public sealed class SurfaceDegrees : Component
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SurfaceDegrees"/> class.
		/// </summary>
		public SurfaceDegrees() : base(new Nomen("Surface Degrees", "Extract the U and V degrees of a surface.", chapter: "Surface", section: "Analysis",
		                                         slot: 20, rank: Rank.Vital))
		{
		}

		/// <summary>
		/// Serialisation constructor, do not use.
		/// </summary>
		/// <param name="reader">The IO reader.</param>
		public SurfaceDegrees(IReader reader) : base(reader)
		{
		}

		/// <summary>
		/// Allows the component to add its inputs in a strongly-typed way.
		/// </summary>
		/// <param name="inputs">The input adder.</param>
		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddSurface("Surface", "Sf", "Surface for degree extraction.");
		}

		/// <summary>
		/// Allows the component to add its outputs in a strongly-typed way.
		/// </summary>
		/// <param name="outputs">The output adder.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddInteger("U Degree", "Du", "Degree in the surface U direction.");
			outputs.AddInteger("V Degree", "Dv", "Degree in the surface V direction.");
		}

		/// <summary>
		/// Logic which is invoked when run.
		/// </summary>
		/// <param name="access">A wrapper for input- and output data access.</param>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out object surface);
			// An input that converts with a warning still produces degrees when a surface comes
			// back.
			Rhino.Geometry.Surface ns = SurfaceBroker.ToSurface(surface, out string warning);
			if (!string.IsNullOrWhiteSpace(warning))
				access.AddError($"The '{access.NameIn(0)}' input contains invalid data.", warning);

			if (ns != null)
			{
				// Direction 0 is U and 1 is V.
				access.SetItem(0, ns.Degree(0));
				access.SetItem(1, ns.Degree(1));
			}
		}
	}
}
