/*
 * Tags selected meshes with an asset colour and luminance, stored as the user strings AssetColour
 * and AssetLuminance, and turns those strings back into an Eto colour. Run reads the current
 * values of all picked meshes so the prompts can show a shared value or "varies". It then asks for
 * a named colour plus a luminance, or for a custom colour from a dialog, and writes the same pair
 * onto every mesh through SetColour. GetColour and ParseColour are also called by the export
 * command, which turns the stored text back into a colour through ParseColour.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace GrasshopperPlugin
{
    [System.Runtime.InteropServices.Guid("08b0fb48-cfb9-4a45-bba7-03b0861052b6")]
    [CommandStyle(Style.Hidden)]
    public class Grasshopper2AssetColourCommand : Grasshopper2AbstractCommand
    {
        public override string EnglishName => "GH2AssetColour";

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            var go = new GetObject();
            go.SetCommandPrompt("Meshes for colour data");
            go.EnablePreSelect(true, true);
            go.GeometryFilter = ObjectType.Mesh;
            if (go.GetMultiple(1, -1) != GetResult.Object)
                return Result.Cancel;

            var objs = go.Objects();
            // col takes the first non-null colour read; once a later object's colour differs
            // (ignoring case) it becomes "varies", and a luminance mismatch is marked with
            // int.MinValue.
            string? col = null;
            int lum = 0;
            for (int i = 0; i < objs.Length; i++)
            {
                var obj = objs[i];
                GetColour(obj, out string s, out int l);
                if (col is null)
                {
                    col = s;
                    lum = l;
                }
                else
                {
                    if (!string.Equals(col, s, StringComparison.OrdinalIgnoreCase))
                        col = "varies";
                    if (lum != l)
                        lum = int.MinValue;
                }
            }

            var options = new GetOption();
            options.SetCommandPrompt($"Asset colour ({col})");
            options.AddOption("Skin");
            options.AddOption("Hair");
            options.AddOption("Suit");
            options.AddOption("Garb");
            options.AddOption("Shoe");
            options.AddOption("Trou");
            options.AddOption("Gear");
            options.AddOption("Pack");
            options.AddOption("Gamp");
            options.AddOption("Custom");

            if (options.Get() == GetResult.Option)
            {
                // Custom skips the luminance prompt; the chosen colour is stored as the Eto
                // colour's string form, which ParseColour tries to read back with Color.TryParse.
                if (options.Option().EnglishName.ToLowerInvariant() == "custom")
                {
                    var dlg = System.Drawing.Color.White;
                    if (!Dialogs.ShowColorDialog(ref dlg))
                        return Result.Cancel;
                    col = ColourExtensionMethods.ToEto(dlg).ToString();
                }
                else
                {
                    // Named colours store the option name itself, e.g. "Trou", which ParseColour
                    // later maps case-insensitively to an AssetColour value.
                    col = options.Option().EnglishName;
                    string current = lum == int.MinValue ? "varies" : lum.ToString();
                    var lumiOps = new GetOption();
                    lumiOps.SetCommandPrompt($"Asset luminance ({current})");
                    lumiOps.AddOption("Darker10");
                    lumiOps.AddOption("Darker9");
                    lumiOps.AddOption("Darker8");
                    lumiOps.AddOption("Darker7");
                    lumiOps.AddOption("Darker6");
                    lumiOps.AddOption("Darker5");
                    lumiOps.AddOption("Darker4");
                    lumiOps.AddOption("Darker3");
                    lumiOps.AddOption("Darker2");
                    lumiOps.AddOption("Darker1");
                    lumiOps.AddOption("Standard");
                    lumiOps.AddOption("Lighter1");
                    lumiOps.AddOption("Lighter2");
                    lumiOps.AddOption("Lighter3");
                    lumiOps.AddOption("Lighter4");
                    lumiOps.AddOption("Lighter5");
                    lumiOps.AddOption("Lighter6");
                    lumiOps.AddOption("Lighter7");
                    lumiOps.AddOption("Lighter8");
                    lumiOps.AddOption("Lighter9");
                    lumiOps.AddOption("Lighter10");
                    if (lumiOps.Get() == GetResult.Option)
                    {
                        if (lumiOps.Option().EnglishName.ToLowerInvariant() == "standard")
                        {
                            lum = 0;
                        }
                        else
                        {
                            // Option names become signed numbers: "Darker3" lowercases to
                            // "darker3", becomes "-3" and parses to -3, while "Lighter7" becomes
                            // "+7", i.e. 7, so the listed options span -10 to 10.
                            lum = int.Parse(
                                lumiOps.Option()
                                .EnglishName.ToLowerInvariant()
                                .Replace("darker", "-")
                                .Replace("lighter", "+")
                                );
                        }
                    }
                    else return Result.Cancel;
                }
            }
            else return Result.Cancel;

            // Every selected mesh gets the same colour and luminance, overwriting any differing
            // values that were shown as "varies".
            for (int z = 0; z < objs.Length; z++)
            {
                var obj = objs[z];
                SetColour(doc, obj, col, lum);
            }

            return Result.Success;
        }

        /// <summary>
        /// Resolves stored colour text in three stages. First, the nine asset names (trimmed, any
        /// case, with "trou" mapped to Pant) are encoded with the luminance clipped to -10..10.
        /// Next, Eto's Color.TryParse is tried, and last, Grasshopper2's colour interpreter.
        /// Luminance only affects the named cases, and text that none of the stages accept throws,
        /// which the export command catches per mesh.
        /// </summary>
        internal static Color ParseColour(string text, int luminance)
        {
            text = text.ToLowerInvariant().Trim();
            luminance = luminance.Clip(-10, 10);

            switch (text)
            {
                case "skin": return AssetColourExtensions.Encode(AssetColour.Skin, luminance);
                case "hair": return AssetColourExtensions.Encode(AssetColour.Hair, luminance);
                case "suit": return AssetColourExtensions.Encode(AssetColour.Suit, luminance);
                case "garb": return AssetColourExtensions.Encode(AssetColour.Garb, luminance);
                case "shoe": return AssetColourExtensions.Encode(AssetColour.Shoe, luminance);
                case "trou": return AssetColourExtensions.Encode(AssetColour.Pant, luminance);
                case "gear": return AssetColourExtensions.Encode(AssetColour.Gear, luminance);
                case "pack": return AssetColourExtensions.Encode(AssetColour.Pack, luminance);
                case "gamp": return AssetColourExtensions.Encode(AssetColour.Gamp, luminance);
            }

            if (Color.TryParse(text, out var c))
                return c;

            var res = Interpret.Colour(Fragments.Create(text, (Fragmentation)67331), false);
            if (res.Success)
                return res.Value.ToEto();

            throw new Exception($"The text '{text}' does not represent a known colour.");
        }

        internal static bool GetColour(ObjRef obj, out string colour, out int luminance)
        {
            // Missing or non-numeric AssetLuminance falls back to 0; the return value reports only
            // whether a non-blank AssetColour exists, so a luminance alone does not count.
            if (!int.TryParse(obj.Object().Attributes.GetUserString("AssetLuminance"), out luminance))
                luminance = 0;

            colour = obj.Object().Attributes.GetUserString("AssetColour");

            return !string.IsNullOrWhiteSpace(colour);
        }

        internal static void SetColour(RhinoDoc doc, ObjRef obj, string colour, int luminance)
        {
            // The attributes are duplicated and edited, then handed to ModifyAttributes so the
            // document replaces the object's attributes as a whole.
            var attr = obj.Object().Attributes.Duplicate();
            attr.SetUserString("AssetColour", colour);
            attr.SetUserString("AssetLuminance", $"{luminance}");
            doc.Objects.ModifyAttributes(obj.ObjectId, attr, true);
        }
    }
}
