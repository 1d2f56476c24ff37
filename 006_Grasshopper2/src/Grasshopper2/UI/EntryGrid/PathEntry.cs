/*
 * Defines a grid row that holds only an editable, centred path and has no name field. The name is
 * passed as null, so SetName never reaches ParseName.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Data;
using Grasshopper2.Parsing;

namespace Grasshopper2.UI.EntryGrid
{
  internal sealed class PathEntry : GridEntry<bool, Path>
  {
    public PathEntry(Path path) : base(
      null!,
      new EntryField<Path>(
        mutable: true,
        placeholder: "🥺",
        alignment: TextAlignment.Center,
        text: path.ToString(),
        initialState: Result<Path>.Succeed(path, path.ToString(), 0, int.MaxValue)))
    { }

    /// <summary>
    /// Every path row reports the same fixed index of -1.
    /// </summary>
    public override int? IndexOverride => -1;
    protected override Result<bool> ParseName(string text) => throw new Exception("Path entries don't have names to be parsed.");
    protected override Result<Path> ParseItem(string text) => Path.TryParse(text);
  }
}
