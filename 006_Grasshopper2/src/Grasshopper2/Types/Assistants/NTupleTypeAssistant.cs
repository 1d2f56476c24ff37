/*
 * Handles the tuple type, a sequence of named slots that may be empty, each holding a pear of any
 * type. Text and Transform look up the type assistant of each element at run time and hand the
 * element to it, so what a tuple can do follows from its contents. Equality, ordering and storage
 * are left to NTuple itself.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistants
{
  public sealed class NTupleTypeAssistant : TypeAssistant<NTuple>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Tuple;

    public NTupleTypeAssistant()
      : base("tuple")
    {
    }

    public override bool Same(NTuple a, NTuple b)
    {
      return a.Equals(b);
    }

    public override int Sort(NTuple a, NTuple b)
    {
      return a.CompareTo(b);
    }

    /// <summary>
    /// Builds "&lt;name:value, name:value&gt;". Each value is rendered by its own assistant, an
    /// empty slot shows as ∅, and ToString is used when no assistant is found. An empty tuple gives
    /// "&lt;&gt;".
    /// </summary>
    public override Prose.Text Text(NTuple instance)
    {
      Prose.Text text = "<";
      for (int i = 0; i < instance.Count; ++i)
      {
        Prose.Text phrase = Prose.Text.Create(instance.Name(i) + ":");
        var pear = instance.Pear(i);
        if (pear is null)
        {
          phrase += "∅";
        }
        else
        {
          var assistant = Types.Assistant.TypeAssistantServer.FindByType(pear.Type);
          if (assistant is not null)
          {
            phrase += assistant.Text(pear.Item);
          }
          else
          {
            phrase += Prose.Text.Create(pear.Item.ToString());
          }
        }

        // The separator goes before every element except the first, so no trailing comma appears.
        if (i > 0)
        {
          text += ", ";
        }

        text += phrase;
      }
      return text + ">";
    }

    public override NTuple Copy(NTuple instance)
    {
      return instance;
    }

    public override bool Write(IWriter writer, Name location, NTuple instance)
    {
      writer.Storable(location, instance);
      return true;
    }

    /// <summary>
    /// A null from the reader counts as a failed read.
    /// </summary>
    public override bool Read(IReader reader, Name location, out NTuple? instance)
    {
      instance = reader.Storable<NTuple>(location);
      return instance is not null;
    }

    public override bool Test(NTuple instance, out string? invalidReason)
    {
      invalidReason = null;
      return true;
    }

    public override string DescribePrimary(Pear<NTuple> pear)
    {
      return pear.Item.Count switch
      {
        0 => "empty tuple",
        1 => "tuple of 1 value",
        _ => $"tuple of {pear.Item.Count} values"
      };
    }

    public override bool Length(NTuple instance, out double length)
    {
      length = instance.Count;
      return true;
    }

    /// <summary>
    /// Produces a new tuple with the same names in the same order. Elements whose assistant
    /// supports transformation are replaced by a transformed value, along with transformed
    /// metadata. Empty slots and elements that cannot be transformed are carried over as the same
    /// pears.
    /// </summary>
    public override object? Transform(NTuple instance, Transform matrix)
    {
      var result = new (string, IPear?)[instance.Count];
      // Starts at -1 because it is incremented at the top of each pass, which keeps it equal to
      // the element's position.
      int i = -1;
      foreach (var (name, pear) in instance.Elements)
      {
        ++i;
        result[i] = (name, pear);
        if (pear is not null)
        {
          var assistant = (Types.Assistant.TypeAssistantServer.FindByValue(pear.Item));
          if (assistant is not null && assistant.ZupportsTransform)
          {
            var geo = assistant.Transform(pear.Item, matrix);
            var meta = pear.Meta?.Transform(matrix);
            result[i] = (name, Garden.IPear(geo, meta));
          }
        }
      }

      return new NTuple(result);
    }
  }
}
