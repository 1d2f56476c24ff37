/*
 * Read-only view of a grid text field, with its display settings and its current and last valid
 * parse results.
 */
using Eto.Forms;

namespace Grasshopper2.UI.EntryGrid;

///<summary>Editable text field in the grid.</summary>
public interface IEntryField {
  string Text { get; }
  string Placeholder { get; }
  TextAlignment Alignment { get; }
  bool Mutable { get; }
  Parsing.IResult CurrentState { get; }
  Parsing.IResult LastValidState { get; }
}
