using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.UI;

namespace Grasshopper.Extensions
{
  #region Interfaces


  #endregion

  #region Enumerations

  public enum DitherAlgorithm
  {
    Nearest,
    FloydSteinberg,
    Jarvis,
    Stucki,
    Atkinson,
  }

  /// <summary>
  /// Flags enum, so masking patterns combine bitwise. The low bits hold quote and literal kinds,
  /// 0x0400 to 0x1000 hold bracket kinds, and 0x8000 upward hold comment kinds.
  /// </summary>
  [Flags]
  public enum MaskingPattern : uint
  {
    None = 0,

    SingleQuotes = 0x0000_0001,
    DoubleQuotes = 0x0000_0002,
    CsCharLiterals = 0x0000_0004,
    CsStringLiterals = 0x0000_0008,
    Parentheses = 0x0000_0400,
    Braces = 0x0000_0800,
    Brackets = 0x0000_1000,
    /// <summary>
    /// Equals Parentheses | Braces | Brackets (0x0400 | 0x0800 | 0x1000 = 0x1C00). Any new bracket
    /// kind needs this value updated.
    /// </summary>
    AllBraces = 0x0000_1C00,
    CsLineComments = 0x0000_8000,
    CsBlockComments = 0x0001_0000,
    HashLineComments = 0x0002_0000,

    /// <summary>
    /// Equals CsLineComments | CsBlockComments (0x8000 | 0x10000 = 0x18000). HashLineComments is
    /// deliberately not part of this C# comment set.
    /// </summary>
    AllCsComments = 0x0001_8000,
  }
  public enum Overlay
  {
    Stain,
    Bleach,
    Darken,
    ImposeAlpha,
    ImposeHue,
    ImposeLuminance,
    ImposeSaturation,
    Minimum,
    Maximum,
  }
  /// <summary>
  /// Defines how sample coordinates are adjusted when they <i>fall off</i> the edge of an image
  /// (for positive falloff) or are taken from the <i>right side</i> of an image (for negative falloff).
  /// </summary>
  public enum SampleSpace
  {
    /// <summary>
    /// Coordinates are clipped to the image perimeter.
    /// </summary>
    Clip,

    /// <summary>
    /// Coordinates are adjusted so that the absolute distance is retained, but placed on the other side of the image.
    /// Lateral continuity is disrupted between tiles.
    /// </summary>
    Pull,

    /// <summary>
    /// Coordinates are evaluated modulo the image size.
    /// Lateral continuity is disrupted between tiles.
    /// </summary>
    Wrap,

    /// <summary>
    /// Coordinates are mirrored according to tiles.
    /// Lateral continuity is retained.
    /// </summary>
    Flip
  }
  public enum ShapeOrientation
  {
    /// <summary>
    /// Do not consider face orientation.
    /// </summary>
    None,

    /// <summary>
    /// At least one face must be clockwise oriented.
    /// </summary>
    SomewhatClockwise,

    /// <summary>
    /// At least one face must be counter-clockwise oriented.
    /// </summary>
    SomewhatAnticlockwise,

    /// <summary>
    /// All faces must be clockwise oriented.
    /// </summary>
    FullyClockwise,

    /// <summary>
    /// All faces must be counter-clockwise oriented.
    /// </summary>
    FullyAnticlockwise
  }

  public enum SortingAlgorithm
  {
    QuickSort3,
    HeapSort,
    MergeSort,
    BubbleSort,
    InsertionSort
  }


  #endregion
}
namespace Grasshopper.FileTypes.ESRI
{
}
namespace Grasshopper.FileTypes.OpenStreetMap
{
}
namespace Grasshopper.Framework
{
  #region Enumerations

  public enum PluginState
  {
    /// <summary>
    /// Unknown state, this should probably not occur.
    /// </summary>
    None = 0,

    /// <summary>
    /// The plugin is currently loading. This means that user or system code is actively calling Load().
    /// </summary>
    Loading = 1,

    /// <summary>
    /// Plugin is fully loaded and operational. No further scoping or loading considerations are necessary.
    /// </summary>
    Loaded = 2,

    /// <summary>
    /// Plugin was loaded, but since then it was also explicitly unloaded. This means it is not operational, but may be reloaded by the user.
    /// </summary>
    Unloaded = 3,

    /// <summary>
    /// Plugin failed to load, or is flagged for explicit blocking.
    /// </summary>
    Blocked = 4
  }

  #endregion
}
namespace Grasshopper.Geometry.Clipper
{
  public enum ClipType
  {
    And,
    Or,
    Difference,
    Xor,
  }
  public enum Direction
  {
    RightToLeft,
    LeftToRight,
  }
  public enum EdgeSide
  {
    Left,
    Right,
  }
  public enum EndType
  {
    ClosedPolygon,
    ClosedLine,
    OpenButt,
    OpenSquare,
    OpenRound,
  }
  public enum JoinType
  {
    Square,
    Round,
    Miter,
  }
  public enum PolyFillType
  {
    EvenOdd,
    NonZero,
    Positive,
    Negative,
  }
  public enum PolyType
  {
    Subject,
    Clip,
  }
}
namespace Grasshopper.Geometry.Clustering
{
  #region Interfaces

  #endregion

  #region Enumerations


  #endregion
  #region Delegates


  #endregion
}
namespace Grasshopper.Geometry.SpatialTree
{
  #region Delegates


  #endregion
  #region Interfaces

  #endregion

  #region Delegates



  #endregion
  #region Enumerations


  #endregion
}
namespace Grasshopper.Imaging
{
  #region Delegates


  #endregion
  #region Interfaces



  #endregion
  #region Enumerations

  /// <summary>
  /// Defines how to sample a value with mathematical precision by interpolation.
  /// </summary>
  public enum SamplerInterpolation
  {
    /// <summary>
    /// Interpolate sample value by using direct nearest-neighbour of sample coordinate.
    /// No true interpolation, resulting image will be pixelated.
    /// </summary>
    Nearest,

    /// <summary>
    /// Interpolate sample value by linear interpolation.
    /// </summary>
    Linear,

    /// <summary>
    /// Interpolate sample value by cubic interpolation.
    /// </summary>
    Cubic,

    /// <summary>
    /// Interpolate sample value by hermitian cubic interpolation.
    /// </summary>
    Hermite
  }


  #endregion
}
namespace Grasshopper.Imaging.Raycasting
{
  #region Enumerations


  #endregion
  #region Interfaces


  #endregion
}

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  #region Enumerations


  #endregion
}
namespace Grasshopper.Imaging.Shaders
{
  #region Interfaces


  #endregion
  #region Delegates


  #endregion
  #region Enumerations


  #endregion
}
namespace Grasshopper.Localisation
{
  #region Enumerations


  #endregion
}
namespace Grasshopper.Parameters
{
  #region Enumerations


  #endregion
  #region Interfaces


  public interface IParameter : Grasshopper.Doc.IDocumentObject, GrasshopperIO.IStorable, Grasshopper.Doc.IReferenceAware
  {
    /// <summary>
    /// Gets the parameter <see cref="Parameters.Kind"/> of this parameter.
    /// </summary>
    Kind Kind { get; }

    /// <summary>
    /// Gets or sets the fallback name.
    /// </summary>
    String FallbackName { get; set; }

    /// <summary>
    /// Gets the connection container for all (<see cref="Parameters.Kind.Input"/>|<see cref="Parameters.Kind.Floating"/>) parameters.
    /// </summary>
    Connections Inputs { get; }

    /// <summary>
    /// Gets the connection container for all (<see cref="Parameters.Kind.Output"/>) parameters.
    /// </summary>
    Connections Outputs { get; }

    /// <summary>
    /// Gets the data access in the current component.
    /// </summary>
    Access Access { get; }

    /// <summary>
    /// Gets or sets the access variability, this component is allowed to take.
    /// </summary>
    AccessVariability AccessVariability { get; set; }

    /// <summary>
    /// Gets or sets how strictly this parameter adheres to its default data input.
    /// </summary>
    Requirement Requirement { get; set; }

    /// <summary>
    /// Gets the <see cref="Types.TypeFlavour"/> of the generic type of this parameter.
    /// </summary>
    Types.TypeFlavour TypeFlavour { get; }

    /// <summary>
    /// Gets or sets the pre and post persistent data processing methods.
    /// </summary>
    Data.Modifiers Modifiers { get; set; }

    /// <summary>
    /// Gets or sets the externally set data hint associated with this parameter.
    /// </summary>
    Data.Meta.MetaData HardMetaData { get; set; }

    /// <summary>
    /// Gets or sets the data hint that is deduced from the persistent connections of this parameter.
    /// </summary>
    Data.Meta.MetaData SoftMetaData { get; set; }

    /// <summary>
    /// Icons that show the current modes of the parameter.
    /// </summary>
    ModeIcon[] ModeIcons { get; }

    /// <summary>
    /// Gets the supported presets.
    /// </summary>
    IPresets PresetsWeak { get; }

    /// <summary>
    /// Gets an <see cref="Data.ITree"/> of persistent volatile data. If <see cref="PinRepair.MarryFreePins|ThisPin"/> or
    /// <see cref="PinRepair.MarryFreeCushions|ThisCushion"/> are set, the
    /// <see cref="Pins.PinState"/> will be updated to reflect the presence of manually added persistent data.
    /// </summary>
    Data.ITree PersistentDataWeak { get; set; }

    /// <summary>
    /// Gets the type assistant.
    /// </summary>
    Grasshopper.Types.Assistant.ITypeAssistant TypeAssistantWeak { get; }

    /// <summary>
    /// Action to be performed (if any) after the input parameters of a component are collected.
    /// An assign must use the component type to get to the right instance of the parameter.
    /// Once assigned, the process method of that parameter will first collect the incoming data,
    /// then call the action and after that call the collection of this parameter.
    /// </summary>
    System.Action<Grasshopper.Data.ITree[]> PostProcessInputTrees { get; set; }
  }
  public interface IParameter<T> : IParameter, Grasshopper.Doc.IDocumentObject, GrasshopperIO.IStorable, Grasshopper.Doc.IReferenceAware
  {
    /// <summary>
    /// Gets the presets.
    /// </summary>
    Presets<T> Presets { get; }
    /// <summary>
    /// Persistent data with the element type of the parameter; see PersistentDataWeak on
    /// IParameter.
    /// </summary>
    Data.Tree<T> PersistentData { get; set; }

    /// <summary>
    /// Gets the type assistant.
    /// </summary>
    Grasshopper.Types.Assistant.ITypeAssistant<T> TypeAssistant { get; }
  }

  /// <summary>
  /// PinningTarget is the only settable member and holds the id of the object this pin is attached
  /// to.
  /// </summary>
  public interface IPin : Grasshopper.Doc.IGuidAware
  {
    Guid PinTypeId { get; }
    Guid InstanceId { get; }
    Guid PinningTarget { get; set; }
    Doc.Document Document { get; }

    Doc.Attributes.PinAttributes PinAttributes { get; }
  }
  /// <summary>
  /// SupportedPins lists the pin type ids this cushion can accept.
  /// </summary>
  public interface IPinCushion
  {
    IEnumerable<Guid> SupportedPins { get; }
    Pins Pins { get; }
  }

  /// <summary>
  /// Defines a lightweight collector of value, a name and a description of that value.
  /// </summary>
  public interface IPreset
  {
    /// <summary>
    /// Gets the name of the <see cref="Value"/>.
    /// </summary>
    String Name { get; }

    /// <summary>
    /// Gets the description of the <see cref="Value"/>.
    /// </summary>
    String Info { get; }

    /// <summary>
    /// Gets the tint of the preset.
    /// </summary>
    Eto.Drawing.Color? Tint { get; }

    /// <summary>
    /// Gets the reference to the target value.
    /// </summary>
    Object Value { get; }
  }
  /// <summary>
  /// Presets can be looked up by index, by name and by value; FindByValue returns null when no
  /// preset has the value.
  /// </summary>
  public interface IPresets : GrasshopperIO.IStorable
  {
    /// <summary>
    /// Gets the number of values handled by this presets container.
    /// </summary>
    Int32 Count { get; }

    /// <summary>
    /// Gets an <see cref="IPreset"/> by index.
    /// </summary>
    /// <param name="index">Preset index.</param>
    /// <returns>An <see cref="IPreset"/>.</returns>
    IPreset this[Int32 index] { get; }

    /// <summary>
    /// Gets an <see cref="IPreset"/> by name.
    /// </summary>
    /// <param name="name">Preset name.</param>
    /// <returns>An <see cref="IPreset"/>.</returns>
    IPreset this[String name] { get; }

    /// <summary>
    /// Gets an <see cref="IEnumerable{String}"/> of all available preset names.
    /// </summary>
    IEnumerable<String> Names { get; }

    /// <summary>
    /// Gets an <see cref="IEnumerable{IPreset}"/> to enumerate all available presets.
    /// </summary>
    IEnumerable<IPreset> AllPresets { get; }

    /// <summary>
    /// Gets a Boolean flag indicating whether a preset by the request name is available.
    /// </summary>
    /// <param name="name">Preset name.</param>
    /// <returns><see langword="true"/> if the preset exists, <see langword="false"/> otherwise.</returns>
    Boolean IsAvailable(String name);

    /// <summary>
    /// Gets an <see cref="IPreset"/> by value.
    /// </summary>
    /// <param name="value">Desired preset value.</param>
    /// <returns>An <see cref="IPreset"/> or <see langword="null"/> if the value could not be found.</returns>
    IPreset FindByValue(Object value);
  }

  #endregion
  #region Enumerations

  /// <summary>
  /// Enumerates all possible roles a parameter – at any given point in time – could assume.
  /// </summary>
  public enum Kind
  {
    /// <summary>
    /// Floating parameters have no input or output connections.
    /// </summary>
    Floating,

    /// <summary>
    /// Input parameters have at least one incoming connection.
    /// </summary>
    Input,

    /// <summary>
    /// Output parameters have at least one outgoing connection.
    /// </summary>
    Output,

    /// <summary>
    /// Child parameters are embedded within components. They may not exist independently.
    /// </summary>
    Child
  }
  /// <summary>
  /// Flags enum. Marry bits attach pins and cushions, Divorce bits detach them, and the Free and
  /// Taken variants choose which partners are affected.
  /// </summary>
  [Flags]
  public enum PinRepair
  {
    None = 0,

    MarryFreePins = 0x0001,
    MarryFreeCushions = 0x0002,
    DivorceFreePins = 0x0004,
    DivorceFreeCushions = 0x0008,
    DivorceTakenPins = 0x0010,
    DivorceTakenCushions = 0x0020,
    ForgetMissingPartners = 0x0040,

    /// <summary>
    /// Equals MarryFreePins | MarryFreeCushions | DivorceTakenPins | DivorceTakenCushions |
    /// ForgetMissingPartners (0x01 + 0x02 + 0x10 + 0x20 + 0x40 = 0x73). DivorceFreePins and
    /// DivorceFreeCushions are not part of the default.
    /// </summary>
    Default = 0x0073
  }
  /// <summary>
  /// Ordered from strictest to loosest.
  /// </summary>
  public enum Requirement
  {
    /// <summary>
    /// Requires one or more valid data items at the start of every solution.
    /// </summary>
    MustExist,

    /// <summary>
    /// May have one or more data items at the start of every solution. No source means no data.
    /// </summary>
    MayBeNull,

    /// <summary>
    /// Is entirely optional, no source may be present at the start of every solution.
    /// </summary>
    MayBeMissing,
  }
  /// <summary>
  /// Flags enum with one bit per aspect of parameter state.
  /// </summary>
  [Flags]
  public enum StateAspects
  {
    None = 0b0000_0000,
    Name = 0b0000_0001,
    Data = 0b0000_0010,
    Access = 0b0000_0100,
    Preview = 0b0000_1000,
    Requirement = 0b0001_0000,
    Variability = 0b0010_0000,
    Modifiers = 0b0100_0000,
    Expression = 0b1000_0000,

    /// <summary>
    /// Equals Data | Preview | Modifiers | Expression (0b0000_0010 + 0b0000_1000 + 0b0100_0000 +
    /// 0b1000_0000). Name, Access, Requirement and Variability are not included.
    /// </summary>
    Revertable = 0b1100_1010,
    /// <summary>
    /// Every defined aspect bit set.
    /// </summary>
    All = 0b1111_1111,
  }
  #endregion
}
namespace Grasshopper.Parameters.Pickers
{
  /// <summary>
  /// Flags enum. Bits 0 and 1 select source kinds (curves, edges); bits 5 to 10 select primitive
  /// kinds. Bits 2 to 4 are unused.
  /// </summary>
  [Flags]
  public enum CurvePickerTypes
  {
    /// <summary>
    /// Curve picker won't allow picking of curves.
    /// </summary>
    None = 0b0000_0000_0000,

    /// <summary>
    /// Curve picker allows picking of all curves.
    /// </summary>
    Curves = 0b0000_0000_0001,

    /// <summary>
    /// Curve picker will pick object edges as curves.
    /// </summary>
    Edges = 0b0000_0000_0010,

    /// <summary>
    /// Curve picker may pick <see cref="Rhino.Geometry.Line"/> instances.
    /// </summary>
    Lines = 0b0000_0010_0000,

    /// <summary>
    /// Curve picker may pick <see cref="Rhino.Geometry.Polyline"/> instances.
    /// </summary>
    Polylines = 0b0000_0100_0000,

    /// <summary>
    /// Curve picker may pick '<see cref="Rhino.Geometry.Curve"/> is <see cref="Rhino.Geometry.Polyline"/>' instances.
    /// </summary>
    Triangles = 0b0000_1000_0000,

    /// <summary>
    /// Curve picker may pick '<see cref="Rhino.Geometry.Curve"/> is <see cref="Rhino.Geometry.Polyline"/>' instances.
    /// </summary>
    Rectangles = 0b0001_0000_0000,

    /// <summary>
    /// Curve picker may pick '<see cref="Rhino.Geometry.Curve"/> is <see cref="Rhino.Geometry.ArcCurve"/>' instances.
    /// </summary>
    Circles = 0b0010_0000_0000,

    /// <summary>
    /// Curve picker may pick '<see cref="Rhino.Geometry.Curve"/> is <see cref="Rhino.Geometry.ArcCurve"/>' instances.
    /// </summary>
    Arcs = 0b0100_0000_0000,

    /// <summary>
    /// Curve picker may pick all known parameter primitive types.
    /// </summary>
    All = 0b0111_1110_0011
  }
}
namespace Grasshopper.Parameters.Special
{
  #region Enumerations

  enum ColumnType
  {
    Index,
    Type,
    Item,
    Meta
  }
  /// <summary>
  /// Colour source used to paint histogram bars.
  /// </summary>
  public enum HistogramPalette
  {
    Gamut,
    Gradient,
    Custom
  }
  public enum HistogramStyle
  {
    Occlude,
    Sorted,
    Overlap,
    Stacked,
    BoxPlot
  }
  /// <summary>
  /// Defines different parsers handling input.
  /// Each parser will look for a specific construct in raw text input.
  /// </summary>
  [Flags]
  public enum Parser
  {
    /// <summary>
    /// Assume all input to be raw textual data.
    /// </summary>
    Text = 0b0000_0000_0000_0000_0000_0000,

    /// <summary>
    /// Identify <see langword="true|false"/> values.
    /// </summary>
    Booleans = 0b0000_0000_0000_0000_0000_0001,

    /// <summary>
    /// Identify authentic numberlike values. This includes generic numbers,
    /// numerals, angles, vectors, points, planes, circle, etc..
    /// </summary>
    Numbers = 0b0000_0000_0000_0000_0000_0010,

    /// <summary>
    /// Identify mathematical functions.
    /// </summary>
    Functions = 0b0000_0000_0000_0000_0000_0100,

    /// <summary>
    /// Identify a <see cref="Rhino.Geometry.Angle"/>.
    /// </summary>
    Angles = 0b0000_0000_0000_0000_0000_1000,

    /// <summary>
    /// Identify a <see cref="System.DateTime"/>.
    /// </summary>
    Times = 0b0000_0000_0000_0000_0001_0000,

    /// <summary>
    /// Identify a <see cref="DateTime"/> and <see cref="System.TimeSpan"/>.
    /// </summary>
    Dates = 0b0000_0000_0000_0000_0010_0000,

    /// <summary>
    /// Identify a <see cref="Rhino.Geometry.Vector3d"/>.
    /// </summary>
    Vectors = 0b0000_0000_0000_0000_0100_0000,

    /// <summary>
    /// Identify a <see cref="Rhino.Geometry.Point3d"/>.
    /// </summary>
    Points = 0b0000_0000_0000_0000_1000_0000,

    /// <summary>
    /// Identify a <see cref="Rhino.Geometry.Plane"/>.
    /// </summary>
    Planes = 0b0000_0000_0000_0001_0000_0000,

    /// <summary>
    /// Bits 9 to 11 continue the single-value parsers; bits 12 to 14 are unused.
    /// </summary>
    Intervals = 0b0000_0000_0000_0010_0000_0000,
    Guids = 0b0000_0000_0000_0100_0000_0000,
    Objects = 0b0000_0000_0000_1000_0000_0000,

    /// <summary>
    /// Identify a <see cref="Rhino.Display.Color4f"/>.
    /// </summary>
    Colours = 0b0000_0000_1000_0000_0000_0000,
    /// <summary>
    /// Bits 17 to 19 are unused before the collection parsers.
    /// </summary>
    Gradients = 0b0000_0001_0000_0000_0000_0000,

    /// <summary>
    /// Tuples, Lists and Ranges (bits 20 to 22) parse compound constructs.
    /// </summary>
    Tuples = 0b0001_0000_0000_0000_0000_0000,
    Lists = 0b0010_0000_0000_0000_0000_0000,
    Ranges = 0b0100_0000_0000_0000_0000_0000,

    /// <summary>
    /// Nulls occupies the top bit, 23.
    /// </summary>
    Nulls = 0b1000_0000_0000_0000_0000_0000,
    /// <summary>
    /// Sets bits 0 to 10, 15, 16 and 23: every parser except Objects, Tuples, Lists and Ranges.
    /// </summary>
    Immutables = 0b1000_0001_1000_0111_1111_1111,
    /// <summary>
    /// Sets every defined parser bit (0 to 11, 15, 16, 20 to 23).
    /// </summary>
    All = 0b1111_0001_1000_1111_1111_1111
  }
  public enum ProtractorMode
  {
    FullTurn,
    HalfTurn,
    Infinite
  }
  public enum ValueListMode
  {
    ShowOne,
    ShowAll,
    PickAll
  }

  #endregion
}
namespace Grasshopper.Parameters.Standard
{
  #region Enumerations

  /// <summary>
  /// Flags enum with one bit per curve kind, so a parameter may allow any mix of them.
  /// </summary>
  [Flags]
  public enum CurveType
  {
    None = 0,

    /// <summary>
    /// Allow lines.
    /// </summary>
    Line = 1,

    /// <summary>
    /// Allow polylines.
    /// </summary>
    Polyline = 2,

    /// <summary>
    /// Allow triangles.
    /// </summary>
    Triangle = 4,

    /// <summary>
    /// Allow rectangles.
    /// </summary>
    Rectangle = 8,

    /// <summary>
    /// Allow circles.
    /// </summary>
    Circle = 16,

    /// <summary>
    /// Allow arcs.
    /// </summary>
    Arc = 32,

    /// <summary>
    /// Allow all other <see cref="Rhino.Geometry.Curve"/> derivatives.
    /// </summary>
    Curve = 64
  }
  public enum IndexModifier
  {
    None,
    Clip,
    Wrap,
    Ping
  }
  /// <summary>
  /// Flags enum, so several number-like kinds may be allowed together.
  /// </summary>
  [Flags]
  public enum NumberLikeType
  {
    None = 0,
    Integer = 1,
    IntegerX = 2,
    Angle = 4,
    Decimal = 8,
    Complex = 16,
  }
  [Flags]
  public enum NumericFilter
  {
    None = 0,
    Angle = 0x00_0001,
    Complex = 0x00_0002,
    BigInteger = 0x00_0004,

    /// <summary>
    /// Equals Angle | Complex | BigInteger (1 | 2 | 4 = 7).
    /// </summary>
    All = 0x00_0007
  }

  /// <summary>
  /// Flags enum. Value 2 is not assigned.
  /// </summary>
  [Flags]
  public enum SurfaceLikeType
  {
    None = 0,
    Surf = 1,
    Brep = 4,
    SubD = 8,
  }

  #endregion
}
namespace Grasshopper.Preview
{
  #region Enumerations

  public enum ArgumentKind
  {
    None,

    Colour,
    Gradient,
  }
  public enum CurveKind
  {
    Curve,
    NakedEdge,
    InnerEdge,
    NakedTrim,
    InnerTrim,
    NonManifold,
    Isocurve,
  }
  public enum Dashes
  {
    None,
    Solid,
    Short,
    Medium,
    Long,
    Varying,
  }
  public enum FaceHatching
  {
    None,
    Flat,
    ThinWeak,
    ThinBold,
    WideWeak,
    WideBold,
  }
  public enum FaceKind
  {
    PlanarNatural,
    CurvedNatural,
    PlanarTrimmed,
    CurvedTrimmed,
  }
  public enum RuleInstruction
  {
    Hide,
    Show,
    Tint,
    Wipe,
    Fade,
    Cite,
  }

  /// <summary>
  ///     Tokens are the atoms of the <see cref="Rule" /> grammar,
  ///     adding the minutiae of syntax.
  /// </summary>
  enum RuleToken
  {
    /// <summary>
    /// Default value when no token has been recognised.
    /// </summary>
    None,

    /// <summary>
    ///     Any token, but not <see cref="Rule" /> or <see cref="Whitespace" />.
    /// </summary>
    Any,

    /// <summary>
    ///     Single- and multi-line comment.
    /// </summary>
    Comment,

    /// <summary>
    ///     A <see cref="Statement" /> instance.
    /// </summary>
    Rule,

    /// <summary>
    ///     Tab, space, new line, carriage return.
    /// </summary>
    Whitespace,

    /// <summary>
    ///     E.g. <see cref="Number" />, <see cref="Instruction" />, <see cref="Modality" />, <see cref="Attribute" />, etc.
    /// </summary>
    Literal,

    /// <summary>
    ///     C# <c>(</c>.
    /// </summary>
    Open,

    /// <summary>
    ///     C# <c>)</c>.
    /// </summary>
    Close,

    /// <summary>
    ///     C# <c>==</c>.
    /// </summary>
    Equal,

    /// <summary>
    ///     C# <c>!=</c>.
    /// </summary>
    Unequal,

    /// <summary>
    ///     C# <c>&lt;</c>.
    /// </summary>
    Smaller,

    /// <summary>
    ///     C# <c>&lt;=</c>.
    /// </summary>
    SmallerOrEqual,

    /// <summary>
    ///     C# <c>&gt;</c>.
    /// </summary>
    Larger,

    /// <summary>
    ///     C# <c>&gt;=</c>.
    /// </summary>
    LargerOrEqual,

    /// <summary>
    ///     C# <c>&amp;&amp;</c>.
    /// </summary>
    And,

    /// <summary>
    ///     C# <c>||</c>.
    /// </summary>
    Or,

    /// <summary>
    ///     C# <c>|</c>.
    /// </summary>
    Xor,

    /// <summary>
    ///     Arrow, the start of a saturation definition.
    /// </summary>
    Arrow
  }

  #endregion
}
namespace Grasshopper.Regis
{
  public enum FragmentType
  {
    /// <summary>
    ///     Unknown <see cref="Fragment" />.
    /// </summary>
    None,

    /// <summary>
    ///     Actual text.
    /// </summary>
    Literal,

    /// <summary>
    ///     Any single character.
    /// </summary>
    Any,

    /// <summary>
    /// Matches a single character.
    /// </summary>
    One,

    /// <summary>
    ///     One number or numeric character.
    /// </summary>
    Number,

    /// <summary>
    ///     One whitespace character.
    /// </summary>
    WhiteSpace,

    /// <summary>
    ///     One letter character.
    /// </summary>
    Letter,

    /// <summary>
    ///     Punctuation.
    /// </summary>
    Punctuation,

    /// <summary>
    ///     Symbolic.
    /// </summary>
    Symbol,

    /// <summary>
    ///     Start-of-text.
    /// </summary>
    StartOfText,

    /// <summary>
    ///     Start-of-paragraph.
    /// </summary>
    StartOfParagraph,

    /// <summary>
    ///     Start-of-line.
    /// </summary>
    StartOfLine,

    /// <summary>
    ///     Start-of-sentence.
    /// </summary>
    StartOfSentence,

    /// <summary>
    ///     Start-of-clause.
    /// </summary>
    StartOfClause,

    /// <summary>
    ///     Start-of-word.
    /// </summary>
    StartOfWord,

    /// <summary>
    ///     End-of-text.
    /// </summary>
    EndOfText,

    /// <summary>
    ///     End-of-paragraph.
    /// </summary>
    EndOfParagraph,

    /// <summary>
    ///     End-of-line.
    /// </summary>
    EndOfLine,

    /// <summary>
    ///     End-of-sentence.
    /// </summary>
    EndOfSentence,

    /// <summary>
    ///     End-of-clause.
    /// </summary>
    EndOfClause,

    /// <summary>
    ///     End-of-word.
    /// </summary>
    EndOfWord,

    /// <summary>
    ///     Language-specific construct.
    ///     May be specific words or 'letters'.
    /// </summary>
    Language,

    /// <summary>
    ///     Text should adhere to a certain casing.
    /// </summary>
    Casing,

    /// <summary>
    ///     Text should be matched between a pair of brackets.
    /// </summary>
    Brackets,
  }
}
namespace Grasshopper.Types
{
  #region Enumerations

  /// <summary>
  /// Defines the preferred duplication methods for a <see cref="Type"/> value.
  /// </summary>
  [Flags]
  public enum DuplicationMethods
  {
    /// <summary>
    /// Allow duplication using Copy-Constructors or Nullable Copy-Constructors. These have the highest priority.
    /// </summary>
    Struct = 0b0000_0001,

    /// <summary>
    /// Allow duplication using a target's <see cref="Assistant.IGH_Assistant.Duplicate(Object)"/> method.
    /// </summary>
    Nullable = 0b0000_0010,

    /// <summary>
    /// Allow duplication using a targe's <see cref="Assistant.IGH_Assistant.Reconstitute(Object)"/> method.
    /// </summary>
    IAssistant = 0b0000_0100,

    /// <summary>
    /// Allow duplication using reconstitution against a type's static <see cref="Assistant.IGH_Assistant.Reconstitute(Object)"/> implementation.
    /// </summary>
    IAssistantReimplementation = 0b0000_1000,

    /// <summary>
    /// Allow duplication using a targe's <see cref="ICloneable.Clone()"/> method.
    /// </summary>
    IClonable = 0b0001_0000,

    /// <summary>
    /// Allow duplication using a target's <see cref="ISerializable"/> GetObjectData(...) and <see langword="protected"/> serialisation constructor.
    /// </summary>
    ISerializable = 0b0010_0000,

    /// <summary>
    /// Allow duplication using a target's <see cref="GrasshopperIO.IStorable"/> <see cref="GrasshopperIO.IStorable.Serialise()"/> and
    /// <see cref="GrasshopperIO.IStorable.Deserialise(Object)"/> methods.
    /// </summary>
    IStorable = 0b0100_0000,

    /// <summary>
    /// Allow all of the above duplication methods.
    /// </summary>
    All = 0b0111_1111,

    /// <summary>
    /// Allow duplication using copy-constructors, <see cref="ICloneable"/> and <see cref="GrasshopperIO.IStorable"/>.
    /// </summary>
    Safe = 0b0111_0011
  }
  /// <summary>
  /// Enumerates the types of pairs.
  /// </summary>
  public enum PairMatch
  {
    /// <summary>
    /// No match.
    /// </summary>
    None,

    /// <summary>
    /// One-to-one match.
    /// </summary>
    Direct,

    /// <summary>
    /// One-to-many match.
    /// </summary>
    Implied
  }
  /// <summary>
  /// Defines properties of a value typed represented by a <see cref="Type"/>.
  /// </summary>
  [Flags]
  public enum TypeFlavour
  {
    /// <summary>
    /// No flavour bits set; the flavour has not been determined.
    /// </summary>
    Unset = 0b_0000_0000_0000,

    /// <summary>
    /// Type is a value type, a struct. Appropriate <see cref="Assistant.ITypeAssistant"/> handles nullable and not-nullable behaviour.
    /// </summary>
    Struct = 0b_0000_0000_0001,

    /// <summary>
    /// Type is a nullable value type. Appropriate <see cref="Assistant.ITypeAssistant"/> handles nullable and not-nullable behaviour.
    /// </summary>
    NullableStruct = 0b_0000_0000_0010,

    /// <summary>
    /// Type is a reference type, a class.
    /// </summary>
    Class = 0b_0000_0000_1000,

    /// <summary>
    /// Type is a sealed class.
    /// Implies <see cref="Class"/> and <see cref="Sealed"/> is set.
    /// </summary>
    Sealed = 0b_0000_0001_0000,

    /// <summary>
    /// Type is an abstract class.
    /// Implies <see cref="Class"/> and <see cref="Abstract"/> is set.
    /// </summary>
    Abstract = 0b_0000_0010_0000,

    /// <summary>
    /// Interface sits apart from the class bits, so it carries none of Class, Sealed or Abstract.
    /// </summary>
    Interface = 0b_0001_0000_0000,
  }

  #endregion
}
namespace Grasshopper.Types.Assistant
{
  #region Enumerations

  /// <summary>
  /// Enumerates points of reference from which orientation of planar geometry is evaluated.
  /// </summary>
  public enum CurvePlaneOrientation
  {
    /// <summary>
    /// All curves geometry is flat along the Z-axis.
    /// </summary>
    None,

    /// <summary>
    /// All curve geometry is flat and clockwise oriented.
    /// </summary>
    Clockwise,

    /// <summary>
    /// All curve geometry is flat and anti-clockwise oriented.
    /// </summary>
    AntiClockwise,

    /// <summary>
    /// Orientation relative to a guide point; no further rule is shown here.
    /// </summary>
    Convergent,

    Divergent,
  }

  #endregion
  #region Interfaces

  /// <summary>
  /// Operates on curve objects passed as Object, so one assistant serves the whole Type it handles.
  /// Methods that change a curve, such as Trim, Extend and FlipDirection, return the resulting
  /// object.
  /// </summary>
  public interface ICurveAssistant
  {
    Type Type { get; }
    Boolean IsReimplementation { get; }
    /// <summary>
    /// Base assistant that a reimplementation builds on; relevant only when IsReimplementation is
    /// true.
    /// </summary>
    ICurveAssistant ReimplementationBase { get; }

    Rhino.Geometry.NurbsCurve ConvertToNurbsCurve(Object instance);
    Rhino.Geometry.Curve ConvertToRhinoCurve(Object instance);
    Rhino.Geometry.Polyline ConvertToPolyline(Object instance, Double deviation, Double angle);

    Rhino.Geometry.Interval GetDomain(Object instance);
    Object SetDomain(Object instance, Rhino.Geometry.Interval domain);
    Rhino.Geometry.Interval[] GetSpans(Object instance);
    Double GetLength(Object instance);
    void GetEndPoints(Object instance, out Rhino.Geometry.Point3d start, out Rhino.Geometry.Point3d end);
    void GetEndTangents(Object instance, out Rhino.Geometry.Vector3d start, out Rhino.Geometry.Vector3d end);
    Rhino.Geometry.BoundingBox BoundingBox(Object instance);

    Object[] Explode(Object instance);
    Object[] ExplodeRecursive(Object instance);
    Object Trim(Object instance, Rhino.Geometry.Interval domain);
    /// <summary>
    /// Splits at a parameter into the part below it and the part above it.
    /// </summary>
    void Split(Object instance, Double parameter, out Object below, out Object above);
    Object Extend(Object instance, CurveExtension start, CurveExtension end);
    CurveDiscontinuity[] FindDiscontinuities(Object instance, Rhino.Geometry.Continuity continuityLimit);
    Double[] FindInflections(Object instance);
    Double FindClosestParameter(Object instance, Rhino.Geometry.Point3d point);
    Double FindFurthestParameter(Object instance, Rhino.Geometry.Point3d point);
    void FindPositionExtremes(Object instance, Rhino.Geometry.Plane plane, out Double minimum, out Double maximum);
    void FindCurvatureExtremes(Object instance, out Double minimum, out Double maximum);

    Object FlipDirection(Object instance);
    Object FlipDirection(Object instance, Rhino.Geometry.Vector3d guide);
    Object FlipDirection(Object instance, Rhino.Geometry.Plane guide, CurvePlaneOrientation orientation);

    Rhino.Geometry.Point3d EvaluatePosition(Object instance, Double parameter);
    Rhino.Geometry.Vector3d EvaluateTangent(Object instance, Double parameter, Rhino.Geometry.CurveEvaluationSide side);
    Rhino.Geometry.Vector3d EvaluateCurvature(Object instance, Double parameter, Rhino.Geometry.CurveEvaluationSide side);
    Rhino.Geometry.Plane EvaluatePerpendicular(Object instance, Double parameter, Rhino.Geometry.CurveEvaluationSide side);
    Rhino.Geometry.Vector3d[] EvaluateDerivatives(Object instance, Double parameter, Rhino.Geometry.CurveEvaluationSide side, Int32 count);
    /// <summary>
    /// Reports success through its Boolean result; parameter is meaningful only when true.
    /// </summary>
    Boolean ParameterToLength(Object instance, Double length, out Double parameter);
    /// <summary>
    /// Reports success through its Boolean result; length is meaningful only when true.
    /// </summary>
    Boolean LengthToParameter(Object instance, Double parameter, out Double length);

    Double[] DivideByCount(Object instance, Int32 count);
    Double[] DivideByLength(Object instance, Double length);
    Double[] DivideByDistance(Object instance, Double distance);
    Double[] IntersectWith(Object instance, Rhino.Geometry.Plane plane);

    Boolean IsLinear(Object instance, Double tolerance);
    /// <summary>
    /// Finds the best-fitting line and how far the curve deviates from it, rather than testing
    /// against a tolerance.
    /// </summary>
    void IsLinear(Object instance, out Rhino.Geometry.Line line, out Double deviation);
    Boolean IsPlanar(Object instance, Double tolerance);
    /// <summary>
    /// Finds the best-fitting plane and how far the curve deviates from it, rather than testing
    /// against a tolerance.
    /// </summary>
    void IsPlanar(Object instance, out Rhino.Geometry.Plane plane, out Double deviation);
    Boolean IsClosed(Object instance);
    Boolean IsPeriodic(Object instance);
    Boolean IsContinuous(Object instance, Double parameter, Rhino.Geometry.Continuity continuity);
  }

  #endregion
}
