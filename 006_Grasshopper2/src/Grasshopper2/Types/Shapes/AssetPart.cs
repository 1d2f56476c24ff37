/*
 * A named, seasonal piece of an asset that pairs a mesh with the placeholder colours an
 * AssetPalette later resolves. Slots, or slot and step pairs, are encoded into Color values before
 * storage. Instances are immutable, so the With methods return either this instance or a new one.
 * Parts round-trip through a versioned binary layout shared by the reader constructor and Write.
 */
using System;
using System.IO;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Diagnostics;

namespace Grasshopper2.Types.Shapes
{
  public sealed class AssetPart
  {
    public AssetPart(AssetMesh mesh, string name, AssetSeason season, params AssetColour[] colours) : this(mesh, name, season, colours.Convert(c => c.Encode())) { }
    public AssetPart(AssetMesh mesh, string name, AssetSeason season, params (AssetColour, int)[] colours) : this(mesh, name, season, colours.Convert(c => c.Item1.Encode(c.Item2))) { }
    public AssetPart(AssetMesh mesh, string name, AssetSeason season, params Color[] colours)
    {
      // A blank or whitespace name also throws ArgumentNullException, as does a null or empty
      // colour array.
      if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));
      if (colours.IsNullOrEmpty()) throw new ArgumentNullException(nameof(colours));
      Name = name;
      Colours = colours;
      Season = season;
      // A missing mesh is logged and replaced by an empty mesh, so Mesh is never null after this
      // constructor.
      if (mesh is null)
      {
        Logger.Add(Level.Error, $"Partial Asset with name '{name}' did not have a low-poly mesh.");
        mesh = new AssetMesh(new Rhino.Geometry.Mesh());
      }
      Mesh = mesh;
    }
    public AssetPart(BinaryReader reader)
    {
      // Version 1 layout: name, season as int, colour count, each colour as an ARGB int, then the
      // mesh. Any other version throws.
      var v = reader.ReadInt32();
      switch (v)
      {
        case 1:
          Name = reader.ReadString();
          Season = (AssetSeason)reader.ReadInt32();
          var n = reader.ReadInt32();
          Colours = new Color[n];
          for (int i = 0; i < n; ++i) Colours[i] = Color.FromArgb(reader.ReadInt32());
          Mesh = new AssetMesh(reader);
          break;
        default: throw new Exception($"Unsupported asset version: {v}");
      }
    }
    public void Write(BinaryWriter writer)
    {
      // Must stay in the same order the reader constructor reads; a null name is written as empty.
      writer.Write(1);
      writer.Write(Name ?? string.Empty);
      writer.Write((int)Season);
      writer.Write(Colours.Length);
      foreach (var colour in Colours) writer.Write(colour.ToArgb());
      Mesh.Write(writer);
    }
    public string Name { get; }
    public Color[] Colours { get; }
    public AssetSeason Season { get; }
    public AssetMesh Mesh { get; }

    public AssetPart WithName(string newName)
      => string.Equals(Name, newName) ? this : new AssetPart(Mesh, newName, Season, Colours);
    /// <summary>
    /// Always builds a new part, so the new array goes through the same null and empty checks.
    /// </summary>
    public AssetPart WithColour(Color[] newColours)
      => new AssetPart(Mesh, Name, Season, newColours);
    public AssetPart WithSeason(AssetSeason newSeason)
      => Season.Equals(newSeason) ? this : new AssetPart(Mesh, Name, newSeason, Colours);
  }
}
