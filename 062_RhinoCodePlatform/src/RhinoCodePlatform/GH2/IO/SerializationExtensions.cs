/*
 * Stores and restores a language spec and a script under a named child chunk of a Grasshopper IO
 * writer or reader. Writing always opens a new child with the item name. Reading looks the child
 * up with FindReader and reports false when it is absent. A language spec is kept as two strings,
 * the taxon id and the version, while scripts write and read their own contents through WriteCode
 * and ReadCode.
 */
using GrasshopperIO;

using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.PriviZa.Languages.GH2;

namespace RhinoCodePlatform.GH2.IO;

/// <summary>
/// Contains utility methods for serializing and deserializing LanguageSpecs and Grasshopper2Scripts.
/// </summary>
public static class SerializationExtensions
{
  public static bool SetLanguageSpec(this IWriter writer, string itemName, LanguageSpec languageSpec)
  {
    var chunk = writer.CreateWriter(itemName);
    chunk.String("Taxon", languageSpec.Taxon.Id);
    chunk.String("Version", languageSpec.Version.ToString());
    return true;
  }

  public static bool TryGetLanguageSpec(this IReader reader, string itemName, ref LanguageSpec? languageSpec)
  {
    IReader? chunk = reader.FindReader(itemName);
    if (chunk is not null && chunk.HasItem("Taxon"))
    {
      string taxon = chunk.String("Taxon");
      if (chunk.HasItem("Version"))
      {
        string version = chunk.String("Version");
        languageSpec = new LanguageSpec(taxon, version);
      }
      else
      {
        // A chunk without a Version item still yields a spec built from the taxon alone.
        languageSpec = new LanguageSpec(taxon);
      }
      return true;
    }

    return false;
  }

  public static bool SetScript<TScript>(this IWriter writer, string itemName, TScript script) where TScript : Grasshopper2Script
  {
    return script.WriteCode(writer.CreateWriter(itemName));
  }

  public static bool TryGetScript(this IReader reader, string itemName, ref Grasshopper2Script? script)
  {
    IReader? chunk = reader.FindReader(itemName);
    return chunk is not null && script.ReadCode(chunk);
  }
}
