/*
 * Fills road centre lines with non-overlapping vehicle meshes. Process converts the input curves
 * to Rhino curves and resolves the vehicle assets from the optional filter. It then lays seed
 * planes along every road, two metres apart in document units. In a loop it picks a random seed,
 * places the next vehicle's box on it, and keeps the vehicle only if that box clears every box
 * placed so far. Each placed vehicle removes the seeds that fall inside its padded box. The loop
 * ends once no seed is left, and the meshes are written as one twig per iteration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;

namespace DisplayComponents.Scene
    {
    /// <summary>
    /// Component with a road twig, an optional vehicle filter and a spacing field as inputs, and a
    /// single mesh twig as output.
    /// </summary>
    [IoId ("00000000-f985-404e-b604-581b199f0bd9")]
    [Author ("ObleDor")]
    public sealed class Traffic : Component, IPinCushion
        {
        public Traffic ()
            : base (new Grasshopper2.UI.Nomen ("Traffic", "Populate a region with vehicles.", "Display", "Scene", 2, Grasshopper2.UI.Rank.Normal))
            { }

        public Traffic (GrasshopperIO.IReader reader)
            : base (reader) { }

        /// <summary>
        /// The road input is preset with three straight lines, so the component produces traffic
        /// with no wiring.
        /// </summary>
        protected override void AddInputs (InputAdder inputs)
            {
            ((Parameter)inputs.AddCurve ("Roads", "Rd", "Road centre lines.", Access.Twig, Requirement.MustExist)).Set (new object []
                {
                new Line (-20.0, 0.0, 0.0, 20.0, 0.0, 0.0),
                new Line (0.0, -20.0, 0.0, 0.0, 20.0, 0.0),
                new Line (10.0, -10.0, 0.0, 20.0, 20.0, 0.0)
                });
            inputs.AddText ("Vehicles", "Ve", "Optional vehicle filter.", Access.Twig, Requirement.MayBeMissing);
            // Spacing is a field so the gap can vary by location; Process samples it at each
            // placed vehicle's origin.
            inputs.AddField ("Spacing", "Sp", "Field encoding the empty additional space between neighbouring vehicles.", new UiNumber (2, 4m, 0m, 100m), Access.Item, Requirement.MustExist);
            }

        protected override void AddOutputs (OutputAdder outputs)
            {
            outputs.AddMesh ("Tr", "Traffic", "Traffic jam.", Access.Twig);
            }

        /// <summary>
        /// The style pin supplies colours and shading in Process, and the unit system pin drives
        /// unitScale.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
            {
            get
                {
                yield return StylePin.Id;
                yield return Grasshopper2.Parameters.Standard.UnitSystemPin.Id;
                }
            }

        protected override void Process (IDataAccess access)
            {
            access.GetITwig (0, out ITwig roadTwig);
            // Null items are dropped before conversion; the fitted plane is only handed on to
            // SeedPlanes.
            var roads = ParseRoadways (roadTwig.NonNullItems.Cast<object> ().ToArray (), out Plane plane);

            access.GetTwig (1, out Twig<string> filter);
            // ParseFilter falls back to every standard vehicle, so the modulo used to choose
            // assets never divides by zero.
            var assets = ParseFilter (filter, access);

            access.GetItem (2, out Field spacing);

            if (!access.GetItem (StylePin.Id, out AssetStyling style))
                style = AssetStyling.Default;

            // unitScale converts metres to document units, and the asset geometry and every
            // hard-coded distance below are multiplied by it.
            access.GetUnitScaling (Rhino.UnitSystem.Meters, out double unitScale);

            // A null result means SeedPlanes has already raised a warning, and the component
            // outputs nothing.
            var seeds = SeedPlanes (roads, unitScale * 2.0, unitScale, plane, access);
            if (ArrayEx.IsNullOrEmpty (seeds))
                return;

            var meshes = new List<Mesh> ();
            var boxes = new List<Box> ();
            // Seeding with the iteration index makes the layout repeat for the same inputs.
            var random = new Random (access.Index);
            Asset? asset = null;
            var assetBox = default (BoundingBox);

            while (seeds.Length != 0)
                {
                access.Solution.Token.ThrowIfCancellationRequested ();

                int index = random.Next (seeds.Length);
                var seed = seeds [index];
                // Assets are picked round-robin by the number of vehicles placed and kept until
                // one fits, so a rejected seed retries the same vehicle elsewhere; with three
                // assets and five vehicles placed, assets[2] is next.
                if (asset is null)
                    {
                    asset = assets [meshes.Count % assets.Length];
                    assetBox = asset.BoundingBox;
                    }

                // t * s applies the scale first, so the box is sized in document units and then
                // aligned with the seed's road tangent.
                var s = Transform.Scale (Point3d.Origin, unitScale);
                var t = Transform.PlaneToPlane (Plane.WorldXY, seed);
                var box = new Box (assetBox);
                box.Transform (t * s);

                // A seed that fails the corner test is discarded, so every pass shrinks seeds and
                // the loop terminates.
                if (FreeOfCollision (box, boxes))
                    {
                    boxes.Add (box);
                    // Only the X extent, which runs along the road, gets the field gap; sideways
                    // and vertical padding are fixed at half a metre and one metre. A field value
                    // of 4 with unitScale 1 pads the box 4 units ahead and behind.
                    double gap = FloatingPointExtensionMethods.Clip (spacing.ScalarAt (seed.Origin), 0.0, 1000.0) * unitScale;
                    box = new Box (box.Plane,
                        new Interval (box.X.Min - gap, box.X.Max + gap),
                        new Interval (box.Y.Min - unitScale * 0.5, box.Y.Max + unitScale * 0.5),
                        new Interval (box.Z.Min - unitScale * 1.0, box.Z.Max + unitScale * 1.0));
                    // Culling the seeds inside the padded box keeps later vehicles off this one
                    // and enforces the gap.
                    seeds = CullSeeds (seeds, box);

                    // Adding meshes.Count gives every vehicle in an iteration its own palette
                    // seed.
                    var mesh = asset.ToMesh ((AssetSeason)1, new AssetPalette (access.Index + meshes.Count, style.Gradient), style.Colour);
                    asset = null;
                    mesh.Transform (t * s);
                    style.Shade (mesh, new Vector3f (-1, 1, 1));
                    meshes.Add (mesh);
                    }
                else
                    seeds = ArrayEx.RemoveAt (seeds, index);
                }

            access.SetTwig (0, meshes.ToArray (), null, null);
            }

        /// <summary>
        /// Converts each item through its curve assistant and silently skips types without one; a
        /// failed conversion throws. It also fits a plane through 30-segment samples of every
        /// curve.
        /// </summary>
        internal static Curve [] ParseRoadways (object [] curves, out Plane plane)
            {
            var roads = new List<Curve> (curves.Length);
            var samples = new List<Point3d> ();

            foreach (var item in curves)
                {
                TypeAssistantServer.FindCurveAssistant (item.GetType (), out ICurveAssistant assistant);
                if (assistant is null)
                    continue;

                var curve = assistant.ConvertToRhinoCurve (item);
                if (curve is null)
                    throw new MessageException ("Invalid Boundary", "Boundary cannot be converted into a Rhino curve.", null);

                // Duplicating a curve that came back as the input instance keeps the returned
                // array from sharing objects with the input data.
                if (ReferenceEquals (curve, item))
                    curve = curve.DuplicateCurve ();

                roads.Add (curve);
                curve.DivideByCount (30, true, out Point3d [] points);
                samples.AddRange (points);
                }

            // When the fit is inaccurate, a world-aligned plane through the first sample is used.
            if (Plane.FitPlaneToPoints (samples, out plane) == PlaneFitResult.Inaccurate)
                plane = new Plane (samples [0], Vector3d.XAxis, Vector3d.YAxis);

            return roads.ToArray ();
            }

        /// <summary>
        /// Invalid entries each raise an error but do not stop parsing. If nothing valid remains,
        /// including an empty or missing filter, all ten standard vehicles are used.
        /// </summary>
        private static Asset [] ParseFilter (Twig<string> twig, IDataAccess access)
            {
            var assets = new List<Asset> ();
            if (twig is not null && twig.ItemCount > 0)
                {
                foreach (string text in twig.NonNullItems)
                    {
                    if (Vehicle.ParseStandardVehicle (text, out VehicleMake vehicle, out string? failure))
                        assets.Add (VehicleAsset.Create (vehicle));
                    else
                        access.AddError ("Invalid Input", failure);
                    }
                }

            if (assets.Count == 0)
                foreach (var vehicle in Vehicle._vehicles)
                    assets.Add (VehicleAsset.Create (vehicle));

            return assets.ToArray ();
            }

        private static Plane []? SeedPlanes (Curve [] curves, double spacing, double scale, Plane fallbackPlane, IDataAccess access)
            {
            var planes = new List<Plane> ();
            double totalLength = 0.0;

            foreach (var curve in curves)
                {
                totalLength += curve.GetLength ();
                // Excluding end points, points lie every spacing units; a null result skips that
                // curve.
                var parameters = curve.DivideByLength (spacing, false);
                if (parameters is null)
                    continue;

                foreach (double parameter in parameters)
                    {
                    var origin = curve.PointAt (parameter);
                    var tangent = curve.TangentAt (parameter);
                    // The X axis follows the tangent and the Y axis is the horizontal
                    // perpendicular, matching the box padding in Process.
                    planes.Add (new Plane (origin, tangent, Vector3d.CrossProduct (Vector3d.ZAxis, tangent)));
                    }
                }

            if (planes.Count == 0)
                {
                string reason = string.Empty;
                // The hint is added only when the scaled total road length is under 2.
                if (totalLength * scale < 2.0)
                    reason = " Probably because the road curves are very short.";

                access.AddWarning ("Weird Roads", "No traffic seed points could be placed onto the roads." + reason);
                return null;
                }

            return planes.ToArray ();
            }

        /// <summary>
        /// Removes every seed whose origin lies inside bounds; seeds on the road but outside the
        /// box survive.
        /// </summary>
        private static Plane [] CullSeeds (Plane [] seeds, Box bounds)
            {
            return ArrayEx.RemoveAll (seeds, p => bounds.Contains (p.Origin));
            }

        /// <summary>
        /// Returns false as soon as any of the eight corners of either box lies inside the other,
        /// testing both directions for each placed box.
        /// </summary>
        private static bool FreeOfCollision (Box box, IEnumerable<Box> traffic)
            {
            var corners = box.GetCorners ();
            foreach (var other in traffic)
                {
                var otherCorners = other.GetCorners ();
                for (int i = 0; i < corners.Length; i++)
                    {
                    if (box.Contains (otherCorners [i]))
                        return false;
                    if (other.Contains (corners [i]))
                        return false;
                    }
                }

            return true;
            }
        }
    }
