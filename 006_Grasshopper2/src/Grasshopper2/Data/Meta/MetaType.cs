using System;
using GrasshopperIO;

namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Enumeration of meta-data types supported by Grasshopper 2.
  /// </summary>
  public enum MetaType
  {
    /// <summary>
    /// A type for which no meta-data type is defined (<see cref="IMetaDictionary"/> methods such as <see cref="IMetaDictionary.AddValue"/>
    /// or <see cref="IMetaDictionary.SetValue"/> would fail and not modify the content).
    /// </summary>
    None = 0,

    /// <summary>
    /// A boolean data type (<see cref="BooleanMetaData"/>).
    /// </summary>
    Boolean = 1,

    /// <summary>
    /// An integral data type (<see cref="IntegerMetaData"/>).
    /// </summary>
    Integer = 2,

    /// <summary>
    /// A floating point numerical data type (<see cref="NumberMetaData"/>).
    /// </summary>
    Number = 3,

    /// <summary>
    /// An angle data type (<see cref="AngleMetaData"/>).
    /// </summary>
    Angle = 4,

    /// <summary>
    /// An integral data type with any number of digits (<see cref="IntegerXMetaData"/>).
    /// </summary>
    IntegerX = 5,

    /// <summary>
    /// A numerical interval data type (<see cref="IntervalMetaData"/>).
    /// </summary>
    Interval = 6,

    /// <summary>
    /// A function data type (<see cref="FunctionMetaData"/>).
    /// </summary>
    Function = 7,

    /// <summary>
    /// A DateTime (<see cref="DateTimeMetaData"/>) data type.
    /// </summary>
    DateTime = 10,

    /// <summary>
    /// A Timespan (<see cref="TimespanMetaData"/>) data type.
    /// </summary>
    TimeSpan = 11,

    /// <summary>
    /// A <i>Globally Unique IDentifier</i> type (<see cref="GuidMetaData"/>).
    /// </summary>
    Guid = 30,

    /// <summary>
    /// A general purpose character or string type (<see cref="TextMetaData"/>).
    /// </summary>
    Text = 40,

    /// <summary>
    /// An <see cref="System.Drawing.Color"/> data type (<see cref="ColourMetaData"/>).
    /// </summary>
    Colour = 50,

    /// <summary>
    /// An <see cref="Eto.Drawing.Gradient"/> data type (<see cref="GradientMetaData"/>).
    /// </summary>
    Gradient = 51,

    /// <summary>
    /// A data type for representing a three-dimensional point in space (<see cref="PointMetaData"/>).
    /// </summary>
    Point = 60,

    /// <summary>
    /// A data type for representing three-dimensional vectors in space (<see cref="VectorMetaData"/>).
    /// </summary>
    Vector = 61,

    /// <summary>
    /// A data type for representing a three-dimensional plane in space (<see cref="PlaneMetaData"/>).
    /// </summary>
    Plane = 62,

    /// <summary>
    /// A data type for representing a geometric three-dimensional transform (<see cref="TransformMetaData"/>)
    /// as a 4x4 matrix.
    /// </summary>
    Transform = 70,

    /// <summary>
    /// A binary data type for storing miscellaneous data as a arbitrary sized array of bytes (<see cref="ByteArrayMetaData"/>).
    /// </summary>
    ByteArray = 100
  }
}
