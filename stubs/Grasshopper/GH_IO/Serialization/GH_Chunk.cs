// Stand-in for the older node editor's SDK: a named archive chunk (with an index among chunks of
// the same name) holding typed items and child chunks, written to and read from XML and binary.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GH_IO.Types;

namespace GH_IO.Serialization
{
  public class GH_Chunk : GH_IWriter, GH_IReader
  {
    private readonly string m_name;
    private readonly int m_index;
    private readonly Dictionary<string, GH_Item> m_items = new Dictionary<string, GH_Item>();
    private readonly List<GH_Chunk> m_chunks = new List<GH_Chunk>();
    private readonly List<string> m_messages = new List<string>();

    public GH_Chunk(string name) : this(name, -1) { }

    public GH_Chunk(string name, int index)
    {
      m_name = name;
      m_index = index;
    }

    private void Set(string name, object value) => m_items[name] = new GH_Item(name, value);

    public void SetBoolean(string item_name, bool item_value) => Set(item_name, item_value);
    public void SetInt32(string item_name, int item_value) => Set(item_name, item_value);
    public void SetDouble(string item_name, double item_value) => Set(item_name, item_value);
    public void SetString(string item_name, string item_value) => Set(item_name, item_value);
    public void SetGuid(string item_name, Guid item_value) => Set(item_name, item_value);
    public void SetInterval1D(string item_name, GH_Interval1D item_value) => Set(item_name, item_value);
    public void SetDrawingColor(string item_name, Color item_value) => Set(item_name, item_value);
    public void SetDrawingRectangle(string item_name, Rectangle item_value) => Set(item_name, item_value);

    public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);

    public GH_IWriter CreateChunk(string name, int index)
    {
      var chunk = new GH_Chunk(name, index);
      m_chunks.Add(chunk);
      return chunk;
    }

    public IEnumerable<GH_IReader> Chunks => m_chunks;

    public bool ItemExists(string name) => m_items.ContainsKey(name);
    public GH_Item FindItem(string name) => m_items.TryGetValue(name, out var item) ? item : null;

    public bool GetBoolean(string name) => Item<bool>(name);
    public int GetInt32(string name) => Item<int>(name);
    public long GetInt64(string name) => Item<long>(name);
    public double GetDouble(string name) => Item<double>(name);
    public string GetString(string name) => Item<string>(name);
    public Guid GetGuid(string name) => Item<Guid>(name);
    public GH_Interval1D GetInterval1D(string name) => Item<GH_Interval1D>(name);
    public Color GetDrawingColor(string name) => Item<Color>(name);
    public Rectangle GetDrawingRectangle(string name) => Item<Rectangle>(name);
    /// <summary>
    /// No setter or parser here stores a Bitmap, so this cannot return an image, while the editor's
    /// archives do store bitmaps.
    /// </summary>
    public Bitmap GetDrawingBitmap(string name) => Item<Bitmap>(name);

    public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
    public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
    public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
    public bool TryGetGuid(string name, ref Guid value) => TryGet(name, ref value);

    public GH_IReader FindChunk(string name) => m_chunks.FirstOrDefault(c => c.m_name == name);
    public GH_IReader FindChunk(string name, int index) => m_chunks.FirstOrDefault(c => c.m_name == name && c.m_index == index);

    public void AddMessage(string message, GH_Message_Type type) => m_messages.Add(type + ": " + message);

    private bool TryGet<T>(string name, ref T value)
    {
      if (!(m_items.TryGetValue(name, out var item) && item.InternalData is T data))
        return false;
      value = data;
      return true;
    }

    private T Item<T>(string name)
    {
      if (!m_items.TryGetValue(name, out var item))
        throw new KeyNotFoundException("Archive item '" + name + "' does not exist in chunk '" + m_name + "'");
      return (T)item.InternalData;
    }

    protected void Clear()
    {
      m_items.Clear();
      m_chunks.Clear();
    }

    internal XElement ToXml()
    {
      var element = new XElement("chunk", new XAttribute("name", m_name));
      if (m_index >= 0)
        element.Add(new XAttribute("index", m_index));
      foreach (var item in m_items.Values)
        element.Add(new XElement("item", new XAttribute("name", item.Name), new XAttribute("type", item.InternalData.GetType().Name), Format(item.InternalData)));
      foreach (var chunk in m_chunks)
        element.Add(chunk.ToXml());
      return element;
    }

    internal void FromXml(XElement element)
    {
      foreach (var item in element.Elements("item"))
        Set((string)item.Attribute("name"), Parse((string)item.Attribute("type"), item.Value));
      foreach (var child in element.Elements("chunk"))
      {
        var chunk = new GH_Chunk((string)child.Attribute("name"), (int?)child.Attribute("index") ?? -1);
        chunk.FromXml(child);
        m_chunks.Add(chunk);
      }
    }

    internal void Write(BinaryWriter writer)
    {
      writer.Write(m_items.Count);
      foreach (var item in m_items.Values)
      {
        writer.Write(item.Name);
        writer.Write(item.InternalData.GetType().Name);
        writer.Write(Format(item.InternalData));
      }
      writer.Write(m_chunks.Count);
      foreach (var chunk in m_chunks)
      {
        writer.Write(chunk.m_name);
        writer.Write(chunk.m_index);
        chunk.Write(writer);
      }
    }

    internal void Read(BinaryReader reader)
    {
      for (int i = reader.ReadInt32(); i > 0; i--)
      {
        var name = reader.ReadString();
        var type = reader.ReadString();
        Set(name, Parse(type, reader.ReadString()));
      }
      for (int i = reader.ReadInt32(); i > 0; i--)
      {
        var chunk = new GH_Chunk(reader.ReadString(), reader.ReadInt32());
        chunk.Read(reader);
        m_chunks.Add(chunk);
      }
    }

    private static string Format(object value)
    {
      switch (value)
      {
        case GH_Interval1D i: return i.a.ToString("R", CultureInfo.InvariantCulture) + ";" + i.b.ToString("R", CultureInfo.InvariantCulture);
        case Color c: return c.ToArgb().ToString(CultureInfo.InvariantCulture);
        case Rectangle r: return string.Join(";", r.X, r.Y, r.Width, r.Height);
        case double d: return d.ToString("R", CultureInfo.InvariantCulture);
        default: return Convert.ToString(value, CultureInfo.InvariantCulture);
      }
    }

    private static object Parse(string type, string text)
    {
      switch (type)
      {
        case nameof(Boolean): return bool.Parse(text);
        case nameof(Int32): return int.Parse(text, CultureInfo.InvariantCulture);
        case nameof(Int64): return long.Parse(text, CultureInfo.InvariantCulture);
        case nameof(Double): return double.Parse(text, CultureInfo.InvariantCulture);
        case nameof(Guid): return new Guid(text);
        case nameof(GH_Interval1D):
          var parts = text.Split(';');
          return new GH_Interval1D(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        case nameof(Color): return Color.FromArgb(int.Parse(text, CultureInfo.InvariantCulture));
        case nameof(Rectangle):
          var r = Array.ConvertAll(text.Split(';'), v => int.Parse(v, CultureInfo.InvariantCulture));
          return new Rectangle(r[0], r[1], r[2], r[3]);
        default: return text;
      }
    }
  }
}
