/*
 * Lets Rhino surfaces work as a Grasshopper data type: comparing, describing, copying, storing,
 * validating, drawing, measuring and transforming them. Sort orders surfaces by computed area, and
 * Same compares their JSON serializations. Link looks up a referenced Rhino object. If an Index
 * meta entry picks a face of a Brep, only that face is used; otherwise the whole object goes
 * through ToGrasshopperSurfaceType, which may return a surface, a Brep or a SubD. Transform and
 * Deform return new objects, and RestoreOrientation undoes the normal flip caused by mirroring
 * transforms.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Imaging;
using Grasshopper2.Parameters;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistants
{
    public sealed class SurfaceTypeAssistant: TypeAssistant<Surface>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.Surface;
        public SurfaceTypeAssistant() : base("surface")
        {
        }
        /// <summary>
        /// Nulls sort before non-null surfaces, and otherwise the smaller area comes first. If the
        /// area of either surface cannot be computed, the result is -1 whichever argument it is.
        /// </summary>
        public override int Sort(Surface a, Surface b)
        {
            if (a == b)
                return 0;
            if (a is null)
                return -1;
            if (b is null)
                return 1;
            // Area returns true whenever mass properties can be computed, and then this compares computed areas.
            if (Area(a, out double aArea) && Area(b, out double bArea))
                return aArea.CompareTo(bArea);
            return -1;
        }
        /// <summary>
        /// Equality is the exact ordinal match of the two JSON serializations. Surfaces that look
        /// identical but are built differently (for example, with a different parameterization)
        /// therefore count as different.
        /// </summary>
        public override bool Same(Surface a, Surface b)
        {
            if (a == b)
                return true;
            if (a is null || b is null)
                return false;
            var options = new Rhino.FileIO.SerializationOptions();
            string json1 = a.ToJSON(options);
            string json2 = b.ToJSON(options);
            return string.Equals(json1, json2, StringComparison.Ordinal);
        }

        public override Prose.Text Text(Surface instance)
        {
            // The area comes from a Brep conversion of the surface, and the bounding box uses the
            // accurate evaluation. The trailing count is always 1.
            double area = Rhino.Geometry.AreaMassProperties.Compute(instance.ToBrep()).Area;
            var box = instance.GetBoundingBox(true);
            return Prose.Text.Create("area:", area, " min:", box.Min, " max:", box.Max, " n: ", 1);
        }

        public override Surface Copy(Surface instance)
        {
            return instance.Duplicate() as Surface;
        }
        /// <summary>
        /// On every failure, relinked is set to the existing pear. The face path always returns
        /// Relinked without checking for change, while the whole-object path first asks
        /// Relinking.IsUnchanged.
        /// </summary>
        public override LinkResult Link(Pear<Surface> existing, out IPear relinked, RhinoDoc document)
        {
            if (existing.Meta.HasReferenceId(out var referenceId))
            {
                var rhinoObj = document.Objects.FindId(referenceId);
                if (rhinoObj is null)
                {
                    relinked = existing;
                    return LinkResult.Failed;
                }
                object replacement = null;
                // The stored face index is used only when it lies within 0 to Faces.Count - 1.
                // With 3 faces, index 3 is ignored and the code falls back to the whole object.
                if (rhinoObj.Geometry is Brep brep && existing.Meta.TryGet(StandardNames.Rhino.Index, out int faceIndex) && faceIndex >= 0 && faceIndex < brep.Faces.Count)
                    replacement = ToGrasshopperSurfaceType(brep.Faces[faceIndex].DuplicateFace(true));
                var relinkMeta = RelinkMetaDataFromUserStrings(existing.Meta, rhinoObj.Attributes, true);
                if (replacement is null)
                {
                    if (Relinking.IsUnchanged(existing.Item, existing.Meta, rhinoObj.Geometry, relinkMeta))
                    {
                        relinked = existing;
                        return LinkResult.Unchanged;
                    }
                    replacement = ToGrasshopperSurfaceType(rhinoObj.Geometry);
                    if (replacement is null)
                    {
                        relinked = existing;
                        return LinkResult.Failed;
                    }
                }
                // The replacement is typed object because the conversion may produce a Surface, a
                // Brep or a SubD.
                relinked = Garden.Pear(replacement, relinkMeta);
                return LinkResult.Relinked;
            }
            relinked = existing;
            return LinkResult.Failed;
        }

        /// <summary>
        /// Returns a new object and never the input itself. Null or unsupported geometry gives
        /// null. A single-face Brep whose face is untrimmed becomes a plain surface; any other Brep
        /// stays a Brep.
        /// </summary>
        public static object ToGrasshopperSurfaceType(GeometryBase shape)
        {
            if (shape is null)
                return null;
            bool makeBrep = true;
            // This check must come before the Surface check, because Extrusion derives from
            // Surface and would otherwise be copied as a bare surface. It turns into a Brep
            // instead, which then takes the Brep branch below.
            if (shape is Extrusion extrusion)
            {
                // The Brep made from the extrusion is already a new object, so it is returned
                // without a second duplicate.
                makeBrep = false;
                shape = ((Surface)extrusion).ToBrep();
            }
            if (shape is Surface surface)
                return surface.Duplicate() as Surface;
            if (shape is Brep brep)
            {
                if (brep.Faces.Count == 1 && brep.Faces[0].IsSurface)
                {
                    var brepFaceSurface = brep.Faces[0].DuplicateSurface() as Surface;
                    // The face's underlying surface ignores face orientation. Transposing in place
                    // swaps u and v, which reverses the normal so it matches the face again.
                    if (brep.Faces[0].OrientationIsReversed)
                        brepFaceSurface.Transpose(true);
                    return brepFaceSurface;
                }
                if (!makeBrep)
                    return brep;
                return brep.DuplicateBrep();
            }
            if (shape is SubD subd)
                return subd.Duplicate() as Rhino.Geometry.SubD;
            return null;
        }

        public override bool Write(IWriter writer, Name location, Surface instance)
        {
            writer.CommonObject(location, instance);
            return true;
        }
        public override bool Read(IReader reader, Name location, out Surface instance)
        {
            // Returns false both when the item is missing and when the stored object is not a
            // Surface.
            if (reader.HasItem(location))
            {
                instance = reader.CommonObject(location) as Surface;
                return instance is not null;
            }
            instance = null;
            return false;
        }

        public override bool Test(Surface instance, out string invalidReason)
        {
            // Validity.Describe adds one clause for each problem it finds, so an empty sentence
            // means the surface is valid.
            var sentence = new Sentence();
            Validity.Describe(sentence, instance);
            invalidReason = sentence;
            return sentence.Count == 0;
        }

        public static string FormatSurfaceDescription(string type, bool solid, int faces, int edges)
        {
            return $"{(solid ? "Solid" : "Open")} {type} f:{faces} e:{edges}";
        }
        /// <summary>
        /// A surface starts with 4 sides, and each singular (collapsed) side removes one. A
        /// cone-like surface with one collapsed side reports e:3. The face count is always 1.
        /// </summary>
        public override string DescribePrimary(Pear<Surface> pear)
        {
            int edgeCount = 4;
            if (pear.Item.IsSingular(0))
                edgeCount--;
            if (pear.Item.IsSingular(1))
                edgeCount--;
            if (pear.Item.IsSingular(2))
                edgeCount--;
            if (pear.Item.IsSingular(3))
                edgeCount--;
            string surfaceType = "surface";
            // The first match wins. Concrete classes are checked before shape tests, and the shape
            // tests use zero tolerance, so a nearly spherical NURBS surface may fall through to a
            // later label.
            if (pear.Item is PlaneSurface)
                surfaceType = "planar surface";
            else if (pear.Item is RevSurface)
                surfaceType = "revolution";
            else if (pear.Item is SumSurface)
                surfaceType = "sum surface";
            else if (pear.Item.IsSphere(RhinoMath.ZeroTolerance))
                surfaceType = "spherical surface";
            else if (pear.Item.IsPlanar(RhinoMath.ZeroTolerance))
                surfaceType = "planar surface";
            else if (pear.Item.IsTorus(RhinoMath.ZeroTolerance))
                surfaceType = "toroidal surface";
            else if (pear.Item.IsCylinder(RhinoMath.ZeroTolerance))
                surfaceType = "cylindrical surface";
            else if (pear.Item.IsCone(RhinoMath.ZeroTolerance))
                surfaceType = "conoid surface";
            else if (pear.Item.IsPeriodic(0) || pear.Item.IsPeriodic(1))
                surfaceType = "periodic surface";
            return FormatSurfaceDescription(surfaceType, pear.Item.IsSolid, 1, edgeCount);
        }
        public override string DescribeSecondary(Pear<Surface> pear)
        {
            // A reference takes priority over invalidity. Null means there is nothing to add.
            if (pear.Meta.HasReferenceId())
                return "referenced";
            if (pear.Item.IsValid == false)
                return "invalid";
            return null;
        }
        public override IEnumerable<GeometryBase> ToGeometry(Pear<Surface> pear)
        {
            // Invalid surfaces produce no geometry at all.
            if (pear.Item.IsValid)
                yield return pear.Item;
        }
        public override void Draw(Pear<Surface> pear, DisplayBag bag)
        {
            bag.AddSurface(pear);
        }
        public override bool Area(Surface instance, out double area)
        {
            // When mass properties cannot be computed, the area is 0 and the result is false. Sort
            // relies on this false result.
            var mp = AreaMassProperties.Compute(instance);
            if (mp is null)
            {
                area = 0.0;
                return false;
            }
            area = mp.Area;
            return true;
        }
        public override bool Volume(Surface instance, out double volume)
        {
            var mp = VolumeMassProperties.Compute(instance);
            if (mp is null)
            {
                volume = 0.0;
                return false;
            }
            volume = mp.Volume;
            return true;
        }
        public override BoundingBox BoundingBox(Surface instance)
        {
            return instance.GetBoundingBox(true);
        }
        public override bool ClosestPoint(Surface instance, Point3d locus, out Point3d site)
        {
            // The closest point is found in (u, v) parameter space and then evaluated to a 3D
            // point.
            if (instance.ClosestPoint(locus, out double u, out double v))
            {
                site = instance.PointAt(u, v);
                return true;
            }
            site = Point3d.Unset;
            return false;
        }
        public override bool FurthestPoint(Surface instance, Point3d locus, out Point3d site)
        {
            return ClosestPoint(instance, DistantLocus(instance.GetBoundingBox(true), locus), out site);
        }
        public override BoundingBox TransformBox(Surface instance, Transform transformation)
        {
            return instance.GetBoundingBox(transformation);
        }
        /// <summary>
        /// Non-similarity matrices, such as shear or non-uniform scale, are applied to a NURBS copy
        /// so the result can take whatever shape the matrix produces. Similarity matrices keep the
        /// original surface class.
        /// </summary>
        public override object Transform(Surface instance, Transform matrix)
        {
            Surface tUmed;
            if (matrix.SimilarityType == TransformSimilarityType.NotSimilarity)
                tUmed = instance.ToNurbsSurface();
            else
                tUmed = instance.Duplicate() as Surface;
            tUmed.Transform(matrix);
            return RestoreOrientation(tUmed, matrix);
        }
        /// <summary>
        /// A negative determinant means the matrix mirrors, which flips the surface normal.
        /// Transposing swaps u and v to flip it back. Extrusions are left as they are, and if
        /// Transpose returns null, the transformed surface is kept.
        /// </summary>
        internal static Surface RestoreOrientation(Surface transformed, Transform matrix)
        {
            if (matrix.Determinant >= 0)
                return transformed;
            if (transformed is Extrusion)
                return transformed;
            return transformed.Transpose() ?? transformed;
        }
        public override object Deform(Surface instance, SpaceMorph morph)
        {
            // The morph is applied to a Brep made from the surface. The result is the first face's
            // underlying surface, or null when Morph reports failure.
            var brep = instance.ToBrep();
            if (morph.Morph(brep))
                return brep.Faces[0].DuplicateSurface();
            return null;
        }
    }
}
