/*
 * Stores a string-to-int dictionary as XML through XmlSerializer, using a custom IXmlSerializable
 * layout. Serialize copies only the entries of any IDictionary whose key is a string and whose
 * value is an int, then writes them. Deserialize reads the same layout back. Inside the
 * serializer's root element, each pair is written as a dictionary/item/key/value element nest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace RhinoSplash
{
  class SerializableDictionaryStringInt : Dictionary<string, int>, IXmlSerializable
  {
    public static void Serialize(IDictionary dictionary, Stream stream)
    {
      SerializableDictionaryStringInt d = new SerializableDictionaryStringInt();
      if (dictionary != null)
      {
        foreach (DictionaryEntry entry in dictionary)
        {
          var key = entry.Key as string;
          // Entries with a non-string key or a non-int value are dropped rather than raising an
          // error.
          if (key != null && entry.Value is int)
            d[key] = (int)entry.Value;
        }
      }
      XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionaryStringInt));
      serializer.Serialize(stream, d);
    }

    public static IDictionary Deserialize(Stream stream)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionaryStringInt));
      // DTDs are rejected and no external resource is resolved while the stream is parsed.
      var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
      using (XmlReader xmlReader = XmlReader.Create(stream, settings))
      {
        return (SerializableDictionaryStringInt)serializer.Deserialize(xmlReader);
      }
    }

    XmlSchema IXmlSerializable.GetSchema() { return null; }

    void IXmlSerializable.ReadXml(XmlReader reader)
    {
      // The serializer calls ReadXml on the root element. Read steps inside it, and MoveToContent
      // skips whitespace so that ReadStartElement finds the dictionary element.
      reader.Read();
      reader.MoveToContent();
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement("dictionary");
      // An empty dictionary element has no end tag, so the method returns before reading items or
      // an end element.
      if (isEmpty)
        return;
      while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
      {
        reader.ReadStartElement("item");
        string key = reader.ReadElementString("key");
        // A value that is not a valid Int32 makes Parse throw, and the whole deserialization
        // fails. A repeated key makes Add throw as well.
        int value = Int32.Parse(reader.ReadElementString("value"));
        reader.ReadEndElement();
        // This skips whitespace so the loop test sees the next item or the dictionary end tag.
        reader.MoveToContent();
        Add(key, value);
      }
      reader.ReadEndElement();
    }

    void IXmlSerializable.WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement("dictionary");
      foreach (string key in Keys)
      {
        int value = this[key];
        writer.WriteStartElement("item");
        writer.WriteElementString("key", key);
        writer.WriteElementString("value", value.ToString());
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }
  }
}
