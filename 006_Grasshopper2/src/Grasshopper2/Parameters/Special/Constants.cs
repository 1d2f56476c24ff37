/*
 * Holds a fixed list of named constants, built once when the class is first used, each through
 * Create, which pairs a Nomen with a text-symbol icon and the value converted by Garden.IPear. All
 * hands out that list in declaration order, DefaultPi takes its first entry, and TryFind searches
 * it in three passes of falling strictness. Because DefaultPi reads index zero and TryFind returns
 * the first match in array order, the order of the entries is part of the behaviour.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Grasshopper2.Data;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// The constants the constant picker offers, grouped by chapter and section.
  /// </summary>
  public static class Constants
  {
    /// <summary>
    /// Entry order matters: index zero must stay Pi for DefaultPi, and earlier entries win ties in
    /// TryFind's prefix and substring passes.
    /// </summary>
    private static readonly Constant[] _all =
    [
      Create("Pi", "Ratio of a circle's circumference to its diameter.", "Mathematics", "Circle", "π", Math.PI),
      Create("Tau", "Ratio of a circle's circumference to its radius.", "Mathematics", "Circle", "τ", Math.Tau),
      Create("Euler", "Euler's number, the base of the natural logarithm.", "Mathematics", "Numbers", "e", Math.E),
      Create("Golden Ratio", "The golden ratio, (1+√5)/2.", "Mathematics", "Numbers", "φ", (1.0 + Math.Sqrt(5.0)) / 2.0),
      Create("Square Root Of Two", "The square root of two.", "Mathematics", "Numbers", "√2", Math.Sqrt(2.0)),
      Create("Imaginary Unit", "The complex number whose square is minus one.", "Mathematics", "Numbers", "i", Complex.ImaginaryOne),
      Create("Origin", "The origin of world coordinates.", "Geometry", "Points", "O", Point3d.Origin),
      Create("X Axis", "The unit vector along the world x-axis.", "Geometry", "Vectors", "X", Vector3d.XAxis),
      Create("Y Axis", "The unit vector along the world y-axis.", "Geometry", "Vectors", "Y", Vector3d.YAxis),
      Create("Z Axis", "The unit vector along the world z-axis.", "Geometry", "Vectors", "Z", Vector3d.ZAxis),
      Create("Speed Of Light", "Speed of light in vacuum, in metres per second.", "Physics", "Universal", "c", 299792458.0),
      Create("Gravitational Constant", "Newtonian constant of gravitation, in m³/(kg·s²).", "Physics", "Universal", "G", 6.67430e-11),
      Create("Planck Constant", "Planck constant, in joule seconds.", "Physics", "Universal", "h", 6.62607015e-34),
      Create("Standard Gravity", "Standard acceleration of gravity at the Earth's surface, in m/s².", "Physics", "Earth", "g", 9.80665),
      Create("Space", "A single space character.", "Textual", "Characters", "␣", " "),
      Create("Tab", "A single tab character.", "Textual", "Characters", "⇥", "\t"),
      Create("New Line", "A single line feed character.", "Textual", "Characters", "↵", "\n"),
      Create("Null", "No value at all.", "Textual", "Data", "∅", null),
      // Sample words; the data components' default values carry their info as comments.
      Create("Apricot", "Small orange stone fruit of the plum family.", "Textual", "Fruit", "A", "Apricot"),
      Create("Banana", "Long curved fruit with a soft yellow peel.", "Textual", "Fruit", "B", "Banana"),
      Create("Kumquat", "Small citrus native to South-East Asia.", "Textual", "Fruit", "K", "Kumquat"),
      Create("Lemon", "Sour yellow citrus fruit.", "Textual", "Fruit", "L", "Lemon"),
    ];

    /// <summary>
    /// Every entry goes through here, so each gets the same icon style and the same value
    /// conversion; value is an object so numbers, complex numbers, points, vectors, strings and
    /// null can all share one signature.
    /// </summary>
    private static Constant Create(string name, string info, string chapter, string section, string symbol, object value)
    {
      // The icon is just the symbol drawn as text in the foreground colour, so the symbol string
      // sets what the picker shows.
      var icon = StandardIcons.Text(symbol, Kel.Make(SpecialColour.Foreground), 0.9f);
      // Name, info, chapter and section become the Nomen, which gives the picker its grouping; the
      // raw value is wrapped here, null included for the "Null" entry.
      return new Constant(new Nomen(name, info, chapter, section), icon, Garden.IPear(value));
    }

    /// <summary>
    /// Yields the same array in declaration order.
    /// </summary>
    public static IEnumerable<Constant> All => _all;

    /// <summary>
    /// Tied to position: reordering the array changes which constant this returns.
    /// </summary>
    public static Constant DefaultPi => _all[0];

    /// <summary>
    /// Finds a constant by name, ignoring case. Without an exact match, the first constant whose
    /// name starts with the given text is returned, then the first whose name contains it; null
    /// when none does.
    /// </summary>
    public static Constant TryFind(string name)
    {
      // Null, empty and whitespace-only text return null before any pass runs, so no blank query
      // can match by prefix or substring.
      if (string.IsNullOrWhiteSpace(name))
        return null;

      // Trimming lets " pi " find Pi by exact match.
      name = name.Trim();
      // First pass: a whole-name match, ignoring case, wins over any partial match later in the
      // list.
      foreach (var constant in _all)
        if (string.Equals(constant.Nomen.Name, name, StringComparison.OrdinalIgnoreCase))
          return constant;
      // Second pass: the first prefix match in array order. For example "sp" returns "Speed Of
      // Light", not "Space", because that entry comes earlier.
      foreach (var constant in _all)
        if (constant.Nomen.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase))
          return constant;
      // Last pass: a substring anywhere. For example "root" has no exact or prefix match, so it
      // returns "Square Root Of Two".
      foreach (var constant in _all)
        if (constant.Nomen.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
          return constant;
      // Reached only when none of the three passes matched.
      return null;
    }
  }
}
