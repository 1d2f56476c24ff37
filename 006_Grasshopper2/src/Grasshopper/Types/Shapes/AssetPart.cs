/*
 * Holds one named, seasonal piece of an asset, meaning a mesh plus colours in the encoded form
 * that AssetPalette.Resolve decodes, and reads or writes it in a versioned binary format. The
 * AssetColour constructors encode slots and hand them to the Color[] constructor, which does all
 * validation.
 */
using System;
using System.IO;
using Eto.Drawing;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Rhino.Geometry;

namespace Grasshopper.Types.Shapes;

public sealed class AssetPart
{
    public AssetPart(AssetMesh mesh, string name, AssetSeason season, params AssetColour[] colours)
        : this(mesh, name, season, colours.Convert(c => c.Encode())) { }

    public AssetPart(AssetMesh mesh, string name, AssetSeason season, params (AssetColour colours, int tweak)[] colours)
        : this(mesh, name, season, colours.Convert(c => c.colours.Encode(c.tweak))) { }

    public AssetPart(AssetMesh mesh, string name, AssetSeason season, params Color[] colours)
    {
        // Checked before any property is set: a blank or whitespace name, or a null or empty
        // colour array, throws ArgumentNullException.
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentNullException(nameof(name));

        if (colours.IsNullOrEmpty())
            throw new ArgumentNullException(nameof(colours));

        Name = name;
        Colours = colours;
        Season = season;

        // A missing mesh is logged and replaced by an empty one, so this constructor never leaves
        // Mesh null.
        if (mesh is null)
        {
            Logger.Add(Level.Error, $"Partial Asset with name '{name}' did not have a low-poly mesh.");
            mesh = new AssetMesh(new Mesh());
        }

        Mesh = mesh;
    }

    /// <summary>
    /// Reads the layout Write produces, and any version but 1 throws. Name and colours are not
    /// checked here, so a zero count yields an empty Colours array.
    /// </summary>
    public AssetPart(BinaryReader reader)
    {
        var version = reader.ReadInt32();
        if (version == 1)
        {
            Name = reader.ReadString();
            Season = (AssetSeason)reader.ReadInt32();

            var count = reader.ReadInt32();
            Colours = new Color[count];
            for (var i = 0; i < count; i++)
                Colours[i] = Color.FromArgb(reader.ReadInt32());

            Mesh = new AssetMesh(reader);
        }
        else
        {
            throw new Exception($"Unsupported asset version: {version}");
        }
    }

    public void Write(BinaryWriter writer)
    {
        // The field order must match the reader constructor exactly.
        writer.Write(1); // version

        writer.Write(Name ?? string.Empty);
        writer.Write((int)Season);
        writer.Write(Colours.Length);

        foreach (var colour in Colours)
            writer.Write(colour.ToArgb());

        Mesh.Write(writer);
    }


    public string Name { get; }

    public Color[] Colours { get; }

    public AssetSeason Season { get; }

    public AssetMesh Mesh { get; }

    /// <summary>
    /// An ordinal match returns this instance. Otherwise the new part shares this Mesh and Colours
    /// array and passes through the validating constructor, so a blank name throws.
    /// </summary>
    public AssetPart WithName(string newName) => string.Equals(Name, newName, StringComparison.Ordinal)
        ? this
        : new AssetPart(Mesh, newName, Season, Colours);

    public AssetPart WithColour(Color[] newColours) => new(Mesh, Name, Season, newColours);

    public AssetPart WithSeason(AssetSeason newSeason)
        => Season.Equals(newSeason) ? this : new AssetPart(Mesh, Name, newSeason, Colours);
}
