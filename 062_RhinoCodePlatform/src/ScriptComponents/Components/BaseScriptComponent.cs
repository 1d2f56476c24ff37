/*
 * Hosts an editable script (Python 3, Python 2 or C# templates) inside a Grasshopper 2 component
 * and runs it once per data iteration. The nested ScriptContext creates and swaps the script,
 * opens the code editor, builds run contexts with inputs, outputs, streams and converters, and
 * follows document solution and state events. A solution goes PreProcess (wait for languages,
 * begin execution, optionally call the instance's BeforeRun), then Process for each iteration
 * (copy inputs into a RunContext, execute the code or instance, copy outputs and console text
 * back), then PostProcess (call AfterRun, end execution, restore threading). The parameter lists
 * may hold an optional script-code input at index 0, an optional script-code output at index 0 and
 * a console output at index 0 or 1; all other parameters mirror script variables. Editor commands
 * rewrite the script text into an instance-based form and record each rewrite on the editor's undo
 * stack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH2.IO;
using RhinoCodePlatform.PriviZa;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Languages.GH2;
using RhinoCodePlatform.PriviZa.Languages.GH2.Attributes;
using RhinoCodePlatform.PriviZa.Languages.GH2.Contexts;
using RhinoCodePlatform.PriviZa.Languages.GH2.Converters;
using RhinoCodePlatform.PriviZa.Languages.GH2.Legacy;
using RhinoCodePlatform.PriviZa.Languages.GH2.RunGroups;
using RhinoCodePlatform.PriviZa.Projects;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using ScriptComponents.Parameters;
using Message = Grasshopper2.Doc.Message;

namespace ScriptComponents.Components;

public partial class BaseScriptComponent : Component, IScriptObject, IScriptComponent, IScriptAttribute, IScriptCommand
{
	#region Constants

	/// <summary>
	/// Used only by PostProcessTree, together with s_expanders, for output parameters whose
	/// ExpandsItems flag is set.
	/// </summary>
	protected static readonly ExpansionOptions s_expandOpts = ExpansionOptions.ExpandTwigs | ExpansionOptions.StandardTypes;

	/// <summary>
	/// Any dictionary found as an item in an output tree is replaced by a twig of its keys,
	/// matching the Dictionary case in ProcessParamsAfter.
	/// </summary>
	protected static readonly ExpansionLogic[] s_expanders = new[]
	{
		new ExpansionLogic(typeof(System.Collections.IDictionary), p => Garden.ITwigFromList(((System.Collections.IDictionary)p.Item).Keys))
	};

	#endregion
	#region Static Fields & Properties

	/// <summary>
	/// Handed to every ScriptEditor created for this component type as its run group id.
	/// </summary>
	private static readonly Guid s_runGroupId = new Guid("4ebb28b3-4910-40d7-a813-4e94f2c65294");

	/// <summary>
	/// Built-in script templates kept in a site library rooted at RhinoCode.Base under
	/// "ghTemplates": four Python 3, three Python 2 and five C# variants, including instance forms
	/// with draw or panel hooks.
	/// </summary>
	protected static SiteTemplateLibrary<SourceCode> TemplatesLibrary { get; } = new(new(RhinoCode.Base, "ghTemplates"))
	{
		Grasshopper2Script.PY3Script,
		Grasshopper2Script.PY3ScriptWithPackage,
		Grasshopper2Script.PY3ScriptInstance,
		Grasshopper2Script.PY3ScriptInstanceWithDraw,

		Grasshopper2Script.PY2Script,
		Grasshopper2Script.PY2ScriptInstance,
		Grasshopper2Script.PY2ScriptInstanceWithDraw,

		Grasshopper2Script.CSScript,
		Grasshopper2Script.CSScriptWithPackage,
		Grasshopper2Script.CSScriptInstance,
		Grasshopper2Script.CSScriptInstanceWithDraw,
		Grasshopper2Script.CSScriptInstanceWithPanel,
	};

    /// <summary>
    /// Examples site library under "ghExamples"; nothing is added to it here.
    /// </summary>
    protected static SiteTemplateLibrary<SourceCode> ExamplesLibrary { get; } = new(new(RhinoCode.Base, "ghExamples"));

    #endregion
    #region Fields

	/// <summary>
	/// The component's script context. Most members below dereference it without a null check, so
	/// calls that reach them need it assigned.
	/// </summary>
	protected ScriptContext Context;

	/// <summary>
	/// Local copies of the script's marshalling flags. SetScript copies them from a new script and
	/// the MarshalInputs/Outputs/Guids setters write them through to the current script; they start
	/// as true until read from file or set.
	/// </summary>
	protected bool m_marshInputs = true;
	protected bool m_marshOutputs = true;
	protected bool m_marshGuids = true;

    #endregion
    #region Constructors

	/// <summary>
	/// Passes an empty nomen only; unlike the other constructors it sets no threading, base URI or
	/// document subscriptions.
	/// </summary>
	protected BaseScriptComponent() : base(Nomen.Empty)
	{
	}

	protected BaseScriptComponent(Nomen nomen) : base(nomen)
	{
		// New components start single-threaded; SetThreading changes this later and PreProcess may
		// swap it temporarily for debugging.
		Threading = ThreadingState.SingleThreaded;
		// The URI depends only on InstanceId, so it stays stable for the lifetime of this
		// instance.
		m_baseUri = CreateBaseUri(InstanceId);
		SetDefaultMixingRecipe();

		// SubscribeDocument returns false while Document is null; the DocumentChanged handler
		// moves the subscriptions whenever the component changes document.
		SubscribeDocument(Document);
		DocumentChanged += RunScript_DocumentChanged;
	}

    /// <summary>
    /// Deserialising constructor: each flag is read with its current value as fallback, so a
    /// missing key leaves GraftConsoleOut false and the three marshalling flags true from their
    /// initialisers.
    /// </summary>
    protected BaseScriptComponent(IReader reader) : base(reader)
    {
		m_baseUri = CreateBaseUri(InstanceId);
		GraftConsoleOut = reader.TryRead("GraftStandardOutputLines", GraftConsoleOut);
		m_marshInputs = reader.TryRead("MarshInputs", MarshalInputs);
		m_marshOutputs = reader.TryRead("MarshOutputs", MarshalOutputs);
		m_marshGuids = reader.TryRead("MarshGuids", MarshalGuids);

		SubscribeDocument(Document);
		DocumentChanged += RunScript_DocumentChanged;
	}

	/// <summary>
	/// Writes the same four keys the reader constructor reads, then lets the context append the
	/// script and the editor bounds.
	/// </summary>
	public override void Store(IWriter writer)
    {
		base.Store(writer);
		writer.Boolean("GraftStandardOutputLines", GraftConsoleOut);
		writer.Boolean("MarshInputs", MarshalInputs);
		writer.Boolean("MarshOutputs", MarshalOutputs);
		writer.Boolean("MarshGuids", MarshalGuids);
		// Context.Write always returns true; the script is written only when one exists, the
		// bounds only when they differ from the default.
		Context.Write(writer);
	}

	protected override IAttributes CreateAttributes()
	{
		return new ComponentAttributes(this);
	}

	private static Uri CreateBaseUri(Guid id)
	{
		// For instance id 4ebb28b3-... the result is RhinoCode.Base followed by
		// "grasshopper/2/4ebb28b3-.../"; the trailing slash makes it usable as a base for relative
		// URIs.
		return new Uri($"{RhinoCode.Base}grasshopper/2/{id.ToString().ToLower()}/");
	}

	private void SetDefaultMixingRecipe()
	{
	}

	#endregion
	#region Document Events

	/// <summary>
	/// Detaches from the old document and attaches to the new one; when there is no new document
	/// the component has left any document, so the editor session is closed.
	/// </summary>
	private void RunScript_DocumentChanged(object? sender, ObjectDocumentEventArgs e)
	{
		UnubscribeDocument(e.OldDocument);
		if (SubscribeDocument(e.NewDocument))
			return;

		Context.EndEdit();
	}

	/// <summary>
	/// Brackets every document solution with BeginSolution and EndSolution on the context;
	/// EndSolution also resets the static build kind and debug-stop flag.
	/// </summary>
	private void Solution_SolutionAboutToStart(object? sender, SolutionIdEventArgs e)
	{
		Context.BeginSolution();
	}

	private void Solution_SolutionStopped(object? sender, SolutionEventArgs e)
	{
		Context.EndSolution();
	}

	/// <summary>
	/// Keeps the editor window in step with the document: shown again when it becomes active,
	/// hidden when inactive, and closed for Closed or any other state.
	/// </summary>
	private void Doc_StateChanged(object? sender, DocumentStateEventArgs e)
	{
		switch (e.NewState)
		{
			case DocumentState.Active:
				Context.ScriptEditor.ShowAgain();
				return;
			case DocumentState.Inactive:
				Context.ScriptEditor.Hide();
				return;
			case DocumentState.Closed:
			default:
				Context.EndEdit();
				return;
		}
	}

	/// <summary>
	/// One-shot handler: once the document reports this very component as added it unsubscribes
	/// itself and starts language initialisation, posted asynchronously to the UI thread when a
	/// Grasshopper editor exists, otherwise run synchronously.
	/// </summary>
	private void Doc_ObjectAdded(object? sender, AfterAddObjectEventArgs e)
	{
		try
		{
			var doc = e.Document;
			if (doc is not null && ReferenceEquals(e.Object, this))
			{
				doc.Objects.ObjectAdded -= Doc_ObjectAdded;
				if (Grasshopper2.UI.Editor.Instance is not null)
					Eto.Forms.Application.Instance?.AsyncInvoke(() => Context.InitLanguagesAsync(doc));
				else
					Context.InitLanguages(doc);
			}
		}
		catch (Exception err)
		{
			// Initialisation failures are logged and not rethrown, so adding the component to the
			// document never fails because of a language load.
			RhinoCode.Logger.Error($"Error initializing language from Grasshopper 2 | {err}");
		}
	}

	/// <summary>
	/// Returns false for a null document so callers can tell whether anything was attached.
	/// </summary>
	private bool SubscribeDocument(Document? doc)
	{
		if (doc is null)
			return false;

		doc.Solution.SolutionAboutToStart += Solution_SolutionAboutToStart;
		doc.Solution.SolutionStopped += Solution_SolutionStopped;
		doc.StateChanged += Doc_StateChanged;
		doc.Objects.ObjectAdded += Doc_ObjectAdded;
		return true;
	}

	/// <summary>
	/// ObjectAdded is not detached here; Doc_ObjectAdded removes itself once it has seen this
	/// component.
	/// </summary>
	private bool UnubscribeDocument(Document? doc)
	{
		if (doc is null)
			return false;

		doc.StateChanged -= Doc_StateChanged;
		doc.Solution.SolutionStopped -= Solution_SolutionStopped;
		doc.Solution.SolutionAboutToStart -= Solution_SolutionAboutToStart;
		return true;
	}

	#endregion
	#region Public Methods

	/// <summary>
	/// Sections are appended in this order: name, state, meta mixing, bake, then Script, Parameters
	/// and finally any panel content the script instance adds.
	/// </summary>
	public override void AppendToInputPanel(InputPanel panel)
	{
		AppendUserNameInput(panel);
		AppendStateInput(panel, true, true);
        AppendMetaMixingInput(panel);
        AppendBakeInput(panel);

		AppendScriptOptionsToInputPanel(panel);
		AppendParameterOptionsToInputPanel(panel);
		AppendInstanceToInputPanel(panel);
	}

	#endregion
	#region Non-Public Methods

	private void AppendInstanceToInputPanel(InputPanel panel)
	{
		// Instance panel content is skipped while solving or after a failed solution, and when the
		// script has no instance or no code.
		if (_state.IsSolving || _state.HasError || !TryGetInstance(out var instance, out var code))
			return;

		// Running through TryExecCode keeps exceptions from the script's own panel code inside the
		// context; both outputs are discarded.
		_ = Context.TryExecCode(() => instance.AppendToInputPanel(panel), code, new RunContext(), out _, out _);
	}

	private void AppendScriptOptionsToInputPanel(InputPanel panel)
	{
		using (panel.BeginCategory("Script"))
		{
			var actionsBar = panel.AddBar();
            _ = actionsBar.AddPushButton(null, "Open//Open script in code editor.", InputPanel_OpenScriptEditorClicked);
            _ = actionsBar.AddPushButton(null, "Export//Save script to file.", InputPanel_SaveScriptClicked);
			
			// Expire clears compiled caches and then recomputes; the button is disabled while the
			// component is computing.
			_ = actionsBar.AddPushButton(null
				, "Expire//Clear all cached compiler results. Ideally this always happens automatically."
				, async () =>
				{
					Context?.ExpireCache();
					await Context?.ReCompute();
				})
					.Enabled = (State.Phase != Phase.Computing);

			// Three toggles on one bar; each callback acts only when its toggle turns on, so
			// switching one off changes nothing by itself.
			var threadingBar = panel.AddBar(true);
			var Many = new Nomen("Many", "Multi-threaded execution. Consecutive iterations of the script run on different threads.", "Threading", "Execution", 0, Rank.Vital);
			var One = new Nomen("One", "Single-threaded execution. Consecutive iterations of the script run on a single thread, in order.", "Threading", "Execution", 0, Rank.Vital);
			var UI = new Nomen("UI", "Single-threaded execution. Consecutive iterations of the script run on the Application UI thread, in order.", "Threading", "Execution", 0, Rank.Vital);
			var tMulti = threadingBar.AddRadioToggle(null, Many, Threading == ThreadingState.MultiThreaded, (state) => { if (state) SetThreading(ThreadingState.MultiThreaded); });
			var tOne = threadingBar.AddRadioToggle(null, One, Threading == ThreadingState.SingleThreaded, (state) => { if (state) SetThreading(ThreadingState.SingleThreaded); });
			var tUI = threadingBar.AddRadioToggle(null, UI, Threading == ThreadingState.UiSingleThreaded, (state) => { if (state) SetThreading(ThreadingState.UiSingleThreaded); });
			tMulti.OnColour = OpenColor.Pink6;
			tOne.OnColour = OpenColor.Pink5;
			tUI.OnColour = OpenColor.Pink4;

			// Debug threading is only stored here; PreProcess applies it in place of Threading
			// when the build kind is Debug.
			var debugThreadingBar = panel.AddBar(true);
			Many = new("Many", "Multi-threaded debugging. Consecutive iterations of the script run on different threads.", "Debug Threading", "Execution", 0, Rank.Vital);
			One = new("One", "Single-threaded debugging. Consecutive iterations of the script run on a single thread, in order.", "Debug Threading", "Execution", 0, Rank.Vital);
			UI = new("UI", "Single-threaded debugging. Consecutive iterations of the script run on the Application UI thread, in order.", "Debug Threading", "Execution", 0, Rank.Vital);
			tMulti = debugThreadingBar.AddRadioToggle(null, Many, DebugThreading == ThreadingState.MultiThreaded, (state) => { if (state) SetDebugThreading(ThreadingState.MultiThreaded); });
			tOne = debugThreadingBar.AddRadioToggle(null, One, DebugThreading == ThreadingState.SingleThreaded, (state) => { if (state) SetDebugThreading(ThreadingState.SingleThreaded); });
			var tUIDebug = debugThreadingBar.AddRadioToggle(null, UI, DebugThreading == ThreadingState.UiSingleThreaded, (state) => { if (state) SetDebugThreading(ThreadingState.UiSingleThreaded); });
			tMulti.OnColour = OpenColor.Orange6;
			tOne.OnColour = OpenColor.Orange5;
			tUIDebug.OnColour = OpenColor.Orange4;
		}
	}

	private void AppendParameterOptionsToInputPanel(InputPanel panel)
	{
		using (panel.BeginCategory("Parameters"))
		{
			var outBar = panel.AddBar();
			var modeConsoleOn = new Nomen("Console", "Show a parameter for console output strings and error messages.");
			var modeBreakOn = new Nomen("Break", "Break console output text into individual lines.");
            var miConsoleOut = outBar.AddRadioToggle(null, modeConsoleOn, UseConsoleOut, (state) => { UseConsoleOut = state; });
            // Changing the break mode only reshapes the console output, so a delayed expire is
            // enough to refresh it.
            var miGraftConsoleOut = outBar.AddRadioToggle(null, modeBreakOn, GraftConsoleOut, (state) => { GraftConsoleOut = state; Document?.Solution.DelayedExpire(this); });
            miConsoleOut.OnColour = OpenColor.Gray4;
            miGraftConsoleOut.OnColour = OpenColor.Gray5;

			var boundLang = Context.GetLanguageSpec();
			// Holding Shift while the panel is built reveals the Marsh Guids toggle for languages
			// other than Python.
			var shiftModifier = Keyboard.Modifiers.HasFlag(Keys.Shift);
            var hasScript = Context.HasScript;
			var isPy = hasScript && LanguageSpec.Python.Matches(boundLang);
			var isPy3 = hasScript && LanguageSpec.Python3.Matches(boundLang);

			// only show if we have a script or have overridden extern script 
			var useScricptCode = UseScriptCodeIn;
			// Options below appear only when there is a script or the script comes from the code
			// input. Example: a C# script without Shift shows no Guid toggle, with Shift it shows
			// it; a Python script always shows it.
			if ((hasScript || useScricptCode))
            {
                if ((shiftModifier || !hasScript)
					|| isPy)
                {
					var marshGuidBar = panel.AddBar();
					var modeMarshGuids = new Nomen("Marsh Guids", $"Output Guids are being {(MarshalGuids ? "looked up" : "preserved")}. Click to {(MarshalGuids ? "preserve them" : "look them up")}.");
					var marshGuidOn = marshGuidBar.AddRadioToggle(null, modeMarshGuids, MarshalGuids, (state) => { MarshalGuids = state; Document?.Solution.DelayedExpire(this); });
					marshGuidOn.OnColour = OpenColor.Gray4;
                }
                // only show for python3
                if (isPy3)
                {
                    // The input and output marshalling toggles appear only for Python 3; each
                    // change expires the solution after writing through to the script.
                    var pyMarshBar = panel.AddBar(true);

					// python3 marshing (language specific)
					var modeMarshPyInput = new Nomen("Inputs", "When enabled, inputs will be marshalled into native python types.\nFor example, input dotnet lists (List<>) will be marshalled into native python lists (list).\nThis is good for performance when component is receiving data from another python 3 component,\nsince components do not need to convert data to and from dotnet types.\nThis option is automatically activated when converting to GH_ScriptInstance (SDK Mode).", "Python 3", "");
					var modeMarshPyOutput = new Nomen("Outputs", "When enabled, inputs will be marshalled into native python types.\nFor example, input dotnet lists (List<>) will be marshalled into native python lists (list).\nThis is good for performance when component is receiving data from another python 3 component,\nsince components do not need to convert data to and from dotnet types.\nThis option is automatically activated when converting to GH_ScriptInstance (SDK Mode).", "Python 3");
					
					var miMarshPyInput = pyMarshBar.AddRadioToggle(null, modeMarshPyInput, MarshalInputs, (state) => { MarshalInputs = state; Document?.Solution.DelayedExpire(this); });
					var miMarshPyOutput = pyMarshBar.AddRadioToggle(null, modeMarshPyOutput, MarshalOutputs, (state) => { MarshalOutputs = state; Document?.Solution.DelayedExpire(this); });
                    miMarshPyInput.OnColour = OpenColor.Gray4;
                    miMarshPyOutput.OnColour = OpenColor.Gray4;
				}
			}
		}
	}

	/// <summary>
	/// Opens the editor only after TryPrepareScript succeeds, which is false while the script comes
	/// from the code input.
	/// </summary>
	private void InputPanel_ScriptLanguageChanged(bool save, ILanguage language)
	{
        if (Context.TryPrepareScript(language))
		    Context.OpenScript();
    }

	private void InputPanel_OpenScriptEditorClicked()
	{
		Context.OpenScript();
	}

	/// <summary>
	/// Exports the current script text through the local storage site's save dialog; a missing site
	/// or missing code returns silently.
	/// </summary>
	private void InputPanel_SaveScriptClicked()
	{
		var site = RhinoCode.StorageSites.LocalSite<Form>();
        if (site is null)
            return;

		var code = Context.Script.GetCode();
        if (code is null)
            return;

		try
		{
			using (var context = site.Open(RhinoEtoApp.MainWindow, StorageSiteTheme.Empty))
			{
                // The dialog is filtered by the language's specifiers and offers the script title;
                // a cancelled dialog returns null and nothing is stored.
                var saveTarget = context.Store(code.Language.Specifiers, "Export Code As", code.Title);
                if (saveTarget is not null)
                    code.StoreCopy(saveTarget);
            }
		}
		catch (Exception err)
		{
            // Failures become a component error message with the full exception as details.
            AddError(err.Message, err.ToString());
        }
    }

	/// <summary>
	/// Nothing is recorded without a script; the undo action captures the current text when
	/// constructed, so this must run before the text changes.
	/// </summary>
	private void RecordScriptUndoEvent(string name)
	{
		if (Context.HasScript)
			AddUndoRecord(new VerbNoun("Modify", name), new ScriptUndoAction(this));
	}

	#endregion

	#region Transformers

    /// <summary>
    /// Base for editor commands that rewrite the first open code with a language-specific text
    /// transformer; addSolve and addPreview select which override methods the transformer inserts.
    /// </summary>
    protected abstract class ScriptTransformCommand : EditorTextCommand<ScriptEditorVM>
    {
        protected readonly BaseScriptComponent m_owner;
        protected readonly bool m_addSolve;
        protected readonly bool m_addPreview;
        protected readonly string m_actionTitle;

        protected ScriptTransformCommand(
			string id
			, BaseScriptComponent owner
			, bool addSolve
            , bool addPreview
            , string actionTitle)
        {
            Id = id;
            m_owner = owner;
            m_addSolve = addSolve;
            m_addPreview = addPreview;
            m_actionTitle = actionTitle;
        }

		/// <summary>
		/// Besides text changes, the command re-checks CanExecute whenever the Codes collection's
		/// IsRunning changes.
		/// </summary>
		public override void Bind(ScriptEditorVM editor)
		{
			base.Bind(editor);
            base.Bind(OnModelChanged, m_editor.Codes, "IsRunning");
        }

        /// <summary>
        /// Acts on the code at index 0 only; no code or no transformer for its language makes this
        /// a completed no-op.
        /// </summary>
        public override Task Execute(CancellationToken token)
        {
            if (!m_editor.Codes.TryGet(0, out Code code))
                return Task.CompletedTask;

            if (!TryGetTransformer(code, out var transformer))
                return Task.CompletedTask;

			if (!m_editor.Actions.TryGetStack(code.Id, out var stack))
				return TransformText(code, transformer!);

			var text = (string)code.Text;
            // The action keeps the text from before the transform; undo restores it, while redo
            // re-runs the transform.
            var action = new Action(m_actionTitle, this, code.Id, text);
            using var scope = stack.With(action);
            return scope.TryExecute(() => stack.WithTextChange(() => TransformText(code, transformer!)));
        }

        /// <summary>
        /// Only changes to the code at index 0 affect CanExecute.
        /// </summary>
        protected override void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
        {
            base.OnCodeTextChanged(code, args);
            if (!m_editor.Codes.TryGet(0, out Code sel))
                return;

            if (sel.Id == code.Id)
                OnModelChanged();
        }

        protected virtual void OnModelChanged()
        {
            // Disabled while code is running; subclasses add their own conditions on top of this
            // value.
            CanExecute = (!m_editor.Codes.IsRunning);
        }

		/// <summary>
		/// Puts back the stored pre-transform text through the stack's text-change scope; failures
		/// are logged and shown in the editor message list with the subclass's error text.
		/// </summary>
		protected Task Undo(Guid id, string text, CancellationToken a)
        {
            try
            {
                if (m_editor.Codes.TryFind(id, out Code code)
                        && m_editor.Actions.TryGetStack(code.Id, out var stack))
                {
                    var options = m_editor.Options.GetEditorOptions(code.Language.Id);
                    stack.WithTextChange(() => code.Text.Set(text));
                }
            }
            catch (Exception err)
            {
                RhinoCode.Logger.Error($"Error undoing action | {err}");
                m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
			return Task.CompletedTask;
        }

		/// <summary>
		/// Redo transforms the current text again instead of storing the earlier result, so it uses
		/// the owner's MarshalInputs value at redo time.
		/// </summary>
		protected async Task Redo(Guid id, CancellationToken a)
        {
            try
            {
                if (m_editor.Codes.TryFind(id, out Code code)
                        && m_editor.Actions.TryGetStack(code.Id, out var stack)
                            && TryGetTransformer(code, out var transformer))
                {
                    await stack.WithTextChange(() => TransformText(code, transformer!));
                }
            }
            catch (Exception err)
            {
                RhinoCode.Logger.Error($"Error redoing action | {err}");
                m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
        }

        protected bool TryGetTransformer(Code code, out ITextTransformer? transformer)
        {
            var opts = m_editor.Options.GetEditorOptions(code.Language.Id);

			// The transformer depends on the language id, both flags, the owner's current
			// MarshalInputs and the editor's space-indent setting.
			return Grasshopper2Script.TryGetScriptInstanceTransformer(code.Language.Id, m_addSolve, m_addPreview, m_owner.MarshalInputs, new()
			{
				IndentWithSpaces = opts.WhiteSpaceIndent,
			}, out transformer);

        }

		protected static Task TransformText(Code code, ITextTransformer transform)
		{
			code.Text.Transform(transform);
			return Task.CompletedTask;
		}

        /// <summary>
        /// Connects the undo stack to the command; the redo text is always empty because Redo
        /// recomputes it.
        /// </summary>
        protected class Action : CodeTextAction<ScriptTransformCommand>
        {
            public Action(string title, ScriptTransformCommand command, Guid id, string undoText) :
                base(title, command, id, undoText, string.Empty)
            {
            }

            public override Task Undo(CancellationToken token)
            {
                return m_command.Undo(Id, UndoText, token);
            }

            public override Task Redo(CancellationToken token)
            {
                return m_command.Redo(Id, token);
            }
        }
    }

	/// <summary>
	/// Converts a plain script into the instance form without inserting solve or preview overrides.
	/// </summary>
	protected class ToSDKModeCommand : ScriptTransformCommand
	{
		public ToSDKModeCommand(BaseScriptComponent owner) : base("gh2Editor.toSDKMode", owner, false, false, "Convert To Grasshopper2ScriptInstance")
        {
            Title = "Convert To Grasshopper2ScriptInstance (Component SDK Mode)";
            Description = "Convert script to an implementation of Grasshopper2ScriptInstance that behaves like a grasshopper component";
        }

        public override Task Execute(CancellationToken token)
        {
			var script = m_owner.Context.Script;
			if (script is null)
				return Task.CompletedTask;

			// Input marshalling is turned off on the owner field and on the script directly,
			// bypassing the MarshalInputs setter; the transformer created in base.Execute then
			// sees false.
			m_owner.m_marshInputs = false;
			script.MarshInputs = false;
            return base.Execute(token);
        }

		protected override void OnModelChanged()
		{
			base.OnModelChanged();
			var script = m_owner.Context.Script;
			// Offered only while the script has no instance yet.
			CanExecute = CanExecute && (script is not null && !script.GetInstanceInfo().HasInstance);
        }

		protected override string GetErrorMessage()
		{
			return "Error Converting Script to SDK Mode";
		}
    }

	protected class AddSolveCommand : ScriptTransformCommand
	{
		/// <summary>
		/// Inserts the before/after solve override methods into an existing instance.
		/// </summary>
		public AddSolveCommand(BaseScriptComponent owner) : base("gh2Editor.addSolveMethods", owner, true, false, "Add Solve Overrides")
        {
            Title = "Add Solve Overrides";
            Description = "Click to insert before/after override methods";
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            var script = m_owner.Context.Script;
            if (script is not null)
            {
                var instInfo = script.GetInstanceInfo();
                var hasInstance = instInfo.HasInstance;
				// Requires an instance that does not already have solve overrides; with no script
				// the command is disabled.
				CanExecute = CanExecute && (hasInstance && !instInfo.HasSolveOverrides);
            }
            else
            {
                CanExecute = false;
            }
        }

        protected override string GetErrorMessage()
        {
            return "Error Adding Solve Overrides";
        }
    }

    protected class AddPreviewCommand : ScriptTransformCommand
    {
        /// <summary>
        /// Inserts preview override methods into an existing instance.
        /// </summary>
        public AddPreviewCommand(BaseScriptComponent owner) : base("gh2Editor.addPreviewMethods", owner, false, true, "Add Preview Overrides")
        {
            Title = "Add Preview Overrides";
            Description = "Click to insert preview override methods";
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            var script = m_owner.Context.Script;
            if (script is not null)
            {
                var instInfo = script.GetInstanceInfo();
                var hasInstance = instInfo.HasInstance;
				// Requires an instance that does not already have preview overrides; with no
				// script the command is disabled.
				CanExecute = CanExecute && (hasInstance && !instInfo.HasPreviewOverrides);
            }
            else
            {
                CanExecute = false;
            }
        }

        protected override string GetErrorMessage()
        {
            return "Error Adding Preview Overrides";
        }
    }

    #endregion

    #region Editor
    /// <summary>
    /// Editor view model that registers the three transform commands and opens with the templates
    /// browser and the terminal console.
    /// </summary>
    protected class GH2EditorVM : ScriptEditorVM
    {
        protected ScriptContext m_context;

        public GH2EditorVM(BaseScriptComponent owner, ThemeRegistry themes, LaunchConfigs configs) :
            base(owner
                    , configs
                    , new GHLanguagesVM(configs), new GHOptionsVM(), new GH2EditorMenuVM()
                    , new GHTemplatesVM()
                )
        {
            // The menu and dashboard look these commands up by type, so each type is registered
            // once here.
            m_commands.Register(new ToSDKModeCommand(owner));
            m_commands.Register(new AddSolveCommand(owner));
            m_commands.Register(new AddPreviewCommand(owner));

            CurrentBrowser = RhinoCodeEditor.Aspects.BrowserTray.Templates;
            CurrentConsole = RhinoCodeEditor.Aspects.ConsoleTray.Terminal;
            ThemeRegistry = themes;
        }
    }

    protected class GH2EditorMenuVM : GHMenuBarVM
    {
		protected override CommandGroupMenu CreateFileMenu()
		{
			var group = base.CreateFileMenu();

            // Each insert goes to position 0, so the File menu ends up listing ToSDKMode,
            // AddSolve, AddPreview, then the base items.
            group.Insert(0, m_commands.Get<AddPreviewCommand>(), false);
            group.Insert(0, m_commands.Get<AddSolveCommand>(), false);
            group.Insert(0, m_commands.Get<ToSDKModeCommand>(), false);
			return group;
        }
	}

    public class GH2Editor : ScriptEditorForm
    {
        protected Dash m_dash;

        public GH2Editor(Window owner, Size? startSize = null, Point? startLocation = null)
            : base(owner, startSize, startLocation)
        {
        }

        /// <summary>
        /// The dashboard is created by the base form; OnDataContextChanged relies on m_dash being
        /// set here first.
        /// </summary>
        protected override Control CreateDashboard()
        {
            m_dash = new();
            m_dash.ThemeBinding.Bind(this, c => c.Theme);
            return m_dash;
        }

        /// <summary>
        /// Dashboard buttons get their commands from a GH2EditorVM data context; any other context
        /// clears them, which leaves the buttons without a command.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            if (DataContext is GH2EditorVM editorVM)
            {
                m_dash.ToSDKModeCommand = editorVM.Commands.Get<ToSDKModeCommand>();
                m_dash.AddSolveCommand = editorVM.Commands.Get<AddSolveCommand>();
                m_dash.AddPreviewCommand = editorVM.Commands.Get<AddPreviewCommand>();
            }
            else
            {
                m_dash.AddPreviewCommand = null;
                m_dash.AddSolveCommand = null;
                m_dash.ToSDKModeCommand = null;
            }
        }

        /// <summary>
        /// Dashboard whose right tray carries push buttons bound to the three transform commands.
        /// </summary>
        protected class Dash : MiniDashboard
        {
            protected Rhino.Runtime.Code.Editor.Commands.ICommand? m_toSdkModeCmd;
            protected Rhino.Runtime.Code.Editor.Commands.ICommand? m_addSolveCmd;
            protected Rhino.Runtime.Code.Editor.Commands.ICommand? m_addPreviewCmd;

            public Rhino.Runtime.Code.Editor.Commands.ICommand? ToSDKModeCommand
            {
                get { return m_toSdkModeCmd; }
                // PropertyChanged is raised only on a real change, so bound buttons update once
                // per assignment.
                set { if (m_toSdkModeCmd == value) return; m_toSdkModeCmd = value; OnPropertyChanged(nameof(ToSDKModeCommand)); }
            }

            public Rhino.Runtime.Code.Editor.Commands.ICommand? AddSolveCommand
            {
                get { return m_addSolveCmd; }
                set { if (m_addSolveCmd == value) return; m_addSolveCmd = value; OnPropertyChanged(nameof(AddSolveCommand)); }
            }

            public Rhino.Runtime.Code.Editor.Commands.ICommand? AddPreviewCommand
            {
                get { return m_addPreviewCmd; }
                set { if (m_addPreviewCmd == value) return; m_addPreviewCmd = value; OnPropertyChanged(nameof(AddPreviewCommand)); }
            }

            public Dash() : base()
            {
                // Everything is inserted at position 0, so the final tray order is AddPreview,
                // AddSolve, ToSDKMode, separator, then existing items.
                RightTray.InsertSeparatorToTray(0, true)
                    .ThemeBinding.Bind(this, t => t.Theme);

                var toSdkPush = new RhinoCodeEditor.Components.PushButton(false);
                // Each button follows the editor's compact-dashboard option through the data
                // context and takes its theme from the dashboard.
                toSdkPush.CompactBinding.BindDataContext<GH2EditorVM>(m => m.Options.GeneralOptionsAspect.CompactDashboard);
                toSdkPush.CommandBinding.Bind(this, m => m.ToSDKModeCommand);
                toSdkPush.ThemeBinding.Bind(this, t => t.Theme);

                RightTray.InsertToTray(0, toSdkPush, false);

                var addSolvePush = new RhinoCodeEditor.Components.PushButton(false);
                addSolvePush.CompactBinding.BindDataContext<GH2EditorVM>(m => m.Options.GeneralOptionsAspect.CompactDashboard);
                addSolvePush.CommandBinding.Bind(this, m => m.AddSolveCommand);
                addSolvePush.ThemeBinding.Bind(this, t => t.Theme);

                RightTray.InsertToTray(0, addSolvePush, false);

                var addPreviewPush = new RhinoCodeEditor.Components.PushButton(false);
                addPreviewPush.CompactBinding.BindDataContext<GH2EditorVM>(m => m.Options.GeneralOptionsAspect.CompactDashboard);
                addPreviewPush.CommandBinding.Bind(this, m => m.AddPreviewCommand);
                addPreviewPush.ThemeBinding.Bind(this, t => t.Theme);

                RightTray.InsertToTray(0, addPreviewPush, false);
            }
        }
    }

    protected class ScriptEditor : ScriptEditor<BaseScriptComponent>
    {
        /// <summary>
        /// All editors of this component type share s_runGroupId.
        /// </summary>
        public ScriptEditor(BaseScriptComponent owner) : base(s_runGroupId, owner) { }

        protected override ScriptEditorVM CreateScriptEditorVM(ThemeRegistry themes, LaunchConfigs configs)
        {
            return new GH2EditorVM(m_scriptObj, themes, configs);
        }

        protected override ScriptEditorForm CreateScriptEditorForm(Window owner, Size? startSize = null, Point? startLocation = null)
        {
            return new GH2Editor(owner, startSize, startLocation);
        }

        protected override IDebugControls? GetDebugControls()
        {
            // Debug controls come from the platform singleton.
            return PriviZaPlatform.Instance.CreateDebugControls();
        }
    }

    /// <summary>
    /// Script context bound to this component: owns the Grasshopper2Script, opens the editor,
    /// prepares run contexts and keeps the component's parameters and the script's code parameters
    /// in step.
    /// </summary>
    public class ScriptContext : ScriptContext<Grasshopper2Script>
    {
        #region Fields

        protected readonly BaseScriptComponent m_owner;
        /// <summary>
        /// Exposed to scripts as "ghdoc" and shared with every run, debug and profile group;
        /// PreProcess clears its objects before each solution.
        /// </summary>
        public readonly ProxyDocument ProxyDocument;

        #endregion
        #region Properties

        /// <summary>
        /// Static, so one value is shared by all script components; ReBuild and ReCompute set it,
        /// and EndSolution or a debug stop reset it to Run.
        /// </summary>
        public static BuildKind SolutionKind { get; set; } = BuildKind.Run;

        /// <summary>
        /// Passed to UpdateCode when a code is created to decide whether the run signature is
        /// regenerated.
        /// </summary>
        public bool EnforceParamsOnCreate { get; set; } = true;

        /// <summary>
        /// Static: once a debug session is stopped, every script component skips execution until
        /// EndSolution clears it.
        /// </summary>
        public static bool IsDebugStopped { get; private set; }

        #endregion
        #region Constructors

        public ScriptContext(BaseScriptComponent owner) : base(owner, new ScriptEditor(owner))
        {
            m_owner = owner;
            ProxyDocument = new ProxyDocument(owner);
        }

        #endregion
        #region Methods

        public virtual void InitLanguages(Document document)
        {
            InitLanguages(CreateProgressReporter(document));
        }

        /// <summary>
        /// Language startup runs only while some registered language is still awaiting; afterwards
        /// a missing language for the spec becomes a component error.
        /// </summary>
        public virtual void InitLanguages(Document document, LanguageSpec languageSpec)
        {
			if (RhinoCode.Languages.QueryRegistered().QueryAwaiting().Any())
			{
				InitLanguages(CreateProgressReporter(document), languageSpec);
			}

			if (RhinoCode.Languages.QueryLatest(languageSpec) is not null)
			{
				return;
			}

			m_owner.AddError($"Language {languageSpec} is not registered", string.Empty);
		}

		public virtual Task InitLanguagesAsync(Document document)
		{
			return InitLanguagesAsync(CreateProgressReporter(document));
		}

		public virtual async Task InitLanguagesAsync(Document document, LanguageSpec languageSpec)
		{
			if (RhinoCode.Languages.QueryRegistered().QueryAwaiting().Any())
			{
				await InitLanguagesAsync(CreateProgressReporter(document), languageSpec);
			}

			if (RhinoCode.Languages.QueryLatest(languageSpec) is not null)
			{
				return;
			}

			m_owner.AddError($"Language {languageSpec} is not registered", string.Empty);
		}

		/// <summary>
		/// Returns false while the script comes from the code input; otherwise ensures a script in
		/// the requested language, rebuilding when none exists or the language differs, and returns
		/// true.
		/// </summary>
		public bool TryPrepareScript(ILanguage language)
		{
			if (m_owner.UseScriptCodeIn)
				return false;

			if (HasScript)
			{
				if (!Script.LanguageSpec.Matches(language.Id))
					ReBuildScript(language);
			}
			else
				ReBuildScript(language);
			return true;
        }

		/// <summary>
		/// Does nothing until language initialisation has completed or while the script comes from
		/// the code input.
		/// </summary>
		public virtual void OpenScript()
		{
			if (!m_initLock.Task.IsCompleted)
				return;
			if (m_owner.UseScriptCodeIn)
				return;

            var configCulture = PriviZaPlatform.GetDefaultCulture();
			var culture = PriviZaPlatform.GetCurrentCulture();
            if (HasScript)
            {
                // With an editor already attached, the call only brings it back up.
                if (ScriptEditor.HasEditor)
                {
                    _ = BeginEdit(Grasshopper2.UI.Editor.Instance!, culture, configCulture);
                    return;
                }
                else if (RhinoCode.Languages.QueryLatest(Script.LanguageSpec) is null)
                {
					m_owner.AddError("Failed to determine language for script", string.Empty);
                    return;
                }
            }
            else
            {
                // Without a script, one is built in the default language before editing starts.
                ReBuildScriptFromDefault();
            }

            // When no solution will run (component disabled or solutions switched off), the code
            // is prepared once here so build errors still reach the component.
            if (m_owner.Activity == ObjectActivity.Disabled || !SolutionServer.EnableSolutions)
            {
                if (!TryPrepareCode(out var _, out var diag))
                    m_scriptObj.AddError(diag);
            }

            _ = BeginEdit(Grasshopper2.UI.Editor.Instance!, culture, configCulture);
        }

        /// <summary>
        /// Ignored when there is no script.
        /// </summary>
        public virtual void SetLanguageSpec(LanguageSpec languageSpec)
        {
            if (HasScript)
                Script.LanguageSpec = languageSpec;
		}

        /// <summary>
        /// Builds a new script in the given language from its basic template and installs it;
        /// families other than python and csharp get empty text.
        /// </summary>
        public virtual void SetScript(ILanguage language)
        {
            EndEdit();

            var script = new Grasshopper2Script(language.Id)
			{
				Title = m_owner.DisplayName,
			};
            var text = string.Empty;

            switch (language.Id.Taxon.Family)
            {
                // Python 2 is tested before the general python case, so any other python language
                // gets the Python 3 template.
                case "python" when LanguageSpec.Python2.Matches(language.Id):
                    text = Grasshopper2Script.PY2Script.Text;
                    break;
                case "python":
                    text = Grasshopper2Script.PY3Script.Text;
                    break;
                case "csharp":
                    text = Grasshopper2Script.CSScript.Text;
                    break;
				default: break;
			}

			script.Text = text;

			SetScript(script);
        }

		/// <summary>
		/// Ends editing first, copies the script's marshalling flags into the owner, retunes
		/// converters for the new language and disposes the previous script before replacing it.
		/// </summary>
		public virtual void SetScript(Grasshopper2Script script)
		{
            EndEdit();

			m_owner.m_marshInputs = script.MarshInputs;
			m_owner.m_marshOutputs = script.MarshOutputs;
			m_owner.m_marshGuids = script.MarshGuids;

			m_owner.UpdateParamConverters(script.LanguageSpec);
			Script?.Dispose();
			Script = script;
		}

		/// <summary>
		/// The Grasshopper editor's LocationChanged is hooked only when an edit session really
		/// starts, so the component redraws when the window moves.
		/// </summary>
		public override bool BeginEdit(Window window, CultureInfo? culture, CultureInfo? defaultCulture)
		{
			if (base.BeginEdit(window, culture, defaultCulture))
			{
				Grasshopper2.UI.Editor.Instance!.LocationChanged += DocumentEditor_LocationChanged;
				return true;
            }
            else
            {
                return false;
            }
		}

		/// <summary>
		/// Unhooks only while an editor exists, matching the hook made in BeginEdit.
		/// </summary>
		public override bool EndEdit()
		{
			if (ScriptEditor.HasEditor)
			{
				Grasshopper2.UI.Editor.Instance!.LocationChanged -= DocumentEditor_LocationChanged;
            }
            return base.EndEdit();
		}

		/// <summary>
		/// Resets the shared static state after every solution, so a debug stop or debug build
		/// lasts at most one solution.
		/// </summary>
		public override void EndSolution()
		{
            base.EndSolution();
            SolutionKind = BuildKind.Run;
            IsDebugStopped = false;
		}

		public override RunContext PrepareContext(RunContext context)
        {
            context = base.PrepareContext(context);
            // Packages are restored only when the component is enabled and solutions are on.
            context.RestorePackages = m_owner.Activity != ObjectActivity.Disabled && SolutionServer.EnableSolutions;
			// Python keeps its scope between iterations unless execution is multi-threaded.
			context.Options["python.keepScope"] = m_owner.Threading != ThreadingState.MultiThreaded;

            // "ghdoc" and "ghenv" are always provided; the environment wraps the same proxy
            // document.
            context.Inputs.Set("ghdoc", ProxyDocument, false, false);
            context.Inputs.Set("ghenv", new ProxyScriptEnv(ProxyDocument), false, false);

            // Marshalling flags choose between converting all values and the default conversion,
            // separately for inputs and outputs.
            context.Inputs.ConvertPolicy = m_owner.MarshalInputs ? ConvertPolicy.All : ConvertPolicy.Default;
            context.Outputs.ConvertPolicy = m_owner.MarshalOutputs ? ConvertPolicy.All : ConvertPolicy.Default;

			// Output streams are set up only when something will show them: the console output
			// parameter or a visible editor.
			if (m_owner.UseConsoleOut || HasVisibleEditor)
				PrepareStreams(context);

			context.ExclusiveStreams = true;

			var doc = m_owner.Document;
			// An unsaved document yields no directory and the path resolver is left unchanged;
			// otherwise the document folder is searched first and the old resolver serves as
			// fallback.
			var docDir = System.IO.Path.GetDirectoryName(doc?.File?.HasPath == true ? doc.File.Path : string.Empty);
			if (!string.IsNullOrEmpty(docDir))
				context.PathResolver = new SearchPathResolver(docDir).Else(context.PathResolver);

			// The project server, when present, has the last word on the context.
			PriviZaProjectServer.Instance?.PrepareContext(context, m_owner);
            return context;
        }

		/// <summary>
		/// After the base preparation, each variable parameter's input or output converter is
		/// attached for this code.
		/// </summary>
		public override RunContext PrepareContext(Code code, RunContext context)
		{
			context = base.PrepareContext(code, context);
			m_owner.PrepareConverters(code, context);
			return context;
		}

		/// <summary>
		/// Every group variant receives the proxy document so scripts see the same ghdoc.
		/// </summary>
		protected override RunGroup CreateRunGroup(Code code)
		{
			return new Grasshopper2RunGroup(code, ProxyDocument);
		}

        protected override DebugGroup CreateDebugGroup(Code code)
        {
            return new Grasshopper2DebugGroup(code, ProxyDocument);
        }

        protected override ProfileGroup CreateProfileGroup(Code code)
        {
            return new Grasshopper2ProfileGroup(code, ProxyDocument);
        }

        protected override RunGroup CreateRunGroup(Code code, RunContext context)
		{
			return new Grasshopper2RunGroup(code, context, ProxyDocument);
		}

        protected override DebugGroup CreateDebugGroup(Code code, DebugContext context)
        {
			return new Grasshopper2DebugGroup(code, context, ProxyDocument);
        }

        protected override ProfileGroup CreateProfileGroup(Code code, ProfileContext context)
        {
			return new Grasshopper2ProfileGroup(code, context, ProxyDocument);
        }

        protected override void InitLanguages(LanguageQueryResponder responder, LanguageSpec languageSpec)
        {
            Registrar.StartScriptingLanguages(responder, languageSpec, true);
        }

        protected override void InitLanguages(LanguageSpec languageSpec)
        {
            Registrar.StartScriptingLanguages(languageSpec, true);
        }

		/// <summary>
		/// After async language startup the script is rebuilt or created for the spec, which the
		/// synchronous overloads do not do.
		/// </summary>
		protected override async Task InitLanguagesAsync(LanguageSpec languageSpec)
        {
            await Registrar.StartScriptingLanguagesAsync(languageSpec, true);
			PrepareScriptAndEnable(languageSpec);
		}

		protected override async Task InitLanguagesAsync(LanguageQueryResponder responder, LanguageSpec languageSpec)
		{
			await Registrar.StartScriptingLanguagesAsync(responder, languageSpec, true);
			PrepareScriptAndEnable(languageSpec);
		}

		protected override void OnCodeCreated(Code code)
		{
			UpdateCode(code, EnforceParamsOnCreate);
		}

		/// <summary>
		/// A pending mode transition is cleared and the code parameters are refreshed without
		/// touching the run signature.
		/// </summary>
		protected override void OnCodeChanged(Code code)
		{
			var hasInstance = false;
			var info = Script?.GetInstanceInfo();
			if (info is not null)
			{
				hasInstance = info.HasInstance;
				if (info.ModeTransition != ScriptModeTransition.None)
				{
					Script!.ResetInstanceTransition();
					UpdateCode(code, false);
				}
			}

			// In instance mode parameters stop auto-declaring, since the instance defines its own
			// signature; ghdoc and ghenv are never changed.
			foreach (var param in code.Inputs.Concat(code.Outputs))
			{
				// don't automatically change if using special param
                if (param != Grasshopper2Script.DocumentParam && param != Grasshopper2Script.EnvironParam)
					param.AutoDeclare = !hasInstance;
            }

			// Errors are rediagnosed only while the editor is visible.
			if (HasVisibleEditor)
				code.Diagnostics.Set(code.Diagnose(new() { Errors = true }));
        }

        /// <summary>
        /// After the common handling, component inputs and outputs are rebuilt from whichever spec
        /// lists were supplied.
        /// </summary>
        protected override void OnCodeChanged(Code code, IEnumerable<ScriptParamSpec>? inputs = null, IEnumerable<ScriptParamSpec>? outputs = null)
        {
            OnCodeChanged(code);
            if (inputs is not null)
            {
				var args = inputs;
                m_owner.UpdateInputParameters(code.Language.Id, args);
            }

            if (outputs is not null)
            {
                var args = outputs;
                m_owner.UpdateOutputParameters(code.Language.Id, args);
            }

        }

		/// <summary>
		/// Parameter changes on the component always regenerate the run signature.
		/// </summary>
		protected override void OnScriptObjectChanged(Code code)
		{
			UpdateCode(code, true);
		}

		/// <summary>
		/// Marks the stop for all components and drops back to normal runs.
		/// </summary>
		protected override void OnDebugStopped()
		{
			IsDebugStopped = true;
			SolutionKind = BuildKind.Run;
		}

		/// <summary>
		/// Example: SolutionKind is Debug, no stop, the code has debug controls and Rhino has a
		/// main window, but the editor is hidden, so the result is Run. Profile likewise falls back
		/// to Run without a profiler.
		/// </summary>
		protected override BuildKind GetBuildKind(Code code)
		{
            var kind = SolutionKind;
            if (BuildKind.Debug == kind)
            {
                var shouldDebug = !IsDebugStopped && code.HasDebugControls;
                if (RhinoApp.MainWindowHandle() != IntPtr.Zero)
                    shouldDebug &= ScriptEditor.HasVisibleEditor;
                kind = shouldDebug ? BuildKind.Debug : BuildKind.Run;
            }

			if (BuildKind.Profile == kind)
				kind = code.HasProfiler ? BuildKind.Profile : BuildKind.Run;
			return kind;
		}

		/// <summary>
		/// Returns null while the document is closing, so language loading then reports no
		/// progress.
		/// </summary>
		protected ScriptContextStatusResponder? CreateProgressReporter(Document document)
		{
			if (!IsDocumentOpen(document))
				return null;
			return new(m_owner);
		}

		/// <summary>
		/// Only the Closing state counts as not open here.
		/// </summary>
		protected static bool IsDocumentOpen(Document document)
		{
			return !(document.State == DocumentState.Closing);
		}

		protected sealed class ScriptContextStatusResponder : StatusResponder
		{
			public ScriptContextStatusResponder(IScriptObject scriptObj) : base(scriptObj)
			{
			}

			/// <summary>
			/// Progress goes to the console when RhinoCode asks for that, otherwise to the
			/// component's own progress display.
			/// </summary>
			public override void LoadProgressChanged(LanguageLoadProgressReport report)
			{
				if (RhinoCode.ReportProgressToConsole)
				{
					base.LoadProgressChanged(report);
					return;
				}

				var msg = LanguagesVM.GetLanguageLoadReportMessage(report);
				((IScriptAttribute)m_scriptObj).ShowProgress(report.Value, msg);
			}
		}

		/// <summary>
		/// Called once languages are up: an existing script is rebuilt, otherwise a new script is
		/// created in that language; an unknown spec does nothing.
		/// </summary>
		private void PrepareScriptAndEnable(LanguageSpec spec)
		{
			if (RhinoCode.Languages.QueryLatest(spec) is ILanguage language)
			{
				if (HasScript)
					ReBuild();
				else
					ReBuildScript(language);
			}
		}

		private void ReBuildScriptFromDefault()
		{
			var language = GetDefaultLanguage();
			if (language is null)
			{
				m_owner.AddError("Failed to determine language for script", string.Empty);
				return;
			}

			ReBuildScript(language);
		}

        /// <summary>
        /// The language becomes the new default only when it is one of the supported languages, but
        /// the configs are saved in both cases.
        /// </summary>
        private void ReBuildScript(ILanguage language)
        {
            SetScript(language);
			if (SupportedLanguages.Contains(language))
				ScriptConfigs.Current.DefaultLanguage = language.Id;
			ScriptConfigs.Save();
            ReBuild();
        }

        /// <summary>
        /// Replaces the code's parameter sets with ones derived from the component, optionally
        /// rewrites the run signature, then stores the code.
        /// </summary>
        private void UpdateCode(Code code, bool updateSignature)
        {
            code.Inputs.Set(GetContextInputs());
            code.Outputs.Set(GetContextOutputs());
            if (updateSignature)
                Script?.UpdateRunScriptSignature();
            code.Store();
        }

        /// <summary>
        /// Order matters: component script inputs first, then the document and environment
        /// parameters appended last.
        /// </summary>
        private ScriptParamSet GetContextInputs()
        {
            var set = new ScriptParamSet(ConvertDirection.Incoming);
            foreach (var p in m_owner.Parameters!.Inputs.OfType<IScriptParameter>())
            {
                var param = p.CreateScriptParam();
                set.Add(param);
            }

            set.Add(Grasshopper2Script.DocumentParam);
            set.Add(Grasshopper2Script.EnvironParam);
            return set;
        }

        private ScriptParamSet GetContextOutputs()
        {
            var set = new ScriptParamSet(ConvertDirection.Outgoing);
            foreach (var p in m_owner.Parameters!.Outputs.OfType<IScriptParameter>())
            {
                var param = p.CreateScriptParam();
                set.Add(param);
            }
            return set;
        }

		/// <summary>
		/// Redraw so the editor cone drawn on the canvas follows the moved window.
		/// </summary>
		private void DocumentEditor_LocationChanged(object? _1, EventArgs _2)
		{
			((BaseScriptComponent)m_scriptObj).OnDisplayChanged();
		}

		#endregion

		#region Read/Write

		/// <summary>
		/// Script and editor bounds go under fixed keys read back by Read.
		/// </summary>
		public bool Write(IWriter writer)
		{
			if (Script is not null)
				writer.SetScript("Script", Script);
            WriteEditorBounds(writer);
			return true;
        }

		/// <summary>
		/// When code already exists, only its text is replaced and the method returns before editor
		/// bounds are read. Otherwise languages for the stored spec are started and the stored
		/// script is adopted.
		/// </summary>
		public bool Read(IReader reader)
		{
            var script = new Grasshopper2Script();
			if (reader.TryGetScript("Script", ref script))
			{
				if (TryGetCode(out var code))
				{
					Script!.Text = script.Text;
					code.Text.Set(script.Text);
					return true;
				}
				else
				{
					InitLanguages(script.LanguageSpec);
					Script = script;
				}
			}
			ReadEditorBounds(reader);
			return true;
		}

        private void WriteEditorBounds(IWriter writer)
        {
            if (TryGetBoundsState(out var state))
            {
				var rw = writer.CreateWriter("ScriptEditor");
				rw.EtoRectangle("StartBounds", state);
            }
        }

        private void ReadEditorBounds(IReader reader)
        {
			var rw = reader.FindReader("ScriptEditor");
			if (rw is not null)
			{
                var bounds = rw.EtoRectangle("StartBounds");
                ScriptEditor.StartBounds = bounds;
            }
        }

		/// <summary>
		/// Bounds come from the open editor or the remembered start bounds; default bounds count as
		/// nothing worth saving.
		/// </summary>
		private bool TryGetBoundsState(out Rectangle bounds)
		{
			bounds = HasEditor
				? ScriptEditor.GetBounds()
				: ScriptEditor.StartBounds;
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

	#region Undo

	/// <summary>
	/// Undo entry holding one script text; undo and redo both swap it with the current text.
	/// </summary>
	[IoId("00000000-7c41-4e0a-93b8-2af6d15c8e07")]
    [UiName("Script")]
    public sealed class ScriptUndoAction : ObjectAction<BaseScriptComponent>
    {
        private const string TEXT_KEY = "Text";

        private string _text = string.Empty;

        /// <summary>
        /// Captures the text when created, so it must be made before the change it undoes.
        /// </summary>
        public ScriptUndoAction(BaseScriptComponent owner) : base(owner.InstanceId, Effects.ExpireSolution)
        {
            _text = owner.Context.GetText();
        }
        
        public ScriptUndoAction(IReader reader) : base(reader)
        {
            _text = reader.String(TEXT_KEY);
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.String(TEXT_KEY, _text);
        }

        /// <summary>
        /// Example: stored "A", current "B": undo sets "A" and stores "B"; redo sets "B" and stores
        /// "A" again.
        /// </summary>
        protected override void PerformUndoInternalT(Document doc, BaseScriptComponent obj)
        {
            var text = obj.Context.GetText();
            obj.Context.SetText(_text);
            _text = text;
        }

        protected override void PerformRedoInternalT(Document doc, BaseScriptComponent obj)
        {
            PerformUndoInternalT(doc, obj);
        }
    }

	#endregion

    #region Attributes

    protected partial class ComponentAttributes : ScriptComponentAttributes<BaseScriptComponent>
    {
        public RectangleF ScreenBounds { get; private set; } = RectangleF.Empty;

        /// <summary>
        /// Double-click opens the editor only for an enabled component, but the click is always
        /// marked handled.
        /// </summary>
        public ComponentAttributes(BaseScriptComponent component) : base(component)
        {
            Responder.MouseDoubleClickHook += _ =>
            {
                if (m_owner.Activity == ObjectActivity.Enabled)
                {
                    m_owner.Context.OpenScript();
                }
                return Response.Handled;
            };
        }

        /// <summary>
        /// ScreenBounds is refreshed on every canvas draw and later read by GetBounds; the editor
        /// cone is drawn only with a script, no code input and a visible editor.
        /// </summary>
        protected override void DrawBackground(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            base.DrawBackground(context, skin, capsule, shade);
            if (context.Control is not Grasshopper2.UI.Canvas.Canvas canvas)
                return;

            ScreenBounds = canvas.Map(Bounds, CoordinateSystem.Screen, CoordinateSystem.Content);
            if (m_owner.Context.HasScript && !m_owner.UseScriptCodeIn && m_owner.Context.HasVisibleEditor)
                DrawEditorCone(context, skin, capsule, shade);
        }

        static readonly Size s_border_deflate = new Size(-2, -2);
        static readonly DashStyle s_dashStyle = new DashStyle(5, 5);

        /// <summary>
        /// Fills the quad A-B-D-C with a reflecting gradient. When AB is vertical the gradient runs
        /// horizontally between the x midpoints of AB and CD, otherwise vertically between their y
        /// midpoints.
        /// </summary>
        private static void BoxSide(Graphics graphics, 
                Color from, Color to, PointF A, PointF B, PointF C, PointF D)
        {
            var X = new PointF(A.X != B.X ? 0 : (A.X + B.X) * 0.5f, A.X == B.X ? 0 : (A.Y + B.Y) * 0.5f);
            var Y = new PointF(A.X != B.X ? 0 : (C.X + D.X) * 0.5f, A.X == B.X ? 0 : (C.Y + D.Y) * 0.5f);
            using var brush = new LinearGradientBrush(from, to, X, Y);
            using var path = new GraphicsPath();

            brush.Wrap = GradientWrapMode.Reflect;
            path.AddLine(A, B);
            path.AddLine(B, D);
            path.AddLine(D, C);
            path.CloseFigure();
            graphics.FillPath(brush, path);
        }

        /// <summary>
        /// Hidden extrusion edges are drawn dashed with round caps; visible ones stay solid.
        /// </summary>
        private static void BoxEdge(Graphics graphics,
                Color from, Color to, float size, PointF A, PointF B, Anchor side)
        {
            using var brush = new LinearGradientBrush(from, to, A, B);
            using var pen = new Pen(brush, size);

            if (!IsVisibleExtrusionEdge(B, A, side))
            {
                pen.DashStyle = s_dashStyle;
                pen.LineCap = PenLineCap.Round;
            }
                
            graphics.DrawLine(pen, A, B);
        }

        [Flags]
        private enum Anchor
        {
            None = 0,

            Top = 0x01,
            Bottom = 0x02,
            Left = 0x04,
            Right = 0x08,
        }

        /// <summary>
        /// Top is checked before Bottom and Right before Left. Example: sides Top, back (0,5),
        /// front (0,10): back.Y &lt; front.Y, so the edge is visible.
        /// </summary>
        private static bool IsVisibleExtrusionEdge(PointF back, PointF front, Anchor sides)
        {
            bool n = false;

            if ((sides & Anchor.Top) == Anchor.Top)
                n |= back.Y < front.Y;
            else if ((sides & Anchor.Bottom) == Anchor.Bottom)
                n |= back.Y > front.Y;

            if ((sides & Anchor.Right) == Anchor.Right)
                n |= back.X > front.X;
            else if ((sides & Anchor.Left) == Anchor.Left)
                n |= back.X < front.X;

            return n;
        }
    }
    #endregion

    #region IScriptCommand Members

    /// <summary>
    /// Command arguments are only those given through SetArguments; the document falls back to
    /// Rhino's active document.
    /// </summary>
    Rhino.Commands.Command? IScriptCommand.Command => m_command;
	RhinoDoc? IScriptCommand.Document => m_doc ?? RhinoDoc.ActiveDoc;
	RunMode IScriptCommand.Mode => m_runMode;
	LanguageSpec? IScriptCommand.LanguageSpec => ((IScriptComponent)this).LanguageSpec;

	/// <summary>
	/// Stores the command, document and run mode and marks that arguments were supplied.
	/// </summary>
	void IScriptCommand.SetArguments(Rhino.Commands.Command command, RhinoDoc doc, RunMode mode)
    {
        m_hasArguments = true;
        m_command = command;
		m_doc = doc;
        m_runMode = mode;
    }

    #endregion

    #region IScriptComponent Members

    protected readonly Uri m_baseUri;

	protected bool m_hasArguments;
	protected Rhino.Commands.Command? m_command;
	protected RhinoDoc? m_doc;
	protected RunMode m_runMode;

    Guid IScriptComponent.Id => InstanceId;
    
    Uri IScriptComponent.Base => m_baseUri;

	/// <summary>
	/// Reads the display name but writes the user name.
	/// </summary>
	string IScriptComponent.Name { get => DisplayName; set => UserName = value; }

    string? IScriptComponent.NickName { get => UserName; set => UserName = value ?? string.Empty; }

    string? IScriptComponent.Description { get => Nomen.Info; set => ModifyNameAndInfo(null, value); }

    /// <summary>
    /// A null spec becomes LanguageSpec.Any, and setting it has no effect without a script.
    /// </summary>
    LanguageSpec IScriptComponent.LanguageSpec { get => Context.GetLanguageSpec(); set => Context.SetLanguageSpec(value ?? LanguageSpec.Any); }

	/// <summary>
	/// Setting text installs a whole new script through SetScript, which ends editing and disposes
	/// the old one.
	/// </summary>
	string? IScriptComponent.Text { get => Context.Script?.Text; set => Context.SetScript(new Grasshopper2Script(value ?? string.Empty)); }

	Uri? IScriptComponent.Uri => m_baseUri;

	bool IScriptComponent.MarshInputs { get => MarshalInputs; set => MarshalInputs = value; }
	bool IScriptComponent.MarshOutputs { get => MarshalOutputs; set => MarshalOutputs = value; }
	bool IScriptComponent.MarshGuids { get => MarshalGuids; set => MarshalGuids = value; }

	/// <summary>
	/// Only script variable parameters are listed; code-input and console parameters are left out.
	/// </summary>
	IEnumerable<IScriptParameter> IScriptComponent.Inputs => Parameters!.Inputs.OfType<ScriptVariableParameter>();
    IEnumerable<IScriptParameter> IScriptComponent.Outputs => Parameters!.Outputs.OfType<ScriptVariableParameter>();
    IEnumerable<ILanguageLibrary> IScriptComponent.SharedLibraries => Enumerable.Empty<ILanguageLibrary>();

    #endregion
    #region IScriptAttribute Members

    bool IScriptAttribute.ShowProgress(float progress, string message)
    {
        return ((IScriptAttribute)Attributes!).ShowProgress(progress, message);
    }

    #endregion
    #region IScriptObject Members

    bool IScriptObject.HasExternScript { get => UseScriptCodeIn; set => UseScriptCodeIn = value; }
    bool IScriptObject.CaptureScript { get => UseScriptCodeOut; set => UseScriptCodeOut = value; }
    bool IScriptObject.CaptureOutput { get => UseConsoleOut; set => UseConsoleOut = value; }
    bool IScriptObject.GraftOutput { get => GraftConsoleOut; set => GraftConsoleOut = value; }
    bool IScriptObject.HasScript => Context.HasScript;
    /// <summary>
    /// True only when the component's current solution data holds at least one error message.
    /// </summary>
    bool IScriptObject.HasErrors => State?.Data?.Messages.Errors.Any() == true;

    bool IScriptObject.TryGetCode([MaybeNullWhen(false)] out Code code)
    {
        return Context.TryGetCode(out code);
    }

    void IScriptObject.ParamsApply()
    {
        Context.OnScriptObjectChanged();
    }

    void IScriptObject.ParamsCollect()
    {
        Context.OnScriptChanged();
    }

    void IScriptObject.RecordScriptState(string name)
    {
        RecordScriptUndoEvent(name);
    }

    Task IScriptObject.ReBuild()
    {
        return ((IScriptObject) this).ReBuild(BuildKind.Run);
    }

    /// <summary>
    /// Sets the shared build kind and compiles synchronously; the returned task is already
    /// complete.
    /// </summary>
    Task IScriptObject.ReBuild(BuildKind kind)
    {
        ScriptContext.SolutionKind = kind;
        PreBuild(kind);
		return Task.CompletedTask;
    }

    Task IScriptObject.ReCompute()
    {
        return ((IScriptObject)this).ReCompute(BuildKind.Run);
    }

	/// <summary>
	/// Sets the shared build kind, expires the component and awaits a regular solution of the whole
	/// document.
	/// </summary>
	async Task IScriptObject.ReCompute(BuildKind kind)
	{
        ScriptContext.SolutionKind = kind;
		Expire();
        await Document!.Solution.Start(SolutionMode.Regular);
	}

    void IScriptObject.Expire()
    {
		if (Context.TryGetCode(out var code))
			code.ExpireCache();
    }

    void IScriptObject.ReDraw()
    {
        ExpireDisplay();
    }

    Rectangle IScriptObject.GetBounds()
    {
        // Returns the bounds from the last canvas draw; empty until the component has been drawn.
        return (Rectangle)((ComponentAttributes)Attributes!).ScreenBounds;
    }

    /// <summary>
    /// Each diagnostic becomes one component message; the two known ids add a build or execute
    /// prefix, Hidden and Info become remarks, Warning a warning, Error and anything else an error.
    /// </summary>
    void IScriptObject.AddError(Diagnosis diagnosis)
    {
		foreach (var diag in diagnosis)
		{
			var message = FormatDiagnosticMessage(diag);
			switch (diag.Id)
			{
				case var id when id == "RCODE_EXEC03":
					message = "Error building script: " + message;
					break;
				case var id when id == "RCODE_EXEC04":
					message = "Error executing script: " + message;
					break;
			}

			switch (diag.Severity)
			{
				case DiagnosticSeverity.Warning:
					State?.Data?.AddMessage(Message.Warning(message, string.Empty));
					break;
				case DiagnosticSeverity.Hidden:
				case DiagnosticSeverity.Info:
					State?.Data?.AddMessage(Message.Remark(message, string.Empty));
					break;
				case DiagnosticSeverity.Error:
				default:
					State?.Data?.AddMessage(Message.Error(message, string.Empty));
					break;
			}
		}
	}

    void IScriptObject.AddError(BuildContext context, Diagnosis diagnosis)
    {
        ((IScriptObject)this).AddError(diagnosis);
    }

    /// <summary>
    /// Inside a process context errors go to the current iteration; otherwise they become a
    /// component-level error.
    /// </summary>
    void IScriptObject.AddError(BuildContext context, Exception exception)
    {
		if (context is IGrasshopper2ProcessContext gh)
        {
            var prefix = GetPrefix(context);
			switch (exception)
			{
				case DebugStopException _:
					gh.DataAccess.AddError("Debug Stopped", string.Empty);
					break;
                case ParamConverterException convErr:
					gh.DataAccess.AddError(convErr.Message, string.Empty);
					break;
                // Only the first diagnosis of a compile error is shown, prefixed according to the
                // build kind.
                case CompileException compileErr when compileErr.Diagnosis.FirstOrDefault() is var diag && diag is not null:
                    gh.DataAccess.AddError($"{prefix}: {FormatDiagnosticMessage(diag)}", string.Empty);
					break;
                case ExecuteException execErr
					when execErr.Position != TextPosition.None:
                    gh.DataAccess.AddError($"{prefix}: {FormatMessage(exception.Message, execErr.Position)}", string.Empty);
                    break;
                default:
                    gh.DataAccess.AddError(exception.Message, exception.ToString());
                    break;
            }
			return;
		}

        State?.Data?.AddMessage(Message.Error(exception.Message, exception.ToString()));
    }

    void IScriptObject.Modify()
    {
		Document!.Modify();
    }
    
    /// <summary>
    /// Saves to the existing path or asks for one; only a successful save deletes the autosave file
    /// and clears the modified flag.
    /// </summary>
    void IScriptObject.Save()
    {
        var doc = Document!;

        bool made;
		var saver = new DocumentIO(doc, true, true, false, true);
		if (doc.File.HasPath)
			made = saver.Save();
		else
			made = saver.SaveAs();

        if (made)
        {
            saver.Document.File.DeleteAutoSaveFile();
			saver.Document.Unmodify();
        }
    }

    #endregion

    #region Helpers

    protected void AddError(string message, string details)
    {
        State?.Data?.AddMessage(Message.Error(message, details));
    }

    /// <summary>
    /// Uses the formatted text as both message and details.
    /// </summary>
    private static Message GetDiagnosticMessage(Diagnostic diagnostic)
    {
		var message = FormatDiagnosticMessage(diagnostic);
		return diagnostic.Severity switch
		{
			DiagnosticSeverity.Error => Message.Error(message, message),
			DiagnosticSeverity.Warning => Message.Warning(message, message, []),
			_ => Message.Remark(message, message, []),
		};
	}

	/// <summary>
	/// Run contexts name the build kind; anything else is reported as a build error.
	/// </summary>
	private static string GetPrefix(BuildContext context)
	{
		if (context is RunContext)
			return context.BuildKind switch
			{
				BuildKind.Debug => "Error debugging script",
				BuildKind.Profile => "Error profiling script",
				_ => "Error running script",
			};
		return "Error building script";
	}

	private static string FormatDiagnosticMessage(Diagnostic diagnostic)
	{
		var message = diagnostic.Message;
		if (diagnostic.HasReference)
			message = FormatMessage(diagnostic.Message, diagnostic.Reference.Position);
		return message;
	}

	/// <summary>
	/// Example: "name 'x' is not defined" plus its position gives that text, a space, then the
	/// position's string form.
	/// </summary>
	private static string FormatMessage(string message, TextPosition position)
	{
		return $"{message} {position}";
	}
	#endregion

	#region Options/Properties

	/// <summary>
	/// Fallback names for the script-code parameter and the console output parameter.
	/// </summary>
	private const string ScriptCodeIn = "#→";
	private const string StdErr = "out";

	/// <summary>
	/// True when input 0 is a script-code parameter; the setter adds it at index 0 or removes it,
	/// then starts a regular solution, and does nothing when already in the requested state.
	/// </summary>
	public bool UseScriptCodeIn
	{
		get => ScriptCodeInIndex >= 0;
		set
		{
			var index = ScriptCodeInIndex;

			if (value && index >= 0)
				return;
			else if (!value && index < 0)
				return;
			else if (value)
				Parameters!.AddInput(CreateScriptCodeParameter(), 0);
			else
				Parameters!.RemoveInput(index);

			Document?.Solution.Start(SolutionMode.Regular);
		}
	}

	/// <summary>
	/// Same pattern on the output side, with the script-code output kept at index 0.
	/// </summary>
	public bool UseScriptCodeOut
	{
		get => ScriptCodeOutIndex >= 0;
		set
		{
			var index = ScriptCodeOutIndex;

			if (value && index >= 0)
				return;
			else if (!value && index < 0)
				return;
			else if (value)
				Parameters!.AddOutput(CreateScriptCodeParameter(), 0);
			else
				Parameters!.RemoveOutput(index);

			Document?.Solution.Start(SolutionMode.Regular);
		}
	}

	public bool UseConsoleOut
	{
		get => ConsoleOutIndex >= 0;
		set
		{
			var index = ConsoleOutIndex;

			if (value && index >= 0)
				return;
			else if (!value && index < 0)
				return;
			else if (value)
                Parameters!.AddOutput(CreateConsoleOutParameter(), ScriptCodeOutIndex + 1);
			else
				Parameters!.RemoveOutput(index);

			Document?.Solution.Start(SolutionMode.Regular);
		}
	}

	public bool GraftConsoleOut { get; set; } = false;

	/// <summary>
	/// Only index 0 is checked, since that is the only place the script-code input is inserted.
	/// </summary>
	private int ScriptCodeInIndex
	{
		get
		{
			if (Parameters!.InputCount == 0)
				return -1;
			else if (Parameters.Input(0) is ScriptCodeParameter)
				return 0;
			return -1;
		}
	}

	private int ScriptCodeOutIndex
	{
		get
		{
			if (Parameters!.OutputCount == 0)
				return -1;
			else if (Parameters.Output(0) is ScriptCodeParameter)
				return 0;
            return -1;
			}

	}

	/// <summary>
	/// Only indices 0 and 1 are checked, matching where UseConsoleOut inserts it.
	/// </summary>
	private int ConsoleOutIndex
	{
		get
        {
            if (Parameters!.OutputCount == 0)
                return -1;
            else if (Parameters.Output(0) is ConsoleOutParameter)
                return 0;
            else if (Parameters.OutputCount > 1 && Parameters.Output(1) is ConsoleOutParameter)
                return 1;
            return -1;
		}
	}

	private static ScriptCodeParameter CreateScriptCodeParameter()
	{
		var param = new ScriptCodeParameter() { FallbackName = ScriptCodeIn };
		param.OverrideAccess(Grasshopper2.Parameters.Access.Item);
		return param;
	}

	private static ConsoleOutParameter CreateConsoleOutParameter()
	{
		var param = new ConsoleOutParameter() { FallbackName = StdErr };
		param.OverrideAccess(Grasshopper2.Parameters.Access.Twig);
		return param;
	}

	/// <summary>
	/// New parameters must go after the special ones. Example: code output at 0 and console at 1
	/// allows output indices of 2 or more.
	/// </summary>
	public override bool CanCreateParameter(Side side, int index)
	{
		return side switch
		{
			Side.Input => index > ScriptCodeInIndex,
			Side.Output => index > Math.Max(ScriptCodeOutIndex, ConsoleOutIndex),
			_ => false,
		};
	}

	public override bool CanRemoveParameter(Side side, int index)
	{
		return true;
	}

	public override void DoCreateParameter(Side side, int index, ActionList? undo)
	{
        if (side == Side.Input)
            Parameters!.AddInput(CreateScriptVariableParameter(side), index, undo);
        else
			Parameters!.AddOutput(CreateScriptVariableParameter(side), index, undo);
	}

	/// <summary>
	/// Special parameters are removed through their properties, which also restart the solution;
	/// those removals are not added to the undo list.
	/// </summary>
	public override void DoRemoveParameter(Side side, int index, ActionList? undo)
	{
		switch (side)
		{
			case Side.Input:
				if (index == ScriptCodeInIndex)
					UseScriptCodeIn = false;
				else
					Parameters!.RemoveInput(index, undo);
				break;
			case Side.Output:
				if (index == ScriptCodeOutIndex)
					UseScriptCodeOut = false;
				else if (index == ConsoleOutIndex)
					UseConsoleOut = false;
				else
					Parameters!.RemoveOutput(index, undo);
				break;
		}
	}

	/// <summary>
	/// Renames every variable parameter after the special ones and relaxes its requirement and
	/// access, then refreshes the code parameters.
	/// </summary>
	public override void VariableParameterMaintenance()
	{
		// Adjust some properties of parameters that have changed in our list.
		var start = ScriptCodeInIndex + 1;
		for (int p = start; p < Parameters!.InputCount; p++)
		{
			var param = Parameters.Input(p);
			var index = p - start;
            // Example: with a script-code input at 0, inputs 1 and 2 become "Input 1" and "Input
            // 2" with ordinal descriptions.
            param.ModifyNameAndInfo($"Input {index + 1}", $"{(index + 1).ToEnglishOrdinal()} script input argument.");
			param.Requirement = Requirement.MayBeMissing;
			param.AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
		}

		// Outputs start after the console output, else after the script-code output, else at 0 (-1
		// + 1).
		start = ConsoleOutIndex;
        if (start < 0)
            start = ScriptCodeOutIndex;
        start += 1;
        for (int p = start; p < Parameters!.OutputCount; p++)
        {
            var param = Parameters.Output(p);
            var index = p - start;
            param.ModifyNameAndInfo($"Output {index + 1}", $"{(index + 1).ToEnglishOrdinal()} script output argument.");
            param.Requirement = Requirement.MayBeMissing;
            param.AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
        }

		Context?.OnScriptObjectChanged();
	}

	/// <summary>
	/// New components get two optional inputs, a console output and one variable output.
	/// </summary>
	protected override void AddInputs(InputAdder inputs)
	{
		inputs.Add(CreateScriptVariableParameter(Side.Input), Requirement.MayBeMissing);
		inputs.Add(CreateScriptVariableParameter(Side.Input), Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.Add(CreateConsoleOutParameter());
		outputs.Add(CreateScriptVariableParameter(Side.Output));
    }

	/// <summary>
	/// Names are made unique through the parameter lists using the given pattern and letters; any
	/// side other than input or output is logged and throws.
	/// </summary>
	private ScriptVariableParameter CreateScriptVariableParameter(Side side)
	{
		string name;
		switch (side)
		{
			case Side.Input:
				name = Parameters!.CreateUniqueInputName("{0}", "XYZ");
				break;
			case Side.Output:
				name = Parameters!.CreateUniqueOutputName("{0}", "ABCD");
                break;
			default:
				var e = new Exception($"Unrecognised side value {side} in {nameof(BaseScriptComponent)}.{nameof(CreateScriptVariableParameter)}().");
				Logger.Add(e);
				throw e;
        }

        return new ScriptVariableParameter(Nomen.Empty, Grasshopper2.Parameters.Access.Item) { UserName = name };
	}

	/// <summary>
	/// Each setter writes through to the script when present and then has the context refresh the
	/// code parameters.
	/// </summary>
	public bool MarshalInputs
	{
		get => m_marshInputs;
		set
		{
			m_marshInputs = value;
			if (Context.HasScript)
				Context.Script.MarshInputs = value;
			Context.OnScriptObjectChanged();
		}
	}

	public bool MarshalOutputs
	{
		get => m_marshOutputs;
		set
		{
			m_marshOutputs = value;
            if (Context.HasScript)
                Context.Script.MarshOutputs = value;
            Context.OnScriptObjectChanged();
		}
	}

	public bool MarshalGuids
	{
		get => m_marshGuids;
		set
		{
			m_marshGuids = value;
			if (Context.HasScript)
				Context.Script.MarshGuids = value;
			Context.OnScriptObjectChanged();
		}
	}

	#endregion

	#region Variable Paramter Maintenance

	/// <summary>
	/// Removes every script variable input, keeping those whose variable name appears in the specs
	/// along with their source ids, then re-adds inputs in spec order; inputs missing from the
	/// specs are dropped with their wires.
	/// </summary>
	protected void UpdateInputParameters(LanguageSpec langSpec, IEnumerable<ScriptParamSpec> inputSpecs)
	{
        var inputNames = inputSpecs.Select(ps => ps.Name);

        // collect existing param connections for swapping
        var currentNameParams = new Dictionary<string, ScriptVariableParameter>();
        var paramConnections = new Dictionary<ScriptVariableParameter, Guid[]>();
        var currentVarParams = Parameters!.Inputs.OfType<ScriptVariableParameter>().ToArray();
        for (int i = 0; i < currentVarParams.Length; i++)
        {
            var cparam = currentVarParams[i];
            if (inputNames.Any(n => cparam.VariableName == n))
            {
                // save the cparam to remove
                currentNameParams[cparam.VariableName] = cparam;
                // save the connections
                paramConnections[cparam] = cparam.Inputs.ToArray();
            }
            // remove cparam
            Parameters.RemoveInput(cparam);
        }

        foreach (var paramSpec in inputSpecs)
        {
            ScriptVariableParameter param;
            if (currentNameParams.TryGetValue(paramSpec.Name, out var replacement))
            {
                // reuse the current parameter for this name
                param = replacement;
            }
            else
            {
                // create a new param, but remember the original name
                param = new(Nomen.Empty, Grasshopper2.Parameters.Access.Item) { UserName = paramSpec.Name };
            }
			// Reused and new parameters alike get converters and descriptive overrides from the
			// spec.
			UpdateParamFromSpec(param, langSpec, paramSpec);
            Parameters.AddInput(param, null);
            
            // reconnect cparam
            if (paramConnections.TryGetValue(param, out var prevConnections))
            {
				foreach (var prevConn in prevConnections)
				{
					// Sources are looked up by id in the document; any that no longer exist are
					// skipped.
					var p = Document?.Objects.FindParameter(prevConn);
					if (p is not null)
						Connections.Connect(p, param);
				}
            }
        }
		VariableParameterMaintenance();
	}

	/// <summary>
	/// Mirror of UpdateInputParameters for outputs: kept parameters remember their target ids and
	/// are reconnected as sources.
	/// </summary>
	protected void UpdateOutputParameters(LanguageSpec langSpec, IEnumerable<ScriptParamSpec> outputSpecs)
	{
        var inputNames = outputSpecs.Select(ps => ps.Name);

        // collect existing param connections for swapping
        var currentNameParams = new Dictionary<string, ScriptVariableParameter>();
        var paramConnections = new Dictionary<ScriptVariableParameter, Guid[]>();
        var currentVarParams = Parameters!.Outputs.OfType<ScriptVariableParameter>().ToArray();
        for (int i = 0; i < currentVarParams.Length; i++)
        {
            var cparam = currentVarParams[i];
            if (inputNames.Any(n => cparam.VariableName == n))
            {
                // save the cparam to remove
                currentNameParams[cparam.VariableName] = cparam;
                // save the connections
                paramConnections[cparam] = cparam.Outputs.ToArray();
            }
            // remove cparam
            Parameters.RemoveOutput(cparam);
        }

        foreach (var paramSpec in outputSpecs)
        {
            ScriptVariableParameter param;
            if (currentNameParams.TryGetValue(paramSpec.Name, out var replacement))
            {
                // reuse the current parameter for this name
                param = replacement;
            }
            else
            {
                // create a new param, but remember the original name
                param = new(Nomen.Empty, Grasshopper2.Parameters.Access.Item) { UserName = paramSpec.Name };
            }
			UpdateParamFromSpec(param, langSpec, paramSpec);
            Parameters.AddOutput(param, null);
            
            // reconnect cparam
            if (paramConnections.TryGetValue(param, out var prevConnections))
            {
                foreach (var prevConn in prevConnections)
				{
					var p = Document?.Objects.FindParameter(prevConn);
					if (p is not null)
						Connections.Connect(param, p);
				}
	        }
		}
		VariableParameterMaintenance();
    }

	/// <summary>
	/// Retunes converters of all variable parameters for a new language.
	/// </summary>
	protected void UpdateParamConverters(LanguageSpec langSpec)
	{
		foreach (var param in Parameters!.Inputs.OfType<ScriptVariableParameter>())
			param.UpdateConverter(langSpec);
        foreach (var param in Parameters!.Outputs.OfType<ScriptVariableParameter>())
            param.UpdateConverter(langSpec);
	}

	/// <summary>
	/// Only the fields the spec actually carries are applied; others keep their current values.
	/// </summary>
	private static void UpdateParamFromSpec(ScriptVariableParameter param, LanguageSpec langSpec, ScriptParamSpec paramSpec)
	{
        // convenience extension to update converter when only have a valueType
        var valueType = paramSpec.ValueType;
        if (valueType is not null)
        {
			param.UpdateConverter(langSpec, valueType);
        }

		// set the descriptive overrides
		if (paramSpec.HasPrettyName)
            param.PrettyName = paramSpec.PrettyName;
        if (paramSpec.HasDescription)
            param.Description = paramSpec.Description;
        if (paramSpec.HasAccess)
            ((IScriptParameter)param).Access = paramSpec.Access!.Value;
    }
    #endregion

    #region Draw

    /// <summary>
    /// Instance drawing is skipped while solving or after a failed solution, so no stale or failed
    /// state is drawn.
    /// </summary>
    protected override void PopulateDisplay(SolutionData result, DisplayBag bag, CancellationToken token)
	{
		base.PopulateDisplay(result, bag, token);
		
		if (_state.IsSolving || _state.HasError)
			return; // don't draw stale data or exception states

		if (TryGetInstance(out var instance, out var code))
		{
			_ = Context.TryExecCode(() => instance.Draw(bag, token), code, new(), out _, out _);
		}
	}
	#endregion

	#region State
	/// <summary>
	/// Per-solution state: set in PreProcess, updated per iteration and ended in PostProcess.
	/// </summary>
	private ScriptSolveState _state = ScriptSolveState.Idle();
	/// <summary>
	/// Console text from the instance's BeforeRun and AfterRun hooks, cleared at the start of every
	/// solution.
	/// </summary>
	private string _beforeRunOut = string.Empty;
	private string _afterRunOut = string.Empty;
	/// <summary>
	/// Threading chosen by the user, saved in PreProcess and restored in PostProcess because debug
	/// runs may swap Threading.
	/// </summary>
	private ThreadingState _execThreading;

	// prevent multithreaded execution in debug mode
    public ThreadingState DebugThreading { get; set; } = ThreadingState.SingleThreaded;


	/// <summary>
	/// If DebugThreading compares greater than the new threading it is lowered to match, then the
	/// component is expired and a solution started.
	/// </summary>
	private void SetThreading(ThreadingState threadingState)
	{
		Threading = threadingState;
        if (DebugThreading > Threading) DebugThreading = Threading;

        Expire();
        Document?.Solution.Start(SolutionMode.Regular);
	}

	private void SetDebugThreading(ThreadingState threadingState)
	{
		DebugThreading = threadingState;
	}

	protected override void PreProcess(Solution solution)
    {
        base.PreProcess(solution);
		// Saved before a debug build can replace Threading with DebugThreading.
		_execThreading = Threading;
		_beforeRunOut = string.Empty;
		_afterRunOut = string.Empty;
		// Blocks the solution until language loading has finished.
		Context.LanguagesReady().Wait();
		Context.ProxyDocument.Objects.Clear();
		// With a script-code input nothing is executed here, so no execution is begun.
		if (UseScriptCodeIn)
		{
			_state = ScriptSolveState.WithScriptInput(false, false);
			return;
		}

		if (Context.HasScript)
		{
			// Execution begins once per solution; failure records the returned diagnosis as a
			// before-solve error.
			if (Context.TryBeginExec(new Grasshopper2ContextIdentity(solution.Id), out var grp, out var execCtx, out var err))
			{
				var hasError = false;

				if (BuildKind.Debug == execCtx.BuildKind)
				{
					Threading = DebugThreading;
				}

				// For instance scripts the BeforeRun hook runs once per solution; its console text
				// is later prepended to iteration 0.
				if (Context.TryGetCode(out var code)
    				&& GetInstanceInfo(code, execCtx).HasInstance)
        		{
    				if (Context.Script!.TryGetInstance(out dynamic? instance))
					{
						_ = Context.TryExecCode(() => instance.InvokeBeforeRun(execCtx), code, execCtx, out _beforeRunOut, out _);
					}
					else
					{
						hasError = true;
						((IScriptObject)this).AddError(execCtx, new Diagnosis(new Diagnostic("G2SI01", DiagnosticSeverity.Error, "Error getting Grasshopper2ScriptInstance instance")));
					}
        		}

				_state = ScriptSolveState.WithScript(grp, execCtx, hasError, false);
			}
			else
            {
				_state = ScriptSolveState.WithError(true, false, err);
			}
		}
		else
		{
            // No script: a warning diagnosis is stored and reported by the first iteration.
            _state = ScriptSolveState.WithError(true, false, new Diagnosis(new Diagnostic("G2SI02", DiagnosticSeverity.Warning, "No script to execute. Choose a language from component menu.")));
		}
	}

	/// <summary>
	/// AfterRun runs only if BeforeRun did not fail and debugging was not stopped; EndExec runs
	/// whenever execution began. Threading is restored last.
	/// </summary>
	protected override void PostProcess(Solution solution, FleetingCustomData customData)
	{
		if (!UseScriptCodeIn && _state.HasSolveContext)
		{
			if (!_state.HasBeforeSolveError && !ScriptContext.IsDebugStopped && TryGetInstance(out var instance, out var code))
			{
				ResetStreams(_state.SolveContext);
				_ = Context.TryExecCode(() => instance.InvokeAfterRun(_state.SolveContext), code, _state.SolveContext, out _afterRunOut, out _);
			}
			Context.EndExec(_state.SolveGroup, _state.SolveContext);
		}
		_state.End();
		base.PostProcess(solution, customData);
		Threading = _execThreading;
	}

	/// <summary>
	/// AfterRun console text is merged into the console output tree; other expanding variable
	/// outputs get embedded dictionaries and collections expanded.
	/// </summary>
	protected override ITree PostProcessTree(ITree tree, int index, Solution solution)
	{
		if (index == ConsoleOutIndex)
		{
			return AppendPostProcessConsoleOut(tree, _afterRunOut);
		}
		else if (Parameters!.Output(index) is ScriptVariableParameter variable && variable.ExpandsItems)
		{
			return tree.ExpandEmbeddedCollections(s_expandOpts, s_expanders) ?? tree;
		}
		return tree;
	}

	protected override void Process(IDataAccess[] iterations, CancellationToken token)
	{
		// The count is clamped to 1..16384; for example 0 iterations record 1 and 20000 record
		// 16384.
		_state.SetIterations(iterations.Length.Clip(1, 16384));
		base.Process(iterations, token);
	}

	protected override void Process(IDataAccess access)
	{
		// Stored errors are reported and execution is skipped; code-input mode executes nothing.
		if (ScriptContext.IsDebugStopped || _state.HasBeforeSolveError || _state.HasParamError)
		{
			ReportBeforeSolveErrors(access);
			return;
		}
		else if (UseScriptCodeIn)
		{
			return;
		}

		if (!_state.HasSolveContext || !Context.TryGetCode(out var code))
			return;

		RunContext runCtx;
		// The run context type follows the build kind chosen in PreProcess; unknown kinds run
		// normally.
		switch (_state.SolveContext.BuildKind)
		{
			case BuildKind.Debug:
				runCtx = new Grasshopper2DebugContext(access, _state.Iterations);
				break;
			case BuildKind.Profile:
				runCtx = new Grasshopper2ProfileContext(access, _state.Iterations);
				break;
			case BuildKind.Run:
			default:
				runCtx = new Grasshopper2RunContext(access, _state.Iterations);
				break;
		}
		Context.PrepareContext(code, runCtx);
		// Each iteration runs with caching turned off.
		runCtx.CachePolicy = CachePolicy.None;

		// Instance scripts run through the instance; plain scripts run the code directly.
		if (TryGetInstance(out var instance, out var instanceCode))
			ExecInstance(access, runCtx, instance, instanceCode);
		else
			ExecCode(access, code, runCtx);
	}

	/// <summary>
	/// Only iteration 0 reports, so each stored message appears once.
	/// </summary>
	private void ReportBeforeSolveErrors(IDataAccess access)
	{
		if (access.Index == 0)
		{
			foreach (var diag in _state.Diags)
			{
				var message = GetDiagnosticMessage(diag) ;
				access.AddMessage(message);
			}
		}
	}

	/// <summary>
	/// True only when there is a script, it has an instance and its code is available.
	/// </summary>
	private bool TryGetInstance([NotNullWhen(true)] out dynamic? instance, [NotNullWhen(true)] out Code? code)
	{
		instance = default;
		code = default;
		return
			Context.HasScript
			&& Context.Script!.TryGetInstance(out instance)
			&& Context.TryGetCode(out code)
		;
	}

    /// <summary>
    /// Reads the text from the context's storage state when present, otherwise from the code
    /// itself.
    /// </summary>
    private static ScriptInstanceInfo GetInstanceInfo(Code code, RunContext context)
    {
        var text = context.StorageState is null ? (string)code.Text : code.Serializer.Read(context.StorageState, code).Text;
        return Grasshopper2Script.GetInstanceInfo(code, text, ScriptInstanceInfo.Empty);
    }

    private void ExecCode(IDataAccess access, Code code, RunContext context)
	{
		ProcessParamsBefore(access, context);
		ResetStreams(context);
		if (Context.TryExecCode(code, context, out var codeOut, out var err))
		{
			PostSolve(access, context, codeOut);
		}
		else
		{
			PostSolveError(err, access, context, codeOut);
		}
	}

	/// <summary>
	/// Before-run output is prepended to iteration 0 on both success and failure.
	/// </summary>
	private void ExecInstance(IDataAccess access, RunContext context, dynamic instance, Code instanceCode)
	{
		ProcessParamsBefore(access, context);
		ResetStreams(context);
		if (Context.TryExecCode(() => Grasshopper2Script.RunScript(context, instanceCode, instance, this, access), instanceCode, context, out var codeOut, out var err))
		{
			codeOut = AppendPreProcessConsoleOut(access, codeOut);
			PostSolve(access, context, codeOut);
		}
		else
		{
			codeOut = AppendPreProcessConsoleOut(access, codeOut);
			PostSolveError(err, access, context, codeOut);
		}
	}

	private string AppendPreProcessConsoleOut(IDataAccess access, string codeOut)
	{
		if (access.Index == 0 && !string.IsNullOrEmpty(_beforeRunOut))
			return _beforeRunOut + codeOut;
		return codeOut;
	}

	/// <summary>
	/// An empty tree becomes a new tree of the output; otherwise only the last twig changes.
	/// Example, not grafted: last item "a" and output "b\n" become "a", a line break, "b"; grafted,
	/// each output line is added as a new item.
	/// </summary>
	private ITree AppendPostProcessConsoleOut(ITree tree, string? output)
	{
		if (string.IsNullOrEmpty(output))
			return tree;

		var consoleLines = output!.ToLines(false);

		if (tree.PathCount == 0)
		{
			if (!GraftConsoleOut)
				return Garden.ITreeFromList(new[] { output!.TrimEndNewLine() });
			return Garden.ITreeFromList(consoleLines);
		}

		var twigs = tree.AllTwigs.ToArray();
		var tIndex = twigs.Length - 1;
		var consoleGraftedList = new List<object>();
		for (int i = 0; i < twigs[tIndex].LeafCount; i++)
		{
			consoleGraftedList.Add(twigs[tIndex].ItemAt(i));
		}
		if (GraftConsoleOut)
		{
			consoleGraftedList.AddRange(consoleLines);
		}
		else
		{
			if (consoleGraftedList.Count > 0)
			{
				var sb = new StringBuilder();
				if (consoleGraftedList[consoleGraftedList.Count - 1] is string incomingText
					&& !string.IsNullOrEmpty(incomingText))
				{
					sb.AppendLine(incomingText.TrimEndNewLine());
				}
				sb.Append(output);
				consoleGraftedList[consoleGraftedList.Count - 1] = sb.ToString().TrimEndNewLine();
			}
			else
            {
				consoleGraftedList.Add(output.TrimEndNewLine());
            }
        }

		twigs[tIndex] = Garden.ITwigFromList(consoleGraftedList);
		return Garden.ITreeFromITwigs(tree.Paths, twigs);
	}

    /// <summary>
    /// Input converters get the code and proxy document; output converters also get the Guid
    /// marshalling flag.
    /// </summary>
    private void PrepareConverters(Code code, RunContext context)
    {
		var proxyDoc = Context.ProxyDocument;
        foreach (var v_in in Parameters!.Inputs.OfType<ScriptVariableParameter>())
		{
			Grasshopper2Script.PrepareInputConverters(code, v_in, context, proxyDoc);
		}
		foreach (var v_out in Parameters.Outputs.OfType<ScriptVariableParameter>())
		{
			Grasshopper2Script.PrepareOutputConverters(v_out, context, proxyDoc, MarshalGuids);
		}
    }

	/// <summary>
	/// Compiles without running, when not in code-input mode and a script exists, turning build
	/// failures into component errors.
	/// </summary>
	private void PreBuild(BuildKind kind)
	{
		var context = Context.PrepareContext(kind);
		if (!UseScriptCodeIn)
		{
			if (Context.HasScript)
			{
				// fill out errors that are grasshopper-centric
				if (!Context.TryBuildCode(context, out var err))
					((IScriptObject)this).AddError(context, err);
			}
        }
    }

	/// <summary>
	/// Writes console text, copies script outputs to the parameters and disposes the streams.
	/// </summary>
	private void PostSolve(IDataAccess access, RunContext context, string codeOut)
	{
		SetStandardOutput(access, codeOut);
		ProcessParamsAfter(access, context);
		context.OutputStream?.Dispose();
		context.ErrorStream?.Dispose();
	}

	/// <summary>
	/// Marks the solve as failed, writes the console text ungrafted and fills the outputs with
	/// missing-data markers.
	/// </summary>
	private void PostSolveError(System.Exception exception, IDataAccess access, RunContext context, string codeOut)
	{
		_state.SetError(true);
		SetStandardOutput(access, codeOut, false);
		ReportMissing(access, exception);
		context.OutputStream?.Dispose();
		context.ErrorStream?.Dispose();
	}

	/// <summary>
	/// Streams are reset before each execution so console text does not carry over between
	/// iterations.
	/// </summary>
	private static void ResetStreams(RunContext context)
	{
		if (context is null)
			return;
		(context.OutputStream as RunContextStream)?.Reset();
		(context.ErrorStream as RunContextStream)?.Reset();
	}

	private void ProcessParamsBefore(IDataAccess access, RunContext context)
	{
		// The index counts every input, including a script-code input, so it matches the data
		// access slots.
		var i = 0;
		IPear? pear = default;
		ITwig? twig = default;
		ITree? tree = default;
		object? item = default;
		foreach (var param in Parameters!.Inputs)
		{
			var name = param.UserName ?? param.Nomen.Name;
			switch (param.Access)
			{
				case Grasshopper2.Parameters.Access.Item:
					// A variable parameter that picks pears receives the pear; otherwise the item
					// is passed. A failed get leaves the variable unset.
					if ((param as ScriptVariableParameter)?.PicksPears == true && access.GetIPear(i, out pear))
						context.Inputs.Set(name, pear, true, true);
					else if (access.GetItem<object>(i, out item))
						context.Inputs.Set(name, item, true, true);
					break;
				case Grasshopper2.Parameters.Access.Twig:
					if (access.GetITwig(i, out twig))
						context.Inputs.Set(name, twig, true, true);
					break;
				case Grasshopper2.Parameters.Access.Tree:
					if (access.GetITree(i, out tree))
						context.Inputs.Set(name, tree, true, true);
					break;
			}
			i += 1;
		}
	}

	/// <summary>
	/// Values are read back by the same names used for inputs; names the script did not set leave
	/// the output empty.
	/// </summary>
	private void ProcessParamsAfter(IDataAccess access, RunContext context)
	{
		var i = 0;
		foreach (var param in Parameters!.Outputs)
		{
			var name = param.UserName ?? param.Nomen.Name;
			// Parameters other than script variables are treated as expanding.
			var expands = (param as ScriptVariableParameter)?.ExpandsItems ?? true;
			switch (param.Access)
			{
				case Grasshopper2.Parameters.Access.Item:
					if (context.Outputs.TryGet(name, out var item))
					{
						access.SetItem(i, item);
					}
					break;
				case Grasshopper2.Parameters.Access.Twig:
					if (context.Outputs.TryGet(name, out var listOut) && listOut is not null)
					{
						// Non-twig values are shaped by GetExpandKind: dictionaries give a twig of
						// keys, enumerables a twig of their items, anything else a one-item twig.
						if (listOut is ITwig twig)
							access.SetTwig(i, twig);
						else
                            switch (listOut.GetExpandKind(expands))
                            {
                                case ExpandKind.Dictionary:
                                    access.SetTwig(i, Garden.ITwigFromList(((System.Collections.IDictionary)listOut).Keys));
                                    break;
                                case ExpandKind.Enumerable:
                                    access.SetTwig(i, Garden.ITwigFromList((System.Collections.IEnumerable)listOut));
                                    break;
                                case ExpandKind.Item:
                                default:
                                    access.SetTwig(i, Garden.ITwigFromOneValue(listOut));
                                    break;
                            }
					}
					break;
				case Grasshopper2.Parameters.Access.Tree:
					// tree outputs also always expand
					if (context.Outputs.TryGet(name, out var treeOut) && treeOut is not null)
					{
						if (treeOut is ITree tree)
							access.SetTree(i, tree);
						else
                            switch (treeOut.GetExpandKind(true))
                            {
                                case ExpandKind.Dictionary:
                                    access.SetTree(i, Garden.ITreeFromList(((System.Collections.IDictionary)treeOut).Keys));
                                    break;
                                case ExpandKind.Enumerable:
                                    access.SetTree(i, Garden.ITreeFromList((System.Collections.IEnumerable)treeOut));
                                    break;
                                case ExpandKind.Item:
                                default:
									var twigs = new ITwig[] { Garden.ITwigFromOneValue(treeOut) };
                                    access.SetTree(i, Garden.ITreeFromITwigs(twigs));
                                    break;
                            }
					}
					break;
			}
			i += 1;
		}
	}

	/// <summary>
	/// Every output receives a missing-data marker: reason 1 with "&lt;debug stopped&gt;" for a
	/// debug stop, otherwise reason 0 with the exception message in angle brackets, such as
	/// "&lt;Index out of range&gt;".
	/// </summary>
	private void ReportMissing(IDataAccess access, System.Exception exception)
	{
		var isDebugStop = exception is DebugStopException;
		var errorMesg = exception is DebugStopException ? "<debug stopped>" : "<" + exception.Message + ">";
		var reason = (MissingDataReason)(isDebugStop ? 1 : 0);
		var i = 0;
		foreach (var param in Parameters!.Outputs)
		{
			switch (param.Access)
			{
				case Grasshopper2.Parameters.Access.Item:
					access.SetItem(i, new MissingData(reason, errorMesg));
					break;
				case Grasshopper2.Parameters.Access.Twig:
					access.SetTwig(i, Garden.ITwigFromOneValue(new MissingData(reason, errorMesg)));
					break;
				case Grasshopper2.Parameters.Access.Tree:
					access.SetTree(i, Garden.ITreeFromList(new object[] { new MissingData(reason, errorMesg) }));
					break;
			}
			i += 1;
		}
	}

	/// <summary>
	/// Does nothing without a console output; an explicit graft value overrides GraftConsoleOut,
	/// and ungrafted text loses its trailing newline.
	/// </summary>
	private void SetStandardOutput(IDataAccess access, string output, bool? graftOutputs = null)
	{
		var cIdx = ConsoleOutIndex;
		if (cIdx >= 0)
		{
			if (graftOutputs ?? GraftConsoleOut)
			{
				access.SetTwig(cIdx, output.ToLines(false));
			}
			else
            {
				access.SetTwig(cIdx, Garden.ITwigFromOneValue(output.TrimEndNewLine()));
            }
        }
	}
	#endregion
}
