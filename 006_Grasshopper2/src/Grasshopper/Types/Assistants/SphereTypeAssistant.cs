/*
 * Adapts the Rhino Sphere struct to the type-assistant contract: equality, ordering by radius,
 * text display, storage, validation, text parsing, measurement, transformation, preview and
 * interactive picking. FormatPartial and ParsePartial form a round trip over a centre-and-radius
 * notation. Parsing starts from an existing sphere and replaces only the values named in the text.
 * Transform keeps the result a Sphere when the matrix preserves its roundness and otherwise falls
 * back to a transformed NURBS surface.
 */
using System;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using Rhino.Input.Custom;
using Prose;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using Rhino.Commands;

namespace Grasshopper.Types.Assistants
{
    public sealed class SphereTypeAssistant : TypeAssistant<Sphere>
    {
        public SphereTypeAssistant() : base("Sphere")
        {
        }

        public override bool Same(Sphere a, Sphere b)
        {
            // Equality is exact: the radius and the whole equatorial plane, orientation included,
            // must match, so two spheres at the same centre with rotated planes are different.
            if (!a.Radius.Equals(b.Radius))
                return false;
            return a.EquatorialPlane.Equals(b.EquatorialPlane);
        }

        public override int Sort(Sphere a, Sphere b)
        {
            // Ordering uses only the radius, so spheres of equal radius at different centres
            // compare as equal.
            return a.Radius.CompareTo(b.Radius);
        }

        public override Text Text(Sphere instance)
        {
            var bounds = instance.BoundingBox;
            return Prose.Text.Create("surface area:", instance.Area(),
                " min:", bounds.Min,
                " max:", bounds.Max,
                " n: ", 1);
        }

        /// <summary>
        /// Sphere is a value type, so returning the instance already hands back an independent
        /// copy.
        /// </summary>
        public override Sphere Copy(Sphere instance) => instance;

        public override bool Write(IWriter writer, Name location, Sphere instance)
        {
            writer.Sphere(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out Sphere instance)
        {
            if (reader.HasItem(location))
            {
                instance = reader.Sphere(location);
                return true;
            }
            else
            {
                instance = default;
                return false;
            }
        }

        public override bool Test(Sphere instance, out string invalidReason)
        {
            // The radius is checked first, so a sphere with both a bad radius and a bad plane
            // reports the radius problem.
            if (DoubleTypeAssistant.IsNaN(instance.Radius))
            {
                invalidReason = "Sphere radius is not valid.";
                return false;
            }
            if (!instance.EquatorialPlane.IsValid)
            {
                invalidReason = "Sphere plane is not valid.";
                return false;
            }
            else {
                invalidReason = null;
                return true;
            }
        }

        public override string DescribePrimary(Pear<Sphere> pear) => FormatPartial(pear.Item);

        public override string DescribeSecondary(Pear<Sphere> pear)
        {
            if (pear.Meta.HasReferenceId())
                return "referenced";
            else if (!pear.Item.IsValid)
                return "invalid";
            else
                return null;
        }

        public override string FormatPartial(Sphere instance)
        {
            string x = _formatLow.Format(instance.Center.X);
            string y = _formatLow.Format(instance.Center.Y);
            string z = _formatLow.Format(instance.Center.Z);
            string r = _formatMid.Format(instance.Radius);
            return $"centre:({x}, {y}, {z}) radius:{r}";
        }

        public override bool ParsePartial(string text, Sphere existing, out Sphere instance, out ParseFailure failure)
        {
            // On any failure the caller gets back the existing sphere unchanged.
            instance = existing;

            string remainder;
            KeyValueFragment[] fragments;
            // Splits the text into key-value fragments; any leftover that is not whitespace fails
            // the whole parse, with a span covering the leftover.
            ParseKeyValueLine(text, out remainder, out fragments);

            if (!string.IsNullOrWhiteSpace(remainder))
            {
                failure = new ParseFailure("'" + remainder.Trim() + "' is not part of valid sphere notation.",
                                    0, remainder.Length);
                return false;
            }

            // Values default to the existing sphere, so text naming only a radius keeps the old
            // centre, and text naming only a centre keeps the old radius.
            var center = SingularValue.Create(existing.EquatorialPlane.Origin);
            var radius = SingularValue.Create(existing.Radius);

            foreach (var item in fragments)
            {
                // Keys are matched case-insensitively, and radius, diameter, area and volume all
                // write into the same radius value.
                switch (item.Key.ToLowerInvariant())
                {
                    case "radius":
                    case "r":
                        if (!radius.Assign(item, out failure))
                            return false;
                        break;
                    case "diameter":
                    case "d":
                        if (!radius.Assign(item, out failure))
                            return false;
                        // A diameter is halved, e.g. d=10 gives radius 5.
                        radius.OverrideValue(radius.Value / 2.0);
                        break;
                    case "area":
                    case "a":
                        if (!radius.Assign(item, out failure))
                            return false;
                        // Area becomes a radius through r = sqrt(A / 4π), keeping the sign of the
                        // input, e.g. area 12.566 gives radius about 1 and area -12.566 gives
                        // about -1.
                        radius.OverrideValue(Math.Sign(radius.Value) * Math.Sqrt(Math.Abs(radius.Value) / (4 * Math.PI)));
                        break;
                    case "volume":
                    case "v":
                        if (!radius.Assign(item, out failure))
                            return false;
                        // Volume becomes a radius through the cube root of V / (4/3 π), again
                        // keeping the sign, e.g. volume 33.51 gives radius about 2.
                        radius.OverrideValue(Math.Sign(radius.Value) * Math.Pow(Math.Abs(radius.Value) / ((4.0 / 3.0) * Math.PI), 1.0 / 3.0));
                        break;
                    case "centre":
                    case "center":
                    case "origin":
                    case "middle":
                    case "c":
                    case "o":
                        if (!center.Assign(item, out failure))
                            return false;
                        break;
                    default:
                        // An unknown key fails with a span from the key start to the value end,
                        // covering the whole offending fragment.
                        failure = new ParseFailure("The '" + item.Key + "' name is not a valid part of sphere notation.",
                                    item.KeyStart, item.ValueEnd);
                        return false;
                }
            }

            failure = null;

            // The existing plane's orientation is kept, and only its origin moves to the parsed
            // centre.
            var pl = existing.EquatorialPlane;
            pl.Origin = center.Value;

            instance = new Sphere(pl, radius.Value);
            return true;
        }

        public override bool Area(Sphere instance, out double area)
        {
            area = instance.Area();
            return true;
        }

        public override bool Volume(Sphere instance, out double volume)
        {
            volume = instance.Volume();
            return true;
        }

        public override BoundingBox BoundingBox(Sphere instance)
        {
            return instance.BoundingBox;
        }

        public override BoundingBox TransformBox(Sphere instance, Transform transformation)
        {
            // The box is taken from a NURBS copy, so the transformed extent follows the actual
            // surface under rotation or shear.
            return instance.ToNurbsSurface().GetBoundingBox(transformation);
        }

        public override object Transform(Sphere instance, Transform matrix)
        {
            var plane = instance.EquatorialPlane;
            // Six samples are taken: both poles and four equator points at quarter turns of
            // longitude.
            var list = new Point3d[]
            {
                instance.SouthPole, instance.NorthPole,
                instance.PointAt(0.0, 0.0), instance.PointAt(Math.PI / 2.0, 0.0),
                instance.PointAt(Math.PI, 0.0), instance.PointAt(3.0 * Math.PI / 2.0, 0.0)
            };

            plane.Transform(matrix);

            list = matrix.TransformList(list);

            // After the transform, the spread between the nearest and farthest sample from the new
            // plane origin shows whether the shape is still round.
            var min = new Maths.MinimumSearch<double>(); // lowest found distance to center
            var max = new Maths.MaximumSearch<double>(); // highest found distance to center

            foreach (var pt in list)
            {
                double dist = pt.DistanceTo(plane.Origin);
                min.Consider(dist, dist);
                max.Consider(dist, dist);
            }

            // The spread must be under 1e-4 of the smallest distance; e.g. for a unit sphere on
            // the world XY plane, a uniform scale by 2 gives all distances 2 and a sphere of
            // radius 2, while stretching x by 2 gives distances 1 and 2 and a NURBS result.
            if (Math.Abs(min.Instance - max.Instance) < 1e-4 * min.Instance)
            { // still looks like a sphere.
                return new Sphere(plane, min.Instance);
            }
            else
            {
                var nurbs = instance.ToNurbsSurface();
                nurbs.Transform(matrix);
                return nurbs;
            }
        }

        public override object Deform(Sphere instance, SpaceMorph morph)
        {
            var nurbs = instance.ToNurbsSurface();
            // A failed morph gives null rather than a partly morphed surface.
            if (morph.Morph(nurbs))
                return nurbs;
            else
                return null;
        }

        public override IEnumerable<GeometryBase> ToGeometry(Pear<Sphere> pear)
        {
            // Invalid spheres yield nothing, while valid ones are returned as a revolution
            // surface.
            if (pear.Item.IsValid)
                yield return pear.Item.ToRevSurface();
        }

        public override void Draw(Pear<Sphere> pear, PreviewBag bag) => bag.AddSphere(pear);

        public override bool Pick(Pear<Sphere> existing, out Pear<Sphere> pear)
        {
            Sphere pick_sphere = default;

            // The prompt asks for a radius rather than a diameter.
            var get_sphere = new GetSphere() { InDiameterMode = false };
            if (get_sphere.Get(ref pick_sphere) == Result.Success)
            {
                // The picked sphere keeps the metadata of the existing pear.
                pear = new Pear<Sphere>(pick_sphere, existing.Meta);
                return true;
            }

            // A cancel or any other non-success result gives an empty pear and false.
            pear = Garden.PearEmpty<Sphere>();
            return false;
        }
    }
}
