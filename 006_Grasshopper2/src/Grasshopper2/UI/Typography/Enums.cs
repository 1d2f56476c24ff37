using System;

namespace Grasshopper2.UI.Typography;

///<summary>How much a line may stretch.</summary>
public enum LineStretchClass {
  /// <summary>
  /// Ordered by how far a line is stretched, from least to most.
  /// </summary>
  Tight,
  Decent,
  Loose,
  VeryLoose,
}

///<summary>Paragraph alignment.</summary>
public enum TeXAlignment : byte {
  /// <summary>
  /// Stored as a byte.
  /// </summary>
  Left,
  Centre,
  Right,
  Justify,
}

///<summary>Traits of a box.</summary>
[Flags]
internal enum TeXBoxTraits : byte {
  /// <summary>
  /// Byte flags that can be combined, for example Math | ExplicitColour = 5.
  /// </summary>
  None = 0,
  Math = 1,
  Code = 2,
  ExplicitColour = 4,
}

///<summary>Font styles.</summary>
internal enum TeXFontStyle {
  /// <summary>
  /// Fonts used for body text, maths and code.
  /// </summary>
  Body,
  Math,
  Code,
}

///<summary>Supported macros.</summary>
internal enum TeXMacro {
  /// <summary>
  /// None marks text that is not a macro.
  /// </summary>
  None,
  Text,
  Code,
  Math,
  Sub,
  Super,
  Emph,
  Bold,
  Colour,
}

///<summary>Kinds of layout elements.</summary>
public enum TeXType {
  /// <summary>
  /// Box, Glue and Penalty are the element kinds of a paragraph layout.
  /// </summary>
  Box,
  Glue,
  Penalty,
}
