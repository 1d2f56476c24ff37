/*
 * Skinning enumerations for grip, shade and wire kinds and value types, plus PropertyId, which
 * packs a skin property key into one ulong whose separate bit ranges name a mode, a family, a role
 * and variants.
 */
using System;

namespace Grasshopper2.UI.Skinning;

///<summary>Kinds of grips.</summary>
public enum GripKind {
  Normal,
  Disabled,
  Tentative,
}

///<summary>Identifiers for skin properties.</summary>
[Flags]
public enum PropertyId : ulong {
  None = 0ul,
  Lit = 1ul << 0,
  Dim = 1ul << 1,
  Shape = 1ul << 4,
  Shade = 1ul << 5,
  Grips = 1ul << 6,
  Wires = 1ul << 7,
  Messaging = 1ul << 8,
  Canvas = 1ul << 9,
  Icons = 1ul << 10,
  Apex = 1ul << 16,
  Slab = 1ul << 17,
  Edge = 1ul << 18,
  Text = 1ul << 19,
  Overlay = 1ul << 21,
  Inner = 1ul << 22,
  Outer = 1ul << 23,
  Colour = 1ul << 24,
  Glow = 1ul << 25,
  Info = 1ul << 26,
  Warning = 1ul << 28,
  Error = 1ul << 29,
  Paper = 1ul << 30,
  Background = 1ul << 31,
  GridThin = 1ul << 33,
  GridThick = 1ul << 34,
  Input = 1ul << 35,
  Output = 1ul << 36,
  Analysis = 1ul << 37,
  Symbolic = 1ul << 38,
  Filter = 1ul << 39,
  Corners = 1ul << 40,
  Thickness = 1ul << 41,
  Bar = 1ul << 42,
  Radius = 1ul << 43,
  Dash = 1ul << 44,
  Width = 1ul << 45,
  InnerWidth = 1ul << 46,
  GridColumns = 1ul << 47,
  GridRows = 1ul << 48,
  GridWidth = 1ul << 49,
  GridHeight = 1ul << 50,
  CoreDash = 1ul << 51,
  Null = 1ul << 52,
  Item = 1ul << 53,
  Twig = 1ul << 54,
  Tree = 1ul << 55,
  Hidden = 1ul << 56,
  Disabled = 1ul << 57,
  Tentative = 1ul << 58,
  Selected = 1ul << 59,
  Data = 1ul << 60,
  Shine = 1ul << 61,
  Light = 1ul << 62,
  Dark = 1ul << 63,
  /// <summary>
  /// The masks split an id into its parts: ModeMask covers Lit and Dim, FamilyMask Shape to Icons,
  /// RoleMask every role from Apex to CoreDash, and VariantMask Null to Dark; e.g. (Shape | Edge |
  /// Selected) &amp; RoleMask gives Edge.
  /// </summary>
  ModeMask = 0x3ul,
  FamilyMask = 0x7F0ul,
  RoleMask = 0x000FFFFEF7EF0000ul,
  /// <summary>
  /// LengthMask holds Corners to GridHeight except Dash and CoreDash, which DashMask holds, so the
  /// two split bits 40 to 51 without overlap.
  /// </summary>
  LengthMask = 0x0007EF0000000000ul,
  DashMask = 0x0008100000000000ul,
  VariantMask = 0xFFF0000000000000ul,
}

///<summary>Kinds of skin property values.</summary>
public enum PropertyType {
  Colour,
  Number,
  Filter,
  Dash,
}

///<summary>Kinds of object shading.</summary>
public enum ShadeKind {
  Normal,
  Hidden,
  Disabled,
  NormalSelected,
  HiddenSelected,
  DisabledSelected,
  Tentative,
}

///<summary>Groups of wires.</summary>
public enum WireGroup {
  Data,
  Null,
  Disabled,
  Tentative,
}

///<summary>Kinds of wires.</summary>
public enum WireKind {
  Null,
  Item,
  Twig,
  Tree,
  Disabled,
  Tentative,
}
