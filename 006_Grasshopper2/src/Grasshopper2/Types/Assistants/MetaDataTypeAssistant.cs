/*
 * Handles the metadata type. Equality, ordering, parsing and formatting go to MetaData's own
 * methods, storage goes through the storable writer and reader, and Copy returns the same
 * reference. Show swaps in a nested Proxy that draws each key/value pair on its own row of a data
 * panel. The Proxy measures its strings on the first draw and caches them, so later draws only lay
 * out and paint.
 */
using System;

using System.Linq;
using Eto.Drawing;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistants
{
  public sealed class MetaDataTypeAssistant : TypeAssistant<MetaData>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.MetaData;

    public MetaDataTypeAssistant()
      : base("meta data")
    {
    }

    public override bool Test(MetaData instance, out string? invalidReason)
    {
      invalidReason = null;
      return true;
    }

    public override bool Same(MetaData? a, MetaData? b)
    {
      return MetaData.Equals(a, b);
    }

    public override int Sort(MetaData? a, MetaData? b)
    {
      return MetaData.Compare(a, b);
    }

    public override Prose.Text Text(MetaData instance)
    {
      return $"meta:{instance}";
    }

    public override MetaData Copy(MetaData instance)
    {
      return instance;
    }

    /// <summary>
    /// Length reports the value's Count.
    /// </summary>
    public override bool Length(MetaData instance, out double length)
    {
      length = instance.Count;
      return true;
    }

    public override object Transform(MetaData instance, Transform matrix)
    {
      return instance.Transform(matrix);
    }

    public override string Format(MetaData instance)
    {
      // A null instance formats as an empty string instead of throwing.
      return instance?.ToNotation() ?? string.Empty;
    }

    /// <summary>
    /// When an existing item is present, it is handed to the parser along with the text; the
    /// constructor argument is not used.
    /// </summary>
    public override Parsing.Result<MetaData> Parse(string? constructor, string text, Data.Pear<MetaData>? existing)
    {
      return MetaData.ParseNotation(text, existing?.Item);
    }

    public override string DescribePrimary(Data.Pear<MetaData> pear)
    {
      return pear.Item.ToString("{2}");
    }

    public override bool Write(IWriter writer, Name location, MetaData instance)
    {
      writer.Storable(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out MetaData instance)
    {
      instance = reader.Storable<MetaData>(location);
      return true;
    }

    /// <summary>
    /// A null pear falls back to the base display; any other pear gets the key/value table.
    /// </summary>
    public override IValueDisplay Show(Data.Pear<MetaData>? pair)
    {
      if (pair == null)
      {
        return base.Show(pair);
      }

      return new Proxy(pair.Item);
    }

    private sealed class Proxy : IValueDisplay
    {
      /// <summary>
      /// Cached per proxy and filled by CreateStrings: the key strings with a trailing colon, the
      /// value strings, and their measured widths.
      /// </summary>
      private string[] _keys;
      private string[] _vals;
      private int[] _keyWidths;
      private int[] _valWidths;
      /// <summary>
      /// A value of -1 marks that the strings have not been measured yet. CreateStrings sets both
      /// fields to at least 1, so measurement runs once per proxy.
      /// </summary>
      private int _maxKeyWidth;
      private int _maxValWidth;
      public Proxy(MetaData? value)
      {
        this.Value = value;
        _maxKeyWidth = _maxValWidth = -1;
      }

      private MetaData? Value { get; }

      public DisplayHeight Height
      {
        get
        {
          if (this.Value == null)
          {
            return DisplayHeight.Compact;
          }
          else
          {
            // The requested height grows with Count, and Draw advances one SizeUnit for each key
            // it paints.
            return DisplayHeight.Custom(Value.Count);
          }
        }
      }

      void IValueDisplay.Draw(Context context, Font font, Color background, ValueDisplayFrame frame)
      {
        if (this.Value == null)
        {
          context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.4f), "null");
          return;
        }

        if (this.Value.Count == 0)
        {
          context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.4f), "empty");
          return;
        }

        // Measurement waits for the first draw because it needs the font. It is skipped on later
        // draws, even if a different font is passed.
        if (_maxKeyWidth < 0)
        {
          this.CreateStrings(font);
        }

        var textCol = background.Contrast(0.8f);
        var keyCol = OpenColor.Approximate(OpenColor.Family.Blue, textCol);
        var inner = frame.Inner;
        var pos = inner.TopLeft;
        using var pen = new Pen(keyCol.WithA(0.3f), 0.5f);
        for (int i = 0; i < _keys.Length; ++i)
        {
          int keyWidth = _keyWidths[i];
          int valWidth = _valWidths[i];
          context.Graphics.DrawText(font, keyCol, pos, _keys[i]);
          var vpos = pos;
          // Values line up in a column just past the widest key. They move left when that column
          // would push them past the right edge, but never further left than the end of their own
          // key. Example with pos.X 10, keyWidth 30, widest key 50 and right edge 200: a value 40
          // wide goes to 60. A value 170 wide would have to start at 30, so it is placed at 40.
          vpos.X = Math.Max(pos.X + keyWidth, Math.Min(pos.X + _maxKeyWidth, inner.Right - valWidth));
          context.Graphics.DrawText(font, textCol, vpos, _vals[i]);
          float left = pos.X + keyWidth + 2;
          float right = vpos.X - 2;
          // A faint leader line joins the key and the value only when more than 6 units separate
          // the key's end from the value's start. In the first example above, it runs from 42 to
          // 58.
          if (left < right - 2)
          {
            float mid = pos.Y + font.LineHeight / 2;
            context.Graphics.DrawLine(pen, left, mid, right, mid);
          }

          pos.Y += DataPanelAttributes.SizeUnit;
        }
      }

      private void CreateStrings(Font font)
      {
        this.Value.GetNamesAndValues(out _keys, out _vals);
        _keyWidths = new int[_keys.Length];
        _valWidths = new int[_vals.Length];
        for (int i = 0; i < _keys.Length; ++i)
        {
          _keys[i] += ":";
          // Each key width covers the appended colon plus 2 units of padding. Both key and value
          // widths are rounded up to whole pixels.
          _keyWidths[i] = (int)Math.Ceiling(font.MeasureString(_keys[i]).Width) + 2;
          _valWidths[i] = (int)Math.Ceiling(font.MeasureString(_vals[i]).Width);
        }

        // Draw calls this only once Count is non-zero. The floor of 1 keeps _maxKeyWidth away from
        // the -1 marker.
        _maxKeyWidth = Math.Max(1, _keyWidths.Max());
        _maxValWidth = Math.Max(1, _valWidths.Max());
      }
    }
  }
}
