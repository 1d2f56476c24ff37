using System;
using System.Threading.Tasks;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.PriviZa.Languages.GH2;

namespace ScriptComponents.Components;

/// <summary>
/// Abstract base class for components with locked language scripts (engine-specific script components).
/// </summary>
public abstract class BaseLanguageComponent : BaseScriptComponent
{
  /// <summary>
  /// Create a new language-specific script component.
  /// </summary>
  /// <param name="title">The title of the script component.</param>
  /// <param name="source">The source code of the script component.</param>
  protected static Component Create<TLanguageComponent>(string title, string source)
      where TLanguageComponent : BaseLanguageComponent, new()
  {
    var component = new TLanguageComponent();

    // The script goes through the context, so it is switched to this component's language.
    component.Context.SetScript(
        new Grasshopper2Script(source)
        {
          Title = title
        });

    return component;
  }

  /// <summary>
  /// Initialize a new base language component.
  /// </summary>
  /// <param name="languageSpec">The language spec which defines the language engine.</param>
  /// <param name="nomen">The component's name (NickName optional).</param>
  [System.Diagnostics.CodeAnalysis.SuppressMessage(
      "Usage",
      "CA2214:Do not call overridable methods in constructors",
      Justification = "«Design by contract»")]
  protected BaseLanguageComponent(LanguageSpec languageSpec, Nomen nomen)
      : base(nomen)
  {
    Context = new LanguageScriptContext(languageSpec, this);
  }

  /// <summary>
  /// Initializes a new base component for reading.
  /// </summary>
  /// <param name="reader">The reader used to unpack the simple data.</param>
  [System.Diagnostics.CodeAnalysis.SuppressMessage(
      "Usage",
      "CA2214:Do not call overridable methods in constructors",
      Justification = "«Design by contract»")]
  protected BaseLanguageComponent(LanguageSpec languageSpec, IReader reader)
      : base(reader)
  {
    // The context must exist before Read, since Read fills it from the stored data.
    Context = new LanguageScriptContext(languageSpec, this);
    Context.Read(reader);
  }

  /// <summary>
  /// Creates a new attributes object for this component. Every component needs its custom attributes object which responds to events.
  /// </summary>
  /// <returns>An attributes object to be used with this component. Cannot be null.</returns>
  protected override IAttributes CreateAttributes()
  {
    return new LanguageComponentAttributes(this);
  }

  sealed class LanguageComponentAttributes : ComponentAttributes
  {
    public LanguageComponentAttributes(BaseLanguageComponent owner) : base(owner)
    {
    }
  }

  sealed class LanguageScriptContext : ScriptContext
  {
    /// <summary>
    /// The field initializer is always overwritten by the constructor.
    /// </summary>
    readonly LanguageSpec _langSpec = LanguageSpec.Any;

    public LanguageScriptContext(LanguageSpec languageSpec, BaseScriptComponent owner) : base(owner)
    {
      _langSpec = languageSpec;
    }

    public override async Task InitLanguagesAsync(Document document)
    {
      // Engines for the fixed spec must be loaded before the latest one can be queried.
      await base.InitLanguagesAsync(_langSpec, CreateProgressReporter(document));

      // A newest-engine default is set only when nothing was read or created, so a stored or
      // preset script is never replaced.
      if (!HasScript)
      {
        var language = RhinoCode.Languages.QueryLatest(_langSpec);

        // When no installed engine matches the spec, the component stays without a script.
        if (language is not null)
        {
          SetScript(language);
        }
      }
    }

    public override void SetLanguageSpec(LanguageSpec languageSpec)
    {
      // Any request to change the language throws, so a component never changes language after
      // construction.
      throw new LanguageReadonlyException(_langSpec);
    }

    public override void SetScript(Grasshopper2Script script)
    {
      // Every script is forced onto this component's language before it is stored, so a script
      // from another engine still runs under the fixed spec.
      script.LanguageSpec = _langSpec;
      base.SetScript(script);
    }

    public override LanguageSpec GetLanguageSpec()
    {
      // Once a script exists its spec wins; before that the fixed spec is reported, so callers
      // never get null here.
      return Script?.LanguageSpec ?? _langSpec;
    }
  }
}
