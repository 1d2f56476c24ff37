/*
 * Persists a serializable settings object as indented JSON text in the storage inherited from
 * PersistentConfigs. Loading turns the stored character data into a string, reads an optional
 * "$schema" entry, then lets the instance read the rest from the same reader. Storing writes the
 * schema entry, unless it is empty, before the instance's own data, then saves the UTF-8 text. The
 * two virtual overloads that take a reader or writer are hooks a subclass can override to change
 * how the instance is read or written, while the schema handling stays the same.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Serialization.Json;

// ReSharper disable once CheckNamespace
namespace Rhino.Runtime.Code.Editor.Models
{
  public class PersistentConfigsJson<TSerializable> : PersistentConfigs<TSerializable>
    where TSerializable : ISerializable
  {
    public const string PERFS_KEY_SCHEMA = "$schema";

    /// <summary>
    /// These options are shared by reading and writing, and null values are left out when writing.
    /// GetOptions returns this same instance, so changes made through it affect later loads and
    /// stores.
    /// </summary>
    protected JsonSerializerOptions m_jsonOptions = new JsonSerializerOptions { WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

    public PersistentConfigsJson(string settingsFile, PersistentConfigsSchema schema, bool? storageEvents = null, StorageEventFilter? storageEventFilter = null)
      : base(settingsFile, schema, storageEvents, storageEventFilter) { }

    public JsonSerializerOptions GetOptions()
    {
      return m_jsonOptions;
    }

    protected virtual void LoadConfigs(PersistentConfigsSchema schema, TSerializable instance, JsonStreamReader reader)
    {
      instance.Read(reader);
    }

    protected virtual void StoreConfigs(PersistentConfigsSchema schema, TSerializable instance, JsonStreamWriter writer)
    {
      instance.Write(writer);
    }

    /// <inheritdoc />
    protected override PersistentConfigsSchema LoadConfigs(StorageState state, TSerializable instance)
    {
      string json = StorageCharData.GetCharacters(state.Data);
      // Empty or whitespace-only stored text means there is nothing to load: the instance is left
      // untouched and the empty schema is returned.
      if (string.IsNullOrWhiteSpace(json))
        return PersistentConfigsSchema.Empty;

      using JsonStreamReader reader = JsonStream.GetReader(json, m_jsonOptions);

      // The schema is read before the instance so it can be passed to the overridable hook. When
      // there is no "$schema" key, GetConfigsSchema yields the empty schema.
      PersistentConfigsSchema schema = GetConfigsSchema(reader);
      LoadConfigs(schema, instance, reader);

      return schema;
    }

    /// <inheritdoc />
    protected override void StoreConfigs(PersistentConfigsSchema schema, TSerializable instance)
    {
      // Any failure while serializing or storing is logged with the settings file and swallowed,
      // so callers never get an exception from this method.
      try
      {
        using MemoryStream stream = new MemoryStream();
        // The writer has its own using block so it is disposed before the stream's bytes are taken
        // below.
        using (JsonStreamWriter writer = JsonStream.GetWriter(stream, m_jsonOptions))
        {
          if (schema != PersistentConfigsSchema.Empty)
            writer.Write(PERFS_KEY_SCHEMA, schema);

          StoreConfigs(schema, instance, writer);
        }

        // MemoryStream.ToArray copies the whole buffer whatever Position is, so the rewind does
        // not change the result.
        stream.Position = 0; //rewind
        string json = Encoding.UTF8.GetString(stream.ToArray());
        m_storage.Store(new StorageCharData(json));
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error writing settings to {m_file} | {e}");
      }
    }

    protected PersistentConfigsSchema GetConfigsSchema(JsonStreamReader reader)
    {
      return reader.TryRead(PERFS_KEY_SCHEMA, out PersistentConfigsSchema schema)
        ? schema
        : PersistentConfigsSchema.Empty;
    }
  }
}
