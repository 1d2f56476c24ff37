// Stand-in for the older node editor's SDK: a named archive chunk holding typed items and child
// chunks, written to and read from XML.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using GH_IO.Types;

namespace GH_IO.Serialization
{
  public class GH_LooseChunk : GH_IWriter, GH_IReader
  {
    private readonly string m_name;
    private readonly Dictionary<string, object> m_items = new Dictionary<string, object>();
    private readonly List<GH_LooseChunk> m_chunks = new List<GH_LooseChunk>();
    private readonly List<string> m_messages = new List<string>();

    public GH_LooseChunk(string name)
    {
      m_name = name;
    }

    public void SetBoolean(string item_name, bool item_value) => m_items[item_name] = item_value;
    public void SetInt32(string item_name, int item_value) => m_items[item_name] = item_value;
    public void SetDouble(string item_name, double item_value) => m_items[item_name] = item_value;
    public void SetString(string item_name, string item_value) => m_items[item_name] = item_value;
    public void SetInterval1D(string item_name, GH_Interval1D item_value) => m_items[item_name] = item_value;
    public void SetDrawingColor(string item_name, Color item_value) => m_items[item_name] = item_value;

    public GH_IWriter CreateChunk(string name)
    {
      var chunk = new GH_LooseChunk(name);
      m_chunks.Add(chunk);
      return chunk;
    }

    public bool ItemExists(string name) => m_items.ContainsKey(name);
    public bool GetBoolean(string name) => Item<bool>(name);
    public int GetInt32(string name) => Item<int>(name);
    public double GetDouble(string name) => Item<double>(name);
    public string GetString(string name) => Item<string>(name);
    public GH_Interval1D GetInterval1D(string name) => Item<GH_Interval1D>(name);
    public Color GetDrawingColor(string name) => Item<Color>(name);

    public bool TryGetInt32(string name, ref int value)
    {
      if (!(m_items.TryGetValue(name, out var item) && item is int i))
        return false;
      value = i;
      return true;
    }

    public GH_IReader FindChunk(string name) => m_chunks.FirstOrDefault(c => c.m_name == name);

    public void AddMessage(string message, GH_Message_Type type) => m_messages.Add(type + ": " + message);

    private T Item<T>(string name)
    {
      if (!m_items.TryGetValue(name, out var item))
        throw new KeyNotFoundException("Archive item '" + name + "' does not exist in chunk '" + m_name + "'");
      return (T)item;
    }

    public string Serialize_Xml() => ToXml().ToString();

    public void Deserialize_Xml(string xml)
    {
      m_items.Clear();
      m_chunks.Clear();
      FromXml(XElement.Parse(xml));
    }

    private XElement ToXml()
    {
      var element = new XElement("chunk", new XAttribute("name", m_name));
      foreach (var item in m_items)
        element.Add(new XElement("item", new XAttribute("name", item.Key), new XAttribute("type", item.Value.GetType().Name), Format(item.Value)));
      foreach (var chunk in m_chunks)
        element.Add(chunk.ToXml());
      return element;
    }

    private void FromXml(XElement element)
    {
      foreach (var item in element.Elements("item"))
        m_items[(string)item.Attribute("name")] = Parse((string)item.Attribute("type"), item.Value);
      foreach (var child in element.Elements("chunk"))
      {
        var chunk = new GH_LooseChunk((string)child.Attribute("name"));
        chunk.FromXml(child);
        m_chunks.Add(chunk);
      }
    }

    private static string Format(object value)
    {
      switch (value)
      {
        case GH_Interval1D i: return i.a.ToString("R", CultureInfo.InvariantCulture) + ";" + i.b.ToString("R", CultureInfo.InvariantCulture);
        case Color c: return c.ToArgb().ToString(CultureInfo.InvariantCulture);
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
        case nameof(Double): return double.Parse(text, CultureInfo.InvariantCulture);
        case nameof(GH_Interval1D):
          var parts = text.Split(';');
          return new GH_Interval1D(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        case nameof(Color): return Color.FromArgb(int.Parse(text, CultureInfo.InvariantCulture));
        default: return text;
      }
    }
  }
}
