/*
 * Builds a closed slab from a closed planar profile by extruding it upward by one height and
 * downward by another, where each half can first be offset within the profile plane. Process reads
 * and cleans the inputs and orients the profile plane. It then offsets the curve separately for
 * each half through the Offset helper, and builds a trimmed-plane cap plus a side extrusion for
 * every half with a nonzero height. When both halves exist with different offsets, a planar ring
 * in the profile plane bridges their side walls. All pieces are then joined, the remaining planar
 * openings capped and coplanar faces merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.FileIO;
using Rhino.Geometry;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// This component attempts to create slab-like extrusions from 2D surfaces or curves.
    /// </summary>
    [IoId("00000000-190F-41CA-BFF3-765F58898A36")]
    [Author("JaneDoe")]
    public sealed class ExtrudeSlab : Component
    {
        /// <summary>
        /// Public constructor with component meta data.
        /// This constructor is called when the component is first instantiated.
        /// </summary>
        public ExtrudeSlab() : base(new Nomen("Extrude Slab", "Extrude a profile curve or single-face surface as a slab.", "Surface", "Freeform", 6, rank: Rank.Normal))
        {
        }
        /// <summary>
        /// Public constructor that supports deserialization.
        /// This constructor is called by the Grasshopper model loader.
        /// </summary>
        /// <param name="reader">Reader</param>
        public ExtrudeSlab(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Called by Grasshopper to add inputs.
        /// </summary>
        /// <param name="inputs">Type the input parameters in here.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            // The default profile is a 6 by 3 rectangle on the world XY plane, so with the other
            // defaults the slab rises 0.2 above it and drops 0.1 below it.
            inputs.AddGeneric("Profile", "Pr", "Slab profile curve or face. The profile must be planar and closed.",
                Access.Item, Requirement.MustExist)
                .Set(new Rectangle3d(Plane.WorldXY, 6.0, 3.0));
            inputs.AddNumber("Above", "Z+", "Extrusion height above the profile.",
                Access.Item, Requirement.MustExist)
                .Set(0.2);
            inputs.AddNumber("Below", "Z-", "Extrusion height below the profile.",
                Access.Item, Requirement.MustExist)
                .Set(0.1);
            // Positive offsets grow the profile outward and negative ones shrink it, because the
            // Offset helper checks the direction against the curve's own inside; the default -0.2
            // below turns the lower half of the default 6 by 3 rectangle into 5.6 by 2.6.
            inputs.AddNumber("Offset Above", "O+", "Slab offset distance above the profile.",
                Access.Item, Requirement.MustExist)
                .Set(0.0);
            inputs.AddNumber("Offset Below", "O-", "Slab offset distance below the profile.",
                Access.Item, Requirement.MustExist)
                .Set(-0.2);
        }
        /// <summary>
        /// Called by Grasshopper to add outputs.
        /// </summary>
        /// <param name="outputs">Type the output parameters in here.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Slab-like extrusion surface.", Access.Item);
        }

        /// <summary>
        /// Called by Grasshopper to process the data.
        /// </summary>
        /// <param name="access">Type any input retrieving and output setting code in here.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object profile);
            access.GetItem(1, out double height);
            access.GetItem(2, out double depth);
            access.GetItem(3, out double insetTop);
            access.GetItem(4, out double insetBot);
            access.GetTolerance(out double tol);

            // Negative heights are brought into the domain before the zero snap below, so
            // afterwards each height is either 0 or at least a tenth of the tolerance; with a
            // tolerance of 0.01 a height of 0.0005 becomes 0 and that half is skipped.
            access.RectifyDomain(ref height, (0, Double.PositiveInfinity), "Height");
            access.RectifyDomain(ref depth, (0, Double.PositiveInfinity), "Depth");
            if (height < tol / 10)
                height = 0;
            if (depth < tol / 10)
                depth = 0;

            // Only this curve conversion is tried; any input it returns null for ends in the error
            // branch at the bottom.
            Curve curve = CurveBroker.ToRhinoCurve(profile);
            if (curve != null)
            {
                // Check if profile closed and planar.
                if (!curve.IsClosed)
                {
                    access.AddError("Invalid Boundary", "Slab boundary must be a closed curve.");
                    return;
                }
                if (!curve.TryGetPlane(out Plane plane))
                {
                    access.AddError("Invalid Boundary", "Slab boundary must be a planar curve.");
                    return;
                }
                // Flipping a plane whose normal points below the world XY plane makes the Above
                // height run upward; vertical planes, whose normal has a Z of about zero, keep
                // their orientation.
                if (plane.ZAxis.Z < -1e-6)
                    plane.Flip();

                // Special case:
                if (depth == 0 && height == 0)
                {
                    // The error is reported, but the flat trimmed profile is still output so that
                    // downstream components receive geometry.
                    access.AddError("Invalid Input", "The height and the depth may not both be zero.");
                    access.SetItem(0, Brep.CreateTrimmedPlane(plane, curve));
                    return;
                }

                // Split the extrusion in three parts.
                Curve c1 = curve;
                // Both halves start from the same curve, and a half with zero height keeps the
                // unoffset curve because its outline is never used.
                Curve c2 = curve;

                if (height > 0)
                    c1 = Offset(c1, plane, insetTop, tol, access);
                if( depth > 0)
                    c2 = Offset(c2, plane, insetBot, tol, access);

                List<Brep> breps = new List<Brep>();

                // Top part.
                if (height > 0)
                {
                    var topPart = Brep.CreateTrimmedPlane(plane, c1);
                    // The cap is built in the profile plane and then moved along the normal so
                    // that it meets the top edge of the side extrusion made from the same curve.
                    topPart.Translate(plane.Normal * height);
                    var side1 = Surface.CreateExtrusion(c1, plane.Normal * height).ToBrep();
                    // Splitting at kinks gives one side face per smooth span, for example four
                    // faces for the default rectangle.
                    side1.Faces.SplitKinkyFaces();
                    breps.Add(topPart);
                    breps.Add(side1);
                }
                
                // Bottom part.
                if (depth > 0)
                {
                    var botPart = Brep.CreateTrimmedPlane(plane, c2);
                    // The bottom half mirrors the top half along the negated normal.
                    botPart.Translate(-plane.Normal * depth);
                    var side2 = Surface.CreateExtrusion(c2, -plane.Normal * depth).ToBrep();
                    side2.Faces.SplitKinkyFaces();
                    breps.Add(botPart);
                    breps.Add(side2);
                }

                // Central connecting face.
                if(height > 0 && depth > 0 && insetBot != insetTop)
                {
                    // When the offsets differ, the two side walls meet the profile plane along
                    // different curves, so the planar region between c1 and c2 closes that step;
                    // with equal offsets the walls share their edge and join without it. Exactly
                    // one planar face, the region bounded by both loops, is expected here.
                    var side3 = Brep.CreatePlanarBreps(new Curve[] { c1, c2 }, tol);
                    if (side3.Length != 1)
                    {
                        access.AddError("Invalid Extrusion.", "The connecting face between the bottom and top sectios of the slab is not valid.");
                    }
                    else
                        breps.Add(side3[0]);
                } 

                // Join and cap.
                var joinedBreps = Brep.JoinBreps(breps, tol);
                // When only one half was built, its open end in the profile plane remains a planar
                // hole that the capping step below closes.
                if (joinedBreps.Length != 1)
                {
                    access.AddError("Failed Extrusion", "Slab fragments could not be joined into a single polysurface.");
                }
                else
                {
                    Brep b = joinedBreps[0];
                    // A null cap result keeps the uncapped join as the output instead of failing.
                    var temp = b.CapPlanarHoles(tol);
                    if (temp != null)
                        b = temp;
                    b?.MergeCoplanarFaces(tol);
                    access.SetItem(0, b);
                }
            }
            else
            {
                access.AddError("Invalid Profile", "The profile input could not be resolved to either a curve or a face.");
                return;
            }
        }

        private static Curve Offset(Curve curve, Plane plane, double distance, double tolerance, IDataAccess access)
        {
            // Distances below a tenth of the tolerance count as no offset, and the input curve
            // itself is returned.
            if (Math.Abs(distance) < 0.1 * tolerance)
                return curve;

            // The side that Curve.Offset picks for a given sign depends on the curve's direction
            // in the plane, so the result is tested below and redone with the opposite sign when
            // needed.
            var offsets = curve.Offset(plane, distance, tolerance, CurveOffsetCornerStyle.Sharp);
            if (offsets.Length != 1 || !offsets[0].IsValid)
            {
                // On failure the unoffset curve is returned after the error, so the slab is still
                // built on the original outline.
                access.AddError("Invalid Offset", "The slab offset did not yield a single, valid offset curve.");
                return curve;
            }
            var offset = offsets[0];

            // The start point of the offset shows which side it went to. A point inside the
            // original for a positive distance, or outside it for a negative one, means the wrong
            // side: a rectangle offset by 0.2 that shrank is recomputed with -0.2 so that it
            // grows.
            var contain = curve.Contains(offset.PointAtStart, plane, tolerance / 10);
            if (contain == PointContainment.Inside && distance > 0 || contain == PointContainment.Outside && distance < 0)
            {
                offsets = curve.Offset(plane, -distance, tolerance, CurveOffsetCornerStyle.Sharp);
                if (offsets.Length != 1 || !offsets[0].IsValid)
                {
                    access.AddError("Invalid Offset", "The slab offset did not yield a single, valid offset curve.");
                    return curve;
                }
                offset = offsets[0];
            }
            return offset;
        }
    }
}
