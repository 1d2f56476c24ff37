/*
 * Wraps a Grasshopper 1 script component around compiled script code. It reads a script, creates a
 * Code object with extra references and text transformers, builds it, and, when the source defines
 * a script-instance class, runs the code once to get that instance and caches it. A component
 * drives it in a fixed order: BeforeSolve, then Solve for each iteration, then AfterSolve. All
 * three share one run context, a proxy document and a run group. BeforeSolve builds and sets the
 * document and environment inputs. Solve moves Grasshopper data into the context, runs the
 * instance's RunScript or the whole code, and writes outputs back. Nested transformers rewrite
 * plain C# or Python scripts into instance form, and static templates hold starter sources for
 * each language.
 */
using System;
using System.Text;
using System.Linq;
using System.Drawing;
using System.Numerics;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Diagnostics;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Registry;
using RhinoCodePlatform.PriviZa.Languages.GH1.Params;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;
using RhinoCodePlatform.PriviZa.Languages.GH1.RunGroups;
using RhinoCodePlatform.PriviZa.Languages.GH1.Attributes;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using GH_IO.Serialization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using RhinoCodePlatform.GH1;
using Rhino.Runtime.Code.Storage;
using System.Collections;
using Microsoft.CodeAnalysis.Text;
using RhinoCodePlatform.GH.Context.Specifiers;
using Microsoft.CodeAnalysis.CSharp;
using RhinoCodePlatform.PriviZa.Languages.GH1.Converters;
using Grasshopper.Kernel.Attributes;
using Microsoft.CodeAnalysis.Operations;
using RhinoCodePlatform.GH.Context.Transformers;
using R3D = RhinoCodePlatform.PriviZa;
using GH1 = RhinoCodePlatform.PriviZa.Languages.GH1;
using CSharpBinder = Microsoft.CSharp.RuntimeBinder.Binder;
using DiagnosticSeverity = Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity;

namespace RhinoCodePlatform.PriviZa.Languages.GH1
{
  /// <summary>
  /// Grasshopper 1 Script, which provides support for GH_Component.
  /// </summary>
  public sealed class Grasshopper1Script : ScriptTemplate, IScriptComponent, IScriptArchive, ICode
  {
    #region Try Read

    /// <summary>
    /// Hands out a script only when Read finishes without throwing. Any exception is logged and
    /// becomes a false result with script left null, so callers never receive a half-read object.
    /// </summary>
    public static bool TryReadScript(IReader reader, out IGrasshopper1Script script)
    {
      script = null;
      try
      {
        var readScript = new Grasshopper1Script();
        readScript.Read(reader);
        script = readScript;
        return true;
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error($"Error deserializing {typeof(Grasshopper1Script)} | {error}");
      }
      return false;
    }

    #endregion

    #region Exposure

    /// <summary>
    /// Maps Grasshopper's exposure levels onto script exposure shifted by one level: primary
    /// becomes Default, secondary becomes Primary and tertiary becomes Secondary. Quarternary
    /// through octonary all collapse to Tertiary, and unlisted values fall back to Default.
    /// </summary>
    public static ScriptExposure ConvertToExposure(GH_Exposure exposure)
    {
      switch (exposure)
      {
        case GH_Exposure.primary:
          return ScriptExposure.Default;

        case GH_Exposure.secondary:
          return ScriptExposure.Primary;

        case GH_Exposure.tertiary:
          return ScriptExposure.Secondary;

        case GH_Exposure.quarternary:
        case GH_Exposure.quinary:
        case GH_Exposure.senary:
        case GH_Exposure.septenary:
        case GH_Exposure.octonary:
          return ScriptExposure.Tertiary;

        case GH_Exposure.obscure:
          return ScriptExposure.Obscure;

        case GH_Exposure.hidden:
          return ScriptExposure.Hidden;
      }
      return ScriptExposure.Default;
    }

    /// <summary>
    /// Inverse of the mapping above, so a round trip loses detail. For example, senary becomes
    /// Tertiary and comes back as quarternary. Values not listed give primary.
    /// </summary>
    public static GH_Exposure ConvertToGHExposure(ScriptExposure exposure)
    {
      switch (exposure)
      {
        case ScriptExposure.Default:
          return GH_Exposure.primary;

        case ScriptExposure.Primary:
          return GH_Exposure.secondary;

        case ScriptExposure.Secondary:
          return GH_Exposure.tertiary;

        case ScriptExposure.Tertiary:
          return GH_Exposure.quarternary;

        case ScriptExposure.Hidden:
          return GH_Exposure.hidden;

        case ScriptExposure.Obscure:
          return GH_Exposure.obscure;
      }
      return GH_Exposure.primary;
    }

    #endregion

    #region IScript

    /// <summary>
    /// Shared input declaration for the proxy document. BeforeSolve adds it and EnvironParam to the
    /// code inputs unless the script is a C# instance script. The value itself is set on the run
    /// context without marshaling or locking.
    /// </summary>
    public static ScriptParam DocumentParam { get; } = new ScriptParam(DOCUMENT_PARAM_NAME, typeof(ProxyDocument), DOCUMENT_PARAM_NAME, string.Empty, ScriptParamAccess.Item, default(ScriptParamKind), true, true, null, null, null)
    {
      AutoDeclare = true,
    };

    public static ScriptParam EnvironParam { get; } = new ScriptParam(ENVIRON_PARAM_NAME, typeof(ProxyScriptEnv), ENVIRON_PARAM_NAME, string.Empty, ScriptParamAccess.Item, default(ScriptParamKind), true, true, null, null, null)
    {
      AutoDeclare = true,
    };

    public bool Locked { get; set; }

    public bool Hidden { get; set; }

    #endregion

    #region ICode

    string ICode.Description => base.Description;

    #endregion

    #region Fields

    /// <summary>
    /// One run context is reused by every BeforeSolve, Solve and AfterSolve call of this script. It
    /// does not save code, and its options dictionary carries the python.keepScope entry for Python
    /// runners.
    /// </summary>
    private readonly RunContext _ctx = new RunContext(false, false)
    {
      SaveCode = false,
      Options = { ["python.keepScope"] = true },
    };

    /// <summary>
    /// Cached result of instance detection. GetInstanceInfo recomputes it only when IsValid reports
    /// that it no longer fits the current code.
    /// </summary>
    private ScriptInstanceInfo _instanceInfo = ScriptInstanceInfo.Empty;
    /// <summary>
    /// Created lazily in BeforeSolve and cleared in AfterSolve, so each solution binds a fresh
    /// ProxyDocument to the component.
    /// </summary>
    private ProxyDocument _proxy;
    /// <summary>
    /// Set by BeginRunGroup and disposed by EndRunGroup. It stays null when no code is cached,
    /// because RunWith is reached through a null-conditional call.
    /// </summary>
    private Grasshopper1RunGroup _runGroup;

    #endregion

    #region Constructors

    public Grasshopper1Script(LanguageIdentity langId) : base(langId) { }

    public Grasshopper1Script(Template template) : base(template) { }

    public Grasshopper1Script() { }

    public Grasshopper1Script(string text) : base(text) { }

    public Grasshopper1Script(Uri storageUri) : base(storageUri) { }

    public Grasshopper1Script(IStorage storage) : base(storage) { }

    public Grasshopper1Script(Code code) : base(code) { }

    /// <summary>
    /// Copies identity, language, text, base Uri and the three marshaling flags from another
    /// component. Only inputs and outputs that are GH_ScriptParam are kept; OfType drops parameters
    /// of any other type without error.
    /// </summary>
    public Grasshopper1Script(IScriptComponent component)
    {
      Id = component.Id;
      LanguageSpec = component.LanguageSpec;
      Text = component.Text;
      Title = component.Name;
      Uri = component.Base;
      MarshInputs = component.MarshInputs;
      MarshOutputs = component.MarshOutputs;
      MarshGuids = component.MarshGuids;
      SetInputsArray(component.Inputs.OfType<GH_ScriptParam>().ToArray());
      SetOutputsArray(component.Outputs.OfType<GH_ScriptParam>().ToArray());
    }

    public Grasshopper1Script(Grasshopper1Script script) : base((ScriptTemplate)script) { }

    #endregion

    #region Instance Info

    /// <summary>
    /// Dispatches on language: any Python flavor and C# each use their own detector. Every other
    /// language, including Visual Basic, yields Empty, meaning no instance class.
    /// </summary>
    public static ScriptInstanceInfo GetInstanceInfo(ICode code, string text, ScriptInstanceInfo previous)
    {
      if (LanguageSpec.Python.Matches(code.LanguageSpec))
        return GetPYInstanceInfo(code, text, previous);
      if (LanguageSpec.CSharp.Matches(code.LanguageSpec))
        return GetCSInstanceInfo(code, text, previous);
      return ScriptInstanceInfo.Empty;
    }

    /// <summary>
    /// Adopts the language only while this script has none yet (LanguageSpec.Any) and the context
    /// holds a script. It then also takes that script's input, output and guid marshaling flags. A
    /// script that already has a concrete language is left untouched.
    /// </summary>
    public void MaybeAdoptLanguageSpec(ScriptContext<Grasshopper1Script> context)
    {
      if (LanguageSpec.Any == LanguageSpec && context.HasScript)
      {
        LanguageSpec = context.Script.LanguageSpec;
        MarshInputs = context.Script.MarshInputs;
        MarshOutputs = context.Script.MarshOutputs;
        MarshGuids = context.Script.MarshGuids;
      }
    }

    /// <summary>
    /// Prefers the cached Code over this template, because transformers may have changed the Code's
    /// text. The previous info is passed to the detector, and the result replaces _instanceInfo.
    /// </summary>
    public ScriptInstanceInfo GetInstanceInfo()
    {
      ICode code;
      if (TryGetCode(out Code cached))
        code = cached;
      else
        code = this;

      if (!_instanceInfo.IsValid(code))
        _instanceInfo = GetInstanceInfo(code, code.Text, _instanceInfo);

      return _instanceInfo;
    }

    public void ResetInstanceTransition()
    {
      _instanceInfo = _instanceInfo.WithoutTransition();
    }

    #endregion

    #region Read

    /// <summary>
    /// Once the base reader has restored text and params, a Python 3 script with an instance class
    /// has MarshInputs forced off. The GetInstanceInfo call here also fills _instanceInfo as a side
    /// effect.
    /// </summary>
    public override void Read(IReader reader)
    {
      base.Read(reader);

      if (LanguageSpec.Python3.Matches(LanguageSpec) && GetInstanceInfo().HasInstance)
        MarshInputs = false;
    }

    /// <summary>
    /// Reads the array as GH_ScriptParam so Grasshopper-specific settings survive. A missing or
    /// unreadable entry leaves the current inputs as they were.
    /// </summary>
    protected override void ReadInputs(IReader reader, string name)
    {
      if (reader.TryReadArray<GH_ScriptParam>(name, out var scriptParams))
        SetInputsArray(scriptParams);
    }

    protected override void ReadOutputs(IReader reader, string name)
    {
      if (reader.TryReadArray<GH_ScriptParam>(name, out var scriptParams))
        SetOutputsArray(scriptParams);
    }

    #endregion

    #region Transform

    /// <summary>
    /// Picks the rewriter that wraps plain text in an instance class. The Python one also takes
    /// marshInputs and formatting options; the C# one takes only the solve and preview flags. Any
    /// other language returns false with a null transformer.
    /// </summary>
    public static bool TryGetScriptInstanceTransformer(LanguageSpec languageSpec, bool addSolve, bool addPreview, bool marshInputs, FormatOptions formatOptions, out ITextTransformer transformer)
    {
      transformer = null;
      if (LanguageSpec.Python.Matches(languageSpec))
      {
        transformer = new GH_PYScriptInstanceTransformer(addSolve, addPreview, marshInputs, formatOptions);
        return true;
      }
      else if (LanguageSpec.CSharp.Matches(languageSpec))
      {
        transformer = new GH_CSScriptInstanceTransformer(addSolve, addPreview);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Rewrites the RunScript signature to fit the current text and params. Python builds a new
    /// transformer per call because marshInputs is part of it, while C# reuses one shared
    /// transformer. Other languages report false with xformed left null.
    /// </summary>
    public static bool UpdateRunScriptSignature(ICode code, string text, out string xformed, bool marshInputs)
    {
      xformed = null;
      if (LanguageSpec.Python.Matches(code.LanguageSpec))
      {
        var transformer = new ScriptRunMethodTransformer_Python(s_pyRunReplacer, s_pyRunFinder, marshInputs);
        return transformer.Transform(code, text, out xformed);
      }
      else if (LanguageSpec.CSharp.Matches(code.LanguageSpec))
      {
        return s_csRunMethodTransformer.Transform(code, text, ref xformed);
      }
      return false;
    }

    /// <summary>
    /// Writes the rewritten text into the Code only when the transform reports a change; otherwise
    /// the code text is untouched.
    /// </summary>
    public static bool UpdateRunScriptSignature(Code code, bool marshInputs)
    {
      if(UpdateRunScriptSignature(code, code.Text, out string xformed, marshInputs))
      {
        code.Text.Set(xformed);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Does nothing until a Code has been created and cached, so it changes the live Code text and
    /// not the template's Text.
    /// </summary>
    public void UpdateRunScriptSignature()
    {
      if (TryGetCode(out Code code))
        UpdateRunScriptSignature(code, MarshInputs);
    }

    public void ConvertToScriptInstance(bool addSolve, bool addPreview)
    {
      ConvertToScriptInstance(addSolve, addPreview, FormatOptions.Empty);
    }

    /// <summary>
    /// Rewrites this template's Text and mirrors the result into the cached Code when one exists,
    /// keeping both in step. If no transformer fits the language or the transformer reports no
    /// change, neither is touched.
    /// </summary>
    public void ConvertToScriptInstance(bool addSolve, bool addPreview, FormatOptions formatOptions)
    {
      if (TryGetScriptInstanceTransformer(LanguageSpec, addSolve, addPreview, MarshInputs, formatOptions, out var transformer)
            && transformer.Transform(new BuildContext(), this, Text, out string xformed))
      {
        Text = xformed;
        if (TryGetCode(out Code code))
          code.Text.Set(xformed);
      }
    }

    #endregion

    #region Code

    /// <summary>
    /// Every Code made from this template, with or without an owner Uri, passes through PrepareCode
    /// to get references and language transformers.
    /// </summary>
    public override Code CreateCode()
    {
      return PrepareCode(base.CreateCode());
    }

    public override Code CreateCode(Uri ownerUri)
    {
      return PrepareCode(base.CreateCode(ownerUri));
    }

    /// <summary>
    /// Builds the code and, for instance scripts, runs it once so that it leaves its instance in
    /// the __gh_scriptinstance__ output, which is then cached. A cached build that already holds an
    /// instance returns at once. The output convert policy is switched off around that run so the
    /// instance object comes back unconverted, then restored.
    /// </summary>
    public override bool TryBuild(RunContext context, out Diagnosis diagnosis)
    {
      diagnosis = null;
      if (TryGetCode(out Code code))
      {
        if (code.IsCached(context) && m_cachedInst != null)
          return true;

        if (base.TryBuild(code, context, out diagnosis))
        {
          if (GetInstanceInfo().HasInstance)
          {
            var outputsPolicy = context.Outputs.ConvertPolicy;
            context.Outputs.ConvertPolicy = ConvertPolicy.None;

            bool ran = false;
            // The profile and debug cases come before the RunContext case, because a type switch
            // takes the first matching pattern and every context here would match RunContext.
            switch (context)
            {
              case ProfileContext profileContext:
                ran = code.TryProfile(profileContext, out diagnosis);
                break;
              case DebugContext debugContext:
                ran = code.TryDebug(debugContext, out diagnosis);
                break;
              case RunContext runContext:
                ran = code.TryRun(runContext, out diagnosis);
                break;
            }

            context.Outputs.ConvertPolicy = outputsPolicy;

            // A run that fails or leaves no instance output still caches an entry with a null
            // instance, and the build is then reported as failed.
            if (ran && context.Outputs.TryGet("__gh_scriptinstance__", out object instance))
            {
              SetInstanceCache(new ScriptInstanceCache(code, instance, context.TargetFramework, context.BuildKind));
            }
            else
            {
              SetInstanceCache(new ScriptInstanceCache(code, null, context.TargetFramework, context.BuildKind));
              return false;
            }
          }
          else
          {
            // Scripts without an instance class cache an entry with a null instance, recording the
            // code, target framework and build kind.
            SetInstanceCache(new ScriptInstanceCache(code, null, context.TargetFramework, context.BuildKind));
          }
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Drops the instance cache before the base cache, so a later TryBuild cannot reuse an instance
    /// made from stale code.
    /// </summary>
    public override void ExpireCache()
    {
      SetInstanceCache(null);
      base.ExpireCache();
    }

    #endregion

    #region IScriptComponent

    public void Prepare()
    {
    }

    public void AddedToDocument(GH_Component component, GH_Document document)
    {
    }

    public void RemovedFromDocument(GH_Component component, GH_Document document)
    {
    }

    /// <summary>
    /// Replaces the component's attributes with script attributes, then repairs parameter
    /// associations against the new attributes.
    /// </summary>
    public void CreateAttributes(GH_Component component)
    {
      component.Attributes = new GH_ScriptComponentAttributes(component);
      component.Params.RepairParamAssociations();
    }

    /// <summary>
    /// Extra menu items come only from a built instance. With a build error or no instance, the
    /// menu stays as Grasshopper made it.
    /// </summary>
    public void AppendAdditionalMenuItems(GH_Component component, ToolStripDropDown menu)
    {
      if (HasBuildError)
        return;

      if (TryGetInstance(out dynamic instance))
        instance.AppendAdditionalMenuItems(menu);
    }

    /// <summary>
    /// Creates one Grasshopper param per script input, in order, so input slot i later pairs with
    /// Inputs.ElementAt(i) in SetInputs. The script name becomes the nickname and the pretty name
    /// the full name. Preview is shown when IsPreviewCapable is unset, and Optional defaults to
    /// false.
    /// </summary>
    public void RegisterInputs(GH_Component component)
    {
      foreach (ScriptParam param in Inputs)
      {
        IGH_Param ghParam = Grasshopper1Extensions_Param.CreateParameter(param, -1);
        ghParam.Name = param.PrettyName;
        ghParam.NickName = param.Name;
        ghParam.Description = param.GetTaggedDescription();
        ghParam.Access = param.Access;
        if (ghParam is IGH_PreviewObject preview)
          preview.Hidden = !param.IsPreviewCapable.GetValueOrDefault(true);
        ghParam.Optional = param.IsOptional.GetValueOrDefault();
        component.Params.RegisterInputParam(ghParam);
      }
    }

    /// <summary>
    /// Outputs differ from inputs in three ways: the plain description is used, access is not
    /// copied, and preview visibility changes only when IsPreviewCapable has a value.
    /// </summary>
    public void RegisterOutputs(GH_Component component)
    {
      foreach (ScriptParam param in Outputs)
      {
        IGH_Param ghParam = Grasshopper1Extensions_Param.CreateParameter(param, -1);
        ghParam.Name = param.PrettyName;
        ghParam.NickName = param.Name;
        ghParam.Description = param.Description;
        if (ghParam is IGH_PreviewObject preview)
        {
          if (param.IsPreviewCapable.HasValue)
            preview.Hidden = !param.IsPreviewCapable.Value;
        }
        component.Params.RegisterOutputParam(ghParam);
      }
    }

    /// <summary>
    /// Opens a run group under the fixed name &lt;script-scope&gt; with no run context. BeforeSolve
    /// uses this form when the code has no instance.
    /// </summary>
    public void BeginRunGroup()
    {
      _runGroup = m_cachedCode?.RunWith(new Grasshopper1RunGroup(m_cachedCode, _proxy), "<script-scope>");
    }

    /// <summary>
    /// Instance form: the group is tied to the run context used for the whole solution.
    /// </summary>
    public void BeginRunGroup(RunContext context)
    {
      _runGroup = m_cachedCode?.RunWith(new Grasshopper1RunGroup(m_cachedCode, context, _proxy), context);
    }

    public void EndRunGroup()
    {
      _runGroup?.Dispose();
      _runGroup = null;
    }

    /// <summary>
    /// Runs once per solution before any Solve call. On first use it creates Code from the
    /// template, copying references, libraries, the library build path and params. It then builds;
    /// build diagnostics become runtime messages on the component and end the method. Otherwise it
    /// creates the proxy, sets output converters and the document and environment inputs, and opens
    /// a run group, calling the instance's BeforeRunScript first when there is one.
    /// </summary>
    public void BeforeSolve(GH_Component component)
    {
      if (!HasCode)
      {
        Code code = CreateCode();
        foreach (var reference in References)
          code.References.Add(reference);

        code.Libraries.BuildPath = LibraryBuildPath;
        foreach (var library in Libraries)
          code.Libraries.Add(library);

        code.SetParams(this);

        bool hasInstance = GetInstanceInfo().HasInstance;
        // Instance scripts get no auto-declared params, since their values reach the instance's
        // RunScript method; plain scripts get every input and output auto-declared.
        foreach (Param param in code.Inputs.Concat(code.Outputs))
          param.AutoDeclare = !hasInstance;

        // Only C# instance scripts skip the document and environment params; every other case,
        // Python instances included, receives both.
        if (!(hasInstance && LanguageSpec.CSharp.Matches(code.Language.Id)))
        {
          code.Inputs.Add(DocumentParam);
          code.Inputs.Add(EnvironParam);
        }
      }

      PrepareContext(component, _ctx);
      // The boolean result is ignored; HasBuildError alone decides whether to report diagnostics
      // and stop.
      TryBuild(_ctx, out Diagnosis diagnosis);
      if (HasBuildError)
      {
        // Errors and warnings map to the matching message levels, and Info and Hint both become
        // remarks; other severities are not reported.
        foreach (var diagnostic in diagnosis)
        {
          switch (diagnostic.Severity)
          {
            case DiagnosticSeverity.Error:
              component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, diagnostic.Message);
              break;
            case DiagnosticSeverity.Warning:
              component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, diagnostic.Message);
              break;
            case DiagnosticSeverity.Info:
            case DiagnosticSeverity.Hint:
              component.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, diagnostic.Message);
              break;
          }
        }
        return;
      }

      // Created at most once per solution; AfterSolve sets it back to null so the next solution
      // binds a new one.
      if (_proxy == null)
        _proxy = new ProxyDocument(component);

      PrepareConverters(component, _ctx, _proxy);
      _ctx.Inputs.Set(DOCUMENT_PARAM_NAME, _proxy, marshaling: false, locking: false);
      // This environment object carries no data access yet. SetInputs replaces it on every
      // iteration with one that wraps the current IGH_DataAccess.
      _ctx.Inputs.Set(ENVIRON_PARAM_NAME, new ProxyScriptEnv(_proxy), marshaling: false, locking: false);

      if (TryGetInstance(out dynamic instance))
      {
        BeginRunGroup(_ctx);
        instance.BeforeRunScript();
        return;
      }

      BeginRunGroup();
    }

    /// <summary>
    /// Called for each iteration. Inputs are read into the shared context. An instance script then
    /// has its RunScript invoked, and a plain script runs as a whole. Outputs are written back and
    /// cleared for the next iteration. Exceptions from the instance path are rethrown as the
    /// exception that code.Throw returns. With a build error or no cached code, nothing is read or
    /// written.
    /// </summary>
    public void Solve(GH_Component component, IGH_DataAccess dataAccess)
    {
      if (HasBuildError)
        return;

      if (TryGetCode(out Code code))
      {
        SetInputs(code.Language, component, dataAccess, _ctx);

        if (TryGetInstance(out dynamic instance))
        {
          try
          {
            RunScript(_ctx, code, instance, component, dataAccess);
          }
          catch (Exception error)
          {
            throw code.Throw(_ctx, error);
          }
        }
        else
        {
          code.Run(_ctx);
        }

        SetOutputs(component, _ctx, dataAccess);
      }
    }

    /// <summary>
    /// Mirrors BeforeSolve: calls AfterRunScript on the instance, closes the run group and releases
    /// the proxy. After a build error it returns early, just as BeforeSolve returned before opening
    /// a group or creating the proxy.
    /// </summary>
    public void AfterSolve(GH_Component component)
    {
      if (HasBuildError)
        return;

      if (TryGetInstance(out dynamic instance))
        instance.AfterRunScript();

      EndRunGroup();
      _proxy = null;
    }

    /// <summary>
    /// Starts from an empty box, then unions in the instance's ClippingBox and the component's own
    /// box from the extension helper. Since the union of an empty box and a box A is A, a script
    /// without an instance gets just the component box.
    /// </summary>
    public BoundingBox GetClipBox(GH_Component component)
    {
      BoundingBox clipBox = BoundingBox.Empty;
      if (HasBuildError)
        return clipBox;

      if (TryGetInstance(out dynamic instance))
        clipBox.Union(instance.ClippingBox);

      clipBox.Union(Grasshopper1Extensions_Component.GetClipBox(component));
      return clipBox;
    }

    /// <summary>
    /// Instance wires are drawn first, then the component's standard preview wires; with a build
    /// error neither is drawn.
    /// </summary>
    public void DrawWires(GH_Component component, IGH_PreviewArgs args)
    {
      if (HasBuildError)
        return;

      if (TryGetInstance(out dynamic instance))
        instance.DrawViewportWires(args);

      Grasshopper1Extensions_Component.DrawViewportWires(component, args);
    }

    /// <summary>
    /// Same order as DrawWires: the instance's meshes, then the component's standard preview
    /// meshes.
    /// </summary>
    public void DrawMeshes(GH_Component component, IGH_PreviewArgs args)
    {
      if (HasBuildError)
        return;

      if (TryGetInstance(out dynamic instance))
        instance.DrawViewportMeshes(args);

      Grasshopper1Extensions_Component.DrawViewportMeshes(component, args);
    }

    #endregion

    #region Solution

    /// <summary>
    /// Registers the input name on the context and chooses a converter by access. A Python dynamic
    /// converter is wrapped in GuidMarshIn for every access kind. Items otherwise use the param's
    /// converter when it is a GooConverter, or wrap it in one. Lists use the language's list
    /// marshaller only when inputs convert as geometry and the code can marshal lists; otherwise
    /// they use a ListConverter. Trees use a TreeConverter.
    /// </summary>
    public static void PrepareInputConverters(Code code, IScriptParameter param, RunContext context, ProxyDocument proxy)
    {
      string name = param.VariableName;
      context.Inputs.Set(name);
      var converter = param.Converter;
      switch (param.Access)
      {
        case ScriptParamAccess.Item:
          if (converter is PythonDynamicConverter dynamicConverter)
            context.Inputs.SetConverter(name, new GuidMarshIn(proxy, dynamicConverter));
          else context.Inputs.SetConverter(name, converter as GooConverter ?? new GooConverter(converter));
          break;

        case ScriptParamAccess.List:
          if (ConvertPolicy.Geometry == context.Inputs.ConvertPolicy && code.CanMarshLists)
          {
            if (converter is PythonDynamicConverter listDynamic)
              context.Inputs.SetConverter(name, code.CreateListMarshaller(new GuidMarshIn(proxy, listDynamic)));
            else context.Inputs.SetConverter(name, code.CreateListMarshaller(converter as GooConverter ?? new GooConverter(converter)));
          }
          else
          {
            if (converter is PythonDynamicConverter listDynamic)
              context.Inputs.SetConverter(name, new GuidMarshIn(proxy, listDynamic));
            else context.Inputs.SetConverter(name, new ListConverter(converter));
          }
          break;

        case ScriptParamAccess.Tree:
          if (converter is PythonDynamicConverter treeDynamic)
            context.Inputs.SetConverter(name, new GuidMarshIn(proxy, treeDynamic));
          else context.Inputs.SetConverter(name, new TreeConverter(converter));
          break;
      }
    }

    /// <summary>
    /// Output counterpart: with marshGuids the param's converter is wrapped in GuidMarshOut bound
    /// to the proxy, otherwise in an ExpandConverter. Both receive the param's ExpandsItems flag.
    /// </summary>
    public static void PrepareOutputConverters(IScriptParameter param, RunContext context, ProxyDocument proxy, bool marshGuids)
    {
      string name = param.VariableName;
      context.Outputs.Set(name);
      if (marshGuids)
        context.Outputs.TrySetConverter(name, new GuidMarshOut(proxy, param.Converter, param.ExpandsItems ));
      else context.Outputs.TrySetConverter(name, new ExpandConverter(param.Converter, param.ExpandsItems));
    }

    /// <summary>
    /// Reads the slot at index by access and stores it under name with marshaling and locking on.
    /// When Grasshopper reports no data, the value is not set.
    /// </summary>
    public static void SetInput(IGH_DataAccess dataAccess, RunContext context, IScriptParameter param, int index, string name)
    {
      switch (param.Access)
      {
        case ScriptParamAccess.Item:
          object itemValue = null;
          if (dataAccess.GetData(index, ref itemValue))
            context.Inputs.Set(name, itemValue, marshaling: true, locking: true);
          break;

        case ScriptParamAccess.List:
          var listValue = new List<object>();
          if (dataAccess.GetDataList(index, listValue))
            context.Inputs.Set(name, listValue, marshaling: true, locking: true);
          break;

        case ScriptParamAccess.Tree:
          if (dataAccess.GetDataTree(index, out GH_Structure<IGH_Goo> treeValue))
            context.Inputs.Set(name, treeValue, marshaling: true, locking: true);
          break;
      }
    }

    /// <summary>
    /// Writes one named context output to the slot at index. A missing name or a null value leaves
    /// the slot untouched. A System.Numerics.Complex is converted to Grasshopper's complex type and
    /// ends the method there. For every other value, GetExpandKind, given expandCollections,
    /// chooses how it is written: as a tree, as a list, or as one item.
    /// </summary>
    public static void SetOutput(RunContext context, IGH_DataAccess dataAccess, int index, string name, bool expandCollections)
    {
      if (context.Outputs.TryGet(name, out var value))
      {
        if (value == null)
          return;

        // Goo and Complex values are written here first. For goo the expand switch below then
        // writes the value again, and the later call overwrites the first.
        switch (value)
        {
          case IGH_Goo _:
            dataAccess.SetData(index, value as IGH_Goo);
            break;

          case System.Numerics.Complex _:
            var complex = (System.Numerics.Complex) value;
            dataAccess.SetData(index, new Grasshopper.Kernel.Types.Complex(complex.Real, complex.Imaginary));
            return;
        }

        switch (ConverterUtils.GetExpandKind(value, expandCollections))
        {
          case ExpandKind.GH_Struct:
            dataAccess.SetDataTree(index, (IGH_Structure) value);
            break;
          case ExpandKind.GH_DataTree:
            dataAccess.SetDataTree(index, (IGH_DataTree) value);
            break;
          case ExpandKind.Dictionary:
            // A dictionary writes only its keys as a list; its values are not output.
            dataAccess.SetDataList(index, ((IDictionary) value).Keys);
            break;
          case ExpandKind.Enumerable:
            dataAccess.SetDataList(index, (IEnumerable) value);
            break;

          case ExpandKind.Item:
          default:
            dataAccess.SetData(index, value);
            break;
        }
      }
    }

    public static void ResetInputs(RunContext context)
    {
      context.Inputs.ResetValues();
    }

    /// <summary>
    /// Order matters here. Inputs are converted and marshaled first, then the component and data
    /// access are added, then the instance's InvokeRunScript is called through dynamic binding.
    /// Outputs are converted last, so SetOutputs reads final values.
    /// </summary>
    public static void RunScript(RunContext context, Code code, object instance, GH_Component component, IGH_DataAccess dataAccess)
    {
      context.Inputs.ConvertAndMarsh(code);

      context.Inputs.Set("__gh_component__", component, marshaling: true, locking: true);
      context.Inputs.Set("__gh_dataAccess__", dataAccess, marshaling: true, locking: true);

      // Invoke Smart Method
      ((dynamic) instance).InvokeRunScript(context, code);
      context.Outputs.ConvertAndMarsh(code);
    }

    #endregion

    #region Dispose

    /// <summary>
    /// Managed cleanup clears the instance cache and empties libraries and references before the
    /// base class disposes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        SetInstanceCache(null);
        Libraries.Clear();
        References.Clear();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Private

    /// <summary>
    /// Each marshaling flag picks Geometry conversion when set and Default otherwise, for inputs
    /// and outputs separately. A progress reporter is attached only when the component's attributes
    /// implement IScriptAttribute.
    /// </summary>
    private void PrepareContext(GH_Component component, RunContext context)
    {
      context.Inputs.ConvertPolicy = MarshInputs ? ConvertPolicy.Geometry : ConvertPolicy.Default;
      context.Outputs.ConvertPolicy = MarshOutputs ? ConvertPolicy.Geometry : ConvertPolicy.Default;
      if (component.Attributes is IScriptAttribute attribute)
        context.ProgressReporter = new ScriptRestoreProgressReporter(attribute);
    }

    /// <summary>
    /// Walks the component outputs by position and registers each name from Outputs at the same
    /// index. With MarshGuids, at most two GuidMarshOut converters are created and shared: one for
    /// expanding outputs, where an unset Expands counts as true, and one for item outputs. Example:
    /// three outputs where only the second has Expands false get the expanding, item and expanding
    /// converters, and the first and third share one object.
    /// </summary>
    private void PrepareConverters(GH_Component component, RunContext context, ProxyDocument proxy)
    {
      GuidMarshOut expandingMarshOut = null;
      GuidMarshOut itemMarshOut = null;
      int index = 0;
      foreach (IGH_Param output in component.Params.Output)
      {
        // ElementAt pairs by position, so the component's outputs and the script's Outputs must be
        // in the same order, and Outputs must have at least as many entries.
        context.Outputs.Set(Outputs.ElementAt(index).Name);
        if (MarshGuids)
        {
          IParamValueConverter converter;
          if (Outputs.ElementAt(index).Expands.GetValueOrDefault(true))
            converter = expandingMarshOut ??= new GuidMarshOut(proxy, true);
          else
            converter = itemMarshOut ??= new GuidMarshOut(proxy, false);

          context.Outputs.SetConverter(Outputs.ElementAt(index).Name, converter);
        }
        index++;
      }
    }

    /// <summary>
    /// Clears earlier values, then reads each component input at its index and pairs it with the
    /// script input at the same index. Access comes from the Grasshopper param, not the script
    /// param. Items pass through the shared goo converter. Lists pass through the code's list
    /// marshaller, or a ListConverter typed by the script param. Trees use a generic GetDataTree
    /// call made by reflection for the param's data type. Finally the environment input is replaced
    /// by one that wraps the current data access.
    /// </summary>
    private void SetInputs(ILanguage language, GH_Component component, IGH_DataAccess dataAccess, RunContext context)
    {
      ResetInputs(context);

      int index = 0;
      foreach (IGH_Param input in component.Params.Input)
      {
        ScriptParam param = Inputs.ElementAt(index);
        switch (input.Access)
        {
          case GH_ParamAccess.item:
            object itemValue = null;
            if (dataAccess.GetData(index, ref itemValue))
            {
              s_gooConverter.Cast(ConvertDirection.Outgoing, itemValue, out object itemConverted);
              context.Inputs.Set(param.Name, itemConverted, marshaling: true, locking: true);
            }
            break;

          case GH_ParamAccess.list:
            var listValue = new List<object>();
            if (dataAccess.GetDataList(index, listValue))
            {
              object listConverted;
              Code code = GetCode();
              if (ConvertPolicy.Geometry == context.Inputs.ConvertPolicy && code.CanMarshLists)
              {
                IParamValueConverter converter = code.CreateListMarshaller(s_gooConverter);
                converter.Cast(ConvertDirection.Outgoing, listValue, out listConverted);
              }
              else
              {
                new ListConverter(param.ValueType).Cast(ConvertDirection.Outgoing, listValue, out listConverted);
              }
              context.Inputs.Set(param.Name, listConverted, marshaling: true, locking: true);
            }
            break;

          case GH_ParamAccess.tree:
            // Invoke writes the out tree back into the argument array, so args[1] holds the tree
            // after a successful call.
            var args = new object[] { index, null };
            if (TryGetGenericGetDataTree(input.Type, out var getDataTree) && (bool) getDataTree.Invoke(dataAccess, args))
            {
              new TreeConverter(param.ValueType).Cast(ConvertDirection.Outgoing, args[1], out object treeConverted);
              context.Inputs.Set(param.Name, treeConverted, marshaling: true, locking: true);
            }
            break;
        }
        index++;
      }

      context.Inputs.Set(ENVIRON_PARAM_NAME, new ProxyScriptEnv(_proxy, dataAccess), marshaling: false, locking: false);
    }

    /// <summary>
    /// Each output slot pairs with the script output at the same index, and an unset Expands counts
    /// as true. Expanding outputs are first offered to Point3dListConverter; when it returns false,
    /// or the output does not expand, SetOutput writes the value. All output values are reset at
    /// the end so the next iteration starts empty.
    /// </summary>
    private void SetOutputs(GH_Component component, RunContext context, IGH_DataAccess dataAccess)
    {
      int index = 0;
      foreach (IGH_Param output in component.Params.Output)
      {
        ScriptParam param = Outputs.ElementAt(index);
        bool expands = param.Expands.GetValueOrDefault(true);
        if (!(expands && Point3dListConverter.TrySetData(context, param, dataAccess, index)))
          SetOutput(context, dataAccess, index, param.Name, expands);
        index++;
      }
      context.Outputs.ResetValues();
    }

    /// <summary>
    /// Scans IGH_DataAccess for a GetDataTree overload whose first parameter is an int and closes
    /// it over the given type. The first match in reflection order wins. False means no such
    /// overload was found.
    /// </summary>
    private bool TryGetGenericGetDataTree(Type ghgooType, out MethodInfo getDataTree)
    {
      getDataTree = null;
      foreach (MethodInfo method in typeof(IGH_DataAccess).GetMethods())
      {
        if (method.Name == "GetDataTree" && method.GetParameters()[0].ParameterType == typeof(int))
        {
          getDataTree = method.MakeGenericMethod(ghgooType);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Adds compile references for the assemblies that define the listed types and resets the
    /// transform policy to its default. It then installs language pieces: a support transformer
    /// with the instance matcher, an instance transformer with the instance finder, and a RunScript
    /// specifier. Both transformers receive the fully qualified Grasshopper1ScriptInstance type
    /// name. Both specifiers receive DataTree and the List, IList and IEnumerable names, in
    /// different orders per language. Languages other than Python and C# get only the references.
    /// </summary>
    private static Code PrepareCode(Code code)
    {
      code.References.Add(CompileReference.FromAssembly(typeof(System.Drawing.Color)));
      code.References.Add(CompileReference.FromAssembly(typeof(GH_ScriptInstance)));
      code.References.Add(CompileReference.FromAssembly(typeof(GH_IO.GH_ISerializable)));
      code.References.Add(CompileReference.FromAssembly(typeof(IScript)));
      code.References.Add(CompileReference.FromAssembly(typeof(IScriptObject)));
      code.References.Add(CompileReference.FromAssembly(typeof(Grasshopper1)));

      LanguageSpec languageSpec = ((ICode)code).LanguageSpec;
      code.Text.TransformPolicy = default(TextTransformPolicy);
      if (LanguageSpec.Python.Matches(languageSpec))
      {
        code.Text.Transformers.Support.Push(new ScriptInstanceSupportTransformer_Python(s_pyInstanceMatcher, "RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance"));
        code.Text.Transformers.Push(default(SourceGroup), new ScriptInstanceTransformer_Python(s_pyInstanceFinder, "RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance"));
        code.Text.Specifiers.Add(new ScriptRunMethodSpecifier_Python(s_pyRunFinder, new Func<string, ParamType>(GetPYParamType), new Func<string, string>(GetPYTypeName), "DataTree", new[] { "IEnumerable", "IList", "List" }));
      }
      else if (LanguageSpec.CSharp.Matches(languageSpec))
      {
        code.Text.Transformers.Support.Push(new ScriptInstanceSupportTransformer_CSharp(s_csInstanceMatcher, "RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance"));
        code.Text.Transformers.Push(default(SourceGroup), new ScriptInstanceTransformer_CSharp(s_csInstanceFinder, "RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1ScriptInstance", new Func<string, string[]>(RewriteCSLine)));
        code.Text.Specifiers.Add(new ScriptRunMethodSpecifier_CSharp(s_csRunFinder, new Func<IEnumerable<string>, string, ParamType>(GetParamType), "DataTree", new[] { "List", "IEnumerable", "IList" }));
      }
      return code;
    }

    /// <summary>
    /// Rejoins the text's lines with the given separator. For example, text split into the two
    /// lines a and b and joined with a LF separator becomes a, LF, b, whatever the original line
    /// endings were.
    /// </summary>
    private static string WithNewLine(string text, string newline)
    {
      return string.Join(newline, text.ToLines(true));
    }

    private static ScriptInstanceInfo GetCSInstanceInfo(ICode code, string text, ScriptInstanceInfo previous)
    {
      return ScriptInstanceTransformer_CSharp.GetInstanceInfo(code, text, previous, s_csInstanceFinder, s_csSolveOverrideFinder, s_csPreviewOverrideFinder);
    }

    /// <summary>
    /// Line hook for the C# instance transformer. A line with the Grasshopper types using expands
    /// into three using lines. A line matching one of the legacy note declarations becomes a single
    /// empty line. Any other line returns null.
    /// </summary>
    private static string[] RewriteCSLine(string line)
    {
      /* NOTE: Replace legacy Grasshopper 1 structures. */

      if (s_ghRefFinder.IsMatch(line))
      {
        return new[]
        {
          @"using Grasshopper.Kernel.Types;",
          @"using GH_IO;",
          @"using GH_IO.Serialization;",
        };
      }

      foreach (var finder in s_csLegacyNoteFinders)
      {
        if (finder.IsMatch(line))
          return new[] { string.Empty };
      }

      return null;
    }

    /// <summary>
    /// Lazily captures a Python RunScript parameter list up to the first closing parenthesis in the
    /// group named params; [\s\S] lets it span lines. An empty list leaves the optional group
    /// unmatched.
    /// </summary>
    private static readonly Regex s_pyRunFinder = new Regex(@"def RunScript\((?<params>[\s\S]+?)?\)");

    /// <summary>
    /// Shared by every script and every item input in SetInputs.
    /// </summary>
    private static readonly GooConverter s_gooConverter = new GooConverter();

    /// <summary>
    /// Tries to find the RunScript in the ScriptInstance and capture
    /// its parameters and signature starting parameter position.
    /// </summary>
    private static bool TryFindRunScriptParams(string text, out int signatureStart, out int paramsStart, out ParameterListSyntax plist)
    {
      return ScriptRunMethodSpecifier_CSharp.TryFindParams(s_csRunFinder, text, out signatureStart, out paramsStart, out plist);
    }

    /// <summary>
    /// Unknown C# type names resolve to ParamType.Any instead of failing.
    /// </summary>
    private static ParamType GetParamType(IEnumerable<string> namespaces, string typeName)
    {
      if (!GH_ScriptParam.TryGetParamType(namespaces, typeName, out var pType))
        return ParamType.Any;
      return pType;
    }

    /// <summary>
    /// Ignores the success flag and returns whatever TryGetParamType left in the out value.
    /// </summary>
    private static ParamType GetPYParamType(string typeName)
    {
      GH_ScriptParam.TryGetParamType(typeName, out var pType);
      return pType;
    }

    /// <summary>
    /// Returns null when the name has no Python conversion.
    /// </summary>
    private static string GetPYTypeName(string typeName)
    {
      if (!PythonStringConverter.TryConvertTypeName(typeName, out var pyType))
        return null;
      return pyType;
    }

    private static ScriptInstanceInfo GetPYInstanceInfo(ICode code, string text, ScriptInstanceInfo previous)
    {
      return ScriptInstanceTransformer_Python.GetInstanceInfo(code, text, previous, s_pyInstanceFinder, s_pySolveOverrideFinder, s_pyPreviewOverrideFinder);
    }

    #region CS Finders

    /// <summary>
    /// Requires the exact class name Script_Instance deriving from GH_ScriptInstance, plain or
    /// qualified. The C# transformer wraps text only when this finds no match.
    /// </summary>
    private static readonly Regex s_csInstanceFinder = new Regex(@"public\s+class\s+Script_Instance\s+:\s+(GH_ScriptInstance|Grasshopper.Kernel.GH_ScriptInstance)");
    /// <summary>
    /// Looser than the finder: any public class deriving from the same base matches, and its
    /// declaration part is captured in group one.
    /// </summary>
    private static readonly Regex s_csInstanceMatcher = new Regex(@"(public\s+class\s+.+\s+):\s+(GH_ScriptInstance|Grasshopper.Kernel.GH_ScriptInstance)");
    /// <summary>
    /// Finding either solve override anywhere in the text stops the C# transformer from adding
    /// solve stubs; the preview finder below does the same for draw overrides.
    /// </summary>
    private static readonly Regex s_csSolveOverrideFinder = new Regex(@"(Before|After)RunScript\(");
    private static readonly Regex s_csPreviewOverrideFinder = new Regex(@"DrawViewport(Wires|Meshes)\(");
    /// <summary>
    /// Matches void RunScript( with any number of the listed modifiers before it. For example, both
    /// private void RunScript( and public static void RunScript ( match.
    /// </summary>
    private static readonly Regex s_csRunFinder = new Regex(@"(?:(?:public|private|protected|internal|static|async|override|virtual|sealed|new)\s+)*void\s+RunScript\s*\(");

    /// <summary>
    /// One shared transformer, used both by UpdateRunScriptSignature and by the C#
    /// ToScriptInstance.
    /// </summary>
    private static readonly ScriptRunMethodTransformer_CSharp s_csRunMethodTransformer = new ScriptRunMethodTransformer_CSharp(s_csRunFinder);

    /// <summary>
    /// Finds the line that RewriteCSLine expands into three usings.
    /// </summary>
    private static readonly Regex s_ghRefFinder = new Regex(@"using\s+Grasshopper.Kernel.Types;");

    // NOTE: For legacy notes.
    private static readonly Regex[] s_csLegacyNoteFinders = new[]
    {
      new Regex(@"private void Print\(string text\) \{ \/\* Implementation hidden\. \*\/ \}"),
      new Regex(@"private void Print\(string format, params object\[\] args\) \{ \/\* Implementation hidden\. \*\/ \}"),
      new Regex(@"private void Reflect\(object obj\) \{ \/\* Implementation hidden\. \*\/ \}"),
      new Regex(@"private void Reflect\(object obj, string method_name\) \{ \/\* Implementation hidden\. \*\/ \}"),
      new Regex(@"private readonly RhinoDoc RhinoDocument;"),
      new Regex(@"private readonly GH_Document GrasshopperDocument;"),
      new Regex(@"private readonly IGH_Component Component;"),
      new Regex(@"private readonly int Iteration;"),
    };

    #endregion

    #region PY Finders

    /// <summary>
    /// Captures the class name in the group named name, for a class deriving from component or
    /// GH_ScriptInstance. Unlike the matcher below, it allows no spaces inside the parentheses.
    /// </summary>
    private static readonly Regex s_pyInstanceFinder = new Regex(@"class\s+(?<name>.+)\((component|Grasshopper.Kernel.GH_ScriptInstance)\):");
    private static readonly Regex s_pyInstanceMatcher = new Regex(@"(class\s+.+)\(\s*(component|Grasshopper.Kernel.GH_ScriptInstance)\s*\):");
    private static readonly Regex s_pySolveOverrideFinder = new Regex(@"(Before|After)RunScript\(");
    private static readonly Regex s_pyPreviewOverrideFinder = new Regex(@"DrawViewport(Wires|Meshes)\(");
    /// <summary>
    /// Singleline lets the lazy match cross newlines, so a signature split over several lines is
    /// taken up to its first closing parenthesis.
    /// </summary>
    private static readonly Regex s_pyRunReplacer = new Regex(@"def RunScript\(.*?\)", RegexOptions.Singleline);

    #endregion

    #region Transformers

    /// <summary>
    /// Turns C# text into instance form. Text that is not already an instance is rebuilt by
    /// ToScriptInstance. Empty solve overrides, preview overrides or both are then added to the
    /// first top-level class when requested and not already present. Transform returns true only
    /// when one of these steps changed the text.
    /// </summary>
    private sealed class GH_CSScriptInstanceTransformer : TextTransformer
    {
      private readonly bool _addSolve;
      private readonly bool _addPreview;

      public GH_CSScriptInstanceTransformer(bool addSolve, bool addPreview)
      {
        this._addSolve = addSolve;
        this._addPreview = addPreview;
      }

      public override bool Transform(BuildContext context, ICode code, string text, out string xformedText)
      {
        bool xformed = false;
        xformedText = null;

        // NOTE: Match the text's line ending for the newline used when adding member nodes.
        var newline = text.GetLineEnding().Contains('\r') ? SyntaxFactory.CarriageReturnLineFeed : SyntaxFactory.LineFeed;

        var xformedText0 = text;
        // Text that already declares Script_Instance is kept as is; only other text is wrapped.
        if (!s_csInstanceFinder.IsMatch(text))
        {
          xformedText0 = ToScriptInstance(code, text, newline);
          xformed = true;
        }

        // NOTE: Will substitute the last formatted template, so apply the TextTransformer first if you want to keep style preferences for this.
        var addSolve = _addSolve && !s_csSolveOverrideFinder.IsMatch(text);
        // Both override checks run on the original text, not the wrapped text, so a plain script
        // suppresses the stubs only if it already mentions those methods.
        var addPreview = _addPreview && !s_csPreviewOverrideFinder.IsMatch(text);
        if (addSolve || addPreview)
        {
          // The text is reparsed and the first top-level class is taken. In wrapped text that is
          // the template class, which ToScriptInstance places before any other type. First throws
          // when there is no top-level class, such as when the class sits inside a namespace.
          var root         = (CompilationUnitSyntax) CSharpSyntaxTree.ParseText(xformedText0).GetRoot();
          var classNode    = root.ChildNodes().OfType<ClassDeclarationSyntax>().First();
          var rewrittenCls = classNode;

          // "{"
          var block = SyntaxFactory.Block().WithOpenBraceToken(
            SyntaxFactory.Token(SyntaxKind.OpenBraceToken)
              .WithLeadingTrivia(newline, s_codeIndent)
              .WithTrailingTrivia(newline)
          ).WithCloseBraceToken(
            SyntaxFactory.Token(SyntaxKind.CloseBraceToken)
              .WithLeadingTrivia(s_codeIndent)
          );

          // Syntax nodes are immutable, so the one empty block can be attached to both generated
          // methods; each method gets its own copy in the tree.
          if (addSolve)
          {            
            var voidNode = SyntaxFactory.ParseTypeName("void").WithTrailingTrivia(SyntaxFactory.Space);
            var beforeSolveNode = SyntaxFactory.MethodDeclaration(voidNode, "BeforeRunScript")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword)
                  .WithLeadingTrivia(newline, s_codeIndent)
                  .WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space)
                ).WithBody(block).WithTrailingTrivia(newline);            
            var afterSolveNode = SyntaxFactory.MethodDeclaration(voidNode, "AfterRunScript")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword)
                  .WithLeadingTrivia(newline, s_codeIndent)
                  .WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space)
                ).WithBody(block).WithTrailingTrivia(newline);

            rewrittenCls = rewrittenCls.AddMembers(beforeSolveNode, afterSolveNode);
          }

          // Adds an expression-bodied ClippingBox override returning BoundingBox.Empty, plus empty
          // DrawViewportMeshes and DrawViewportWires overrides that take IGH_PreviewArgs args.
          if (addPreview)
          {
            var boolNode = SyntaxFactory.ParseTypeName("BoundingBox").WithTrailingTrivia(SyntaxFactory.Space);
            var clipBoxNode = SyntaxFactory.PropertyDeclaration(boolNode, "ClippingBox")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword)
                  .WithLeadingTrivia(newline, s_codeIndent)
                  .WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space)
            ).WithExpressionBody(SyntaxFactory.ArrowExpressionClause(
              SyntaxFactory.ParseExpression("BoundingBox.Empty")
              .WithLeadingTrivia(SyntaxFactory.Space)
            ).WithLeadingTrivia(SyntaxFactory.Space)).WithSemicolonToken(
              SyntaxFactory.Token(SyntaxKind.SemicolonToken)
            ).WithTrailingTrivia(newline);

            var voidNode = SyntaxFactory.ParseTypeName("void").WithTrailingTrivia(SyntaxFactory.Space);
            
            var viewportDynMethod = SyntaxFactory.MethodDeclaration(voidNode, "DrawViewportMeshes")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword)
                  .WithLeadingTrivia(newline, s_codeIndent)
                  .WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space)
            ).AddParameterListParameters(
              SyntaxFactory.Parameter(SyntaxFactory.Identifier("args"))
              .WithType(SyntaxFactory.ParseTypeName("IGH_PreviewArgs")
              .WithTrailingTrivia(SyntaxFactory.Space))
            ).WithBody(block)
             .WithTrailingTrivia(newline);

            var viewportWiresMethod = SyntaxFactory.MethodDeclaration(voidNode, "DrawViewportWires")
              .AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PublicKeyword)
                  .WithLeadingTrivia(newline, s_codeIndent)
                  .WithTrailingTrivia(SyntaxFactory.Space),
                SyntaxFactory.Token(SyntaxKind.OverrideKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space)
              ).AddParameterListParameters(
                SyntaxFactory.Parameter(SyntaxFactory.Identifier("args"))
                .WithType(SyntaxFactory.ParseTypeName("IGH_PreviewArgs")
                .WithTrailingTrivia(SyntaxFactory.Space))
              ).WithBody(block)
               .WithTrailingTrivia(newline);

            rewrittenCls = rewrittenCls.AddMembers(clipBoxNode, viewportDynMethod, viewportWiresMethod);
          }
          
          // ReplaceNode puts the extended class in place of the original. The whole tree is
          // printed back as text, so untouched parts keep their formatting.
          xformedText0 = root.ReplaceNode(classNode, rewrittenCls).SyntaxTree.ToString();
          xformed = true;
        }

        if (xformed)
        {
          xformedText = xformedText0;
        }
        return xformed;
      }

      /// <summary>
      /// Two spaces indent class members and four spaces indent statements inside method bodies.
      /// </summary>
      static GH_CSScriptInstanceTransformer()
      {
        s_indent = SyntaxFactory.Whitespace("  ");
        s_codeIndent = SyntaxFactory.Whitespace("    ");
      }

      /// <summary>
      /// Wraps a plain C# script in the instance template. Template usings are merged with the
      /// script's usings, and top-level statements become the body of a private RunScript.
      /// Top-level local functions become private methods, and the script's enums, types and
      /// namespaces follow the class. The shared run-method transformer then rewrites the RunScript
      /// signature when it can.
      /// </summary>
      private static string ToScriptInstance(ICode code, string text, SyntaxTrivia newline)
      {
        string newlineStr = newline.ToString();
        // Template usings are rejoined with the script's newline and parsed, so script usings can
        // replace them node for node.
        var usingsRoot    = CSharpSyntaxTree.ParseText(WithNewLine(USINGS, newlineStr)).GetRoot();
        var astUsings     = usingsRoot.ChildNodes().OfType<UsingDirectiveSyntax>().ToArray();

        // --> Code nodes
        var codeNodes    = CSharpSyntaxTree.ParseText(text).GetRoot().ChildNodes();
        int usingIdx     = 0;
        var inputUsings  = new List<UsingDirectiveSyntax>();
        var codeUsings   = codeNodes.OfType<UsingDirectiveSyntax>().ToArray();
        // A script using whose text contains a template using's text takes that using's place,
        // along with the script's trivia. A using that contains none of them is kept and placed
        // after the template usings.
        foreach (var usingNode in codeUsings)
        {
          var annotated = usingNode;
          // Only the first script using keeps its own leading trivia or gets a newline, and only
          // the last gets a trailing newline, so the using block stays separate from what follows.
          if (usingIdx == 0)
          {
            if (usingNode.HasLeadingTrivia) annotated = annotated.WithLeadingTrivia(usingNode.GetLeadingTrivia());
            else annotated = annotated.WithLeadingTrivia(newline);
          }
          if (usingIdx == codeUsings.Length - 1)
            annotated = annotated.WithTrailingTrivia(newline);

          bool include = false;
          var strNode = annotated.ToString();
          for (int i = 0; i < astUsings.Length; ++i)
          {
            if (strNode.Contains(astUsings[i].ToString()))
            {
              astUsings[i] = annotated;
              include = true;
              break;
            }
          }
          if (!include) inputUsings.Add(annotated);

          usingIdx++;
        }

        // The instance template is rejoined with the same newline before parsing, and its first
        // top-level class receives the generated members.
        var scriptRoot  = CSharpSyntaxTree.ParseText(WithNewLine(SCRIPTINSTANCE, newlineStr)).GetRoot();
        var classNode   = scriptRoot.ChildNodes().OfType<ClassDeclarationSyntax>().First();

        var block = SyntaxFactory.Block().WithOpenBraceToken(
          SyntaxFactory.Token(SyntaxKind.OpenBraceToken)
            .WithLeadingTrivia(newline, s_indent)
            .WithTrailingTrivia(newline)
        );
        var sysCodeNodes = new List<MethodDeclarationSyntax>();

        // NOTE: Top-level statements are global that's why we need this.
        foreach (var statement in codeNodes.OfType<GlobalStatementSyntax>())
        {
          // A top-level local function becomes a private method with re-indented braces. Its body,
          // expression body and semicolon are all carried over, so expression-bodied functions
          // keep their form.
          if (statement.Statement is LocalFunctionStatementSyntax localFunction)
          {
            var lfBlock = localFunction.Body;
            var cLfBlock = lfBlock?.WithOpenBraceToken(
              lfBlock.OpenBraceToken.WithLeadingTrivia(s_indent)
            ).WithCloseBraceToken(
              lfBlock.CloseBraceToken.WithLeadingTrivia(s_indent)
            );
            var sysMethod = SyntaxFactory.MethodDeclaration(
              localFunction.ReturnType.WithoutLeadingTrivia(),
              localFunction.Identifier
            ).WithParameterList(localFunction.ParameterList);
            sysMethod = sysMethod.AddModifiers(
                SyntaxFactory.Token(SyntaxKind.PrivateKeyword)
                  .WithTrailingTrivia(SyntaxFactory.Space)
            ).WithBody(cLfBlock).WithExpressionBody(localFunction.ExpressionBody)
              .WithSemicolonToken(localFunction.SemicolonToken).WithLeadingTrivia(newline, s_indent).WithTrailingTrivia(newline);
            sysCodeNodes.Add(sysMethod);
          }
          else
          {
            // Every other top-level statement goes into RunScript's body in source order, indented
            // to statement level.
            block = block.AddStatements(
              statement.Statement.WithLeadingTrivia(s_codeIndent)
            );
          }
        }
        
        block = block.WithCloseBraceToken(
          block.CloseBraceToken.WithLeadingTrivia(s_indent)
        );

        var voidNode = SyntaxFactory.ParseTypeName("void")
          .WithTrailingTrivia(SyntaxFactory.Space);
        // RunScript starts with an empty parameter list and the template's comment lines as
        // leading trivia; the signature transform at the end runs on the whole text afterward.
        var method = SyntaxFactory.MethodDeclaration(voidNode,
          "RunScript"
        ).AddModifiers(
          SyntaxFactory.Token(SyntaxKind.PrivateKeyword)
              .WithTrailingTrivia(SyntaxFactory.Space)
        ).WithBody(block).WithLeadingTrivia(SyntaxFactory.Comment(
          WithNewLine(SCRIPTINSTANCE_COMMENTS, newlineStr)
        )).WithTrailingTrivia(newline);
        
        classNode = classNode.AddMembers(method);
        // Lifted local functions follow RunScript inside the class.
        classNode = classNode.AddMembers(sysCodeNodes.ToArray()).WithLeadingTrivia(newline);

        // --> Assembly node
        var assemblyNode = SyntaxFactory.CompilationUnit()
          .AddUsings(Array.Empty<UsingDirectiveSyntax>().Concat(astUsings).Concat(inputUsings).ToArray())
          .AddMembers(classNode);
        // EnumDeclarationSyntax is not a TypeDeclarationSyntax, so enums are not added twice. The
        // resulting file holds usings, the instance class, enums, other types and then namespaces.
        var enumNodes = codeNodes.OfType<EnumDeclarationSyntax>().ToArray();
        assemblyNode = assemblyNode.AddMembers(enumNodes);
        var inputNodes = codeNodes.OfType<TypeDeclarationSyntax>().ToArray();
        assemblyNode = assemblyNode.AddMembers(inputNodes);
        var namespaceNodes = codeNodes.OfType<NamespaceDeclarationSyntax>().ToArray();
        assemblyNode = assemblyNode.AddMembers(namespaceNodes);

        var rewrittenText = assemblyNode.WithTrailingTrivia(newline).SyntaxTree.ToString();
        string xformedText = null;
        // When the signature transform reports no change, the wrapped text is returned as built.
        if(s_csRunMethodTransformer.Transform(code, rewrittenText, ref xformedText))
        {
          return xformedText;
        }
        return rewrittenText;
      }

      private static readonly SyntaxTrivia s_indent;
      private static readonly SyntaxTrivia s_codeIndent;
    }

    /// <summary>
    /// Python counterpart that rebuilds a script as a GH_ScriptInstance subclass by copying lines,
    /// without a parser. It keeps the solve, preview, marshaling and formatting choices given at
    /// construction.
    /// </summary>
    private sealed class GH_PYScriptInstanceTransformer : TextTransformer
    {
      private readonly bool _addSolve;
      private readonly bool _addPreview;
      private readonly bool _marshInputs;
      private readonly FormatOptions _fmtOpts;

      public GH_PYScriptInstanceTransformer(bool addSolve, bool addPreview, bool marshInputs, FormatOptions formatOptions)
      {
        this._addSolve = addSolve;
        this._addPreview = addPreview;
        this._marshInputs = marshInputs;
        this._fmtOpts = formatOptions;
      }

      /// <summary>
      /// Builds the new text in passes that hand a head index along. First come the leading
      /// comments, or a default docstring. Next come fixed imports, then the script's own imports.
      /// The main statements follow, indented twice into RunScript(self, x, y) and ending with
      /// return. Everything from the first top-level def onward is copied last. The result is
      /// trimmed, given one platform newline, then passed to the RunScript signature transformer.
      /// </summary>
      private static string ToScriptInstance(ICode code, string text, string indent, bool marshInputs)
      {
        var lines = text.ToLines(true);
        var builder = new StringBuilder();

        // NOTE: Comments
        CopyComments(builder, ref lines, "#", "\"\"\"", "\"\"\"", "\"\"\"Grasshopper Script Instance\"\"\"", out int head);

        // NOTE: Default Usings
        builder.Append("import System\r\n" +
                       "import Rhino\r\n" +
                       "import Grasshopper\r\n\r\n" +
                       "import rhinoscriptsyntax as rs\r\n");

        // NOTE: Imports
        CopyImports(builder, ref lines, head, l => l.StartsWith("from") || l.StartsWith("import"), out head);

        // NOTE: Class
        builder.Append($"\r\nclass MyComponent(Grasshopper.Kernel.GH_ScriptInstance):\r\n" +
                       $"{indent}def RunScript(self, x, y):\r\n");

        // NOTE: RunScript
        CopyMainScope(builder, ref lines, head, indent, out head);

        // NOTE: The rest of the code
        CopyRemaining(builder, ref lines, head);

        // NOTE: Finally sanitize the actual endings.
        var text0 = builder.ToString().Trim() + Environment.NewLine;
        var transformer = new ScriptRunMethodTransformer_Python(s_pyRunReplacer, s_pyRunFinder, marshInputs);
        if (transformer.Transform(code, text0, out var xformedText))
          return xformedText;

        return text0;
      }

      /// <summary>
      /// Skips blank lines up to the first non-blank one, then copies # lines, triple-quoted blocks
      /// and blank lines. It stops at the first other line and returns its index as head. If no
      /// comment was found, the default docstring is written. Head stays -1 when the whole text is
      /// comments and blanks.
      /// </summary>
      private static void CopyComments(StringBuilder builder, ref string[] lines, string singleMarker, string blockStart, string blockEnd, string defaultStr, out int head)
      {
        head = -1;
        bool meaningful = false;
        bool hasComments = false;
        bool blockStarted = false;
        for (int i = 0; i < lines.Length; ++i)
        {
          var l = lines[i];
          if (string.IsNullOrWhiteSpace(l) && !meaningful)
            continue;
          meaningful = true;

          if (l.StartsWith(singleMarker))
          {
            hasComments = true;
            builder.AppendLine(l);
          }
          else if (!blockStarted && l.StartsWith(blockStart))
          {
            hasComments = true;
            var trimmed = l.TrimEnd();
            // A lone opening marker, length 3, is shorter than the 6 needed for both markers, so a
            // block starts. The one-line docstring Doc wrapped in triple quotes is 9 long and ends
            // with the marker, so no block starts.
            blockStarted = !(trimmed.Length >= blockStart.Length + blockEnd.Length && trimmed.EndsWith(blockEnd));
            builder.AppendLine(l);
          }
          else if (blockStarted && l.TrimEnd().EndsWith(blockEnd))
          {
            blockStarted = false;
            builder.AppendLine(l);
          }
          else if (string.IsNullOrWhiteSpace(l) || blockStarted)
          {
            builder.AppendLine(l);
          }
          else
          {
            head = i;
            break;
          }
        }
        if (!hasComments)
          builder.AppendLine(defaultStr);
      }

      /// <summary>
      /// Starts at head, or at 0 when head is negative. It copies lines the filter accepts plus
      /// blank lines, and stops at the first other line, returning its index. Reaching the end
      /// leaves head at -1. The filter checks the line start without trimming, so an indented
      /// import ends the pass.
      /// </summary>
      private static void CopyImports(StringBuilder builder, ref string[] lines, int fromHead, Func<string, bool> filter, out int head)
      {
        head = -1;
        bool meaningful = false;
        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; ++i)
        {
          var l = lines[i];
          if (string.IsNullOrWhiteSpace(l) && !meaningful)
            continue;
          meaningful = true;

          if (filter(l))
          {
            builder.AppendLine(l);
          }
          else if (string.IsNullOrWhiteSpace(l))
          {
            builder.AppendLine(l);
          }
          else
          {
            head = i;
            return;
          }
        }
      }

      /// <summary>
      /// Copies lines with a double indent until the first line starting with def, then adds return
      /// and two blank lines. Example: for the lines # hi, import math, a = 1 and def f(): pass,
      /// the comment pass stops at index 1 and the import pass at index 2. This pass copies a = 1
      /// and stops at index 3, so CopyRemaining copies the def unchanged.
      /// </summary>
      private static void CopyMainScope(StringBuilder builder, ref string[] lines, int fromHead, string indent, out int head)
      {
        head = -1;
        bool meaningful = false;
        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; ++i)
        {
          var l = lines[i];
          if (string.IsNullOrWhiteSpace(l) && !meaningful)
            continue;
          meaningful = true;

          if (l.StartsWith("def "))
          {
            head = i;
            break;
          }
          else
          {
            builder.Append(indent);
            builder.Append(indent);
            builder.AppendLine(l);
          }
        }
        builder.Append(indent);
        builder.Append(indent);
        builder.AppendLine("return");
        builder.AppendLine();
        builder.AppendLine();
        // Reaching the end without a def sets head to lines.Length, so CopyRemaining copies
        // nothing.
        head = head < 0 ? lines.Length : head;
      }

      private static void CopyRemaining(StringBuilder builder, ref string[] lines, int fromHead)
      {
        for (int i = fromHead >= 0 ? fromHead : 0; i < lines.Length; ++i)
        {
          builder.AppendLine(lines[i]);
        }
      }
    }

    #endregion

    /// <summary>
    /// Starter Python instance source; its text is reused as the instance template for both Python
    /// 3 and IronPython 2.
    /// </summary>
    private static readonly SourceCode PYScriptInstance = new SourceCode(LanguageSpec.Python, "Script Instance", @"""""""Grasshopper Script Instance""""""
import System
import Rhino
import Grasshopper

import rhinoscriptsyntax as rs
import math

class MyComponent(Grasshopper.Kernel.GH_ScriptInstance):
    def RunScript(self, x, y):
        return x + y
");
    private static readonly SourceCode PY3Script = new SourceCode(LanguageSpec.Python3, "Script", @"""""""Grasshopper Script""""""
a = ""Hello Python 3 in Grasshopper!""
print(a)
");
    private static readonly SourceCode PY3ScriptWithPackage = new SourceCode(LanguageSpec.Python3, "Script (With Numpy)", @"""""""Grasshopper Script (With Numpy)""""""
# requirements: numpy

import numpy as np

# numpy array with random values
a = np.random.rand(7)

print(a)
");

    private static readonly SourceCode PY3ScriptInstance = new SourceCode(LanguageSpec.Python3, "Script Instance", PYScriptInstance.Text);
    /// <summary>
    /// Adds to the instance template a ClippingBox property returning an empty box and draw methods
    /// with pass bodies.
    /// </summary>
    private static readonly SourceCode PY3ScriptInstanceWithDraw = new SourceCode(LanguageSpec.Python3, "Script Instance (With Draw Methods)", @"""""""Grasshopper Script Instance (With Draw Methods)""""""
import System
import Rhino
import Grasshopper

import rhinoscriptsyntax as rs
import math

class MyComponent(Grasshopper.Kernel.GH_ScriptInstance):
    def RunScript(self, x, y):
        return x + y

    @property
    def ClippingBox(self):
        return Rhino.Geometry.BoundingBox.Empty

    def DrawViewportWires(self, args):
      pass

    def DrawViewportMeshes(self, args):
      pass
");

    private static readonly SourceCode PY2Script = new SourceCode(LanguageSpec.IronPython2, "Script", @"""""""Grasshopper Script""""""
a = ""Hello IronPython 2 in Grasshopper!""
print(a)
");

    private static readonly SourceCode PY2ScriptInstance = new SourceCode(LanguageSpec.IronPython2, "Script Instance", PYScriptInstance.Text);
    private static readonly SourceCode PY2ScriptInstanceWithDraw = new SourceCode(LanguageSpec.IronPython2, "Script Instance (With Draw Methods)", @"""""""Grasshopper Script Instance (With Draw Methods)""""""
import System
import Rhino
import Grasshopper

import rhinoscriptsyntax as rs
import math

class MyComponent(Grasshopper.Kernel.GH_ScriptInstance):
    def RunScript(self, x, y):
        return x + y

    @property
    def ClippingBox(self):
        return Rhino.Geometry.BoundingBox.Empty

    def DrawViewportWires(self, args):
      pass

    def DrawViewportMeshes(self, args):
      pass
");

    /// <summary>
    /// Plain C# script made of top-level statements with no class, the form that the C#
    /// ToScriptInstance wraps into an instance.
    /// </summary>
    private static readonly SourceCode CSScript = new SourceCode(LanguageSpec.CSharp, "Script", @"// Grasshopper Script
using System;

a = ""Hello C# Scripting!"";

Console.WriteLine(a);
");
    /// <summary>
    /// Starts with an #r directive naming a package before the usings; the rest is top-level
    /// statements.
    /// </summary>
    private static readonly SourceCode CSScriptWithPackage = new SourceCode(LanguageSpec.CSharp, "Script (With Nuget Package)", @"// Grasshopper Script (With Nuget Package)
#r ""nuget: RestSharp, 106.11.7""

using System;
using System.Linq;
using System.Collections.Generic;
using Rhino;

using RestSharp;
using RestSharp.Authenticators;

var client = new RestClient(""https://httpbin.org"");
var request = new RestRequest(""get"", DataFormat.Json);
var response = client.Get(request);

Console.WriteLine(response.Content);

a = response.Content;
");

    /// <summary>
    /// Its class name Script_Instance and base GH_ScriptInstance match s_csInstanceFinder, so the
    /// C# transformer leaves this template unwrapped.
    /// </summary>
    private static readonly SourceCode CSScriptInstance = new SourceCode(LanguageSpec.CSharp, "Script Instance", @"// Grasshopper Script Instance
#region Usings
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using Rhino;
using Rhino.Geometry;
using Rhino.Collections;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
#endregion

public class Script_Instance : GH_ScriptInstance
{
    #region Notes
    /* 
      Members:
        RhinoDoc RhinoDocument
        GH_Document GrasshopperDocument
        IGH_Component Component
        int Iteration

      Methods (Virtual & overridable):
        Print(string text)
        Print(string format, params object[] args)
        Reflect(object obj)
        Reflect(object obj, string method_name)
    */
    #endregion

    private void RunScript(object x, object y, out object a)
    {
        // Write your logic here
        a = null;
    }
}
");
    /// <summary>
    /// Already declares the solve and preview overrides, so the override finders match and no stubs
    /// are added to it.
    /// </summary>
    private static readonly SourceCode CSScriptInstanceWithDraw = new SourceCode(LanguageSpec.CSharp, "Script Instance (With Draw Methods)", @"// Grasshopper Script Instance (With Draw Methods)
#region Usings
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using Rhino;
using Rhino.Geometry;
using Rhino.Collections;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
#endregion

public class Script_Instance : GH_ScriptInstance
{
    #region Notes
    /* 
      Fields:
        RhinoDoc RhinoDocument
        GH_Document GrasshopperDocument
        IGH_Component Component
        int Iteration

      Methods (Virtual & overridable):
        Print(string text)
        Print(string format, params object[] args)
        Reflect(object obj)
        Reflect(object obj, string method_name)
    */
    #endregion

    private void RunScript(object x, object y, out object a)
    {
        // Write your logic here
        a = null;
    }

    #region Before, After RunScript
    public override void BeforeRunScript()
    {
        // This will run BEFORE RunScript
    }

    public override void AfterRunScript()
    {
        // This will run AFTER RunScript
    }
    #endregion

    #region Display
    public override BoundingBox ClippingBox => BoundingBox.Empty;

    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {
        // Draw meshes
    }

    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
        // Draw wires
    }
    #endregion
}
");

    /// <summary>
    /// Visual Basic templates. GetInstanceInfo has no Visual Basic branch, so it reports no
    /// instance for these sources.
    /// </summary>
    private static readonly SourceCode VBScriptInstance = new SourceCode(LanguageSpec.VisualBasic, "Script Instance", @"' Grasshopper Script Instance
#region Imports
Option Strict Off
Option Explicit On

Imports System
Imports System.Collections
Imports System.Linq
Imports System.Collections.Generic

Imports Rhino
Imports Rhino.Geometry
Imports Rhino.Collections

Imports Grasshopper
Imports Grasshopper.Kernel
Imports Grasshopper.Kernel.Data
Imports Grasshopper.Kernel.Types
#endregion

Public Class Script_Instance
    Inherits GH_ScriptInstance

    #region Notes
    ''' Members:
    '''   Private Readonly RhinoDocument As RhinoDoc
    '''   Private Readonly GrasshopperDocument as GH_Document
    '''   Private Readonly Component As IGH_Component
    '''   Private Readonly Iteration As Integer
    '''
    ''' Methods:
    '''   Private Sub Print(ByVal text As String)
    '''   Private Sub Print(ByVal format As String, ByVal ParamArray args As Object())
    '''   Private Sub Reflect(ByVal obj As Object)
    '''   Private Sub Reflect(ByVal obj As Object, ByVal method_name As String)
    #endregion

    Private Sub RunScript(ByVal x As Object, ByVal y As Object, ByRef A As Object) 

    End Sub 
End Class
");
    /// <summary>
    /// Extends the Visual Basic template with clipping box, draw and before/after overrides.
    /// </summary>
    private static readonly SourceCode VBScriptInstanceWithDraw = new SourceCode(LanguageSpec.VisualBasic, "Script Instance (Extended)", @"' Grasshopper Script Instance (Extended)
#region Imports
Option Strict Off
Option Explicit On

Imports System
Imports System.Linq
Imports System.Collections
Imports System.Collections.Generic

Imports Rhino
Imports Rhino.Geometry
Imports Rhino.Collections

Imports Grasshopper
Imports Grasshopper.Kernel
Imports Grasshopper.Kernel.Data
Imports Grasshopper.Kernel.Types
#endregion

Public Class Script_Instance
    Inherits GH_ScriptInstance

    #region Notes
    ''' Members:
    '''   Private Readonly RhinoDocument As RhinoDoc
    '''   Private Readonly GrasshopperDocument as GH_Document
    '''   Private Readonly Component As IGH_Component
    '''   Private Readonly Iteration As Integer
    '''
    ''' Methods:
    '''   Private Sub Print(ByVal text As String)
    '''   Private Sub Print(ByVal format As String, ByVal ParamArray args As Object())
    '''   Private Sub Reflect(ByVal obj As Object)
    '''   Private Sub Reflect(ByVal obj As Object, ByVal method_name As String)
    #endregion

    Private Sub RunScript(ByVal x As Object, ByVal y As Object, ByRef A As Object) 

    End Sub 

    Public Overrides ReadOnly Property ClippingBox() As BoundingBox
        Get
            Return BoundingBox.Empty
        End Get
    End Property

    Public Overrides Sub DrawViewportMeshes(ByVal args As IGH_PreviewArgs)
    End Sub

    Public Overrides Sub DrawViewportWires(ByVal args As IGH_PreviewArgs)
    End Sub

    Public Overrides Sub BeforeRunScript()
    End Sub

    Public Overrides Sub AfterRunScript()
    End Sub
End Class
");
    #endregion
  }
}
