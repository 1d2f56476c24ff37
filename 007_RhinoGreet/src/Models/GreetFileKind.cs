using System;
using Rhino.FileIO;
using Rhino;

namespace RhinoGreet.Models
{
  /// <summary>
  /// Identifies a greeting file's format. Single formats are distinct bits; the composite values are
  /// masks covering the Rhino formats, the first Grasshopper generation and the second.
  /// </summary>
  [Flags]
  enum GreetFileKind
  {
    Unknown = 0,
    RRws = 0x1,
    R3dm = 0x2,
    /// <summary>
    /// Covers the low byte, reserving bits beyond the two defined Rhino formats.
    /// </summary>
    Rhino = 0xFF,
    GHX = 0x100,
    GH = 0x200,
    /// <summary>
    /// Masks such as this are tested with bitwise AND, never by equality with a single format.
    /// </summary>
    G1 = 0xF00,
    GHZ = 0x1000,
    G2 = 0xF000,
  }
}
