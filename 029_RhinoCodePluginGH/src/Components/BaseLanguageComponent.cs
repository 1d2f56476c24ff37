/*
 * Builds script components whose language is fixed for their lifetime. Create makes a script from
 * the source and title, loads that script's language into the component's context, and sets the
 * script. It can optionally empty the parameters before rebuilding the component. The nested
 * context locks the language: asking to change it throws, and every script set through it is given
 * the component's language spec. On layout, the attributes show the default icon while a script
 * input parameter is used; otherwise they show the editor icon of the latest matching language.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.PriviZa.Languages.GH1;

using RhinoCodePluginGH.Parameters;

using static RhinoCodePluginGH.Components.BaseScriptComponent<
  RhinoCodePluginGH.Parameters.ScriptParam,
  RhinoCodePluginGH.Parameters.ScriptLibraryParam
>;

namespace RhinoCodePluginGH.Components;

public abstract class BaseLanguageComponent : BaseScriptComponent<Parameters.ScriptParam, ScriptLibraryParam>
{
  protected static TLanguageComponent Create<TLanguageComponent>( string title, string source, Bitmap icon, bool emptyParams )
    where TLanguageComponent : BaseLanguageComponent, new()
  {
    var script = new Grasshopper1Script(source) { Title = title };

    var component = new TLanguageComponent(); // instantiate script component but initialize language
    // A null icon keeps whatever icon the new component already has.
    component.m_icon = icon ?? component.m_icon;
    component.Context.InitLanguages(script.LanguageSpec);
    component.Context.EnforceParamsOnCreate = false; // prevent running unless scripted to
    component.Context.SetScript(script);

    // Clearing alone would leave variable parameters unsynchronised, so maintenance runs right
    // after.
    if (emptyParams)
    {
      component.Params.Clear();
      component.VariableParameterMaintenance();
    }

    ((IScriptObject)component).ReBuild(); 
    return component;
  }

  public override GH_Exposure Exposure { get; } = GH_Exposure.secondary; 

  /// <summary>
  /// Initializes a new instance of the <see cref="BaseLanguageComponent"/> class.
  /// </summary>
  protected BaseLanguageComponent( LanguageSpec languageSpec, Guid guid, string icon, string name, string nickname, string description ) :
    base(guid, icon, "ScriptComponent", name, nickname, description, "Maths", "Script")
  {
    Context = new LanguageScriptContext(languageSpec, this);
  }

  private sealed class LanguageScriptContext : ScriptContext
  {
    /// <summary>
    /// Any is only a default; the constructor always replaces it with the given spec.
    /// </summary>
    readonly LanguageSpec _langSpec = LanguageSpec.Any;

    public LanguageScriptContext(LanguageSpec languageSpec, BaseScriptComponent<Parameters.ScriptParam, ScriptLibraryParam> owner) : base(owner)
    {
      _langSpec = languageSpec;
    }

    public override void InitLanguages( Grasshopper.Kernel.GH_Document document )
    {
      base.InitLanguages(_langSpec, CreateProgressReporter(document));

      // A context with no script yet gets a new one from the latest installed language matching
      // the spec; if none is installed it stays without a script.
      if (!HasScript)
      {
        var lang = RhinoCode.Languages.QueryLatest(_langSpec);
        if (lang != null)
          SetScript(lang);
      }

    }

    public override void SetLanguageSpec( LanguageSpec languageSpec )
    {
      // The language is tied to the component type, so every change request fails.
      throw new LanguageReadonlyException(_langSpec);
    }

    public override void SetScript( Grasshopper1Script script )
    {
      script.LanguageSpec = _langSpec; // override (make sure)
      base.SetScript(script);
    }

    /// <summary>
    /// The script's own spec is preferred; the fixed spec covers the case with no script.
    /// </summary>
    public override LanguageSpec GetLanguageSpec() => Script?.LanguageSpec ?? _langSpec;
  }

  private sealed class LanguageComponentAttributes : ComponentAttributes
  {
    public LanguageComponentAttributes( BaseLanguageComponent owner ) : base(owner) { }

    protected override void Layout()
    {
      base.Layout();

      var owner = (BaseLanguageComponent)m_owner;
      var context = owner.Context;
      if (owner.UsingScriptInputParam)
      {
        owner.SetIcon(owner.m_defaultIcon);
      }
      else
      {
        var lang = RhinoCode.Languages.QueryLatest(context.GetLanguageSpec());
        // User objects keep their own icon.
        if (lang != null && !owner.m_isUserObject)
        {
          var langIcon = AssemblyResources.GetEditorLanguageBitmap(lang.Id, IconSize.Compact); 
          if (langIcon != null)
            owner.SetIcon(new Bitmap(langIcon));
        }
      }
    }
  }

  public override void CreateAttributes()
  {
    m_attributes = new LanguageComponentAttributes(this);
  }
}
