/*
 * Turns a field and a boundary shape into a clipped field, choosing the clipping class from the
 * boundary's runtime type. Process reads the three inputs and first tries boxes, planes, spheres,
 * solid breps, solid SubDs and solid meshes. Anything else goes to the surface type assistant,
 * which converts it to a brep, and then to the curve assistant, which must yield a closed planar
 * curve. Every branch either sets the single output and returns, or adds an error; a boundary that
 * matches nothing ends in an error naming its type.
 */
using GrasshopperIO;
using Grasshopper2;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;
using Rhino.Runtime;

namespace VectorComponents.Fields
{
	[IoId("00000000-4077-4b1d-aaf4-a7fbe6ba3e95"), Author("ObleDor")]
	public sealed class ClippingField : Component
	{
		public ClippingField() : base(new Nomen("Clipping Field", "Limit a field to a spatial region.", "Vector", "Field", 5, Rank.Normal))
		{
		}

		public ClippingField(IReader reader) : base(reader)
		{
		}

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddField("Field", "Fl", "Field to clip.", Access.Item).Set(1.0);
			// The default sphere of radius 2 at the origin lets the component produce a clipped
			// field before any boundary is connected.
			inputs.AddGeneric("Boundary", "Bn", "Spatial boundary. Can be either a closed surface or an infinite plane.", Access.Item).Set(new Sphere(Point3d.Origin, 2.0));
			inputs.AddBoolean("Invert", "In", "If true, the 'inside/outside' behaviour of the boundary is inverted.", ("Invert", "Invert the inside/outside behaviour."), ("Regular", "Use regular inside/outside behaviour."), Access.Item).Set(false);
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddField("Clipped Field", "Fl", "Field clipped to new boundary.");
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Field? field);
			access.GetItem(1, out object boundary);
			access.GetItem(2, out bool invert);

			// Cases are tested top to bottom, and each returns, so a shape handled here never
			// reaches the assistant conversions below.
			switch (boundary)
			{
				case Box box:
					access.SetItem(0, new BoxClippingField(field, box, invert));
					return;
				case Plane plane:
					access.SetItem(0, new PlaneClippingField(field, plane, invert));
					return;
				case Sphere sphere:
					access.SetItem(0, new SphereClippingField(field, sphere, invert));
					return;
				case Brep brep:
					// A non-solid brep only adds an error and returns, so no output item is set
					// for it.
					if (!brep.IsSolid)
					{
						access.AddError("Invalid Surface", "Only closed surfaces can be used as field clipping boundaries.");
						return;
					}

					access.SetItem(0, new BrepClippingField(field, brep, invert));
					return;
				case SubD subd:
					if (!subd.IsSolid)
					{
						access.AddError("Invalid Surface", "Only closed surfaces can be used as field clipping boundaries.");
						return;
					}

					// A SubD is meshed with Mesh.CreateFromSubD and clipped as a mesh; the
					// solidity test above is made on the SubD, not on the resulting mesh.
					access.SetItem(0, new MeshClippingField(field, Mesh.CreateFromSubD(subd), invert));
					return;
				case Mesh mesh:
					if (!mesh.IsSolid)
					{
						access.AddError("Invalid Mesh", "Only closed meshes can be used as field clipping boundaries.");
						return;
					}

					access.SetItem(0, new MeshClippingField(field, mesh, invert));
					return;
			}

			// This runs only when no switch case matched. If an assistant exists but its
			// conversion returns null, control falls through to the curve attempt.
			var surfaceAssistant = TypeAssistantServer.FindSurfaceAssistant(boundary);
			if (surfaceAssistant != null)
			{
				Brep? brep = surfaceAssistant.ConvertToBrep(boundary);
				if (brep != null)
				{
					access.SetItem(0, new BrepClippingField(field, brep, invert));
					return;
				}
			}

			var curveAssistant = TypeAssistantServer.FindCurveAssistant(boundary);
			if (curveAssistant != null)
			{
				Curve? curve = curveAssistant.ConvertToRhinoCurve(boundary);
				if (curve != null)
				{
					if (!curve.IsClosed)
					{
						access.AddError("Invalid Curve", "Only closed curves can be used as field clipping boundaries.");
						return;
					}

					// Only whether TryGetPlane succeeds matters here, as a planarity test; the
					// plane is not passed on, and the curve itself goes to CurveClippingField.
					if (!curve.TryGetPlane(out var plane))
					{
						access.AddError("Invalid Curve", "Only planar curves can be used as field clipping boundaries.");
						return;
					}

					access.SetItem(0, new CurveClippingField(field, curve, invert));
					return;
				}
			}

			// This is the final fallback; Naming.Format gives a readable type name for the error
			// text.
			string typeName = Naming.Format(boundary.GetType());
			access.AddError("Invalid Input", $"Data of type {typeName} cannot be used as a field clipping boundary.");
		}
	}
}
