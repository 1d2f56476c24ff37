/*
 * Draws a single figurine mesh on a plane, along with a circle marking its personal space. The
 * figurine comes from a standard name or number, from a file path, or from a cycle through the
 * standard list. Colours come from a palette seeded by the iteration index XOR a stored Seed. Seed
 * is saved with the component, and buttons on the input panel step it.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Immutable;
using GrasshopperIO;
namespace DisplayComponents.Scene
{
    /// <summary>
    /// Build a figurine in the scene.
    /// </summary>
    [IoId("00000000-e490-47c3-a25f-8059f3c76163")]
    [Author("ObleDor")]
    public sealed class Figurine : Component, IPinCushion
    {
        /// <summary>
        /// The 20 standard figurines, used for the per-index cycle, for name lookup in
        /// ParseStandardFigurine and as Crowd's fallback when its filter yields nothing.
        /// </summary>
        internal static readonly FigurinePerson[] _figurines = {
            FigurinePerson.Walker, FigurinePerson.Talker, FigurinePerson.Stander, FigurinePerson.Traveller,
            FigurinePerson.Worker, FigurinePerson.Friends, FigurinePerson.Pupil, FigurinePerson.Stroller,
            FigurinePerson.Joggers, FigurinePerson.Shopper, FigurinePerson.Tourist, FigurinePerson.Lovers,
            FigurinePerson.Mother, FigurinePerson.Granddad, FigurinePerson.Watcher, FigurinePerson.Backpacker,
            FigurinePerson.Father, FigurinePerson.Dame, FigurinePerson.Wheelchair, FigurinePerson.Grandmom };

        /// <summary/>
        public Figurine() : base(new Nomen("Figurine", "Draw a model figurine in the viewport.", "Display", "Scene", 1, Rank.Important))
        {
            // New instances get a random seed; on load the reader path below restores the stored
            // value instead.
            Seed = Guid.NewGuid().GetHashCode();
            if (Parameters is not null)
                Parameters.Input(0).PostProcessInputTrees = Plant.ConvertPointsToXYPlanesWithRandomRotation;
        }
        /// <summary/>
        public Figurine(IReader reader) : base(reader)
        {
            // Plane inputs are post-processed so that points become XY planes with a random
            // rotation.
            Parameters.Input(0).PostProcessInputTrees = Plant.ConvertPointsToXYPlanesWithRandomRotation;
            if (reader.HasItem("Seed"))
                Seed = reader.Integer32("Seed");
            else
                Seed = InstanceId.GetHashCode();
        }
        /// <inheritdoc/>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            // The "Seed" key must match the one read in the IReader constructor.
            writer.Integer32("Seed", Seed);
        }
        /// <summary>
        /// Current gradient colouring random seed.
        /// </summary>
        public int Seed { get; set; }
        /// <inheritdoc/>
        protected override void AddInputs(InputAdder inputs)
        {
            (inputs.AddPlane("Plane", "Pl", "Person base plane.")).Set(Plane.WorldXY);
            (inputs.AddText("Figurine", "Fi", "Optional person figurine. If omitted, a random figurine will be chosen.", Access.Item, Requirement.MayBeMissing)).Presets.AddEnum<FigurinePerson>();
        }
        /// <inheritdoc/>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Figurine", "Fg", "Model figurine.");
            outputs.AddCircle("Space", "Sp", "Circular personal space around figurine, which adds 20cm on all sides.");
        }
        /// <inheritdoc/>
        public override void AppendToInputPanel(InputPanel panel)
        {
            base.AppendToInputPanel(panel);
            using (panel.BeginCategory("Random Seed"))
            {
                // Each button changes Seed, expires the component and starts a regular solution so
                // the new palette shows straight away.
                var prev = new PushButton(
                    icon: AbstractIcon.FromResource("PrevSeed", typeof(Vehicle)),
                    nomen: new Nomen("Previous Seed", "Decrement the random seed for the colour palette resolver.", rank: Rank.Normal),
                    callback: () => { Seed--; Expire(); Document?.Solution.Start(SolutionMode.Regular); });
                var next = new PushButton(
                    icon: AbstractIcon.FromResource("NextSeed", typeof(Vehicle)),
                    nomen: new Nomen("Next Seed", "Increment the random seed for the colour palette resolver.", rank: Rank.Normal),
                    callback: () => { Seed++; Expire(); Document?.Solution.Start(SolutionMode.Regular); });
                panel.AddBar(false, prev, next);
            }
        }
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return StylePin.Id;
                yield return SeasonPin.Id;
                yield return UnitSystemPin.Id;
            }
        }
        /// <inheritdoc/>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            var figurine = FigurinePerson.Walker;
            bool isRecognisedFigurine = access.GetItem<string>(1, out var text);
            if (isRecognisedFigurine)
            {
                // A standard name or number clears text so the built-in figurine is used;
                // otherwise, text naming an existing file is kept and loaded as an asset from that
                // path.
                if (ParseStandardFigurine(text, out figurine, out string failure))
                    text = null;
                else if (!System.IO.File.Exists(text))
                {
                    // Unparseable text that is not a file reports an error and drops to the
                    // indexed fallback below.
                    isRecognisedFigurine = false;
                    text = null;
                    access.AddError("Invalid Input", failure);
                }
            }
            if (!isRecognisedFigurine)
            {
                // Without a usable figurine, the iteration index cycles through the list; index 21
                // gives 21 % 20 = 1, Talker.
                figurine = _figurines[access.Index % _figurines.Length];
                text = null;
            }

            if (!access.GetItem(StylePin.Id, out AssetStyling styling))
                styling = AssetStyling.Default;
            if (!access.GetItem(SeasonPin.Id, out AssetSeason season))
                season = AssetSeason.Summer;
            access.GetUnitScaling(Rhino.UnitSystem.Meters, out double factor);

            // XOR with Seed means that stepping the seed changes the palette of every iteration at
            // once.
            var resolver = new AssetPalette(access.Index ^ Seed, styling.Gradient);
            var asset = text is null ? FigurineAsset.Create(figurine) : FigurineAsset.Create(text);
            var mesh = asset.ToMesh(season, resolver, styling.Colour);
            var circle = asset.BoundingCircle;
            // The 0.2 is added in metres before scaling, so the personal space grows by 20 cm in
            // real units whatever the document units are.
            circle.Radius += 0.2;

            var scale = Transform.Scale(Point3d.Origin, factor);
            var realise = Transform.PlaneToPlane(Plane.WorldXY, plane);
            // Scale is applied first, then the move onto the input plane; the circle gets the same
            // transform so it stays matched to the mesh.
            mesh.Transform(realise * scale);
            circle.Transform(realise * scale);
            styling.Shade(mesh, new(-1, 1, 1));

            access.SetItem(0, mesh);
            access.SetItem(1, circle);
        }
        /// <summary>
        /// Parses standard figurines.
        /// </summary>
        /// <param name="text">Text that may contain a description of a standard figurine.</param>
        /// <param name="figurine">Output good figurine description.</param>
        /// <param name="failure">Output bad figurine description.</param>
        /// <returns>True on success, false otherwise.</returns>
        public static bool ParseStandardFigurine(string text, out FigurinePerson figurine, out string failure)
        {
            text = text.Trim();
            if (int.TryParse(text, out var value))
            {
                // Numbers are checked against the enum's defined values, not used as positions in
                // the list.
                if (Enum.IsDefined(typeof(FigurinePerson), value))
                {
                    figurine = (FigurinePerson)value;
                    failure = null;
                    return true;
                }
                figurine = FigurinePerson.Walker;
                failure = $"The number '{value}' is not associated with one of the standard figurines.";
                return false;
            }
            // Names only match members of the standard list, so an enum member outside that list
            // can be reached by number but not by name.
            for (int i = 0; i < _figurines.Length; i++)
                if (_figurines[i].ToString().Equals(text, StringComparison.OrdinalIgnoreCase))
                {
                    figurine = _figurines[i];
                    failure = null;
                    return true;
                }
            figurine = FigurinePerson.Walker;
            failure = $"The name '{text}' does not refer to one of the standard figurines.";
            return false;
        }
    }
}
