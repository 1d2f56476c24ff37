/*
 * Holds editor preferences as keyed elements, loaded from editor.settings.json in the RhinoCode
 * directory when constructed, through the nested P store. TryStore writes them back and raises
 * Stored. P also watches the file, and on each on-disk modification it reloads and raises Stored.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace RhinoCodeEditor.Aspects
{
  public class EditorPrefs : AspectPrefs
  {
    protected static readonly PersistentConfigsSchema s_schemaV2 = new("https://files.example/schemas/rhinocode/editor.schema.v2.json");

    public static EditorPrefs Shared { get; } = new();

    public event Action<EditorPrefs> Stored;

    protected readonly P s_configs;

    public EditorPrefs() : base(new KeyComparer())
    {
      // The store takes this instance, so it is created before TryLoad fills the elements.
      s_configs = new(this, Path.Combine(RhinoCode.Directory, "editor.settings.json"));

      s_configs.TryLoad(this);
    }

    public bool TryStore()
    {
      if (s_configs.TryStore(this))
      {
        // Listeners hear only about successful writes; a failed store returns false silently.
        OnPrefsChanged();

        return true;
      }

      return false;
    }

    public override void Read(IReader reader)
    {
      base.Read(reader);

      // Drops the "$schema" entry read from the file so it is not kept as a preference.
      m_elements.Remove("$schema");
    }

    protected override IWriter CreateWriter(Stream stream) => JsonStream.GetWriter(stream, s_configs.GetOptions());

    protected override Element ToElement(Stream stream) => JsonStream.ToElement(stream, s_configs.GetOptions());

    protected virtual void OnPrefsChanged()
    {
      // A throwing subscriber is logged instead of propagated, so storing or reloading still
      // finishes.
      try
      {
        Stored?.Invoke(this);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error triggering prefs changed | {ex}");
      }
    }

    protected class P : PersistentConfigsJson<AspectPrefs>
    {
      protected readonly EditorPrefs m_prefs;

      public P(EditorPrefs prefs, string settingsFile) : base(settingsFile, s_schemaV2, true, null)
      {
        m_prefs = prefs;
      }

      protected override void BeginStorageChanged(FileStorage storage) => storage.Changed += OnConfigsStorageChanged;

      protected override void EndStorageChanged(FileStorage storage) => storage.Changed -= OnConfigsStorageChanged;

      protected virtual void OnConfigsStorageChanged(object sender, StorageChangedEventArgs e)
      {
        // Only Modified changes reload; other change kinds are ignored.
        if (e.Kind is StorageChangeKind.Modified)
        {
          // The reload and notification run through the Eto application's Invoke.
          Eto.Forms.Application.Instance.Invoke(() =>
          {
            TryLoad(m_prefs);

            m_prefs.OnPrefsChanged();
          });
        }
      }
    }

    protected class KeyComparer : IComparer<string>
    {
      public int Compare(string x, string y)
      {
        // "$schema" sorts ahead of any other key, e.g. Compare("$schema", "a") is -1.
        if (x is "$schema")
        {
          return -1;
        }
        else if (y is "$schema")
        {
          return 1;
        }

        // Other keys use culture-sensitive string.CompareTo.
        return x.CompareTo(y);
      }
    }
  }
}
