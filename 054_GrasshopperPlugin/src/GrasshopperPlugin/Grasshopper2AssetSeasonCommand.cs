/*
 * Edits which seasons each selected mesh belongs to, stored as the AssetSeason user string. Run
 * loads every mesh's current flags into a parallel array, then loops a command-line prompt with
 * one option per season whose value reads Yes, No or Varies across the selection. Picking an
 * option flips that season for all meshes, and pressing Enter ends the loop and writes the array
 * back through SetSeason. Cancelling leaves the document untouched. GetSeason is shared with the
 * export command.
 */
using System;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace GrasshopperPlugin
{
    [System.Runtime.InteropServices.Guid("59951dc4-7e0f-4ca8-88fc-8748647214d2")]
    [CommandStyle(Style.Hidden)]
    public class Grasshopper2AssetSeasonCommand : Grasshopper2AbstractCommand
    {
        public override string EnglishName => "GH2AssetSeason";

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            var go = new GetObject();
            go.SetCommandPrompt("Meshes for seasonal data");
            go.EnablePreSelect(true, true);
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Mesh;
            if (go.GetMultiple(1, -1) != GetResult.Object)
                return Result.Cancel;

            var objs = go.Objects();

            // seasons[i] holds the flags for objs[i]; objects without valid season text start from
            // the default value.
            var seasons = new AssetSeason[objs.Length];

            string Descriptor(AssetSeason season)
            {
                // seasons[0] always exists because GetMultiple required at least one object.
                bool pre = seasons[0].HasFlag(season);
                for (int i = 1; i < seasons.Length; i++)
                {
                    if (seasons[i].HasFlag(season) != pre)
                        return "Varies";
                }
                return pre ? "Yes" : "No";
            }

            void Toggle(AssetSeason season, string descriptor)
            {
                // The choice is driven by the descriptor last shown: Yes clears the season on
                // every mesh, while No or Varies sets it on every mesh, so a mixed selection
                // becomes uniform. For example, Spring on one mesh and off on another shows
                // Varies, and picking it turns Spring on for both.
                if (string.Equals(descriptor, "yes", StringComparison.OrdinalIgnoreCase))
                {
                    for (int i = 0; i < seasons.Length; i++)
                    {
                        seasons[i] &= ~season;
                    }
                }
                else
                {
                    for (int i = 0; i < seasons.Length; i++)
                    {
                        seasons[i] |= season;
                    }
                }
            }

            for (int i = 0; i < objs.Length; i++)
            {
                GetSeason(objs[i], out var sea);
                seasons[i] = sea;
            }

            while (true)
            {
                var async = new GetOption();
                // AcceptNothing lets Enter return GetResult.Nothing, which is the only way to
                // finish and save.
                async.AcceptNothing(true);
                async.SetCommandPrompt("Season states");
                async.AddOption("Spring", Descriptor(AssetSeason.Spring));
                async.AddOption("Summer", Descriptor(AssetSeason.Summer));
                async.AddOption("Autumn", Descriptor(AssetSeason.Autumn));
                async.AddOption("Winter", Descriptor(AssetSeason.Winter));
                var res = async.Get();

                if (res == GetResult.Nothing)
                    break;

                if (res == GetResult.Option)
                {
                    switch (async.Option().EnglishName.ToLowerInvariant())
                    {
                        case "spring": Toggle(AssetSeason.Spring, async.Option().StringOptionValue); break;
                        case "summer": Toggle(AssetSeason.Summer, async.Option().StringOptionValue); break;
                        case "autumn": Toggle(AssetSeason.Autumn, async.Option().StringOptionValue); break;
                        case "winter": Toggle(AssetSeason.Winter, async.Option().StringOptionValue); break;
                    }
                }
                else return Result.Cancel;
            }

            for (int i = 0; i < objs.Length; i++)
            {
                SetSeason(doc, objs[i], seasons[i]);
            }

            return Result.Success;
        }

        internal static bool GetSeason(ObjRef obj, out AssetSeason season)
        {
            var dat = obj.Object().Attributes.GetUserString("AssetSeason");
            if (string.IsNullOrWhiteSpace(dat))
            {
                season = default;
                return false;
            }

            // Parsing ignores case and accepts the text SetSeason writes with ToString; unparsable
            // text is treated like missing data and returns false with the default season.
            if (Enum.TryParse<AssetSeason>(dat, true, out season) == false)
            {
                season = default;
                return false;
            }

            return true;
        }

        internal static void SetSeason(RhinoDoc doc, ObjRef obj, AssetSeason season)
        {
            var atr = obj.Object().Attributes.Duplicate();
            atr.SetUserString("AssetSeason", season.ToString());
            doc.Objects.ModifyAttributes(obj, atr, true);
        }
    }
}
