using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;

namespace RhinoCodePlatformGHContext.Tests;

// A script component as the node editors' script components (parts 029 and 062, not built yet) make one: it keeps its
// script in a ScriptContext (part 051) with a script editor made of part 051's ScriptEditor, ScriptEditorVM and
// ScriptEditorForm; "re-compute" solves it again (the context builds and runs its code) and keeps what the run wrote.
sealed class TestScriptObject : IScriptObject
{
  public TestScriptObject(string text)
  {
    Context = new TestContext(this);
    Context.SetText(text);
    Context.Script.LanguageSpec = EchoLanguage.Registered.Id;
  }

  public TestContext Context { get; }

  // What the object was asked, in order (e.g. "ParamsCollect", "ReCompute Run", "Save").
  public List<string> Calls { get; } = new List<string>();

  // What the last solution's run wrote where no editor console took it.
  public string Output { get; private set; }

  public Rectangle Bounds { get; set; } = new Rectangle(700, 400, 120, 80);

  public bool BeginEdit() => Context.BeginEdit(null, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CultureInfo.InvariantCulture);

  #region IScriptComponent, IScriptAttribute
  public Guid Id { get; } = Guid.NewGuid();
  public Uri Base { get; } = new Uri("memory:///tests/component/");
  public string Name { get; set; } = "Echo";
  public string NickName { get; set; } = "Echo";
  public string Description { get; set; } = string.Empty;
  public LanguageSpec LanguageSpec { get => Context.GetLanguageSpec(); set => Context.Script.LanguageSpec = value; }
  public string Text { get => Context.Script?.Text; set => Context.SetText(value); }
  public Uri Uri => Base;
  public bool MarshInputs { get; set; }
  public bool MarshOutputs { get; set; }
  public bool MarshGuids { get; set; }
  public IEnumerable<IScriptParameter> Inputs => Enumerable.Empty<IScriptParameter>();
  public IEnumerable<IScriptParameter> Outputs => Enumerable.Empty<IScriptParameter>();
  public IEnumerable<ILanguageLibrary> SharedLibraries => Enumerable.Empty<ILanguageLibrary>();
  public bool ShowProgress(float progress, string message) => true;
  #endregion

  #region IScriptObject
  public bool HasExternScript { get; set; }
  public bool CaptureScript { get; set; }
  public bool CaptureOutput { get; set; }
  public bool GraftOutput { get; set; }
  public bool HasScript => Context.HasScript;
  public bool HasErrors => Errors.Count > 0;
  public List<string> Errors { get; } = new List<string>();
  public bool TryGetCode(out Code code) => Context.TryGetCode(out code);
  public void ParamsApply() => Context.OnScriptObjectChanged();
  public void ParamsCollect() { Calls.Add("ParamsCollect"); Context.OnScriptChanged(); }
  public void RecordScriptState(string name) => Calls.Add("Record " + name);
  public Task ReBuild() => ReBuild(BuildKind.Run);
  public Task ReBuild(BuildKind kind) => Task.CompletedTask;
  public Task ReCompute() => ReCompute(BuildKind.Run);

  // A solution (as the components' solve does it): the context builds the script's code and runs it in a run group, its
  // output going to the editor's console while the editor is shown.
  public Task ReCompute(BuildKind kind)
  {
    Calls.Add("ReCompute " + kind);
    Context.Kind = kind;
    if (Context.TryBeginExec(new ContextIdentity(Id), out var group, out var context, out _))
    {
      Context.PrepareStreams(context);
      Context.TryExecCode(Context.Script.GetCode(), context, out var output, out _);
      Output = output;
      Context.EndExec(group, context);
    }
    return Task.CompletedTask;
  }

  public void ReDraw() { }
  public void Expire() => Context.ExpireCache();
  public Eto.Drawing.Rectangle GetBounds() => Bounds;
  public void AddError(Diagnosis diagnosis) => Errors.AddRange(diagnosis.Select(d => d.Message));
  public void AddError(BuildContext context, Diagnosis diagnosis) => AddError(diagnosis);
  public void AddError(BuildContext context, Exception exception) => Errors.Add(exception.Message);
  public void Modify() => Calls.Add("Modify");
  public void Save() => Calls.Add("Save");
  #endregion

  public sealed class TestScript : Script
  {
  }

  // The component's script context (029's and 062's ScriptContext, without their documents).
  public sealed class TestContext : ScriptContext<TestScript>
  {
    public TestContext(TestScriptObject owner) : base(owner, new TestEditor(owner)) { }

    public BuildKind Kind { get; set; } = BuildKind.Run;

    public TestEditor Editor => (TestEditor)ScriptEditor;

    protected override BuildKind GetBuildKind(Code code) => Kind;
    protected override RunGroup CreateRunGroup(Code code) => new RunGroup(code);
    protected override DebugGroup CreateDebugGroup(Code code) => new DebugGroup(code);
    protected override ProfileGroup CreateProfileGroup(Code code) => new ProfileGroup(code);
    protected override RunGroup CreateRunGroup(Code code, RunContext context) => new RunGroup(code, context);
    protected override DebugGroup CreateDebugGroup(Code code, DebugContext context) => new DebugGroup(code, context);
    protected override ProfileGroup CreateProfileGroup(Code code, ProfileContext context) => new ProfileGroup(code, context);
    protected override void OnCodeCreated(Code code) { }
    protected override void OnCodeChanged(Code code) { }
    protected override void OnCodeChanged(Code code, IEnumerable<ScriptParamSpec> inputs = null, IEnumerable<ScriptParamSpec> outputs = null) { }
    protected override void OnScriptObjectChanged(Code code) { }
    protected override void InitLanguages(LanguageQueryResponder responder, LanguageSpec languageSpec) { }
    protected override void InitLanguages(LanguageSpec languageSpec) { }
    protected override Task InitLanguagesAsync(LanguageQueryResponder responder, LanguageSpec languageSpec) => Task.CompletedTask;
    protected override Task InitLanguagesAsync(LanguageSpec languageSpec) => Task.CompletedTask;

    // The component makes its script's code before it opens the editor (its solve, or OpenScript, did).
    public override bool BeginEdit(Window window, System.Globalization.CultureInfo culture, System.Globalization.CultureInfo defaultCulture)
    {
      if (!TryGetCode(out _) && !Script.TryCacheCode(Editor.Owner.Base, out _, out var diagnosis))
        throw new InvalidOperationException(diagnosis?.FirstOrDefault()?.Message);
      return base.BeginEdit(window, culture, defaultCulture);
    }
  }

  // The script editor as 062's component makes it: its model and form are the part's own classes.
  public sealed class TestEditor : ScriptEditor<TestScriptObject>
  {
    public TestEditor(TestScriptObject owner) : base(Guid.NewGuid(), owner) { }

    public TestScriptObject Owner => m_scriptObj;
    public ScriptEditorVM Model => m_model;
    public ScriptEditorForm Form => m_form;

    protected override ScriptEditorVM CreateScriptEditorVM(RhinoCodeEditor.UI.ThemeRegistry themes, LaunchConfigs configs)
      => new TestEditorVM(m_scriptObj, configs) { ThemeRegistry = themes };

    protected override ScriptEditorForm CreateScriptEditorForm(Window owner, Size? startSize, Point? startLocation)
      => new TestEditorForm(owner, startSize, startLocation);

    protected override IDebugControls GetDebugControls() => new DebugControls();
  }

  sealed class TestEditorVM : ScriptEditorVM
  {
    public TestEditorVM(IScriptObject so, LaunchConfigs configs)
      : base(so, configs, new EditorLanguagesVM(configs), new GHOptionsVM(), new GHMenuBarVM(), new EditorTemplatesVM()) { }
  }

  sealed class TestEditorForm : ScriptEditorForm
  {
    public TestEditorForm(Window owner, Size? startSize, Point? startLocation) : base(owner, startSize, startLocation) { }
  }
}
