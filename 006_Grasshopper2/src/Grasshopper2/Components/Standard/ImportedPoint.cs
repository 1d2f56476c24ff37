using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper2.Components.Standard;

/// <summary>
///   Holds the information captured from a single point of an imported coordinate file.
/// </summary>
internal sealed class ImportedPoint
{
  /// <summary>
  ///   Creates an imported point at the supplied location.
  /// </summary>
  public ImportedPoint(Point3d location)
  {
    Location = location;
  }

  /// <summary>
  ///   The imported location.
  /// </summary>
  public Point3d Location { get; }

  /// <summary>
  ///   An optional point name.
  /// </summary>
  public string? Name { get; set; }

  /// <summary>
  ///   An optional point description.
  /// </summary>
  public string? Description { get; set; }

  /// <summary>
  ///   Optional additional attributes, in capture order.
  /// </summary>
  public List<KeyValuePair<string, string>>? Attributes { get; private set; }

  /// <summary>
  ///   Stores an additional attribute for this point.
  /// </summary>
  public void AddAttribute(string key, string? value)
  {
    // Blank keys are dropped because they cannot become meaningful meta names.
    if (string.IsNullOrWhiteSpace(key))
    {
      return;
    }

    // The list is created on first use, so a point without extras keeps a null Attributes.
    Attributes ??= new List<KeyValuePair<string, string>>();
    Attributes.Add(new KeyValuePair<string, string>(key, value));
  }
}
