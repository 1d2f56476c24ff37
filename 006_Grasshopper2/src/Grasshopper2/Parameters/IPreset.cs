/*
 * Describes named preset values and a storable collection of them. Presets can be looked up by
 * position, by name or by value, and a collection can be cleared or copied from another one, which
 * returns an int.
 */
using System.Collections.Generic;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper2.Parameters
{
  public interface IPreset
  {
    string Name { get; }
    string Category { get; }
    string Info { get; }

    Color? Tint { get; }

    object Value { get; }
  }

  public interface IPresets : IStorable
  {
    int Count { get; }

    IPreset this[int index] { get; }
    IPreset this[string name] { get; }

    IEnumerable<string> Names { get; }
    IEnumerable<IPreset> AllPresets { get; }

    bool IsAvailable(string name);
    IPreset FindByValue(object value);

    void Clear();
    int TryCopyFrom(IPresets other);
  }
}
