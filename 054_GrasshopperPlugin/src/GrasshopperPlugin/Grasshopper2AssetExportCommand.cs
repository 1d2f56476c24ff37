/*
 * Exports selected meshes as one binary .ghasset file. A custom geometry filter admits only meshes
 * that carry an asset colour and prints a one-time hint when a mesh has no season. Each admitted
 * mesh is then turned into an AssetPart from its mesh, name, stored season and parsed colour.
 * Parts that throw while being built are reported and skipped, and the remaining parts are written
 * through a BinaryWriter to the file chosen in a save dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace GrasshopperPlugin
{
    [System.Runtime.InteropServices.Guid("baf02948-f2f3-4aed-ad59-2213ac62caa8")]
    [CommandStyle(Style.Hidden)]
    public class Grasshopper2AssetExportCommand : Grasshopper2AbstractCommand
    {
        public override string EnglishName => "GH2AssetExport";

        /// <summary>
        /// Set once the missing-season hint has been printed, so the filter, which is called per
        /// candidate object, does not repeat it; Run clears it at the start of each run.
        /// </summary>
        private bool SeasonWarning;

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            SeasonWarning = false;

            var go = new GetObject();
            go.SetCommandPrompt("Meshes to export as a Grasshopper asset");
            go.EnablePreSelect(true, true);
            go.SetCustomGeometryFilter(AssetFilter);
            if (go.GetMultiple(1, -1) != GetResult.Object)
                return Result.Cancel;

            var objs = go.Objects();
            var parts = new List<AssetPart>();
            for (int i = 0; i < objs.Length; i++)
            {
                var obj = objs[i];
                try
                {
                    var dat = new AssetMesh(obj.Mesh());
                    string nom = obj.Object().Attributes.Name?.Trim();
                    if (string.IsNullOrWhiteSpace(nom))
                        nom = "unnamed";
                    // The GetSeason result is ignored: a mesh without valid season text exports
                    // with the default AssetSeason value.
                    Grasshopper2AssetSeasonCommand.GetSeason(obj, out AssetSeason sea);
                    Grasshopper2AssetColourCommand.GetColour(obj, out var col, out int lum);
                    // ParseColour throws for unrecognised colour text, which lands in the catch
                    // below and drops only this mesh.
                    var cov = Grasshopper2AssetColourCommand.ParseColour(col, lum);
                    var apt = new AssetPart(dat, nom, sea, new[] { cov });
                    parts.Add(apt);
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine(ex.Message);
                }
            }

            // The shortfall counts every selected mesh that threw while being built, e.g. 5
            // selected and 3 parts built reports 2.
            if (parts.Count < go.ObjectCount)
                RhinoApp.WriteLine($"{go.ObjectCount - parts.Count} objects were not exported because they violate asset data rules.");

            if (parts.Count == 0)
            {
                RhinoApp.WriteLine("No valid asset parts left.");
                return Result.Nothing;
            }

            var son = new Asset(parts.ToArray());
            var ofd = new SaveFileDialog
            {
                Title = "Grasshopper Scene Asset Export"
            };
            ofd.Filters.Add(new FileFilter(
                "Asset File",
                ".ghasset"
                ));

            if (ofd.Show(null) != DialogResult.Ok)
                return Result.Cancel;

            // File.Create truncates an existing file, so a shorter asset written over a longer file
            // leaves no old bytes at the end.
            using (var str = File.Create(ofd.FileName))
            {
                using (var wtr = new BinaryWriter(str))
                {
                    son.Write(wtr);
                }
            }

            return Result.Success;
        }

        /// <summary>
        /// Rejects non-mesh geometry and meshes with no colour text, printing a message for each
        /// colourless one; a missing season still admits the mesh.
        /// </summary>
        private bool AssetFilter(RhinoObject obj, GeometryBase geometry, ComponentIndex ci)
        {
            if (geometry.ObjectType != ObjectType.Mesh)
                return false;

            if (Grasshopper2AssetColourCommand.GetColour(new ObjRef(obj), out var _, out var _) == false)
            {
                RhinoApp.WriteLine("Exportable meshes must have a colour assigned first via the G2AssetColour command.");
                return false;
            }

            // no specified season is not an error; it's just a warning, and only to be printed once
            if (!SeasonWarning && Grasshopper2AssetSeasonCommand.GetSeason(new ObjRef(obj), out AssetSeason sea) == false)
            {
                RhinoApp.WriteLine("Exported meshes may have seasonal limits applied via the G2AssetSeason command.");
                SeasonWarning = true;
            }

            return true;
        }
    }
}
