using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Plugin;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Languages.GH1.Params;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using Result = Rhino.Commands.Result;

namespace RhinoCodePlatform.PriviZa.Languages.GH1;

/// <summary>
/// Represent a Grasshopper document wrapped as a <see cref="ICode"/> that can be executed as a method script, or a command script.
/// </summary>
public sealed class Grasshopper1Code : Code
{
    /// <summary>
    /// Represents the state of a <see cref="Grasshopper1Code"/> serialization.
    /// </summary>
    public sealed class Grasshopper1CodeState : CodeState
    {
        /// <summary>
        /// Gets the Grasshopper archive.
        /// </summary>
        public GH_Archive Archive { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="Grasshopper1CodeState"/>.
        /// </summary>
        public Grasshopper1CodeState(ICode code, GH_Archive archive)
            : base(code)
        {
            Archive = archive;
        }
    }

    /// <summary>
    /// Represents a serializer for <see cref="Grasshopper1Code"/> instances.
    /// </summary>
    public sealed class Grasshopper1Serializer : CodeStorageSerializer<Grasshopper1Code, Grasshopper1CodeState>
    {
        /// <inheritdoc />
        public override StorageData Write(Grasshopper1Code code, StorageState currentState, StorableSerializerContext context)
        {
            // Saves only the archive; the cached document and any live editor changes are not part
            // of what gets written.
            return GH_ArchiveIO.WriteArchive(currentState, code.Archive);
        }

        /// <inheritdoc />
        public override Grasshopper1CodeState Read(StorageState currentState, ICode code)
        {
            return new Grasshopper1CodeState(code, GH_ArchiveIO.ReadArchive(currentState, currentState.Uri));
        }

        /// <inheritdoc />
        public override void Read(Grasshopper1Code code, StorageState currentState)
        {
            code.Archive = GH_ArchiveIO.ReadArchive(currentState, currentState.Uri);
        }
    }

    /// <summary>
    /// Built lazily by TryEnsureDoc from Archive and kept across runs until ExpireCache disposes
    /// it.
    /// </summary>
    private GH_Document _cache;

    /// <summary>
    /// Gets the Grasshopper document (archive) content.
    /// </summary>
    public GH_Archive Archive { get; private set; } = null!;

    /// <summary>
    /// Initializes a new instance of <see cref="Grasshopper1Code"/>.
    /// </summary>
    public Grasshopper1Code(ILanguage lang)
        : base(lang)
    {
        // Set before any archive is assigned, so storage reads can fill Archive through the
        // serializer.
        m_storageSerializer = new Grasshopper1Serializer();
    }

    /// <summary>
    /// Initializes a new instance of <see cref="Grasshopper1Code"/>.
    /// </summary>
    public Grasshopper1Code(ILanguage lang, GH_Archive archive)
        : this(lang)
    {
        Archive = archive;
    }

    /// <inheritdoc />
    protected override void BeginStreams(RunContext context)
    {
    }

    /// <inheritdoc />
    protected override void EndStreams(RunContext context)
    {
    }

    #region Editing

    /// <inheritdoc />
    public override ITextEditor? Edit<TControl>(EditorOptions options, EditorTheme theme)
    {
        OpenDocumentInGH();

        // Move focus to where the script component is.
        var ghDocument = Instances.ActiveDocument;
        if (ghDocument is not null)
        {
            // The lookup uses this code's Id, so the zoom only happens when the opened document
            // holds an object with that id.
            var found = ghDocument.FindObject(Id, true);
            if (found is not null)
            {
                var bounds = found.Attributes.Bounds;
                var location = new PointF(bounds.X + 0.5f * bounds.Width, bounds.Top + 0.5f * bounds.Height);
                var iconView = new GH_NamedView("zui_zoom", location, 3.0f, GH_NamedViewType.SingleFrame);
                // Zooms to three times magnification around the centre of the object's bounds,
                // animating over 400 milliseconds.
                iconView.SetToViewport(Instances.ActiveCanvas, 400);
            }
        }
        
        // Not an editor at a code level.
        return null;
    }

    private void OpenDocumentInGH()
    {
        var ghInterface = new GH_RhinoScriptInterface();
        // A stored script is opened from its file; an unsaved one is shown from the in-memory
        // document instead.
        if (Storage?.Uri is not null)
        {
            ghInterface.ShowEditor();
            ghInterface.OpenDocument(Storage.Uri!.ToNormPath());
        }
        else
        {
            if (TryEnsureDoc(out var ghDocument))
            {
                ghInterface.ShowEditor();
                
                // Add doc to view as a new document.
                Instances.DocumentServer.AddDocument(ghDocument);
                Instances.ActiveCanvas.Document = ghDocument;
                // Marked modified because this document has no file behind it, so the editor
                // should treat it as unsaved.
                Instances.ActiveCanvas.Document.IsModified = true;
                Instances.ActiveCanvas.Refresh();
            }
            else
            {
                // Reached only when there is no storage uri and no document could be built from
                // Archive.
                throw new LanguageException(Localization.LocalizeString("Script does not have valid uri", 1));
            }
        }
#if WINFORMS // the editor window is a Windows Forms form: only in builds on the older SDK's Windows Forms build
        Instances.DocumentEditor?.Focus();
#endif
    }

    #endregion

    #region Build and Cache

    /// <inheritdoc />
    public override bool IsCached()
    {
        return _cache is not null;
    }

    /// <inheritdoc />
    public override bool IsCached(BuildContext context)
    {
        return IsCached();
    }

    /// <inheritdoc />
    public override void ExpireCache()
    {
        // Disposing before clearing means a cached document that is still shown in the editor is
        // torn down too.
        _cache?.Dispose();
        _cache = null;
    }

    /// <inheritdoc />
    public override ReadOnlyContextOptions GetContextOptionsDefaults()
    {
        var defaults = new Dictionary<string, object>
        {
            ["grasshopper.runner.asCommand"] = false
        };
        return new ReadOnlyContextOptions(defaults);
    }

    #endregion
    
    #region Execute

    /// <inheritdoc />
    protected override void Compile(BuildContext context)
    {
        // Unsupported! Artifact from a different world.
    }

    // Grasshopper is old and requires a thread to run on. Creating a new thread ourselves here is causing a
    // 'STAThread' to be needed, but we're in a thread-pool thread here. Therefore the easiest way is just to wrap
    // the current execute method in a Task.Run, and hope that threads are pooled effectively so we can get a
    // 'STAThread' from one of them.
    /// <inheritdoc />
    protected override Task ExecuteAsync(RunContext context)
    {
        // Execute runs on a thread-pool thread and blocks it until the solution finishes.
        return Task.Run(() => Execute(context));
    }

    /// <inheritdoc />
    protected override void Execute(RunContext context)
    {
        if (!TryEnsureGrasshopper(out var scriptInterface))
        {
            throw new ExecuteException(Localization.LocalizeString("Error loading Grasshopper", 18));
        }

        // The storage state of the context wins over the cache, so a changed file is reloaded
        // instead of running the stale cached document.
        if (!TryEnsureDoc(context, out var ghDoc))
        {
            throw new ExecuteException(Localization.LocalizeString("Error extracting Grasshopper document", 2));
        }
        
        // Execute
        if (context.Options.Get("grasshopper.runner.asCommand", false))
        {
            // Ensure doc is enabled in case the Editor has been loaded, or if reusing a cached doc.
            ghDoc.Enabled = true;
            ghDoc.EventServer.Enabled = true;
            // Clears stale solution data, so a reused cached document solves from scratch for each
            // command run.
            Grasshopper1.ExpireCache(ghDoc);
            RunAsCommand(context, ghDoc, scriptInterface, this);

            // Only clean-up doc and expire caching when in automatic doc mode.
            if (ghDoc.Properties.KeepOpen)
            {
                // Keep doc enabled! This case might originate from a view being open.
                return;
            }
            
            // Disabling the document and then dropping the cache keeps a finished command document
            // from reacting to events or running again.
            ghDoc.EventServer.Enabled = false;
            ghDoc.Enabled = false;
            ExpireCache();
        }
        else
        {
            RunAsScript(context, ghDoc);
        }
    }

    private static void RunAsCommand(RunContext context, GH_Document ghDoc, GH_RhinoScriptInterface scriptInterface, Code target)
    {
        var command = context.Inputs.Get<Command>("__rhino_command__");
        var runMode = context.Inputs.Get<RunMode>("__rhino_runmode__");
        // The document's own Rhino document wins; the one passed in from the command is only a
        // fallback.
        var doc = ghDoc.RhinoDocument ?? context.Inputs.Get<RhinoDoc>("__rhino_doc__");
        
        // Ensure that the script is aware of the command/rhino state.
        foreach (var obj in ghDoc.Objects.OfType<IScriptCommand>())
        {
            if (obj is IScriptCommandProxy proxyCmd)
            {
                // Proxy components get this code object, so their exit code can be read back once
                // the command finishes.
                proxyCmd.SetCode(target);
            }

            obj.SetArguments(command, doc, runMode);
        }

        Result result = scriptInterface.RunInCommandContext(ghDoc, command, doc, runMode);

        // Extract exit code from proxied command code object.
        foreach (var obj in ghDoc.Objects.OfType<IScriptObject>())
        {
            if (obj.TryGetCode(out var code) && code.TryGetLastExitCode(out var exitCode))
            {
                // The last script object with an exit code overrides the result from the
                // interface; with several, document order decides.
                result = (Result)exitCode;
            }
        }

        // It seems the GH_RhinoScriptInterface doesn't necessarily return a proper result.
        if (result == Result.Success && TryCaptureMessages(context, ghDoc, out var errors))
        {
            RhinoCode.Logger.Error($"Error running grasshopper command \"{command.EnglishName}\" | {errors}");
            RhinoApp.WriteLine(errors.TrimEnd());
            result = Result.Failure;
        }

        context.Outputs.Set("__rhino_command_result__", result);
    }

    private static void RunAsScript(RunContext context, GH_Document ghDoc)
    {
        var inputParams = Grasshopper1.GetInputs(ghDoc).ToArray();
        var outputParams = Grasshopper1.GetOutputs(ghDoc).ToArray();
        
        // Assign inputs, and ensure outputs are expired.
        foreach (var param in inputParams)
        {
            // Inputs are assigned before outputs are expired, and both happen before solving, so
            // the solution sees the new values.
            param.SetFrom(context);
        }
        foreach (var param in outputParams)
        {
            param.Expire();
        }
        
        // Only expire scene on explicit request.
        var expireAll = context.Options.Get<bool>("grasshopper.runner.expireAll", false);
        
        // Solve and assign sync
        ghDoc.Enabled = true;
        ghDoc.EventServer.Enabled = true;
        // Preview is turned off so a silent solution draws nothing in the viewports.
        ghDoc.PreviewMode = GH_PreviewMode.Disabled;
        // Without expireAll only the objects expired by the new inputs are solved again; true
        // solves every object.
        ghDoc.NewSolution(expireAll, GH_SolutionMode.Silent);
        ghDoc.EventServer.Enabled = false;
        ghDoc.Enabled = false;
        
        // Check error state.
        if (TryCaptureMessages(context, ghDoc, out var errors))
        {
            // Outputs are never set when errors are found, so callers do not get partial results.
            throw new ExecuteException(errors);
        }
        
        foreach (var param in outputParams)
        {
            param.SetTo(context);
        }
        
        // Push additional outputs
        string outputDocKey = context.Options.Get<string>("grasshopper.runner.extractDoc", string.Empty);
        if (!string.IsNullOrEmpty(outputDocKey))
        {
            context.Outputs.Set(outputDocKey, ghDoc);
        }
    }

    /// <inheritdoc />
    protected override void OnTextChanged(TextChange args)
    {
        base.OnTextChanged(args);
        if (args.Success && GH_ArchiveIO.TryReadArchive(new StorageState(Uri, new StorageCharData(Text), StorageEvent.Changed), out var archive))
        {
            Archive = archive;
        }
    }

    /// <inheritdoc />
    protected override void OnStorageSet(CodeStorageSetEventArgs args)
    {
        base.OnStorageSet(args);
        if (Storage is null)
        {
            if (_cache is not null)
            {
                // Once storage is detached, the cached document no longer points at the old file
                // path.
                _cache.FilePath = string.Empty;
            }
        }
    }

    #endregion
    
    #region Utilities

    private static bool TryCaptureMessages(RunContext context, GH_Document ghDoc, out string? errors)
    {
        errors = null;
        // With skipErrors set, runs never report component messages as failures.
        if (context.Options.Get<bool>("grasshopper.runner.skipErrors", false))
        {
            return false;
        }

        bool failed = false;
        bool warningAsErrors = context.Options.Get<bool>("grasshopper.runner.warningsAreErrors", false);
        
        // Aggregate runtime messages from components
        var builder = new StringBuilder();
        foreach (var activeObj in ghDoc.Objects.OfType<IGH_ActiveObject>())
        {
            // The |= keeps gathering messages from every component after the first failure, so the
            // text lists them all.
            failed |= TryAggregateErrors(activeObj, builder, warningAsErrors);
        }

        if (failed)
        {
            errors = builder.ToString();
            return true;
        }

        return false;
    }

    private static bool TryEnsureGrasshopper(out GH_RhinoScriptInterface scriptInterface)
    {
        // Load grasshopper
        var grasshopperInter = new GH_RhinoScriptInterface();
        // Always returns true; a load failure surfaces as an exception, not as false.
        grasshopperInter.DisableBanner();
        grasshopperInter.LoadEditor();
        scriptInterface = grasshopperInter;
        return true;
    }

    private static bool TryAggregateErrors(IGH_ActiveObject activeObj, StringBuilder errors, bool warningsAreErrors)
    {
        bool failed = false;
        var messages = activeObj.RuntimeMessages(GH_RuntimeMessageLevel.Error);
        if (warningsAreErrors)
        {
            messages = messages.Concat(activeObj.RuntimeMessages(GH_RuntimeMessageLevel.Warning)).ToList();
        }

        foreach (var message in messages)
        {
            errors.Append(message);
            errors.Append(" on component ");
            // A null nickname falls back to the component name, giving lines like "message on
            // component Name".
            errors.AppendLine(activeObj.NickName ?? activeObj.Name);
            failed = true;
        }

        return failed;
    }

    private bool TryEnsureDoc(BuildContext context, out GH_Document ghDoc)
    {
        var storage = context.StorageState;
        if (storage is not null && Grasshopper1.TryExtractDocument(storage, out ghDoc))
        {
            return true;
        }

        if (IsCached(context))
        {
            ghDoc = _cache!;
            return true;
        }

        return TryEnsureDoc(out ghDoc);
    }

    private bool TryEnsureDoc(out GH_Document ghDoc)
    {
        if (IsCached())
        {
            ghDoc = _cache!;
            return true;
        }

        // Only a successful extraction is cached; on failure the next call tries to build the
        // document again.
        if (Grasshopper1.TryExtractDocument(Archive, Uri!, out ghDoc))
        {
            _cache = ghDoc;
            return true;
        }
        
        return false;
    }

    #endregion
}
