/*
 * TextFlavour values are spaced out as 0, 10, 11, 20 and 30. Using Folder or Uri raises an
 * obsolete warning. TextPatternKind uses powers of two but has no Flags attribute and no zero
 * member.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.Parameters.Standard
{
  public enum TextFlavour
  {
    String,

    OpenFile = 10,

    SaveFile = 11,

    [Obsolete]
    Folder = 20,

    [Obsolete]
    Uri = 30,
  }

  public enum TextPatternKind
  {
    Equals     = 1,
    StartsWith = 2,
    Contains   = 4,
    EndsWith   = 8,
    Wildcard   = 16,
    Regex      = 32,
  }
}
