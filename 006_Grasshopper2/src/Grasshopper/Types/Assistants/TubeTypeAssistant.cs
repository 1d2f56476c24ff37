/*
 * Gives the type system a Tube: comparison, text summary, validity checks, reading and writing,
 * measures, preview, picking and geometric changes. Most operations use the Tube's own properties,
 * and the Brep from ToBrep is used wherever a general geometry is needed. Transform keeps the
 * result a Tube whenever the matrix maps circles to circles, and otherwise returns a transformed
 * Brep.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;


namespace Grasshopper.Types.Assistants
{
    public sealed class TubeTypeAssistant : TypeAssistant<Tube>
    {
        public TubeTypeAssistant() : base("Tube") { }

        public override bool Same(Tube a, Tube b) => a.Equals(b);
        public override int Sort(Tube a, Tube b) => a.CompareTo(b);
        public override Prose.Text Text(Tube instance)
        {
            BoundingBox b = instance.BoundingBox;
            return Prose.Text.Create($"surface area:",
                instance.Area,
                $" min:", b.Min,
                $" max:", b.Max,
                $" n: ", instance.Profile.Count - 1,
                $" r1:", instance.Radius1,
                $" r2:", instance.Radius2,
                $" wall:", instance.Wall);
        }

        public override Tube Copy(Tube instance) => instance;
        public override bool Write(IWriter writer, in Name location, Tube instance)
        {
            writer.Tube(location, instance);
            return true;
        }
        /// <summary>
        /// When the location holds no item, the result is false and instance is the default Tube.
        /// </summary>
        public override bool Read(IReader reader, in Name location, out Tube instance)
        {
            if (reader.HasItem(location))
            {
                instance = reader.Tube(location);
                return true;
            }

            instance = default;
            return false;
        }
        /// <summary>
        /// Checks run in order (plane, base radius, top radius, height, then wall), and the first
        /// failure supplies the reason; a non-null message from ValidityFormatting.Format counts as
        /// failure.
        /// </summary>
        public override bool Test(Tube instance, out string invalidReason)
        {
            if (!instance.Plane.IsValid)
            {
                invalidReason = ValidityFormatting.Format(instance.Plane, $"Tube plane");
                return false;
            }

            invalidReason = ValidityFormatting.Format(instance.Radius1, $"Tube base radius");
            if (invalidReason is not null)
            {
                return false;
            }

            invalidReason = ValidityFormatting.Format(instance.Radius2, $"Tube top radius");
            if (invalidReason is not null)
            {
                return false;
            }

            invalidReason = ValidityFormatting.Format(instance.Height, $"Tube height");
            if (invalidReason is not null)
            {
                return false;
            }

            if (Double.IsNaN(instance.Wall))
            {
                invalidReason = $"Tube wall thickness is a NaN value.";
                return false;
            }

            if (instance.Wall < 0.0)
            {
                invalidReason = $"Tube wall thickness may not be negative.";
                return false;
            }

            invalidReason = default;
            return true;
        }
        public override string DescribePrimary(Pear<Tube> pear) => pear.Item.ToString(_formatLow);
        public override string DescribeSecondary(Pear<Tube> pear)
        {
            // Referenced tubes are reported as "referenced" even when they are also invalid.
            if (pear.Meta.HasReferenceId())
            {
                return "referenced";
            }

            if (!Test(pear.Item))
            {
                return "invalid";
            }

            return null;
        }

        public override bool Area(Tube instance, out double area)
        {
            area = instance.Area;
            return true;
        }
        public override bool Volume(Tube instance, out double volume)
        {
            volume = instance.Volume;
            return true;
        }
        public override BoundingBox BoundingBox(Tube instance) => instance.BoundingBox;
        public override BoundingBox TransformBox(Tube instance, Transform transformation) => instance.ToBrep().GetBoundingBox(transformation);
        /// <summary>
        /// Invalid tubes yield no geometry instead of a Brep.
        /// </summary>
        public override IEnumerable<GeometryBase> ToGeometry(Pear<Tube> pear)
        {
            if (Test(pear.Item))
            {
                yield return pear.Item.ToBrep();
            }
        }
        public override void Draw(Pear<Tube> pear, Preview.PreviewBag bag) => bag.AddTube(pear);
        public override bool Pick(Pear<Tube> existing, out Pear<Tube> pear)
        {
            // On success the existing pear's metadata is kept and only the item is swapped; cancel
            // or failure yields an empty pear and false.
            if (StandardPickers.GetTube(out var tube) is Result.Success)
            {
                pear = existing.WithItem(tube);
                return true;
            }

            pear = Garden.PearEmpty<Tube>();
            return false;
        }

        public override object Transform(Tube instance, Transform matrix)
        {
            if (matrix.IsIdentity)
            {
                return instance;
            }

            Plane p = instance.Plane;
            // A rigid move with tolerance 0.0001 changes only the plane; radii, height and wall
            // stay as they are.
            if (matrix.IsRigid(0.0001) is TransformRigidType.Rigid)
            {
                p.Transform(matrix);
                return instance.WithPlane(p);
            }

            // The plane's origin and its unit points along x, y and z are mapped, so the distances
            // between them show how the matrix scales each direction.
            Point3d o = p.Origin;
            Point3d x = p.PointAt(1, 0, 0);
            Point3d y = p.PointAt(0, 1, 0);
            Point3d z = p.PointAt(0, 0, 1);
            Point3d[] points = { o, x, y, z };
            Point3d[] transformed = matrix.TransformList(points);

            double xLen = transformed[0].DistanceTo(transformed[1]);
            double yLen = transformed[0].DistanceTo(transformed[2]);
            double zLen = transformed[0].DistanceTo(transformed[3]);
            // The x and y unit points start √2 apart, and 0.7071… is 1/√2, so for a uniform
            // in-plane scale this equals that scale; a uniform scale of 2 gives xLen = yLen = 2
            // and 2√2 × 0.7071 = 2, while a shear makes it differ.
            double diagLen = transformed[1].DistanceTo(transformed[2]) * 0.7071067811865476;

            double r1 = instance.Radius1;
            double r2 = instance.Radius2;
            double wl = instance.Wall;
            double ht = instance.Height;

            // Unequal x and y scales or an in-plane shear would turn the circles into ellipses,
            // which a Tube cannot hold, so the result falls back to a transformed Brep.
            if (Math.Abs(xLen - yLen) > 0.0001 || Math.Abs(xLen - diagLen) > 0.0001)
            {
                // cannot scale radius non-uniformly
                Brep t = instance.ToBrep();
                t.Transform(matrix);
                return t;
            }

            // scale radii and wall uniformly, height by the z scale
            double s = 0.5 * xLen + 0.5 * yLen;

            r1 *= s;
            r2 *= s;
            wl *= s;
            // Height uses the z scale alone, so a scale of 1 in plane and 3 along z keeps the
            // radii and wall and triples the height.
            ht *= zLen;

            p.Transform(matrix);
            return new Tube(p, ht, r1, r2, wl);
        }
        public override object Deform(Tube instance, SpaceMorph morph)
        {
            // Morphs the Brep form; if the morph fails the result is null.
            Brep g = instance.ToBrep();
            if (morph.Morph(g))
            {
                return g;
            }

            return null;
        }
    }
}
