using System;
using System.IO;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization.Json;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Models;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Represents the saved editor configs.
/// </summary>
public class MainEditorState<TEditor> : AspectState<TEditor>
    where TEditor : IMainEditor
{
    protected static readonly PersistentConfigsSchema s_schemaV1 = new("https://files.teltera.com/schemas/rhinocode/editor.schema.v1.json");
    protected static readonly PersistentConfigsSchema s_schemaV2 = new("https://files.teltera.com/schemas/rhinocode/editor.schema.v2.json");
    protected readonly EditorPrefs m_prefs;
    protected readonly string m_v1File;

    /// <summary>
    /// Deserializes the V1 options from a file with its reader and stores the preferences.
    /// </summary>
    public static void TryPortLegacy(IEditor editor, EditorPrefs prefs, Version version)
    {
        // A temporary state built from the version locates the same files the editor's own state
        // would use.
        var prefsLegacy = new MainEditorState<IMainEditor>(prefs, version);
        if (prefsLegacy.TryFindLegacy(out var reader, out var schema)
            && schema.Equals(s_schemaV1))
        {
            using (reader)
            {
                editor.Options.TryReadLegacy(reader);
                editor.StorePrefs(prefs);
                // Here only options and preferences are ported, and the result of storing them is
                // ignored.
                _ = prefs.TryStore();
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MainEditorState"/> class.
    /// </summary>
    public MainEditorState(EditorPrefs prefs, string settingsFile)
        : base(settingsFile, s_schemaV2)
    {
        m_prefs = prefs;
        // The legacy file has no version in its name, unlike the per-major-version file passed to
        // the base state.
        m_v1File = Path.Combine(RhinoCode.Directory, "editor.json");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MainEditorState"/> class.
    /// </summary>
    public MainEditorState(EditorPrefs prefs, Version version)
        : this(prefs, Path.Combine(RhinoCode.Directory, $"editor.v{version.Major}.json"))
    { }

    /// <summary>
    /// Fills the given editor instance with some stored configs.
    /// </summary>
    public override async Task<bool> TryLoadAsync(TEditor editor)
    {
        // Check if any legacy content is available
        if (TryFindLegacy(out var reader, out var schema)
            && schema.Equals(s_schemaV1))
        {
            using (reader)
            {
                await TryPortV1Async(editor, reader, m_prefs);
                // The V2 file is not read after a port; the editor already holds the migrated
                // state.
                return true;
            }
        }

        return base.TryLoad(editor);
    }

    /// <summary>
    /// Fills the given editor instance with some stored configs (synchronously).
    /// </summary>
    public override bool TryLoad(TEditor editor)
    {
        // Check if any legacy content is available
        if (TryFindLegacy(out var reader, out var schema)
            && schema.Equals(s_schemaV1))
        {
            using (reader)
            {
                // The port result is discarded; finding a V1 file counts as loaded even if porting
                // fails.
                _ = TryPortV1(editor, reader, m_prefs);
                return true;
            }
        }

        return base.TryLoad(editor);
    }

    /// <summary>
    /// Deserializes the V1 settings from a file with its reader, potentially 
    /// storing both the config and the preferences.
    /// </summary>
    protected async Task<bool> TryPortV1Async(TEditor editor, JsonStreamReader reader, EditorPrefs prefs)
    {
        // Short-circuit order matters: preferences and the V2 file are stored only after the
        // legacy read succeeds, so a failed read leaves no V2 file and the port is retried next
        // session.
        return await TryReadV1Async(editor, reader)
               && TryStorePrefs(editor, prefs)
               && TryStore(editor);
    }

    /// <summary>
    /// Deserializes the V1 settings from a file with its reader, potentially 
    /// storing both the config and the preferences.
    /// </summary>
    protected bool TryPortV1(TEditor editor, JsonStreamReader reader, EditorPrefs prefs)
    {
        return TryReadV1(editor, reader)
               && TryStorePrefs(editor, prefs)
               && TryStore(editor);
    }

    /// <summary>
    /// Store the V2 preferences to file.
    /// </summary>
    protected static bool TryStorePrefs(TEditor editor, EditorPrefs prefs)
    {
        // Existing preferences win: when any are already stored, the legacy editor state is not
        // written over them, and the port still counts as successful.
        if (prefs.Count > 0) { return true; }

        editor.StorePrefs(prefs);

        // A failed preference write is ignored; the port result depends only on reading the legacy
        // data and storing the configs.
        _ = prefs.TryStore();
        return true;
    }

    /// <summary>
    /// Deserializes the V1 settings from a file with its reader.
    /// </summary>
    protected static async Task<bool> TryReadV1Async(TEditor editor, JsonStreamReader reader)
    {
        editor.Publisher.TryReadLegacy(reader);
        editor.Options.TryReadLegacy(reader);

        var success = true;
        var workspaces = reader.ReadArray<LegacyEditorWorkspace>("workspaces");
        for (var i = 0; i < workspaces.Length; i++)
        {
            var workspace = workspaces[i];
            // Only the workspace whose last editor matches this editor's config id is ported;
            // others in the legacy file are skipped, and no match still counts as success.
            if (!workspace.LastEditor.Id.Equals(editor.Configs.Id)) { continue; }

            success = success
                      && await TryReadLegacyWorkspaceAsync(editor, workspace);
            break;
        }

        return success;
    }

    /// <summary>
    /// Deserializes the V1 settings from a file with its reader.
    /// </summary>
    protected static bool TryReadV1(TEditor editor, JsonStreamReader reader)
    {
        // The synchronous path reads nothing and reports failure, so the synchronous load cannot
        // port legacy settings.
        return false;
    }

    /// <summary>
    /// Deserializes the legacy workspace settings using the given reader.
    /// </summary>
    protected static async Task<bool> TryReadLegacyWorkspaceAsync(IMainEditor editor, LegacyEditorWorkspace workspace)
    {
        try
        {
            editor.Codes.TryReadLegacy(workspace);

            if (workspace.State.ExplorerFolder is { } uriFolder)
            {
                await editor.Explorer.Open(uriFolder);
            }
            if (workspace.State.TemplatesFolder is { } uriTemplates)
            {
                await editor.Templates.Open(uriTemplates);
            }
            if (workspace.State.ExamplesFolder is { } uriExamples)
            {
                await editor.Examples.Open(uriExamples);
            }
            if (workspace.State.TestsFolder is { } uriTests)
            {
                await editor.Tests.Open(uriTests);
            }

            editor.Recents.Codes.SetExisting(workspace.RecentCodes);
            // Each legacy value that is null keeps the editor's current value rather than clearing
            // it.
            editor.Bounds = workspace.Style.Window ?? editor.Bounds;
            editor.ShowBrowser = workspace.Options.ShowBrowser ?? editor.ShowBrowser;
            editor.ShowConsole = workspace.Options.ShowConsole ?? editor.ShowConsole;
            return true;
        }
        catch (Exception e)
        {
            // Any failure while opening folders or applying state is logged and reported as false,
            // so the V2 file is not written.
            RhinoCode.Logger.Error($"Error reading legacy workspace | {e}");
        }

        return false;
    }

    protected bool TryFindLegacy(out JsonStreamReader reader, out PersistentConfigsSchema schema)
    {
        reader = null;
        schema = null;
        
        // Migration runs only while the versioned settings file is absent; once a V2 file exists
        // the legacy file is never read again, so porting happens at most once.
        if (File.Exists(m_file)) { return false; }

        // Look for the v1 file
        if (!File.Exists(m_v1File)
            || !TryLoadFile(m_v1File, out var storage))
        {
            return false;
        }

        // A blank legacy file reports the Empty schema but returns false, so callers fall back to
        // the normal load instead of porting nothing.
        var str = storage.Data.GetCharacters();
        if (string.IsNullOrWhiteSpace(str))
        {
            schema = PersistentConfigsSchema.Empty;
            return false;
        }

        reader = JsonStream.GetReader(str, m_jsonOptions);

        // Read the schema data
        schema = GetConfigsSchema(reader);
        // On true the caller owns the reader and must dispose it; the schema is only read here,
        // not checked against V1.
        return true;
    }
}
