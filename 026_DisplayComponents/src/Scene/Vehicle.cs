/*
 * Draws one model vehicle on an input plane, plus a rounded outline of the space it takes up. The
 * vehicle comes from a standard make or a file path given as text; otherwise one is picked from a
 * fixed list by iteration index. A persisted Seed, mixed with the iteration index, drives the
 * colour palette, and two input panel buttons step it and recompute. Geometry is scaled from
 * metres into document units, then mapped onto the plane.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;
using Rhino.Geometry;

namespace DisplayComponents.Scene
    {
    /// <summary>
    /// Also hosts the shared vehicle list and parsing helpers used by Traffic.
    /// </summary>
    [IoId ("00000000-a044-4528-96a3-34f627e279de")]
    [Author ("ObleDor")]
    public sealed class Vehicle : Component, IPinCushion
        {
        /// <summary>
        /// Seed for the palette; persisted by Store and stepped by the panel buttons.
        /// </summary>
        public int Seed { get; set; }

        public Vehicle ()
            : base (new Nomen ("Vehicle", "Draw a model vehicle in the viewport.", "Display", "Scene", 2, (Rank)43))
            {
            // New instances get an unpredictable seed, so copies of the component differ in
            // colour.
            this.Seed = Guid.NewGuid ().GetHashCode ();
            if (Parameters is not null)
                Parameters.Input (0).PostProcessInputTrees = Plant.ConvertPointsToXYPlanesWithRandomRotation;
            }

        public Vehicle (GrasshopperIO.IReader reader)
            : base (reader)
            {
            // Input trees arriving at the plane input are routed through Plant's post-processor,
            // both for new and for read instances.
            Parameters.Input (0).PostProcessInputTrees = Plant.ConvertPointsToXYPlanesWithRandomRotation;
            // Files without a stored seed fall back to the instance id's hash, so loading stays
            // deterministic.
            if (reader.HasItem ("Seed"))
                Seed = reader.Integer32 ("Seed");
            else Seed = InstanceId.GetHashCode ();
            }

        public override void Store (GrasshopperIO.IWriter writer)
            {
            base.Store (writer);

            writer.Integer32 ("Seed", Seed);
            }

        protected override void AddInputs (InputAdder inputs)
            {
            inputs.AddPlane ("Plane", "Pl", "Vehicle base plane.", Access.Item, Requirement.MustExist).Set (Plane.WorldXY);
            inputs.AddText ("Vehicle", "Vh", "Optional vehicle make. If omitted, a random vehicle will be chosen.", Access.Item, Requirement.MayBeMissing).Presets.AddEnum<VehicleMake> ();
            inputs.AddColour ("Colour", "Bc", "Optional body colour override.", Access.Item, Requirement.MayBeMissing);
            }

        protected override void AddOutputs (OutputAdder outputs)
            {
            outputs.AddMesh ("Vehicle", "Vh", "Model vehicle.");
            outputs.AddCurve ("Space", "Sp", "Space taken up by vehicle including a 40cm buffer.", Access.Item);
            }

        public override void AppendToInputPanel (InputPanel panel)
            {
            base.AppendToInputPanel (panel);

            // Each button changes Seed, expires the component and restarts the solution if a
            // document is attached.
            using (panel.BeginCategory ("Random Seed"))
                {
                var last = new PushButton (AbstractIcon.FromResource ("PrevSeed", typeof (Vehicle)), new Nomen ("Previous Seed", "Decrement the random seed for the colour palette resolver."), () =>
                {
                Seed--;
                Expire ();
                Document?.Solution.Start ();
                }
                );

                var next = new PushButton (AbstractIcon.FromResource ("NextSeed", typeof (Vehicle)), new Nomen ("Next Seed", "Increment the random seed for the colour palette resolver."), () =>
                {
                Seed++;
                Expire ();
                Document?.Solution.Start ();
                }
                );

                panel.AddBar (false, last, next);
                }
            }

        IEnumerable<Guid> IPinCushion.SupportedPins
            {
            get
                {
                yield return StylePin.Id;
                yield return UnitSystemPin.Id;
                }
            }

        protected override void Process (IDataAccess access)
            {
            access.GetItem (0, out Plane plane);
            var vehicle = VehicleMake.Hatchback1;
            bool parsed = access.GetItem (1, out string? input);

            if (parsed)
                {
                // Text that is not a standard vehicle is kept as a path when such a file exists;
                // otherwise an error is raised and the vehicle is picked from the list. For
                // example, "Sedan1" gives a standard car.
                if (ParseStandardVehicle (input!, out vehicle, out string? failure))
                    input = null;
                else if (!File.Exists (input))
                    {
                    parsed = false;
                    input = null;
                    access.AddError ("Invalid Input", failure);
                    }
                }

            if (!parsed)
                {
                // Cycles through the ten entries of _vehicles; iteration index 12 yields
                // _vehicles[2].
                vehicle = _vehicles[access.Index % _vehicles.Length];
                input = null;
                }

            if (!access.GetItem (StylePin.Id, out AssetStyling style))
                style = AssetStyling.Default;

            access.GetUnitScaling (Rhino.UnitSystem.Meters, out double unitScale);
            // XOR with the iteration index gives each item of a run its own palette seed.
            var palette = new AssetPalette (access.Index ^ Seed, style.Gradient);

            // A colour override is passed as both vehicle colour arguments.
            if (access.GetItem (2, out Colour colour))
                palette = palette.ModifyVehicleColours (colour.ToEto (), colour.ToEto ());

            access.Solution.Token.ThrowIfCancellationRequested ();

            Asset asset = input is not null ? FigurineAsset.Create (input) : VehicleAsset.Create (vehicle);
            // The 0.4 offset is applied before scaling, so the outline's buffer is 40 centimetres
            // after conversion to document units.
            var space = BoxToCurve (asset.BoundingBox, 0.4);

            access.Solution.Token.ThrowIfCancellationRequested ();

            var mesh = asset.ToMesh ((AssetSeason)15, palette, style.Colour);

            access.Solution.Token.ThrowIfCancellationRequested ();

            // The scale acts first, so mesh and outline are sized in document units before being
            // placed on the plane.
            var s = Transform.Scale (Point3d.Origin, unitScale);
            var t = Transform.PlaneToPlane (Plane.WorldXY, plane);
            mesh.Transform (t * s);
            space.Transform (t * s);

            access.Solution.Token.ThrowIfCancellationRequested();

            style.Shade (mesh, new Vector3f (-1, 1, 1));
            access.SetItem (0, mesh);
            access.SetItem (1, space);
            }

        #region Utility
        internal static readonly VehicleMake[] _vehicles = [
            VehicleMake.Hatchback1,
            VehicleMake.Sedan1,
            VehicleMake.SUV,
            VehicleMake.CityCar,
            VehicleMake.Minivan,
            VehicleMake.Hatchback2,
            VehicleMake.Sedan2,
            VehicleMake.Coupe,
            VehicleMake.CamperVan,
            VehicleMake.PoliceCar,
            ];

        /// <summary>
        /// Trims the text, then accepts either a defined numeric enum value or an enum name. On
        /// failure it returns Hatchback1 along with a message.
        /// </summary>
        public static bool ParseStandardVehicle (string text, out VehicleMake vehicle, out string? failure)
            {
            text = text.Trim ();
            if (int.TryParse (text, out int number))
                {
                if (Enum.IsDefined (typeof (VehicleMake), number))
                    {
                    vehicle = (VehicleMake)number;
                    failure = null;
                    return true;
                    }

                vehicle = VehicleMake.Hatchback1;
                failure = $"The number '{number}' is not associated with one of the standard vehicles.";
                return false;
                }

            // Numeric text never reaches this point, so only names are parsed here.
            if (Enum.TryParse (text, out vehicle))
                {
                failure = null;
                return true;
                }

            vehicle = VehicleMake.Hatchback1;
            failure = $"The name '{text}' does not refer to one of the standard vehicles.";
            return false;
            }

        /// <summary>
        /// Traces the bounding box's four bottom corners as a closed rounded rectangle, with each
        /// side pushed out by offset and the corners joined by quarter arcs. A box spanning 0 to 4
        /// by 0 to 2 with offset 0.4 yields a curve reaching -0.4 to 4.4 by -0.4 to 2.4.
        /// </summary>
        public static Curve BoxToCurve (BoundingBox box, double offset)
            {
            var pc = new PolyCurve ();
            var pts = box.GetCorners ();
            var x = new Vector3d (offset, 0, 0);
            var y = new Vector3d (0, offset, 0);

            // Each segment starts where the previous one ended, so the eight appended pieces form
            // a continuous loop.
            pc.Append (new Line (pts [0] - y, pts [1] - y));
            pc.Append (new Arc (pts [1] - y, x, pts [1] + x));
            pc.Append (new Line (pts [1] + x, pts [2] + x));
            pc.Append (new Arc (pts [2] + x, y, pts [2] + y));
            pc.Append (new Line (pts [2] + y, pts [3] + y));
            pc.Append (new Arc (pts [3] + y, -x, pts [3] - x));
            pc.Append (new Line (pts [3] - x, pts [0] - x));
            pc.Append (new Arc (pts [0] - x, -y, pts [0] - y));

            return pc;
            }
        #endregion
        }
    }
