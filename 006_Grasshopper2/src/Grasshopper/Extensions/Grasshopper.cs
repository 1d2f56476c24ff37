using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.UI;

namespace Grasshopper.Extensions
{
  #region Interfaces

  /// <summary>
  /// Implementations are comparable to each other, so a set of snap elements can be ordered before
  /// snapping is tried.
  /// </summary>
  public interface ISnapElement : IComparable<ISnapElement>
  {
    Single Range { get; }
    /// <summary>
    /// Returns whether the point (x, y) snaps to this element; snapX and snapY carry the snapped
    /// coordinates, which matter only when the result is true.
    /// </summary>
    Boolean Snap(Double x, Double y, out Double snapX, out Double snapY);
  }

  #endregion

  #region Enumerations

  /// <summary>
  /// Chooses whether null entries are collected before or after the non-null ones.
  /// </summary>
  public enum CollateDirection
  {
    NullsInFront,
    NullsAtBack
  }
  public enum DiamondPortion
  {
    Full,
    East,
    North,
    West,
    South,
    NorthEast,
    NorthWest,
    SouthEast,
    SouthWest,
  }
  public enum DitherAlgorithm
  {
    Nearest,
    FloydSteinberg,
    Jarvis,
    Stucki,
    Atkinson,
  }
  public enum Endianness
  {
    Little,
    Big
  }
  /// <summary>
  /// Defines what kind of object the <see cref="LineProjection.LineGizmo"/> is intersecting with.
  /// </summary>
  public enum LineExtent
  {
    /// <summary>
    /// Line gizmo is a segment.
    /// </summary>
    Segment,

    /// <summary>
    /// Line gizmo is a ray.
    /// </summary>
    Ray,

    /// <summary>
    /// Line gizmo is a line.
    /// </summary>
    Line
  }
  /// <summary>
  /// Metric values are explicit and start at 0x64, so each member keeps its number if members are
  /// reordered or inserted.
  /// </summary>
  public enum LuminanceMetric
  {
    Average = 0x64,
    Desaturate = 0x65,
    [UiName("YCbCr (Photometric)")]
    YCbCrPhotometric = 0x66,
    [UiName("Hdtv (Photometric)")]
    HdtvPhotometric = 0x67,
    [UiName("YCbCr (Gamma Adjusted)")]
    YCbCrGammaAdjusted = 0x68,
    [UiName("Hdtv (Gamma Adjusted)")]
    HdtvGammaAdjusted = 0x69,
    [UiName("YCbCr (Perceived)")]
    YCbCrPerceived = 0x6A,
    [UiName("Hdtv (Perceived)")]
    HdtvPerceived = 0x6B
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
  public enum NoiseFlavour
  {
    Monochrome,
    MonochromeNonLinear,
    Coloured
  }
  public enum NumeralSystem
  {
    ArabicZeroBased,
    ArabicOneBased,
    RomanOneBased,
    HexadecimalZeroBased,
    HexadecimalOneBased,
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
  public enum RectangleEdge
  {
    Left,
    Top,
    Right,
    Bottom,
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
  /// <summary>
  /// How a selection combines with the items already selected.
  /// </summary>
  public enum SelectionMode
  {
    Promote,
    Include,
    Exclude,
    Inverse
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

  /// <summary>
  /// Chooses which split indices are included in the segments they bound.
  /// </summary>
  public enum SplitOptions
  {
    SegmentsBetweenIndices,
    SegmentsWithFirstIndex,
    SegmentWithLastIndex,
    SegmentWithBothIndices
  }
  /// <summary>
  /// Defines where text will be placed relative to an anchor point.
  /// </summary>
  public enum TextAnchor
  {
    LowerLeft,
    CentreLeft,
    UpperLeft,
    LowerMiddle,
    CentreMiddle,
    UpperMiddle,
    LowerRight,
    CentreRight,
    UpperRight,
  }
  public enum TrimmingMethod
  {
    [UiName("Trim Start")]
    [UiInfo("Characters are removed from the start of a string.")]
    TrimStart,

    [UiName("Trim End")]
    [UiInfo("Characters are removed from the end of a string.")]
    TrimEnd,

    [UiName("Trim Middle")]
    [UiInfo("Characters are removed from the middle of a string.")]
    TrimMiddle,

    [UiName("Ellipsis Start")]
    [UiInfo("Characters are removed from start of a string and an ellipsis symbol is inserted.")]
    EllipsisStart,

    [UiName("Ellipsis End")]
    [UiInfo("Characters are removed from the end of a string and an ellipsis symbol is inserted.")]
    EllipsisEnd,

    [UiName("Ellipsis Middle")]
    [UiInfo("Characters are removed from the middle of a string and an ellipsis symbol is inserted.")]
    EllipsisMiddle,

    [UiName("Quote Start")]
    [UiInfo("Characters are removed from the start of a string and a […] is inserted.")]
    QuoteEllipsisStart,

    [UiName("Quote End")]
    [UiInfo("Characters are removed from the end of a string and a […] is inserted.")]
    QuoteEllipsisEnd,
  }

  /// <summary>
  /// Flags enum, so whitespace kinds combine bitwise.
  /// </summary>
  [Flags]
  public enum WhitespaceType
  {
    None = 0,
    Space = 0x0001,
    Tab = 0x0002,
    LineFeed = 0x0004,

    /// <summary>
    /// Equals Space | Tab | LineFeed (1 | 2 | 4 = 7).
    /// </summary>
    All = 0x0007,
  }
  #endregion
}
namespace Grasshopper.FileTypes.ESRI
{
  /// <summary>
  /// Values 0 to 3 follow the order in which coordinate components are present: XY, then M added,
  /// then Z, then both.
  /// </summary>
  public enum ESRI_PointOrder
  {
    XY = 0,
    XYM = 1,
    XYZ = 2,
    XYZM = 3
  }
  /// <summary>
  /// Numbers are the shape type codes of the shapefile format, so they must not be renumbered. Z
  /// variants are the base code plus 10 and M variants the base code plus 20. Example: Polyline 3,
  /// PolylineZ 13, PolylineM 23.
  /// </summary>
  public enum ESRI_TypeCode
  {
    /// <summary>
    /// File has no description (null) or geometry.
    /// </summary>
    NullShape = 0,

    /// <summary>
    /// Files represents a sequence of <see cref="Rhino.Geometry.Point3d"/>.
    /// </summary>
    Point = 1,

    /// <summary>
    /// Files represents a sequence of <see cref="Rhino.Geometry.Polyline"/> (lines).
    /// </summary>
    Polyline = 3,

    /// <summary>
    /// File represents a sequence of <see cref="Rhino.Geometry.Mesh"/> (planar meshes).
    /// </summary>
    Polygon = 5,

    /// <summary>
    /// File represents a single <see cref="Rhino.Geometry.Point"/> cluster.
    /// </summary>
    MultiPoint = 8,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Point"/> with additional <see cref="ESRI_PointOrder.XYZ"/> values.
    /// </summary>
    PointZ = 11,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Polyline"/> with additional <see cref="ESRI_PointOrder.XYZ"/> values.
    /// </summary>
    PolylineZ = 13,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Polygon"/> with additional <see cref="ESRI_PointOrder.XYZ"/> values.
    /// </summary>
    PolygonZ = 15,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.MultiPoint"/> with additional <see cref="ESRI_PointOrder.XYZ"/> values.
    /// </summary>
    MultiPointZ = 18,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Point"/> with additional <see cref="ESRI_PointOrder.XYM"/> values.
    /// </summary>
    PointM = 21,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Polyline"/> with additional <see cref="ESRI_PointOrder.XYM"/> values.
    /// </summary>
    PolylineM = 23,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Polygon"/> with additional <see cref="ESRI_PointOrder.XYM"/> values.
    /// </summary>
    PolygonM = 25,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.MultiPoint"/> with additional <see cref="ESRI_PointOrder.XYM"/> values.
    /// </summary>
    MultiPointM = 28,

    /// <summary>
    /// File represents a collection of <see cref="Rhino.Geometry.Brep"/>.
    /// </summary>
    MultiPatch = 31,
  }
  /// <summary>
  /// Compact, contiguous geometry categories that do not distinguish the Z and M variants of
  /// ESRI_TypeCode.
  /// </summary>
  public enum ShapeType
  {
    Null = 0,
    Point = 1,
    MultiPoint = 2,
    Polyline = 3,
    Polygon = 4,
    MultiPatch = 5,
  }
}
namespace Grasshopper.FileTypes.OpenStreetMap
{
  /// <summary>
  /// Flags enum. Way kinds sit in the low nibble, water kinds at 0x0400 to 0x1000, and Boundary at
  /// 0x0002_0000.
  /// </summary>
  [Flags]
  public enum OsmEntity
  {
    /// <summary>
    /// Entity is unknown.
    /// </summary>
    Unknown = unchecked((int)0xFFFF_FFFF),

    /// <summary>
    /// No entities.
    /// </summary>
    None = 0,

    /// <summary>
    /// Way feature is advisory.
    /// </summary>
    Road = 0x0000_0001,

    /// <summary>
    /// Way feature is for trains or trams.
    /// </summary>
    Rail = 0x0000_0002,

    /// <summary>
    /// Way feature of node feature is a wall.
    /// </summary>
    Barrier = 0x0000_0004,

    /// <summary>
    /// Way feature is building.
    /// </summary>
    Building = 0x0000_0008,

    /// <summary>
    /// Way feature is a river.
    /// </summary>
    River = 0x0000_0400,

    /// <summary>
    /// Way feature is a lake weir.
    /// </summary>
    Lake = 0x0000_0800,

    /// <summary>
    /// Way feature is a sea weir.
    /// </summary>
    Sea = 0x0000_1000,

    /// <summary>
    /// Boundary is part of All (0x0002_0000 is included in 0x0002_1C0F).
    /// </summary>
    Boundary = 0x0002_0000,

    /// <summary>
    /// All possible entities.
    /// </summary>
    All = 0x0002_1C0F,
  }
  /// <summary>
  /// Flags enum. Both bits may be set (0b11) to attach a tag as a name and as user data at once.
  /// </summary>
  [Flags]
  public enum OsmTagAttachment
  {
    None = 0b00,
    AsName = 0b01,
    AsUserData = 0b10
  }
  public enum OsmWayMergeParent
  {
    Longest,
    MostDetailed,
  }
  /// <summary>
  /// Takes a tag name and decides by its Boolean result whether that name is accepted.
  /// </summary>
  public delegate Boolean ValidateTagName(String name);
}
namespace Grasshopper.Framework
{
  #region Enumerations

  /// <summary>
  /// Defines distinct types of failure during the loading of plugins.
  /// </summary>
  public enum FailureKind
  {
    /// <summary>
    /// Unknown failure has occurred, this should not normally occur.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Plugin was not yet scoped. Failures can only lie in the scoped plugins. Scoping takes place at the very start of a session.
    /// </summary>
    NotYetScoped = 1,

    /// <summary>
    /// Plugin was already loaded. If you are loading a plugin yourself, you should ensure you are not loading the same plugin twice.
    /// </summary>
    AlreadyLoaded = 2,

    /// <summary>
    /// Plugin already failed. Scoped plugins may not be loaded repeatedly, once their <see cref="FailureReport"/> has been established.
    /// </summary>
    AlreadyFailed = 3,

    /// <summary>
    /// Plugin has a scoped file, but the file was removed since the scoping phase.
    /// </summary>
    MissingFile = 4,

    /// <summary>
    /// Plugin file cannot be opened for reading.
    /// </summary>
    NoFileAccess = 5,

    /// <summary>
    /// Plugin assembly could not be opened, because the assembly name is null. This should not normally occur.
    /// </summary>
    AssemblyNull = 6,

    /// <summary>
    /// Plugin assembly could not be loaded fully, because a reflection-only load was used instead. This generally should not occur.
    /// </summary>
    AssemblyReflectionOnly = 7,

    /// <summary>
    /// Plugin assembly is missing a manifest file. This generally should not occur.
    /// </summary>
    MissingAssemblyManifest = 8,

    /// <summary>
    /// Plugin assembly is missing plugin information metadata.
    /// </summary>
    MissingPluginInfo = 9,

    /// <summary>
    /// Plugin assembly is missing plugin export metadata.
    /// </summary>
    NotAGrasshopperPlugin = 10,

    /// <summary>
    /// Plugin could not provide plugin information to the loader. This generally should not occur.
    /// </summary>
    ExceptedPluginInfo = 11,

    /// <summary>
    /// Plugin could not export any types to the loader. This generally should not occur.
    /// </summary>
    ExceptedTypeHarvest = 12,

    /// <summary>
    /// Plugin has explicitly announced itself with the same id as another plugin, which is already loaded.
    /// </summary>
    ConflictingPluginId = 13,

    /// <summary>
    /// Plugin expects a Grasshopper version that is newer than the active environment version.
    /// </summary>
    VersioningMismatch = 14,

    /// <summary>
    /// Plugin has trial or explicit licensing and its license has expired.
    /// </summary>
    ExpiredLicense = 15
  }
  /// <summary>
  /// Defines methods to be used to transcribe the name of a type or a member.
  /// </summary>
  public enum NameDescription
  {
    /// <summary>
    /// No change. Use this enum value if no transcription is desired.
    /// </summary>
    None,

    /// <summary>
    /// Type or member name should be in lower case. Example results include 'print', 'special'.
    /// </summary>
    NormalLowerCase,

    /// <summary>
    /// Type or member name should be in word case. Example results include 'Print', 'Special'.
    /// </summary>
    NormalWordCase,

    /// <summary>
    /// Type or member should be quoted in lower case. Example results include '"print"', '"special"'.
    /// </summary>
    QuotedLowerCase,

    /// <summary>
    /// Type or member should be quoted in word case. Example results include '"Print"', '"Special"'.
    /// </summary>
    QuotedWordCase,
  }
  /// <summary>
  /// Flags enum, so one filter may combine the core, fringe and custom assembly kinds.
  /// </summary>
  [Flags]
  public enum PluginKind
  {
    None = 0,

    /// <summary>
    /// Represents the main Grasshopper.Kernel.dll.
    /// </summary>
    CoreAssembly = 0x001,

    /// <summary>
    /// Represents all other Grasshopper assemblies that ships with the installer.
    /// </summary>
    FringeAssembly = 0x002,

    /// <summary>
    /// Represents a third-party plugin or library.
    /// </summary>
    CustomAssembly = 0x004
  }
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
  /// <summary>
  /// Flags enum. The low nibble selects plugins by state; higher bits select which details of each
  /// plugin are included.
  /// </summary>
  [Flags]
  public enum PluginStoreFilter
  {
    None = 0,

    ScopedPlugins = 0x0001,
    LoadedPlugins = 0x0002,
    FailedPlugins = 0x0004,
    ForgottenPlugins = 0x0008,

    Operators = 0x0080,
    AssemblyDetails = 0x0400,
    PluginObjects = 0x0800,
    PluginStorables = 0x1000,

    /// <summary>
    /// Equals ScopedPlugins | LoadedPlugins | FailedPlugins | Operators | AssemblyDetails |
    /// PluginObjects | PluginStorables (0x0007 + 0x0080 + 0x1C00 = 0x1C87). ForgottenPlugins
    /// (0x0008) is not part of Full and must be requested separately.
    /// </summary>
    Full = 0x1C87
  }
  public enum QueryType
  {
    Positive,
    Negative,
    Include,
    Exclude
  }
  /// <summary>
  /// Defines methods to be used to transcribe the word <i>type</i>.
  /// </summary>
  public enum TypeDescription
  {
    /// <summary>
    /// No change. Use this enum value if no transcription is desired.
    /// </summary>
    None,

    /// <summary>
    /// The word type should be in lower case. Example results include 'byte', 'class'.
    /// </summary>
    NormalLowerCase,

    /// <summary>
    /// The word type should be in upper case. Example results include 'Byte', 'Class'.
    /// </summary>
    NormalUpperCase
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

  /// <summary>
  /// Dimensionality is the number of coordinates in each point of the set.
  /// </summary>
  public interface IDimensional
  {
    Int32 Dimensionality { get; }
    String Description { get; }
  }
  /// <summary>
  /// Samples are addressed by index in the range 0 to Count - 1. The indexer returns the original
  /// object and Point returns its coordinates.
  /// </summary>
  public interface ISampleSet : IDimensional
  {
    Int32 Count { get; }
    Object this[Int32 index] { get; }
    PointN Point(Int32 index);
    PointN[] Points(Int32[] indices);

    /// <summary>
    /// Returns a set rescaled along each axis. The overloads take a target size or an explicit min
    /// to max range.
    /// </summary>
    Grasshopper.Geometry.Clustering.ISampleSet NormaliseProjection();
    Grasshopper.Geometry.Clustering.ISampleSet NormaliseProjection(Double size);
    Grasshopper.Geometry.Clustering.ISampleSet NormaliseProjection(Double min, Double max);

    BoxN ComputeBoundingBox();
    BoxN ComputeBoundingBox(IEnumerable<Int32> indices);

    PointN ComputeMean();
    PointN ComputeMean(Int32[] indices);
    /// <summary>
    /// maxSamples limits how many samples the mean is computed from.
    /// </summary>
    PointN ComputeMean(Int32 maxSamples, Int32[] indices);
    Double ComputeAxisMean(Int32 axis, Int32 maxSamples);
    Double ComputeAxisMean(Int32 axis, Int32 maxSamples, Int32[] indices);
    /// <summary>
    /// Returns false when no domain could be computed; the out values are then not meaningful.
    /// </summary>
    Boolean ComputeAxisDomain(Int32 axis, out Double min, out Double mean, out Double max);
    Boolean ComputeAxisDomain(Int32 axis, Int32[] indices, out Double min, out Double mean, out Double max);

    /// <summary>
    /// limitToSet chooses whether the distributed points must stay within the sample set.
    /// </summary>
    PointN[] DistributePoints(Int32 count, Boolean limitToSet);

    KdTree ComputeKdTree();
    KMeansCluster[] ComputeKMeansClusters(Int32 count);
    /// <summary>
    /// The callback runs after every iteration and may abort the computation; see KMeansIteration.
    /// </summary>
    KMeansCluster[] ComputeKMeansClusters(Int32 count, KMeansIteration callback);
    /// <summary>
    /// Starts from the given means; the number of clusters follows from the length of initialMeans.
    /// </summary>
    KMeansCluster[] ComputeKMeansClusters(PointN[] initialMeans);
    KMeansCluster[] ComputeKMeansClusters(PointN[] initialMeans, KMeansIteration callback);

    IEnumerable<Object> Samples { get; }
    IEnumerator<PointN> Coordinates { get; }
  }
  #endregion

  #region Enumerations

  /// <summary>
  /// Defines how to merge a leaf of a kd-Tree into a neighbouring leaf.
  /// </summary>
  public enum KdLeafMergePrecedence
  {
    /// <summary>
    /// Receiver must be the leaf (of both) with fewest coordinates.
    /// </summary>
    Small,

    /// <summary>
    /// Receiver must be the leaf (of both) with the most coordinates.
    /// </summary>
    Large,

    /// <summary>
    /// Receiver must be the leaf (of both) with the lowest volume.
    /// </summary>
    Empty,

    /// <summary>
    /// Receiver must be the leaf (of both) with the highest volume.
    /// </summary>
    Full,

    /// <summary>
    /// Leaves with unbalanced volume may not be merged.
    /// </summary>
    UnbalancedVolume,

    /// <summary>
    /// Leaves with unbalanced number of coordinates may not be merged.
    /// </summary>
    UnbalancedOccupancy
  }
  /// <summary>
  /// Defines how to pick the appropriate splitting plane.
  /// </summary>
  public enum KdMeanSelectionPrecedence
  {
    /// <summary>
    /// Try all <see cref="KdMeanType"/> values in order of enum declaration.
    /// </summary>
    Recursive,

    /// <summary>
    /// Use lowest of results when <see cref="KdMeanType.Middle"/> and <see cref="KdMeanType.EstimatedMean"/> are compared.
    /// </summary>
    Small,

    /// <summary>
    /// Use highest of results when <see cref="KdMeanType.Middle"/> and <see cref="KdMeanType.EstimatedMean"/> are compared.
    /// </summary>
    Large,

    /// <summary>
    /// Use result that is closest to the origin.
    /// </summary>
    Empty,

    /// <summary>
    /// Use result that is farthest from the origin.
    /// </summary>
    Full
  }
  /// <summary>
  /// Defines how to select the splitting plane coordinate.
  /// </summary>
  public enum KdMeanType
  {
    /// <summary>
    /// Use the middle value of the area.
    /// </summary>
    Middle,

    /// <summary>
    /// Use the exact mean of the samples.
    /// </summary>
    ExactMean,

    /// <summary>
    /// Use an estimated mean of the samples.
    /// </summary>
    EstimatedMean
  }
  /// <summary>
  /// Defines how a long-running process should continue.
  /// </summary>
  public enum ProcessInstruction
  {
    /// <summary>
    /// Continue processing normally.
    /// </summary>
    Continue,

    /// <summary>
    /// Attempt to abort all processing as soon as possible.
    /// When aborting is successful a <see langword="null"/> result will be returned to the caller.
    /// </summary>
    Abort
  }

  #endregion
  #region Delegates

  /// <summary>
  /// Called once per k-means iteration with the current clusters. Returning Abort asks the
  /// computation to stop, and a successful abort gives a null result to the caller.
  /// </summary>
  public delegate ProcessInstruction KMeansIteration(ISampleSet set, KMeansCluster[] clusters, Int32 iteration);
  /// <summary>
  /// Maps an item of type T to its point in the n-dimensional sample space.
  /// </summary>
  public delegate PointN ProjectItem<in T>(T item);

  #endregion
}
namespace Grasshopper.Geometry.SpatialTree
{
  #region Delegates

  /// <summary>
  /// Extracts the three coordinates of an element through out parameters, so no intermediate point
  /// needs to be allocated.
  /// </summary>
  public delegate void Evaluate<in T>(T element, out Double x, out Double y, out Double z);

  #endregion
  #region Interfaces

  /// <summary>
  /// Internal contract for spatial trees with Count elements and a leaf Threshold, addressed by
  /// element index.
  /// </summary>
  interface ISpatialTree
  {
    Int32 Count { get; }
    Int32 Threshold { get; }

    OrthogonalBox Bounds();
    OrthogonalBox Bounds(IEnumerable<Int32> indices);
    Locus Mean(IEnumerable<Int32> indices);
    Locus Coordinates(Int32 index);
  }
  #endregion

  #region Delegates

  /// <summary>
  /// Returns the distance of a locus from the search target.
  /// </summary>
  public delegate Double LocusDistance(Locus locus);

  /// <summary>
  /// Reports the nearest and farthest possible distances of any point inside a region. Searches can
  /// use these bounds to reject or include whole regions without visiting their contents.
  /// </summary>
  public delegate void RegionDistance(OrthogonalBox region, out Double minDistance, out Double maxDistance);

  #endregion
  #region Enumerations

  /// <summary>
  /// Leaf, or the axis or axes a node splits along: single axes, then axis pairs, then all three.
  /// </summary>
  enum NodeType
  {
    Leaf,
    X,
    Y,
    Z,
    Xy,
    Xz,
    Yz,
    Xyz
  }
  /// <summary>
  /// How a tree region relates to a search region: fully inside, fully outside, or straddling its
  /// boundary.
  /// </summary>
  enum RegionRelation
  {
    Inside,
    Outside,
    Intersecting
  }
  /// <summary>
  /// Reject skips an element or region, Include takes it whole, and Recurse descends to examine its
  /// contents.
  /// </summary>
  public enum TreeSearchInstruction
  {
    Reject,
    Include,
    Recurse
  }

  #endregion
}
namespace Grasshopper.Imaging
{
  #region Delegates

  /// <summary>
  /// Computes the colour of pixel (x, y); u and v are extra coordinates passed alongside the pixel
  /// indices.
  /// </summary>
  public delegate Eto.Drawing.Color ColourMapShader(Int32 x, Int32 y, Double u, Double v);

  #endregion
  #region Interfaces

  /// <summary>
  /// Defines an object that behaves like a floating point map.
  /// </summary>
  public interface IMapSampler
  {
    /// <summary>
    /// Gets the value that at a particular pixel.
    /// </summary>
    /// <param name="x">Pixel x-coordinate.</param>
    /// <param name="y">Pixel y-coordinate.</param>
    /// <returns>A number map value.</returns>
    Double ValueAt(Int32 x, Int32 y);

    /// <summary>
    /// Approximates a number map value at a non-integer point using nearest neighbour sampling.
    /// </summary>
    /// <param name="x">The x-coordinate to sample.</param>
    /// <param name="y">The y-coordinate to sample.</param>
    /// <returns>Number map value.</returns>
    Double InterpolateNearest(Double x, Double y);

    /// <summary>
    /// Approximates a number map value at a non-integer point using bilinear sampling.
    /// </summary>
    /// <param name="x">The x-coordinate to sample.</param>
    /// <param name="y">The y-coordinate to sample.</param>
    /// <returns>Number map value.</returns>
    Double InterpolateLinear(Double x, Double y);

    /// <summary>
    /// Approximates a number map value at a non-integer point using bicubic sampling.
    /// </summary>
    /// <param name="x">The x-coordinate to sample.</param>
    /// <param name="y">The y-coordinate to sample.</param>
    /// <returns>Number map value.</returns>
    Double InterpolateCubic(Double x, Double y);

    /// <summary>
    /// Approximates a number map value at a non-integer point using hermite sampling.
    /// </summary>
    /// <param name="x">The x-coordinate to sample.</param>
    /// <param name="y">The y-coordinate to sample.</param>
    /// <returns>Number map value.</returns>
    Double InterpolateHermite(Double x, Double y);

    /// <summary>
    /// Integrates the map values over an integer rectangle of sample space.
    /// </summary>
    /// <param name="rectangle">The bounding rectangle.</param>
    /// <returns>The sum of values contained within the rectangle.</returns>
    Double IntegrateRectangle(Eto.Drawing.Rectangle rectangle);

    /// <summary>
    /// Integrates the map values over an floating point rectangle of sample space.
    /// Partial amounts are integrated from the floating point boundary.
    /// </summary>
    /// <param name="rectangle">The bounding rectangle.</param>
    /// <returns>The approximated sum of values contained within the rectangle.</returns>
    Double IntegrateRectangle(Eto.Drawing.RectangleF rectangle);

    /// <summary>
    /// Integrates the map values over a circle of sample space.
    /// Partial amounts are integrated from the circular perimeter.
    /// </summary>
    /// <param name="circle">The circle to integrate map values in.</param>
    /// <returns>The approximated sum of values contained within the circle.</returns>
    Double IntegrateCircle(Eto.Drawing.CircleF circle);

    /// <summary>
    /// Integrates the map values over an ellipse of sample space.
    /// Partial amounts are integrated from the elliptical perimeter.
    /// </summary>
    /// <param name="ellipse">The ellipse to integrate map values in.</param>
    /// <returns>The approximated sum of values contained within the ellipse.</returns>
    Double IntegrateEllipse(Eto.Drawing.EllipseF ellipse);

    /// <summary>
    /// Adjusts an X-coordinate according to the specified <see cref="SamplerTiling"/>.
    /// </summary>
    /// <param name="x">The value to adjust.</param>
    /// <returns>An adjusted coordinate.</returns>
    Int32 ProjectX(Int32 x);

    /// <summary>
    /// Adjusts a Y-coordinate according to the specified <see cref="SamplerTiling"/>.
    /// </summary>
    /// <param name="y">The value to adjust.</param>
    /// <returns>An adjusted coordinate.</returns>
    Int32 ProjectY(Int32 y);

    /// <summary>
    /// Adjusts an X-coordinate according to the specified <see cref="SamplerTiling"/>.
    /// </summary>
    /// <param name="x">The value to adjust.</param>
    /// <returns>An adjusted coordinate.</returns>
    Int64 ProjectX(Int64 x);

    /// <summary>
    /// Adjusts a Y-coordinate according to the specified <see cref="SamplerTiling"/>.
    /// </summary>
    /// <param name="y">The value to adjust.</param>
    /// <returns>An adjusted coordinate.</returns>
    Int64 ProjectY(Int64 y);
  }

  /// <summary>
  /// Defines an object capable of computing a <see cref="Eto.Drawing.Bitmap"/> at different resolutions.
  /// </summary>
  public interface IMultiResolutionTexture
  {
    /// <summary>
    /// Gets the current texture.
    /// </summary>
    Eto.Drawing.Bitmap Texture { get; }

    /// <summary>
    /// Gets the quality of the current texture.
    /// </summary>
    MultiResolutionQuality Quality { get; }

    /// <summary>
    /// Gets the quick texture size.
    /// </summary>
    Eto.Drawing.Size QuickSize { get; }

    /// <summary>
    /// Gets the pretty texture size.
    /// </summary>
    Eto.Drawing.Size PrettySize { get; }

    /// <summary>
    /// Gets the padding of the <see cref="Texture"/>.
    /// Amount is in pixels.
    /// </summary>
    Int32 Padding { get; }
  }

  #endregion
  #region Enumerations

  /// <summary>
  /// Defines how a multi-resolution texture will behave.
  /// </summary>
  public enum MultiResolutionQuality
  {
    /// <summary>
    /// The texture is currently empty.
    /// </summary>
    None,

    /// <summary>
    /// The texture is using the quick resolution.
    /// </summary>
    Quick,

    /// <summary>
    /// The texture is using the pretty resolution.
    /// </summary>
    Pretty
  }
  /// <summary>
  /// Chooses how an image is resampled when it is enlarged or reduced.
  /// </summary>
  public enum ResizingInterpolation
  {
    /// <summary>
    /// No interpolation, pixelated prolongation, averaging compression. Snappy on all resolutions.
    /// </summary>
    Block,

    /// <summary>
    /// Linear interpolation both ways. Ok to use in compression, but will lead to artefacts in prolongation.
    /// </summary>
    Linear,

    /// <summary>
    /// High quality interpolation both ways, but very slow, especially on higher resolutions.
    /// </summary>
    Cubic
  }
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
  /// <summary>
  /// Defines how sample values are picked from a map when sample coordinates fall outside of the valid sample domain.
  /// </summary>
  public enum SamplerTiling
  {
    /// <summary>
    /// Sample value that falls off map edge will be picked from border closes to sample position.
    /// </summary>
    Clip,

    /// <summary>
    /// Sample value that falls off map edge will be picked from the opposite side of the map.
    /// </summary>
    Tile,

    /// <summary>
    /// Sample value that falls off map edge will be picked starting from the edge, at the mirrored position.
    /// </summary>
    Flip,
  }
  /// <summary>
  /// Ordered from least to most eager computation: use the cache only, accept a quick texture, take
  /// quick now and pretty later, or compute pretty now.
  /// </summary>
  public enum TextureCacheAccess
  {
    CachedOnly,
    QuickWillDo,
    QuickNowPrettyLater,
    PrettyNow
  }

  /// <summary>
  /// Byte-sized internal state of a texture cache. The computing states sit between empty and the
  /// matching cached states.
  /// </summary>
  enum TextureState : Byte
  {
    Empty,
    QuickComputing,
    QuickCached,
    PrettyComputing,
    PrettyCached
  }

  #endregion
}
namespace Grasshopper.Imaging.Raycasting
{
  #region Enumerations

  /// <summary>
  /// Defines how colour means are mapped to colours.
  /// </summary>
  public enum ColourMeanMapping
  {
    /// <summary>
    /// No gamma taken into account; RGB at 1.00 corresponds to sRGB 255, 255, 255.
    /// </summary>
    None,

    /// <summary>
    /// RGB at 1.00 corresponds to sRGB at 2.00, 2.00, 2.00.
    /// </summary>
    Gamma20,

    /// <summary>
    /// RGB at 1.00 corresponds to sRGB at 2.20, 2.20, 2.20.
    /// </summary>
    Gamma22,

    /// <summary>
    /// RGB at 1.00 corresponds to sRGB at 2.40, 2.40, 2.40.
    /// </summary>
    Gamma24
  }
  public enum Overlap
  {
    None,
    Partial,
    Total
  }

  #endregion
  #region Interfaces

  /// <summary>
  /// Samples a colour along a ray. The search methods return an object index, starting from startAt
  /// and moving below or above in the stack.
  /// </summary>
  public interface IObjectStack
  {
    Eto.Drawing.Color Sample(Ray ray);
    Eto.Drawing.Color ContinueAndSample(Ray ray);
    Int32 FirstObjectBelow(Double x, Double y, Int32 startAt);
    Int32 FirstObjectAbove(Double x, Double y, Int32 startAt);
  }

  #endregion
}

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  #region Enumerations

  /// <summary>
  /// Defines how to treat samples outside of the shader's dimensions.
  /// </summary>
  public enum Progression
  {
    /// <summary>
    /// Pixels are not gradiented.
    /// </summary>
    None,

    /// <summary>
    /// Pixels outside of the dimensions are not processed. Default colours will be used instead.
    /// </summary>
    Clip,

    /// <summary>
    /// Pixels will repeat over the edge.
    /// </summary>
    Repeat,

    /// <summary>
    /// Pixels are flipped on the edge.
    /// </summary>
    Flip
  }

  #endregion
}
namespace Grasshopper.Imaging.Shaders
{
  #region Interfaces

  /// <summary>
  /// Advances the two concentration maps a and b by one time step into new maps aPrime and bPrime.
  /// </summary>
  public interface IReactionDiffusion
  {
    void Compute(NumberMap a, NumberMap b, out NumberMap aPrime, out NumberMap bPrime, Single timeStep);
  }
  public interface IShaderGeometry
  {
    /// <summary>
    /// Returns false when no elevation exists at (x, y); z is then not meaningful.
    /// </summary>
    Boolean ElevationAt(Double x, Double y, out Double z);
  }
  /// <summary>
  /// A mask made of RowCount rows holding SampleCount samples in total. Samples are exposed as
  /// integer pixel points.
  /// </summary>
  public interface IShapeMask
  {
    Int32 SampleCount { get; }
    Int32 RowCount { get; }

    MaskRow this[Int32 index] { get; }
    IEnumerable<MaskRow> Rows { get; }
    IEnumerable<Eto.Drawing.Point> Samples { get; }
    ShapeMaskGeometry Geometry { get; }
  }

  #endregion
  #region Delegates

  /// <summary>
  /// Computes the number value of pixel (x, y); u and v are extra coordinates passed alongside the
  /// pixel indices.
  /// </summary>
  public delegate Double NumberMapShader(Int32 x, Int32 y, Double u, Double v);

  #endregion
  #region Enumerations

  public enum BlendMode
  {
    Normal,
    Addition,
    Subtraction,
    Multiply,
    Screen,
    Dodge,
    Burn,
    Overlay,
    Difference,
    Minimum,
    Maximum,
  }
  public enum BlurProfileType
  {
    Block,
    Triangle,
    Gaussian
  }
  public enum ShapeMaskGeometry
  {
    Square,
    Rectangle,
    Circle
  }
  public enum SobelOperator
  {
    Standard, Adjusted,
  }

  #endregion
}
namespace Grasshopper.Localisation
{
  #region Enumerations

  public enum Language
  {
    English,
    Dutch,
    Czech,
    Hungarian,
    French,
    German,
    Spanish,
    Italian,
    Greek,
    Japanese,
    Korean
  }

  #endregion
}
namespace Grasshopper.Parameters
{
  #region Enumerations

  /// <summary>
  /// Ordered from most to least restrictive.
  /// </summary>
  public enum Access
  {
    /// <summary>
    /// Only a single item is allowed. If more than one items are stored in an incoming data tree, a warning is raised and the first item is taken.
    /// </summary>
    Item,

    /// <summary>
    /// The incoming <see cref="Data.GH_Path"/> is ignored, giving you a <see cref="System.Collections.Generic.List{T}"/> of data per document solution.
    /// </summary>
    Twig,

    /// <summary>
    /// There are no restrictions on the incoming data.
    /// </summary>
    Tree
  }
  /// <summary>
  /// Not a flags enum. Values 1 to 4 each name a fixed combination of Access modes and cannot be
  /// OR-ed together.
  /// </summary>
  public enum AccessVariability
  {
    None = 0,

    /// <summary>
    /// Allows switching between Item and Twig access.
    /// </summary>
    ItemsAndTwigs = 1,
    ItemsAndTrees = 2,
    TwigsAndTrees = 3,
    /// <summary>
    /// Allows all three Access modes.
    /// </summary>
    ItemsAndTwigsAndTrees = 4,
  }

  #endregion
  #region Interfaces

  /// <summary>
  /// HitShape reports whether a drag ray hits the shape and returns the hit. DragShape then moves
  /// that hit by a motion vector and reports whether anything changed.
  /// </summary>
  public interface IDragAware
  {
    Boolean HitShape(DragRay ray, out DragHit hit);
    Boolean DragShape(Rhino.Geometry.Vector3d motion, DragHit hit);
  }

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
