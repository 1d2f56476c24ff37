using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel.Parameters;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Languages.GH1;

namespace RhinoCodePluginGH.Parameters;

/// <summary>
/// Finds and loads type hints for a given type and script param.
/// </summary>
public class ScriptVariableTypeHintSet : IEnumerable<IGH_TypeHint>
{
  protected LanguageSpec m_spec;
  protected IScriptParameter m_param;
  protected HashSet<IParamValueConverter> m_converters;

  /// <summary>
  /// Instantiate a new typehint set
  /// </summary>
  /// <param name="spec">The language spec of the script</param>
  /// <param name="param">The script params</param>
  public ScriptVariableTypeHintSet( LanguageSpec spec, IScriptParameter param )
  {
    m_spec = spec;
    m_param = param;
    // The converter list is copied into a set once, so later Find by name or id and enumeration
    // never see converters added after construction; duplicates collapse to one.
    m_converters = new HashSet<IParamValueConverter>(Grasshopper1.GetConverters(spec));
  }

  /// <summary>
  /// Gets the type hint that is currently selected for the given param.
  /// </summary>
  /// <returns>A grasshopper type hint or <see cref="Grasshopper1.GooConverter"/>.</returns>
  public IGH_TypeHint GetSelected()
  {
    // A converter that is not a Grasshopper type hint falls back to the goo converter, so callers
    // always get a hint.
    return m_param.Converter as IGH_TypeHint ?? (IGH_TypeHint)Grasshopper1.GooConverter;
  }

  /// <summary>
  /// Finds a grasshopper type hints for the given type.
  /// </summary>
  /// <param name="type">The type to find a hint for.</param>
  /// <returns>A grasshopper type hint.</returns>
  /// <exception cref="InvalidOperationException">No converter found for given type</exception>
  public IGH_TypeHint Find( Type type )
  {
    // A converter that exists but is not a type hint is treated the same as none found.
    if (Grasshopper1.TryGetConverter(m_spec, type, out var converter))
    {
      if (converter is IGH_TypeHint hint)
        return hint;
    }

    throw new InvalidOperationException("No hints found for given type");
  }

  /// <summary>
  /// Finds a grasshopper type hints for the given type name.
  /// </summary>
  /// <param name="name">A grasshopper type hint name.</param>
  /// <returns>A grasshopper type hint.</returns>
  public IGH_TypeHint Find( string name ) => m_converters.OfType<IGH_TypeHint>().First(h => h.TypeName == name);

  /// <summary>
  /// Finds a grasshopper type hints for the given unique ID.
  /// </summary>
  /// <param name="id">A grasshopper type hint id.</param>
  /// <returns>A grasshopper type hint.</returns>
  public IGH_TypeHint Find( Guid id ) => m_converters.OfType<IGH_TypeHint>().First(h => h.HintID == id);

  /// <summary>
  /// Finds and selects a grasshopper type hints for the given type.
  /// </summary>
  /// <param name="type">The type to select a hint for.</param>
  /// <returns>A grasshopper type hint.</returns>
  public IGH_TypeHint Select( Type type )
  {
    // Find runs before the assignment, so a failed lookup leaves the param's converter unchanged.
    var hint = Find(type);
    m_param.Converter = (IParamValueConverter)hint;
    return hint;
  }

  /// <summary>
  /// Finds and selects a grasshopper type hints for the given type name.
  /// </summary>
  /// <param name="name">A grasshopper type hint name.</param>
  /// <returns>A grasshopper type hint.</returns>
  public IGH_TypeHint Select( string name )
  {
    var hint = Find(name);
    m_param.Converter = (IParamValueConverter)hint;
    return hint;
  }

  /// <summary>
  /// Finds and selects a grasshopper type hints for the given unique ID.
  /// </summary>
  /// <param name="id">A grasshopper type hint id.</param>
  /// <returns>A grasshopper type hint.</returns>
  public IGH_TypeHint Select( Guid id )
  {
    var hint = Find(id);
    m_param.Converter = (IParamValueConverter)hint;
    return hint;
  }


  #region IEnumerable<IGH_TypeHint>
  // IEnumerable interface
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

  /// <inheritdoc/>
  public IEnumerator<IGH_TypeHint> GetEnumerator() => m_converters.OfType<IGH_TypeHint>().GetEnumerator();
  #endregion
}
