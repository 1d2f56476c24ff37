/*
 * Adapts RhinoCommon Mesh objects to the type-assistant interface. Because Mesh is a reference
 * type, Copy, Link, Transform and Deform all work on duplicates so the caller's mesh is left
 * unchanged. Meshes are compared by their JSON serialization, sorted by area, and stored as whole
 * common objects. Area and volume come from RhinoCommon mass-property calculations on valid
 * meshes, while furthest-point queries and control-point editing report nothing or leave the mesh
 * as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;
using Prose;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper.Types.Assistants;

public sealed class MeshTypeAssistant : TypeAssistant<Mesh>
{
	public MeshTypeAssistant()
		: base("Mesh")
	{
	}

	/// <summary>
	/// Null meshes sort before any non-null mesh; the same reference or two nulls compare as equal.
	/// </summary>
	public override int Sort(Mesh a, Mesh b)
	{
		if (a == b)
		{
			return 0;
		}
		if (a == null)
		{
			return -1;
		}
		if (b == null)
		{
			return 1;
		}
		// Compares by area. Invalid meshes sort before valid ones and count as equal to each other.
		bool hasArea = Area(a, out var area);
		bool hasArea2 = Area(b, out var area2);
		if (hasArea && hasArea2)
		{
			return area.CompareTo(area2);
		}
		// With at least one area missing, false sorts before true, so an invalid mesh comes before
		// a valid one.
		return hasArea.CompareTo(hasArea2);
	}

	public override bool Same(Mesh a, Mesh b)
	{
		if (a == b)
		{
			return true;
		}
		if (a == null || b == null)
		{
			return false;
		}
		// Two meshes are the same only if their JSON strings under default serialization options
		// match character for character, which serializes both meshes on every call.
		SerializationOptions options = new SerializationOptions();
		return string.Equals(a.ToJSON(options), b.ToJSON(options), StringComparison.Ordinal);
	}

	public override Text Text(Mesh instance)
	{
		AreaMassProperties areaMassProperties = AreaMassProperties.Compute(instance);
		BoundingBox boundingBox = instance.GetBoundingBox(accurate: true);
		// If the area calculation returns null, the text shows NaN as the area; the last value is
		// the facet count.
		return Prose.Text.Create(new object[8] { "mesh area:", areaMassProperties?.Area ?? double.NaN, " min:", boundingBox.Min, " max:", boundingBox.Max, " n: ", instance.Faces.Count });
	}

	public override Mesh Copy(Mesh instance)
	{
		return instance.DuplicateMesh();
	}

	/// <summary>
	/// Replaces a referenced mesh with a fresh duplicate of the Rhino document object that has the
	/// stored id, keeping the existing metadata.
	/// </summary>
	public override bool Link(Pear<Mesh> existing, out IPear relinked, RhinoDoc document)
	{
		Guid id;
		if (existing.Meta.HasReferenceId(out id))
		{
			RhinoObject rhinoObject = document.Objects.FindId(id);
			if (rhinoObject != null && rhinoObject.Geometry is Mesh mesh)
			{
				relinked = Garden.Pear<Mesh>(mesh.DuplicateMesh(), existing.Meta);
				return !relinked.IsEmpty;
			}
		}
		// No id, a missing object or non-mesh geometry leaves the existing pear in place and
		// returns false.
		relinked = existing;
		return false;
	}

	public override void Draw(Pear<Mesh> pear, PreviewBag bag)
	{
		bag.AddMesh(pear);
	}

	public override bool Write(IWriter writer, Name location, Mesh instance)
	{
		writer.CommonObject(location, instance);
		return true;
	}

	public override bool Read(IReader reader, Name location, out Mesh instance)
	{
		// Fails when the stored object is missing or isn't a Mesh.
		CommonObject commonObject = reader.CommonObject(location);
		instance = commonObject as Mesh;
		return instance != null;
	}

	public override bool Test(Mesh instance, out string? invalidReason)
	{
		// The validity log from RhinoCommon becomes the reason text.
		if (instance.IsValidWithLog(out var log))
		{
			invalidReason = null;
			return true;
		}
		invalidReason = log;
		return false;
	}

	/// <summary>
	/// Joins clauses such as "invalid", "referenced", "solid" or "open" and the counts; a valid
	/// open mesh with one vertex and no facets reads as open plus "mesh with 1 vertex and no
	/// facets".
	/// </summary>
	public override string? DescribePrimary(Pear<Mesh> pear)
	{
		SentenceFormatter sentenceFormatter = new SentenceFormatter();
		if (!pear.Item.IsValid)
		{
			sentenceFormatter.AddClause("invalid");
		}
		if (pear.Meta.HasReferenceId())
		{
			sentenceFormatter.AddClause("referenced");
		}
		sentenceFormatter.AddClause(pear.Item.IsSolid ? "solid" : "open");
		int num = pear.Item.Faces.Count;
		string clause = ((num == 0) ? "no facets" : ((num != 1) ? (pear.Item.Faces.Count + " facets") : "1 facet"));
		num = pear.Item.Vertices.Count;
		string clause2 = ((num == 0) ? "no vertices" : ((num != 1) ? (pear.Item.Vertices.Count + " vertices") : "1 vertex"));
		sentenceFormatter.AddClause("mesh with " + clause2 + " and " + clause);
		return sentenceFormatter.ToString();
	}

	public override BoundingBox BoundingBox(Mesh instance)
	{
		return instance.GetBoundingBox(accurate: true);
	}

	public override BoundingBox TransformBox(Mesh instance, Transform transformation)
	{
		return instance.GetBoundingBox(transformation);
	}

	public override bool Area(Mesh instance, out double area)
	{
		if (instance.IsValid)
		{
			AreaMassProperties areaMassProperties = AreaMassProperties.Compute(instance);
			area = areaMassProperties.Area;
			return true;
		}
		area = double.NaN;
		return false;
	}

	public override bool Volume(Mesh instance, out double volume)
	{
		if (instance.IsValid)
		{
			VolumeMassProperties volumeMassProperties = VolumeMassProperties.Compute(instance);
			volume = volumeMassProperties.Volume;
			return true;
		}
		volume = double.NaN;
		return false;
	}

	public override bool ClosestPoint(Mesh instance, Point3d locus, out Point3d site)
	{
		site = instance.ClosestPoint(locus);
		return site.IsValid;
	}

	/// <summary>
	/// Furthest-point queries always fail for meshes.
	/// </summary>
	public override bool FurthestPoint(Mesh instance, Point3d locus, out Point3d site)
	{
		site = default(Point3d);
		return false;
	}

	/// <summary>
	/// Meshes offer no control points, and assigning points returns the mesh unchanged.
	/// </summary>
	public override ControlPoint[] ControlPointsExtract(Mesh instance)
	{
		return new ControlPoint[0];
	}

	public override object? ControlPointsAssign(Mesh instance, ControlPoint[] points)
	{
		return instance;
	}

	public override IEnumerable<GeometryBase> ToGeometry(Pear<Mesh> pear)
	{
		if (pear.Item.IsValid)
		{
			// Yields the stored mesh itself, not a duplicate.
			yield return pear.Item;
		}
	}

	public override object Transform(Mesh instance, Transform matrix)
	{
		// Duplicates before transforming so the mesh held by the pear isn't modified.
		instance = instance.DuplicateMesh();
		instance.Transform(matrix);
		return instance;
	}

	public override object? Deform(Mesh instance, SpaceMorph morph)
	{
		Mesh mesh = instance.DuplicateMesh();
		if (!morph.Morph(mesh))
		{
			return null;
		}
		return mesh;
	}
}
