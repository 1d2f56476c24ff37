/*
 * Collects colour meta values for one meta name across objects, keeping one display colour per
 * distinct named string and counting every colour value absorbed. A None value only records the
 * object. Any other type turns the summary into a textual entry that carries over the objects,
 * types and colour names, and the caller must keep the returned entry in place of this one.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.Data.Meta.Summary
{
  internal sealed class ColourSummaryEntry : SummaryEntry
  {
    private int _count;
    internal readonly Dictionary<string, Color> _colours = new Dictionary<string, Color>();

    public ColourSummaryEntry(MetaName name, Guid objectId, Colour colour) : base(name, null, null)
    {
      Absorb(objectId, colour);
    }

    internal ColourSummaryEntry(MetaName name, IEnumerable<Guid> objectIds, IEnumerable<MetaType> metaTypes) : base(
      name, objectIds, metaTypes)
    {
    }

    public override int Count => _count;

    public override ISummaryEntry Absorb(Guid objectId, MetaValue value)
    {
      switch (value.Type)
      {
        case MetaType.None:
          IncludeObjectId(objectId);
          return this;
        case MetaType.Colour:
          IncludeObjectId(objectId);
          IncludeMetaType(MetaType.Colour);
          var col = (Colour) value.InternalData;
          var colName = col.ToNamedString();
          if (!_colours.ContainsKey(colName))
          {
            _colours.Add(colName, col.ToEto());
          }

          // Duplicates still count, so absorbing the same colour twice gives Count 2 with one
          // dictionary entry.
          _count++;

          return this;
        default:
          {
            // Wrap things up in a set of textual entries
            var text = new TextualSummaryEntry(Name, Objects, Types);
            foreach (var coloUr in _colours)
              text.Absorb(coloUr.Key);
            text.Absorb(objectId, value);
            return text;
          }
      }
    }

    public override ISummaryEntryDisplay EmitDisplay()
    {
      return new ColourSummaryDisplay(this);
    }
  }
}
