/*
 * Defines an editable grid row that pairs a meta-data key with its value. Text typed into either
 * field is parsed back into a typed state, and the icon and its tooltip follow the type of the
 * current value.
 */
using Eto.Forms;

using Grasshopper2.Data.Meta;
using Grasshopper2.Parsing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.UI.EntryGrid
{
  internal sealed class MetaEntry : GridEntry<MetaName, MetaValue>
  {
    public MetaEntry(MetaName key, MetaValue val) : base(
      new EntryField<MetaName>(
        mutable: true,
        placeholder: "none",
        alignment: TextAlignment.Left,
        text: key.ToString(),
        initialState: ToResult<MetaName>(key)),
      new EntryField<MetaValue>(
        mutable: true,
        placeholder: "null",
        alignment: TextAlignment.Left,
        text: val.ToString(),
        initialState: ToResult(val)))
    { }

    /// <summary>
    /// Builds a successful initial state whose text is the value's own string form.
    /// </summary>
    private static Result<T> ToResult<T>(T value)
    { return Result<T>.Succeed(value, value.ToString(), 0, int.MaxValue); }

    protected override Result<MetaName> ParseName(string text)
    {
      return MetaName.TryParse(text);
    }
    protected override Result<MetaValue> ParseItem(string text)
    {
      // The last successfully parsed value is passed in as context. A result of type None is
      // reported as a failure that carries the raw text.
      var val = MetaValue.Parse(text, ItemT.LastValidState.Value);

      if (val.Type == MetaType.None)
      { return Result<MetaValue>.Fail("Meta value could not be parsed.", text, 0, int.MaxValue); }
      else
      { return Result<MetaValue>.Succeed(val, text, 0, int.MaxValue); }
    }
    /// <summary>
    /// Null when the current state holds no value, so no icon is shown.
    /// </summary>
    public override IIcon? Icon => ItemT.CurrentState.Value?.Type.AsIcon();
    public override string IconTitle => "Datum Type";
    public override string IconMessage => ItemT.CurrentState.Value?.Type.AssociatedMessage(ItemT.Text);
  }
}
