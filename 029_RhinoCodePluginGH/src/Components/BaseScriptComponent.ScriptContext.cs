/*
 * Adapts a shared script context to a Grasshopper script component and its editor. Before each run
 * it fills the run context with a document-relative path resolver, package and marshalling
 * options, the ghdoc and ghenv inputs and optional stream capture. When code is created or
 * changed, or its script object changes, it rebuilds the code's input and output parameter sets
 * from the owner component's parameters and stores the code. It chooses a run, debug or profile
 * build, builds the matching run groups, and reads and writes the script and editor bounds with
 * the component's data. The two undo actions each keep one earlier value and swap it with the
 * component's current value on both undo and redo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eto.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

using GH_IO.Serialization;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1.IO;

using RhinoCodePluginGH.Parameters;

using RhinoCodePlatform.PriviZa;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;
using RhinoCodePlatform.PriviZa.Languages.GH1.RunGroups;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePluginGH.Components
{
    /// <summary>
    /// Script component base class
    /// </summary>
    public abstract partial class BaseScriptComponent<TScriptParam, TLibraryParam> : GH_Component, IScriptObject, IScriptComponent, IScriptAttribute, IScriptCommand, IGH_VariableParameterComponent
      where TScriptParam : BaseScriptParam, new()
      where TLibraryParam : BaseScriptLibraryParam, new()
    {
        #region Script context
        /// <summary>
        /// Script code context for a Grasshopper script component
        /// that manages code context events and responds to code environment
        /// proceedings.
        /// </summary>
        protected partial class ScriptContext : RhinoCodePlatform.GH.Context.ScriptContext<Grasshopper1Script>
        {
            /// <summary>
            /// Lets the base prepare the context first and then overrides its fields. The resolver
            /// built from the document's folder is chained with Else onto the resolver the base
            /// produced, so both sources stay available to the script.
            /// </summary>
            public override RunContext PrepareContext(RunContext context)
            {
                context = base.PrepareContext(context);

                // OnPingDocument may return null, and an unsaved document has no path; in both
                // cases the resolver from the base is kept unchanged.
                string documentFilePath = m_owner.OnPingDocument()?.FilePath;
                if (!string.IsNullOrEmpty(documentFilePath))
                    context.PathResolver = new SearchPathResolver(System.IO.Path.GetDirectoryName(documentFilePath))
                        .Else(context.PathResolver);

                // Packages are restored only when the component is unlocked and solutions are
                // enabled for Grasshopper as a whole; turning off either one disables restoring.
                context.RestorePackages = !m_owner.Locked && GH_Document.EnableSolutions;
                context.Options["python.keepScope"] = true;
                context.Options["grasshopper.inputs.marshaller.asStructs"] = false;
                context.Options["grasshopper.outputs.marshaller.asStructs"] = false;
                context.Inputs.Set("ghdoc", ProxyDocument, false, false);
                context.Inputs.Set("ghenv", new ProxyScriptEnv(ProxyDocument), false, false);
                // The component's MarshInputs and MarshOutputs flags choose between
                // ConvertPolicy.All and ConvertPolicy.Default for each direction on its own.
                context.Inputs.ConvertPolicy = m_owner.MarshInputs ? ConvertPolicy.All : ConvertPolicy.Default;
                context.Outputs.ConvertPolicy = m_owner.MarshOutputs ? ConvertPolicy.All : ConvertPolicy.Default;

                // Streams are prepared only when the component shows a standard output parameter
                // or the editor is visible.
                if (m_owner.UsingStandardOutputParam || HasVisibleEditor)
                    PrepareStreams(context);

                // The project server is optional; when Instance is null this step is skipped and
                // the context is returned as prepared so far.
                PriviZaProjectServer.Instance?.PrepareContext(context, m_owner);

                return context;
            }

            /// <summary>
            /// Per-code overload: after the base prepares the context, the owner component
            /// registers its converters for this particular code.
            /// </summary>
            public override RunContext PrepareContext(Code code, RunContext context)
            {
                context = base.PrepareContext(code, context);

                m_owner.PrepareConverters(code, context);

                return context;
            }

            /// <summary>
            /// Every run, debug and profile group receives the same ProxyDocument that
            /// PrepareContext places in the inputs as ghdoc.
            /// </summary>
            protected override RunGroup CreateRunGroup(Code code) => new Grasshopper1RunGroup(code, ProxyDocument);
            protected override DebugGroup CreateDebugGroup(Code code) => new Grasshopper1DebugGroup(code, ProxyDocument);
            protected override ProfileGroup CreateProfileGroup(Code code) => new Grasshopper1ProfileGroup(code, ProxyDocument);

            protected override RunGroup CreateRunGroup(Code code, RunContext context) => new Grasshopper1RunGroup(code, context, ProxyDocument);
            protected override DebugGroup CreateDebugGroup(Code code, DebugContext context) => new Grasshopper1DebugGroup(code, context, ProxyDocument);
            protected override ProfileGroup CreateProfileGroup(Code code, ProfileContext context) => new Grasshopper1ProfileGroup(code, context, ProxyDocument);

            /// <summary>
            /// All four initializers pass the same trailing true to the Registrar, whether they run
            /// synchronously or asynchronously and with or without a responder.
            /// </summary>
            protected override void InitLanguages(LanguageQueryResponder responder, LanguageSpec languageSpec) => Registrar.StartScriptingLanguages(responder, languageSpec, true);
            protected override void InitLanguages(LanguageSpec languageSpec) => Registrar.StartScriptingLanguages(languageSpec, true);
            protected override Task InitLanguagesAsync(LanguageQueryResponder responder, LanguageSpec languageSpec) => Registrar.StartScriptingLanguagesAsync(responder, languageSpec, true);
            protected override Task InitLanguagesAsync(LanguageSpec languageSpec) => Registrar.StartScriptingLanguagesAsync(languageSpec, true);

            /// <summary>
            /// The run signature is rewritten on creation only when EnforceParamsOnCreate is set;
            /// the parameter sets are always replaced and stored.
            /// </summary>
            protected override void OnCodeCreated(Code code)
            {
                UpdateCode(code, updateSignature: EnforceParamsOnCreate);
            }

            /// <summary>
            /// With no script or no instance info, instanceAvailable stays false and every
            /// parameter other than ghdoc and ghenv is auto-declared.
            /// </summary>
            protected override void OnCodeChanged(Code code)
            {
                var instanceAvailable = false;

                var info = Script?.GetInstanceInfo();
                if (info != null)
                {
                    instanceAvailable = info.HasInstance;

                    // check if script has changed instance states
                    if (info.ModeTransition != ScriptModeTransition.None)
                    {
                        // The transition is reset before UpdateCode, so a later change event sees
                        // no transition and skips this rebuild; the signature is left as it is
                        // here.
                        info.ResetTransition();

                        // fix up the code to look like it was created
                        UpdateCode(code, updateSignature: false);
                    }
                }

                // prepare when instance is available or not
                foreach (var param in code.Inputs.Concat(code.Outputs))
                {
                    // do not modify ghdoc or ghenv auto-declare
                    if (param == Grasshopper1Script.DocumentParam || param == Grasshopper1Script.EnvironParam)
                        continue;

                    // Example: when the script has an instance, each component parameter gets
                    // AutoDeclare false. When it has none, each gets true.
                    param.AutoDeclare = !instanceAvailable;
                }

                if (HasVisibleEditor)
                {
                    // Diagnosis runs only while the editor is visible and asks only for errors;
                    // the result replaces the code's diagnostics.
                    code.Diagnostics.Set(code.Diagnose(new DiagnoseOptions()
                    {
                        Errors = true,
                    }));
                }
            }

            /// <summary>
            /// Runs the plain change handling first, then applies any given parameter specs to the
            /// owner under the code's language id. A null sequence leaves that side of the
            /// component as it is.
            /// </summary>
            protected override void OnCodeChanged(Code code, IEnumerable<ScriptParamSpec> inputs = null, IEnumerable<ScriptParamSpec> outputs = null)
            {
                OnCodeChanged(code);

                if (inputs != null)
                {
                    var inputSpecs = inputs;
                    m_owner.UpdateInputParameters(code.Language.Id, inputSpecs);
                }

                if (outputs != null)
                {
                    var outputSpecs = outputs;
                    m_owner.UpdateOutputParameters(code.Language.Id, outputSpecs);
                }
            }

            /// <summary>
            /// A changed script object always rewrites the signature, unlike the create and change
            /// paths.
            /// </summary>
            protected override void OnScriptObjectChanged(Code code)
            {
                UpdateCode(code, updateSignature: true);
            }

            /// <summary>
            /// After a debug session stops, later solutions run as plain runs until SolutionKind is
            /// set again elsewhere.
            /// </summary>
            protected override void OnDebugStopped()
            {
                IsDebugStopped = true;
                SolutionKind = BuildKind.Run;
            }

            /// <summary>
            /// Debug is kept only when debugging has not been stopped, the code has debug controls,
            /// and the editor is visible when a main window exists. Example: SolutionKind Debug,
            /// not stopped, controls present, main window open, editor hidden gives Run.
            /// </summary>
            protected override BuildKind GetBuildKind(Code code)
            {
                var kind = SolutionKind;

                if (BuildKind.Debug == kind)
                {
                    var local = !IsDebugStopped && code.HasDebugControls; // must honor code controls, in addition to debug stopped

                    // A zero main window handle skips the editor check, so debugging there depends
                    // only on the stop flag and the code's debug controls.
                    if (RhinoApp.MainWindowHandle() != IntPtr.Zero)
                        local &= ScriptEditor.HasVisibleEditor; // editor must actually be visible

                    kind = local ? BuildKind.Debug : BuildKind.Run;
                }

                // A Debug request demoted to Run never reaches this check; Profile survives only
                // when the code has a profiler.
                if (BuildKind.Profile == kind)
                {
                    kind = code.HasProfiler ? BuildKind.Profile : BuildKind.Run;
                }

                return kind;
            }

            /// <summary>
            /// Returns null when the document is not the active one, so no progress is reported for
            /// it.
            /// </summary>
            protected ScriptContextStatusResponder CreateProgressReporter(GH_Document document)
            {
                if (!IsDocumentOpen(document))
                    return null;

                return new ScriptContextStatusResponder(m_owner);
            }

            protected sealed class ScriptContextStatusResponder : StatusResponder
            {
                public ScriptContextStatusResponder(IScriptObject scriptObj) : base(scriptObj) { }
                /// <summary>
                /// With console reporting enabled the base handles the report. Otherwise the
                /// message is shown on the component itself through its IScriptAttribute
                /// implementation.
                /// </summary>
                public override void LoadProgressChanged(LanguageLoadProgressReport report)
                {
                    if (RhinoCode.ReportProgressToConsole)
                    {
                        base.LoadProgressChanged(report);
                        return;
                    }

                    // NOTE: GH has its own progress indicator for script context
                    var progressMessage = LanguagesVM.GetLanguageLoadReportMessage(report);
                    ((IScriptAttribute)m_scriptObj).ShowProgress(report.Value, progressMessage);
                }
            }

            /// <summary>
            /// Compares document ids; with no active document the left side is null and the result
            /// is false.
            /// </summary>
            protected bool IsDocumentOpen(GH_Document document)
            {
                return Instances.ActiveDocument?.DocumentID == document.DocumentID;
            }

            /// <summary>
            /// Adds an error message to the component instead of rebuilding when no default
            /// language can be found.
            /// </summary>
            private void ReBuildScriptFromDefault()
            {
                if (GetDefaultLanguage() is ILanguage lang)
                {
                    ReBuildScript(lang);
                    return;
                }

                m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to determine language for script");
            }

            /// <summary>
            /// The chosen language becomes the saved default only if it is among
            /// SupportedLanguages. The configuration is saved and the script rebuilt in every case.
            /// </summary>
            private void ReBuildScript(ILanguage language)
            {
                SetScript(language);

                if (SupportedLanguages.Contains(language))
                {
                    ScriptConfigs.Current.DefaultLanguage = (LanguageSpec)language.Id;
                }

                ScriptConfigs.Save();

                ReBuild();
            }

            /// <summary>
            /// Replaces both parameter sets, optionally rewrites the signature after them, stores
            /// the code, then resets the owner's solve state. Storing comes after every change so
            /// the stored code includes them all.
            /// </summary>
            private void UpdateCode(Code code, bool updateSignature)
            {
                // Set everything
                code.Inputs.Set(GetContextInputs());
                code.Outputs.Set(GetContextOutputs());

                if (updateSignature)
                    Script?.UpdateRunScriptSignature();

                code.Store();

                // Refresh script component solve state
                m_owner.ResetSolveState();
            }

            /// <summary>
            /// Only owner inputs that implement IScriptParameter are included. Example: a C#
            /// instance script gets just those parameters; any other script also gets ghdoc, ghenv
            /// and one parameter per library argument for its language.
            /// </summary>
            private ScriptParamSet GetContextInputs()
            {
                var result = new ScriptParamSet(ConvertDirection.Incoming);

                // Without a script this is false, so parameters are auto-declared and the extra
                // context inputs are added.
                var scriptIsInstance = HasScript && Script.GetInstanceInfo().HasInstance;
                foreach (var param in m_owner.Params.Input.OfType<IScriptParameter>())
                {
                    var scriptParam = param.CreateScriptParam();
                    scriptParam.AutoDeclare = !scriptIsInstance;
                    result.Add(scriptParam);
                }

                // C# script instances do not get the component env and doc
                if (!(scriptIsInstance && LanguageSpec.CSharp.Matches(Script.LanguageSpec)))
                {
                    result.Add(Grasshopper1Script.DocumentParam);
                    result.Add(Grasshopper1Script.EnvironParam);

                    // Inputs for libraries
                    var libraries = RhinoCode.ProjectServers.GetArguments(Script.LanguageSpec);
                    foreach (var library in libraries)
                    {
                        // Each library argument becomes an item-access input named after the
                        // library and is always auto-declared, whatever the instance state.
                        var libraryParam = new RhinoCodePlatform.GH.ScriptParam(library, library.Name, string.Empty, ScriptParamAccess.Item)
                        {
                            AutoDeclare = true,
                        };
                        result.Add(libraryParam);
                    }
                }

                return result;
            }

            /// <summary>
            /// Builds outputs the same way as the inputs, from the owner's IScriptParameter outputs
            /// only, with no context or library extras added.
            /// </summary>
            private ScriptParamSet GetContextOutputs()
            {
                var result = new ScriptParamSet(ConvertDirection.Outgoing);

                var scriptIsInstance = HasScript && Script.GetInstanceInfo().HasInstance;
                foreach (var param in m_owner.Params.Output.OfType<IScriptParameter>())
                {
                    var scriptParam = param.CreateScriptParam();
                    scriptParam.AutoDeclare = !scriptIsInstance;
                    result.Add(scriptParam);
                }

                return result;
            }

            /// <summary>
            /// Any document location change expires the owner's display.
            /// </summary>
            private void Document_LocationChanged(object sender, EventArgs e)
            {
                ((BaseScriptComponent<TScriptParam, TLibraryParam>)m_scriptObj).OnDisplayExpired(true);
            }

            #region IO
            /// <summary>
            /// Writes the script under the "Script" key only when one exists. Editor bounds are
            /// written when they differ from the defaults, and the method always reports success.
            /// </summary>
            public virtual bool Write(GH_IWriter writer)
            {
                if (HasScript)
                    writer.SetScript("Script", Script);

                WriteEditorBounds(writer);

                return true;
            }

            /// <summary>
            /// Looks for "Script" first and falls back to "PersistentScript". When code already
            /// exists only the restored text is copied into both the script and the code; otherwise
            /// the restored language is initialized before the script is replaced.
            /// </summary>
            public virtual bool Read(GH_IReader reader)
            {
                var restored = new Grasshopper1Script();
                if (reader.TryGetScript("Script", ref restored) || reader.TryGetScript("PersistentScript", ref restored))
                {
                    if (TryGetCode(out Code code))
                    {
                        Script.Text = restored.Text;
                        code.Text.Set(restored.Text);
                    }
                    else
                    {
                        InitLanguages(restored.LanguageSpec);
                        Script = restored;
                    }
                }

                // Bounds are read even when no script was found, and the method returns true in
                // either case.
                ReadEditorBounds(reader);

                return true;
            }

            // Write patch
            private void WriteEditorBounds(GH_IWriter writer)
            {
                // Nothing is written when the bounds match the defaults, so the "ScriptEditor"
                // chunk appears only for customized bounds.
                if (!TryGetBoundsState(out Rectangle bounds))
                    return;

                var editorChunk = writer.CreateChunk("ScriptEditor");
                // The Eto rectangle is copied field by field into the System.Drawing rectangle
                // that the writer API takes.
                editorChunk.SetDrawingRectangle("StartBounds", new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height));
            }

            // Read patch
            private void ReadEditorBounds(GH_IReader reader)
            {
                // When the chunk is missing, StartBounds keeps whatever value it already has.
                var editorChunk = reader.FindChunk("ScriptEditor");
                if (editorChunk != null)
                {
                    var rect = editorChunk.GetDrawingRectangle("StartBounds");
                    ScriptEditor.StartBounds = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
                }
            }

            private bool TryGetBoundsState(out Rectangle bounds)
            {
                // An open editor contributes its live bounds; otherwise the stored start bounds
                // are used.
                bounds = HasEditor ? ScriptEditor.GetBounds() : ScriptEditor.StartBounds;

                // note: hack to prevent serializing cached default bounds
                if (bounds == ScriptEditor.DefaultBounds)
                {
                    bounds = default;
                    return false;
                }

                return true;
            }
            #endregion
        }
        #endregion

        #region Undo actions
        /// <summary>
        /// Captures the tooltip when created; both undo and redo swap that stored value with the
        /// component's current tooltip.
        /// </summary>
        private sealed class TooltipUndoAction : GH_ObjectUndoAction
        {
            /// <summary>
            /// Always holds the tooltip that is not currently on the component.
            /// </summary>
            private string _tooltipState;

            public TooltipUndoAction(BaseScriptComponent<TScriptParam, TLibraryParam> component) : base(component.InstanceGuid)
            {
                _tooltipState = component.Tooltip;
            }

            protected override void Object_Redo(GH_Document doc, IGH_DocumentObject obj)
            {
                // Objects of any other type are ignored, leaving the stored value untouched.
                if (obj is not BaseScriptComponent<TScriptParam, TLibraryParam> component)
                    return;

                UpdateTooltip(component);
            }

            protected override void Object_Undo(GH_Document doc, IGH_DocumentObject obj)
            {
                if (obj is not BaseScriptComponent<TScriptParam, TLibraryParam> component)
                    return;

                UpdateTooltip(component);
            }

            /// <summary>
            /// Example: "A" is captured and the user then sets "B". Undo leaves the component
            /// showing "A" with "B" stored, and redo swaps them back.
            /// </summary>
            private void UpdateTooltip(BaseScriptComponent<TScriptParam, TLibraryParam> component)
            {
                (_tooltipState, component.Tooltip) = (component.Tooltip, _tooltipState);
            }
        }

        /// <summary>
        /// Stores one boolean option chosen by Param and swaps it with the component's value on
        /// undo and redo, the same way the tooltip action does.
        /// </summary>
        private sealed class ParamUndoAction : GH_ObjectUndoAction
        {
            private readonly Param _targetParam;
            private bool _paramState;

            /// Supported parameters for this undo action.
            public enum Param
            {
                ScriptParam,
                LibraryParam,
                ScriptOutputParam,
                StandardOutputParam,
                GraftOutputLines,
                MarshInputs,
                MarshOutputs,
                MarshGuid
            }

            public ParamUndoAction(BaseScriptComponent<TScriptParam, TLibraryParam> component, Param param) : base(component.InstanceGuid)
            {
                _targetParam = param;
                // Every listed Param has a case here; only a value outside the enum falls back to
                // false.
                _paramState = param switch
                {
                    Param.ScriptParam => component.UsingScriptInputParam,
                    Param.LibraryParam => component.UsingLibraryInputParam,
                    Param.StandardOutputParam => component.UsingStandardOutputParam,
                    Param.GraftOutputLines => component.GraftStandardOutputLines,
                    Param.ScriptOutputParam => component.UsingScriptOutputParam,
                    Param.MarshInputs => component.MarshInputs,
                    Param.MarshOutputs => component.MarshOutputs,
                    Param.MarshGuid => component.MarshGuids,
                    _ => false
                };
            }

            /// <summary>
            /// Reports that undoing or redoing this action expires the solution.
            /// </summary>
            public override bool ExpiresSolution => true;

            protected override void Object_Redo(GH_Document doc, IGH_DocumentObject obj)
            {
                if (obj is not BaseScriptComponent<TScriptParam, TLibraryParam> component)
                    return;

                UpdateParamState(component);
            }

            protected override void Object_Undo(GH_Document doc, IGH_DocumentObject obj)
            {
                if (obj is not BaseScriptComponent<TScriptParam, TLibraryParam> component)
                    return;

                UpdateParamState(component);
            }

            private void UpdateParamState(BaseScriptComponent<TScriptParam, TLibraryParam> component)
            {
                // Each case swaps the stored and current values and then expires the solution with
                // false. A tuple assignment evaluates its right side before assigning, so the
                // order of the pair does not change the result.
                switch (_targetParam)
                {
                    case Param.ScriptParam:
                        (_paramState, component.UsingScriptInputParam) = (component.UsingScriptInputParam, _paramState);
                        component.ExpireSolution(false);
                        break;

                    // The pair order here is the reverse of the first case, but the swap is the
                    // same.
                    case Param.LibraryParam:
                        (component.UsingLibraryInputParam, _paramState) = (_paramState, component.UsingLibraryInputParam);
                        component.ExpireSolution(false);
                        break;

                    case Param.ScriptOutputParam:
                        (_paramState, component.UsingScriptOutputParam) = (component.UsingScriptOutputParam, _paramState);
                        component.ExpireSolution(false);
                        break;

                    case Param.StandardOutputParam:
                        (_paramState, component.UsingStandardOutputParam) = (component.UsingStandardOutputParam, _paramState);
                        component.ExpireSolution(false);
                        break;

                    case Param.GraftOutputLines:
                        (_paramState, component.GraftStandardOutputLines) = (component.GraftStandardOutputLines, _paramState);
                        component.ExpireSolution(false);
                        break;

                    case Param.MarshInputs:
                        (component.MarshInputs, _paramState) = (_paramState, component.MarshInputs);
                        component.ExpireSolution(false);
                        break;

                    case Param.MarshOutputs:
                        (component.MarshOutputs, _paramState) = (_paramState, component.MarshOutputs);
                        component.ExpireSolution(false);
                        break;
                    case Param.MarshGuid:
                        (component.MarshGuids, _paramState) = (_paramState, component.MarshGuids);
                        component.ExpireSolution(false);
                        break;
                }
            }
        }
        #endregion
    }
}
