/*
 * Keeps one process-wide settings object, Current, in sync with a JSON file named component.json
 * in the RhinoCode directory. The static constructor creates the file if it is missing, loads it,
 * and subscribes to its change events so that edits made outside reload Current. Save writes
 * Current back inside a container that also carries the schema marker. Loading accepts only a
 * document whose "$schema" equals ComponentSchemaV1, and every failure is logged instead of
 * thrown, so Current keeps its previous or default values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;
using Rhino.Runtime.Code.Serialization.Json;

// ReSharper disable MemberCanBeInternal

namespace RhinoCodePlatform.GH;

/// <summary>Provides access to component-specific settings.</summary>
/// <remarks>
/// The <see cref="RhinoCodePlatform.GH.ScriptConfigs.Current"/>
/// is stored in the respective setting file. When the setting
/// file is changed, the configs object gets reloaded.
/// </remarks>
public sealed class ScriptConfigs
{
  /// <summary>
  /// Gets the most recent version of the config schema.
  /// </summary>
  private const string ComponentSchemaV1 =
    "https://files.teltera.com/schemas/rhinocode/component.schema.v1.json";

  private static readonly string s_componentFile = Path.Combine(RhinoCode.Directory, "component.json");
  private static readonly FileStorage s_componentStorage;

  /// <summary>
  /// Gets any current config object.
  /// </summary>
  public static ScriptConfigs Current { get; private set; } = new ScriptConfigs();

  [JsonPropertyName("closeEditorOnSave")]
  public bool CloseEditorOnSave { get; set; }

  /// <summary>
  /// Save all other component configs.
  /// </summary>
  public static void Save()
  {
    // s_hasStorage is false when the file could not be created or opened, and s_componentStorage
    // may then be null, so Save silently does nothing.
    if (!s_hasStorage) return;
    StoreComponent();
  }

  /// <summary>
  /// Load configs from the local stored file.
  /// </summary>
  static void LoadComponent()
  {
    try
    {
      // ReSharper disable once UseObjectOrCollectionInitializer
      var data = StorageCharData.GetCharacters(
        s_componentStorage.Load().Data);

      // A file freshly created by the static constructor is empty, so parsing is skipped and the
      // defaults stay in Current.
      if (!string.IsNullOrEmpty(data))
      {
        var json = JsonStream.Read<
          Dictionary<string, JsonElement>>(data);

        if (json.TryGetValue("$schema", out var schemaElem))
        {
          // The schema value must be a JSON string; any other kind makes Deserialize throw, which
          // is caught and logged below.
          var schema = JsonSerializer.Deserialize<string>(
            schemaElem.GetRawText(), s_jsonOptions);

          if (schema == ComponentSchemaV1)
          {
            RhinoCode.Logger.Info($"Parsing component schema " +
              $"\"{schemaElem}\" in {s_componentFile}");

            // If "configs" is absent, Current is left unchanged rather than reset to defaults.
            if (json.TryGetValue("configs", out var configsElem))
              Current = JsonStream.Read<ScriptConfigs>(configsElem.GetRawText(), s_jsonOptions);
          }
          else
          {
            RhinoCode.Logger.Error($"Unknown component schema " +
              $"\"{schema}\" in {s_componentFile}");
          }
        }
        else
        {
          RhinoCode.Logger.Error("Can not detect component schema in " + s_componentFile);
        }
      }
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error reading component from {s_componentFile} | {ex}");
    }
  }

  /// <summary>
  /// Store configs into the local file.
  /// </summary>
  static void StoreComponent()
  {
    try
    {
      var container = new Dictionary<string, object>
      {
        { "$schema", ComponentSchemaV1 },
        { "configs", Current }
      };

      var json = JsonStream.Write(container, s_jsonOptions);
      // The handler is detached around Store so that this process's own write does not immediately
      // trigger LoadComponent, and it is reattached afterwards.
      s_componentStorage.Changed -= OnConfigStorageChanged;
      s_componentStorage.Store(new StorageCharData(json));
      s_componentStorage.Changed += OnConfigStorageChanged;
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error writing component to {s_componentFile} | {ex}");
    }
  }

  [JsonPropertyName("defaultLanguage")]
  public LanguageSpec DefaultLanguage { get; set; } = LanguageSpec.Any;

  [JsonPropertyName("openConsoleOnEdit")]
  public bool OpenConsoleOnEdit { get; set; } = true;

  [JsonPropertyName("defaultPythonHint")]
  public Guid DefaultPythonHint { get; set; } = Guid.Empty;

  static readonly bool s_hasStorage;
  /// <summary>
  /// Field initializers run before the static constructor body, so these options already exist when
  /// LoadComponent runs from there.
  /// </summary>
  static readonly JsonSerializerOptions s_jsonOptions = new()
  {
    WriteIndented = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
  };

  static ScriptConfigs()
  {
    if (!File.Exists(s_componentFile))
    {
      try
      {
        File.Create(s_componentFile).Close();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error("Error creating component settings | " + ex);
        // Returning here leaves s_componentStorage null and s_hasStorage false.
        return;
      }
    }
    try
    {
      s_componentStorage = new FileStorage(s_componentFile);
      LoadComponent();
      s_componentStorage.Changed += OnConfigStorageChanged;
      s_componentStorage.Events = true;
      // This is set last, only after the storage was opened, loaded and hooked up; if any earlier
      // step throws, Save and the change handler stay inactive.
      s_hasStorage = true;
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error("Error loading component settings | " + ex);
    }
  }

  static void OnConfigStorageChanged(object? sender, StorageChangedEventArgs e)
  {
    if (!s_hasStorage) return;

    LoadComponent();
  }
}
