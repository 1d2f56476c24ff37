using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using System;
using System.Linq;

namespace Grasshopper2.Parameters
{
  /// <summary>
  /// Weakly typed view of a parameter. IParameter&lt;T&gt; adds the strongly typed versions of the
  /// presets, data and assistant.
  /// </summary>
  public interface IParameter : Doc.IDocumentObject, GrasshopperIO.IStorable, Doc.IReferenceAware
  {
    Kind Kind { get; }

    string FallbackName { get; set; }

    Connections Inputs { get; }
    Connections Outputs { get; }

    Access Access { get; }

    AccessVariability AccessVariability { get; set; }

    Requirement Requirement { get; set; }

    Types.TypeFlavour TypeFlavour { get; }

    Data.Modifiers Modifiers { get; set; }

    Types.Colour.Colour ColourOverride { get; set; }

    Data.Meta.MetaData HardMetaData { get; set; }

    Data.Meta.MetaData SoftMetaData { get; set; }

    ModifierIcons ModifierIcons { get; }
    /// <summary>
    /// Hidden from editor completion but still public.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    void ClearModifierIcons();

    /// <summary>
    /// Weak forms return the same objects as the typed members of IParameter&lt;T&gt;, without the
    /// type argument.
    /// </summary>
    IPresets PresetsWeak { get; }

    Data.ITree PersistentDataWeak { get; set; }

    Types.Assistant.ITypeAssistant TypeAssistantWeak { get; }

    /// <summary>
    /// Runs on the input trees after they are gathered. It may be null.
    /// </summary>
    Action<Data.ITree[]> PostProcessInputTrees { get; set; }
  }

  /// <summary>
  /// Represents a parameter with an explicit type known at compile time.
  /// </summary>
  public interface IParameter<T> : IParameter
  {
    Presets<T> Presets { get; }

    Data.Tree<T> PersistentData { get; set; }

    Types.Assistant.ITypeAssistant<T> TypeAssistant { get; }
  }

  /// <summary>
  /// Represents the kind of wire connection to a parameter.
  /// </summary>
  public enum Kind
  {
    /// <summary>
    /// Floating parameters are not connected by a wire.
    /// </summary>
    Floating,

    /// <summary>
    /// Input wires are gathered from the left side of the parameter.
    /// </summary>
    Input,

    /// <summary>
    /// Output wires are gathered from the right side of the parameter.
    /// </summary>
    Output,

    /// <summary>
    /// Child has no comment of its own. It is the only kind besides Floating, Input and Output.
    /// </summary>
    Child,
  }

  /// <summary>
  /// Defines requirements for input parameters.
  /// </summary>
  public enum Requirement
  {
    /// <summary>
    /// The tree is required to contain at least one non-null item.
    /// </summary>
    MustExist,

    /// <summary>
    /// The tree must at least exist, null items are permitted.
    /// </summary>
    MayBeNull,

    /// <summary>
    /// The tree may be missing altogether.
    /// </summary>
    MayBeMissing,
  }
}
