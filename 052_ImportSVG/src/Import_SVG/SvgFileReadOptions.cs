/*
 * Carries the import settings from the plug-in or from PasteSvg to SvgReader, together with the
 * host's FileReadOptions. Its defaults match the plug-in's: grouping on, curves, and -1 for both
 * debug indices.
 */
using Rhino.FileIO;

namespace Import_SVG
{
  class SvgFileReadOptions
  {
    internal SvgFileReadOptions(FileReadOptions options)
    {
      Options = options;
    }

    public FileReadOptions Options { get; }

    public bool DebugObjectNaming { get; set; }
    public bool RetainGrouping { get; set; } = true;
    public bool GroupCurveObjectPaths { get; set; } = true;
    public bool AddDebugCurves { get; set; }

    /// <summary>
    /// 0 = Curves, 1 = Hatches, 2 = TrimmedPlanes
    /// </summary>
    public int ObjectType { get; set; }

    public int DebugStartCurveIndex { get; set; } = -1;
    public int DebugEndCurveIndex { get; set; } = -1;
  }
}
