using System;
using Eto.Drawing;

namespace Grasshopper.Parameters
{
  /// <summary>
  /// Represents a preset.
  /// </summary>
  public sealed class Preset<T> : IPreset
  {
    /// <summary>Initializes a new preset with the specified name.</summary>
    /// <param name="name">Name of the preset. Cannot be <c>null</c> or only whitespace.</param>
    /// <param name="value">The preset value.</param>
    /// <exception cref="ArgumentException">Name cannot be empty, null or only whitespace.</exception>
    public Preset(string name, T value)
    {
      // A null, empty or whitespace-only name is rejected before any property is assigned.
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentException("Preset name must contain at least one non-whitespace character.");
      Name = name;
      Value = value;
    }
    /// <summary>Initializes a new preset with the specified name and description.</summary>
    /// <param name="name">Name of the preset. Cannot be <c>null</c> or only whitespace.</param>
    /// <param name="info">Description of the preset.</param>
    /// <param name="value">The preset value.</param>
    /// <exception cref="ArgumentException">Name cannot be empty, null or only whitespace.</exception>
    public Preset(string name, string info, T value) : this(name, value) => Info = info;
    /// <summary>Initializes a new preset with the specified name, description and format.</summary>
    /// <param name="name">Name of the preset. Cannot be <c>null</c> or only whitespace.</param>
    /// <param name="info">Description of the preset.</param>
    /// <param name="colour">Tint colour for the preset.</param>
    /// <param name="value">The preset value.</param>
    /// <exception cref="ArgumentException">Name cannot be empty, null or only whitespace.</exception>
    public Preset(string name, string info, Color? colour, T value) : this(name, value)
    {
      Info = info;
      Tint = colour;
    }
    /// <inheritdoc/>
    public string Name { get; }
    /// <inheritdoc/>
    public string Info { get; }
    /// <inheritdoc/>
    public Color? Tint { get; }
    /// <summary>The preset value.</summary>
    public T Value { get; }
    /// <summary>
    /// The non-generic interface exposes the value boxed as an object, and a null stays null.
    /// </summary>
    object IPreset.Value => Value;
  }
}
