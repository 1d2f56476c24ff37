using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Threading;

namespace IntersectComponents.Regional
{
	/// <summary>
	/// Boundary Volume component generates a closed solid from boundary surfaces.
	/// </summary>
	[IoId("00000000-497a-49a9-baf6-4c6fa9831368")]
	[Author("AlexK")]
	public sealed class BoundaryVolume : Component, IPinCushion
	{
		/// <summary>
		/// Initializes a new instance of this component.
		/// </summary>
		public BoundaryVolume()
			: base(
				new Nomen(
					name: "Boundary Volume",
					info: "Create a closed solid from a set of boundary surfaces.",
					chapter: "Intersect",
					section: "Operators",
					slot: 1,
					rank: Rank.Normal))
		{
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="reader">Serialization reader.</param>
		public BoundaryVolume(IReader reader)
			: base(reader)
		{
		}

		/// <summary>
		/// Adds the input parameters of this component.
		/// </summary>
		/// <param name="inputs">Input adder for registering new parameters.</param>
		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddSurface(
				name: "Boundaries",
				code: "Bd",
				info: "Boundary surfaces.",
				access: Access.Twig);
		}

		/// <summary>
		/// Adds the output parameters of this component.
		/// </summary>
		/// <param name="outputs">Output adder for registering new parameters.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddSurface(
				name: "Solid",
				code: "Sd",
				info: "Closed solid bounded by the input surfaces.");
		}

		/// <summary>
		/// Returns the supported pins.
		/// </summary>
		IEnumerable<Guid> IPinCushion.SupportedPins
		{
			get
			{
				yield return AbsoluteTolerancePin.Id;
			}
		}

		/// <summary>
		/// Main business logic of this component.
		/// </summary>
		/// <param name="access">Data access mechanism.</param>
		protected override void Process(IDataAccess access)
		{
			access.GetITwig(0, out ITwig boundaryTwig);
			access.GetTolerance(out double tolerance);

			var breps = new List<Brep>();
			var metas = new List<MetaData>();

			// Null items are skipped, and so are items the broker cannot turn into a Brep, so a
			// list of only bad items ends up at the "No Boundaries" error.
			foreach (IPear boundaryPear in boundaryTwig.NonNullPears)
			{
				Brep brep = SurfaceBroker.ToBrep(boundaryPear.Item);
				if (brep is null)
					continue;

				breps.Add(brep);
				// Meta is collected only for kept boundaries, so a dropped surface does not affect
				// the common meta found later.
				if (boundaryPear.HasMeta())
					metas.Add(boundaryPear.Meta);
			}

			if (breps.Count is 0)
			{
				access.AddError("No Boundaries", "At least one valid boundary surface must be provided.");
				return;
			}

			// This cancellation check runs just before CreateSolid, the call that may take long,
			// so a cancelled solution never reaches it.
			CancellationToken token = access.Solution.Token;
			if (token.IsCancellationRequested)
				return;

			Brep[] solids = Brep.CreateSolid(breps, tolerance);
			if (solids is null || solids.Length is 0)
			{
				access.AddWarning("Open Boundary", "Boundaries did not define a valid solid.");
				return;
			}

			// When CreateSolid returns several solids only one is output, the one with the most
			// faces; on equal counts the first one wins because the test is strictly greater.
			Brep resultBrep = null;
			int maxFaceCount = 0;
			foreach (Brep solid in solids)
			{
				if (solid is null || solid.Faces.Count <= maxFaceCount)
					continue;

				maxFaceCount = solid.Faces.Count;
				resultBrep = solid;
			}

			// Reached only when every entry is null or has no faces, and then no item and no
			// message is set.
			if (resultBrep is null)
				return;

			MetaData commonMeta = MetaData.FindCommonData(metas);
			access.SetItem(0, resultBrep, commonMeta);
		}
	}
}
