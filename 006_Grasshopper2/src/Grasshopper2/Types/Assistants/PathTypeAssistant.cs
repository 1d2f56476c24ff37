/*
 * Handles tree paths. Most operations defer to Path itself. Copy returns the same reference, and
 * Read turns any exception from the reader into a false result with a null instance. Length is the
 * number of indices, and Area is their sum.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistants
{
  public sealed class PathTypeAssistant : TypeAssistant<Path>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Path;

    public PathTypeAssistant()
      : base("tree path")
    {
    }

    public override bool Same(Path a, Path b)
    {
      return a == b;
    }

    public override int Sort(Path a, Path b)
    {
      return a.CompareTo(b);
    }

    public override Prose.Text Text(Path instance)
    {
      return Prose.Text.Create(instance);
    }

    public override Path Copy(Path instance)
    {
      return instance;
    }

    public override bool Write(IWriter writer, Name location, Path instance)
    {
      writer.Storable(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out Path? instance)
    {
      try
      {
        instance = reader.Storable<Path>(location);
        return true;
      }
      catch
      {
        instance = null;
        return false;
      }
    }

    public override string DescribePrimary(Pear<Path> pear)
    {
      return pear.Item.ToString();
    }

    public override string Format(Path instance)
    {
      return instance.ToString();
    }

    public override Parsing.Result<Path> Parse(string? constructor, string text, Pear<Path>? existing)
    {
      return Path.TryParse(text);
    }

    public override bool Length(Path instance, out double length)
    {
      length = instance.Length;
      return true;
    }

    /// <summary>
    /// Sums the indices, so the path {0;2;5} has area 7, and an empty path has area 0.
    /// </summary>
    public override bool Area(Path instance, out double area)
    {
      area = 0.0;
      for (int i = 0; i < instance.Length; ++i)
      {
        area += instance[i];
      }

      return true;
    }
  }
}
