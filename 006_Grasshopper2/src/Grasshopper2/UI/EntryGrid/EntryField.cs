/*
 * Keeps a field's text together with the result of parsing it, plus the last successful result, so
 * a failed edit leaves the previous good value reachable. The constructor rejects a failed initial
 * state, and UpdateState is the only way both parts change afterwards.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;

namespace Grasshopper2.UI.EntryGrid
{
  public class EntryField<T> : IEntryField
  {
    /// <summary>
    /// Without an initial state both CurrentState and LastValidState start null.
    /// </summary>
    public EntryField(bool mutable, string placeholder, TextAlignment alignment, string text = null, Result<T> initialState = null)
    {
      this.Mutable = mutable;
      this.Alignment = alignment;

      this.Placeholder = placeholder;

      this.Text = text ?? string.Empty;

      if (initialState is not null)
      {
        if (initialState.Success is false) throw new ArgumentException("The initial state must be valid.");
        this.CurrentState = initialState;
        this.LastValidState = initialState;
      }
    }

    public bool Mutable { get; }
    public string Placeholder { get; }
    public TextAlignment Alignment { get; }

    public string Text { get; private set; }

    public Result<T> CurrentState { get; private set; }
    public Result<T> LastValidState { get; private set; }

    // Used to both update the text and state of the field, while maintaining the proper last valid state
    public void UpdateState(string newText, Result<T> newState)
    {
      if (newText is null) newText = string.Empty;
      // Skipped only when the text is the same under ordinal comparison and the very same Result
      // instance is passed; an equal but separate Result still updates.
      if (string.Equals(newText, this.Text, StringComparison.Ordinal) && ReferenceEquals(this.CurrentState, newState)) return;
      this.Text = newText;
      this.CurrentState = newState;
      // A failed result changes CurrentState but leaves LastValidState at the last success.
      if (newState.Success) this.LastValidState = newState;
    }

    IResult IEntryField.CurrentState => this.CurrentState;
    IResult IEntryField.LastValidState => this.LastValidState;
  }
}
