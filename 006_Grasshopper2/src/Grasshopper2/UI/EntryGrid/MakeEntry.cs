/*
 * Defines a grid row that shows a fixed, centred "Add" placeholder and has no item field. Both
 * parse methods always fail, and meta editing is available only when the constructor is given
 * true.
 */
using Eto.Forms;

using Grasshopper2.Parsing;

namespace Grasshopper2.UI.EntryGrid
{
  internal sealed class MakeEntry : GridEntry<string, bool>
  {
    /// <summary>
    /// A null item field means SetItem never changes anything.
    /// </summary>
    public MakeEntry(bool makePath) : base(
      new EntryField<string>(
        mutable: false,
        placeholder: "Add",
        alignment: TextAlignment.Center,
        text: string.Empty,
        initialState: Result<string>.Succeed(string.Empty, string.Empty, 0, int.MaxValue)),
      null)
    { HasMeta = makePath; }
    public override bool HasMeta { get; }
    public override bool CanEditMeta => HasMeta;
    protected override Result<string> ParseName(string text) => Result<string>.Fail(
        "Make entrie names cannot be parsed.", string.Empty, 0, int.MaxValue);
    protected override Result<bool> ParseItem(string text) => Result<bool>.Fail(
        "Make entrie items cannot be parsed.", string.Empty, 0, int.MaxValue);
  }
}
