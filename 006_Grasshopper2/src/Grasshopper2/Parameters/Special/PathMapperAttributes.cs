/*
 * Canvas attributes for a path mapper that offer two ways to edit the owner's Notation. Inline,
 * each mapping line becomes one or two canvas text fields drawn on ruled paper with an arrow
 * margin. In a separate dialog, an entry grid sits next to a read-only notation reference. Both
 * routes join lines with newlines, write to Owner.Notation, call DelayedExpire on the solution,
 * and add an undo record only on the first real change of a session. Inline rows are rebuilt
 * during drawing whenever Owner.Notation stops matching the string they were built from. Mouse,
 * key and text events go to the focused or mouse-captured field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.EntryGrid;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

using static Grasshopper2.Prose;

#pragma warning disable format

using Editor     = Grasshopper2.UI.Editor;

namespace Grasshopper2.Parameters.Special;

public sealed class PathMapperAttributes : UserInputAttributes<PathMapperObject>
{
        public PathMapperAttributes(PathMapperObject owner) : base(owner, 1)
        {
            string[] lines = owner.Notation.SplitLines();
            // Starting height is one vertical unit per notation line, clipped to the 1..12 range
            // that MaximumHeightUnits allows. So 20 lines start at 12 units, and zero lines still
            // get 1.
            VerticalUnits  = lines.Length.Clip(1, 12);

            // Typed text reaches the inline fields through this hook. Losing focus calls
            // DefocusAll with no exception, which also clears mouse capture and undo arming.
            Responder.TextInputHook += HostTextInput;
            Responder.LostFocus     += (_, __) => { DefocusAll();
                                                    InvalidateDisplay(); };
        }
        public override int  MaximumHeightUnits => 12;
        public override bool AllowVerticalResize => true;
        public override bool HasInlet            => true;
        public override bool HasOutlet           => true;

#region Editor Dialog Window
        // ====================================================================
        // Two-pane editor dialog: column of fields + scrolling notation
        // reference. The dialog sends its own notation back on every
        // change (with a single undo record per dialog session).
        // ========================================================================

        private Form _editorForm;

        /// <summary>
        /// Only one dialog per attributes instance: while _editorForm is set, a repeat call just
        /// brings it to the front. The grid is filled from the current notation, one MappingLine
        /// pear per line, all under Path.Zero.
        /// </summary>
        protected override void ShowUi()
        {
            if (_editorForm != null)
            {
                _editorForm.BringToFront(); return;
            }

            string[] lines = Owner.Notation.SplitLines();
            // An empty notation still gets one blank entry, so the grid opens with a line that can
            // be typed into.
            if (lines.Length == 0)
            {
                lines = new[] { string.Empty };
            }

            IPear[] pears = lines.Select(l => Garden.Pear(new MappingLine(l ?? string.Empty))).ToArray();
            ITree   tree  = Garden.ITreeFromIPears(Path.Zero, pears);

            // Each grid cell goes through the notation assistant, so every line is validated on
            // its own as it is edited.
            var assistant = new PathMapNotationAssistant(preventAutoConstruction: true);
            var grid      = new GridControl(tree, assistant, null)
            {
                ShowPickButtons = false,
                ShowMetaButtons = false
            };

            // Local to this ShowUi call and captured by the handler below, so each newly opened
            // dialog starts a new undo session.
            bool undoRecorded = false;

            grid.StateModified += (_, __) =>
            {
                string extracted = ExtractNotation(grid);

                // The grid can report modifications that leave the joined text unchanged.
                // Returning early avoids empty undo records and needless expiry.
                if (string.Equals(extracted, Owner.Notation))
                {
                    return;
                }

                if (!undoRecorded)
                {
                    undoRecorded = true;
                    // Added before Notation is assigned below, so the PropertyAction is created
                    // while the property still holds the pre-edit text.
                    Owner.AddUndoRecord(new VerbNoun("Edit", "Mapping"), new PropertyAction(Owner, nameof(PathMapperObject.Notation), Effects.ExpireSolution, true));
                }

                Owner.Notation = extracted;
                // Uses a delayed expiry rather than recomputing on each keystroke. With no
                // document, nothing is expired.
                Owner.Document?.Solution.DelayedExpire(Owner);
            };

            RichTextArea reference = CreateNotationReference();

            var splitter = new Splitter
            {
                Orientation     = global::Eto.Forms.Orientation.Horizontal,
                Panel1          = grid,
                Panel2          = reference,
                Position        = 320,
                Panel1MinimumSize = 200,
                Panel2MinimumSize = 200,
                FixedPanel      = SplitterFixedPanel.Panel2,   // reference pane keeps its width
                SplitterWidth   = 5
            };

            _editorForm = new Form
            {
                Title            = "Path mappings in '" + Owner.Nomen.Name + "'",
                Content          = splitter,
                ClientSize       = new Size(760, 440),
                MinimumSize      = new Size(500, 300),
                ShowActivated    = true,
                ShowInTaskbar    = false,
                WindowStyle      = Rhino.Runtime.HostUtils.RunningOnWindows ? WindowStyle.Utility
                                                                    : WindowStyle.Default,
                Owner            = Editor.ThisOrRhino
            };

            // Clearing the reference lets the next ShowUi build a new dialog instead of trying to
            // bring a closed form forward.
            _editorForm.Closed  += (_, __) => _editorForm = null;
            _editorForm.KeyDown += (_, e) =>
            {
                // Escape is marked handled and closes the dialog. Edits already written to
                // Owner.Notation stay in place.
                if (e.Key == Keys.Escape)
                {
                    e.Handled = true; _editorForm?.Close();
                }
            };

            _editorForm.Show();
        }

        /// <summary>
        /// Builds the help pane by appending styled runs to the end of a read-only rich text
        /// buffer. The local helpers append a large bold heading plus a blank line, a bold
        /// subheading, a paragraph followed by a blank line, or a monospaced block followed by a
        /// blank line.
        /// </summary>
        private static RichTextArea CreateNotationReference()
        {
            var area = new RichTextArea { ReadOnly = true, Wrap = true,
                                          BackgroundColor = global::Eto.Drawing.SystemColors.Control };
            Font body = area.Font;
            Font bold = new Font(body.Family, body.Size, FontStyle.Bold).WithStyleOf(body);
            Font head = new Font(body.Family, body.Size + 2, FontStyle.Bold).WithStyleOf(body);
            Font mono = StandardFonts.Mono().Resize(body.Size);

            void Write(string text, Font font = null)
            {
                if (string.IsNullOrEmpty(text)) { return; }

                // Inserting at the current text length appends. The SetFont range ends at start +
                // length - 1, the last inserted character: a 5-character run inserted at 10 gets
                // 10..14.
                int start = area.Text.Length;
                area.Buffer.Insert(start, text);

                // Runs in the body font keep the area's default, so only heading, bold and mono
                // runs get an explicit font.
                if (font != null && font != body)
                {
                    area.Buffer.SetFont(new Range<int>(start, start + text.Length - 1), font);
                }
            }

            void H1(string s) { Write(s + Environment.NewLine, head); Write(Environment.NewLine); }
            void H2(string s) { Write(s + Environment.NewLine, bold); }
            void P(string s) { Write(s + Environment.NewLine + Environment.NewLine); }
            void Code(string s) { Write(s + Environment.NewLine + Environment.NewLine, mono); }

            H1("Path Mapping");

            P("A path mapper transforms tree paths and items based on " +
              "an ordered list of rules. Blank lines and lines beginning with '#' are ignored.");

            H2("Notation Grammar");

            Code("(+) {input path} [item]  ->  {output path} [item]");

            P("Path elements are separated by semicolons and enclosed in curly braces; item indices are " +
              "enclosed in square brackets immediately following the path. The item bracket is optional on " +
              "either side; omitting it on the output preserves the input index.");

            H2("Input Path Tokens");

            P("Each semi-colon separated element on the input side is one of:");

            P("• an integer constant for an exact match;\n" +
              "• an identifier name binding the element value;\n" +
              "• ? — matches exactly one element, no binding;\n" +
              "• * — matches zero or more contiguous elements, no binding.");

            H2("Output Path Tokens");

            P("Each element on the output side is one of:");

            P("• an integer constant;\n" +
              "• an identifier declared on the input side;\n" +
              "• an expression over identifiers declared on the input side, evaluating to a non-negative " +
              "integer (e.g. A + 1, A*10 + B);\n" +
              "• ? or *, transfers the Nth wildcard captured on the input side, in the corresponding " +
              "position.");

            H2("Rule Sequences");

            P("Rules are evaluated top-to-bottom, first-match-wins: once a path+item pair matches, later " +
              "rules are skipped for that pair. Precedence therefore mirrors ordering.");

            P("A leading + or the keyword 'cascade' marks a rule as cascading. Cascading rules run against " +
              "the output of prior successful matches, enabling multi-stage transformations.");

            Code("{*}      -> {*}            # identity\n" +
                 "{A;B}    -> {B;A}          # reverse paths with 2 elements\n" +
                 "{A;i}[j] -> {A}[j+i*10]    # flatten with a stride of 10\n" +
                 "+ {*}    -> {*;0}          # append 0 to any prior result");

            // Moves the caret back to the top after all the appends.
            area.CaretIndex = 0;
            return area;
        }

        /// <summary>
        /// Rebuilds the notation from the grid by joining the text of its entries with newlines,
        /// where a null text counts as empty. Entries whose item is missing or not mutable, and
        /// entries with an IndexOverride, are left out. For example, entries 'a', a read-only entry
        /// and 'b' give "a" newline "b".
        /// </summary>
        private static string ExtractNotation(GridControl grid)
        {
            var lines = new List<string>();

            foreach (GridEntry entry in grid.Entries)
            {
                IEntryField item = entry.Item;
                if (item is not { Mutable: true } || entry.IndexOverride.HasValue)
                {
                    continue;
                }

                lines.Add(item.Text ?? string.Empty);
            }

            return string.Join(Environment.NewLine, lines);
        }
#endregion
#region Panel Lines Text Fields

        /// <summary>
        /// One inline row. A line containing '-&gt;' gets a source field and a target field, each
        /// with its own tint set. Any other line gets only a source field, with Target and
        /// TargetTints null. Notation rebuilds the row with " -&gt; " between the two parts, so
        /// 'A-&gt;B' is written back as 'A -&gt; B' once the row is pushed.
        /// </summary>
        private sealed class MapRow(CanvasTextField source, CanvasTextField target)
        {
            public CanvasTextField          Source { get; } = source;
            public CanvasTextField          Target { get; } = target;
            public CanvasTextField.CharTints SourceTints { get; } = CanvasTextField.TintFromMappingSyntax();
            public CanvasTextField.CharTints TargetTints { get; } = target != null ? CanvasTextField.TintFromMappingSyntax() : null;
            public bool                      Arrowed => Target != null;
            public string                    Notation => Arrowed ? Source.Text + " -> " + Target.Text
                                                                 : Source.Text;
        }

        /// <summary>
        /// Rows built from Owner.NotationPerMap, in the same order as its lines.
        /// </summary>
        private List<MapRow>    _rows;
        /// <summary>
        /// The notation that _rows were built from or last pushed; SyncRows compares it against
        /// Owner.Notation.
        /// </summary>
        private string          _rowsNotation;
        /// <summary>
        /// Field that returned Capture on mouse down or double-click. It alone receives the
        /// following drag and mouse up events.
        /// </summary>
        private CanvasTextField _captured;
        /// <summary>
        /// Notation snapshot taken when a field gains focus or a cmd-click scrub starts. Escape
        /// restores it.
        /// </summary>
        private string          _editOriginal;
        /// <summary>
        /// When true, the next push that actually changes the notation adds an undo record and then
        /// disarms.
        /// </summary>
        private bool            _undoArmed;

        /// <summary>
        /// Rebuilds only when Owner.Notation differs from the cached string. PushNotation updates
        /// the cache, so typing in a field does not normally replace the fields being edited. A
        /// rebuild creates new field objects, so the old capture and undo arming are dropped. A
        /// null NotationPerMap gives no rows.
        /// </summary>
        private void SyncRows()
        {
            if (_rows != null && string.Equals(Owner.Notation, _rowsNotation))
            {
                return;
            }

            _rows = [];

            foreach (string line in Owner.NotationPerMap ?? [])
            {
                _rows.Add(CreateRow(line));
            }

            _rowsNotation = Owner.Notation;
            _captured = null; _undoArmed = false;
        }

        /// <summary>
        /// Splits at the first '-&gt;' only, so any later arrow stays in the target text. '{A;B}
        /// -&gt; {B;A}' gives a right-aligned source '{A;B}' and a left-aligned target '{B;A}'. '#
        /// note' gives one left-aligned field.
        /// </summary>
        private MapRow CreateRow(string line)
        {
            line = line ?? string.Empty;

            int arrow = line.IndexOf("->", StringComparison.Ordinal);

            if (arrow < 0)
            {
                return new MapRow(CreateField(line, TextAlignment.Left), null);
            }

            string sourceText = line[..arrow].TrimEnd();
            string targetText = line[(arrow + 2)..].TrimStart();

            return new MapRow(CreateField(sourceText, TextAlignment.Right),
                              CreateField(targetText, TextAlignment.Left));
        }

        private CanvasTextField CreateField(string initial, TextAlignment alignment)
        {
            var field = new CanvasTextField(initial) { Alignment = alignment };

            // When the caret moves past an edge of a field, HandleDeparture decides whether focus
            // jumps to a neighbouring field.
            field.CaretDeparting = departure => HandleDeparture(field, departure);

            // Each gain of focus snapshots the notation for Escape and re-arms undo, so each focus
            // session can add one undo record.
            field.GotFocus       += () => { _editOriginal = Owner.Notation; _undoArmed = true; };
            // Every text change pushes the whole notation, built from all rows, not just this
            // field.
            field.TextChanged    += (_, __) => PushNotation();

            field.EnterPressed   += () => field.Defocus();
            // Defocuses first and then restores the snapshot. The restored notation no longer
            // matches _rowsNotation, so the next draw rebuilds the rows from it.
            field.EscapePressed  += () => { field.Defocus(); RevertNotation(); };

            return field;
        }

        /// <summary>
        /// Yields each row's source and then its target, if any. Active and FieldAt return the
        /// first match in this order.
        /// </summary>
        private IEnumerable<CanvasTextField> AllFields()
        {
            if (_rows == null)
            {
                yield break;
            }

            foreach (MapRow row in _rows)
            {
                yield return row.Source;

                if (row.Arrowed)
                {
                    yield return row.Target;
                }
            }
        }

        /// <summary>
        /// First focused field in row order, or null when no inline field has focus.
        /// </summary>
        private CanvasTextField Active
        {
            get
            {
                foreach (CanvasTextField @field in AllFields())
                {
                    if (@field.HasFocus)
                    {
                        return @field;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Fields with zero-width bounds are skipped. Drawing resets every field's bounds to Empty
        /// and then sizes only the rows it lays out, so rows that were not drawn cannot be hit.
        /// </summary>
        private CanvasTextField FieldAt(PointF point)
        {
            foreach (CanvasTextField field in AllFields())
            {
                if (field.Bounds.Width > 0 && field.Bounds.Contains(point))
                {
                    return field;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches a field against a row's source or target by reference and returns -1 when no row
        /// holds it.
        /// </summary>
        private int RowIndexOf(CanvasTextField field)
        {
            for (int i = 0; i < _rows.Count; i++)
            {
                if (ReferenceEquals(_rows[i].Source, field) || ReferenceEquals(_rows[i].Target, field))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// When a field is excepted, the others lose focus, but capture and undo arming are kept
        /// because the excepted field is about to take input. When no field is excepted, capture
        /// and arming are cleared as well.
        /// </summary>
        private void DefocusAll(CanvasTextField except = null)
        {
            foreach (CanvasTextField field in AllFields())
            {
                if (!ReferenceEquals(field, except))
                {
                    field.Defocus();
                }
            }

            if (except == null)
            {
                _captured = null; _undoArmed = false;
            }
        }

        // Write the concatenated field notation back to the owner as a
        // single undoable edit (first edit after a focus is coalesced).
        private void PushNotation()
        {
            var lines = new string[_rows.Count];
            for (int i = 0; i < _rows.Count; i++)
            {
                lines[i] = _rows[i].Notation;
            }

            string notation = string.Join(Environment.NewLine, lines);

            // An unchanged notation leaves _undoArmed set, so the undo record goes to the first
            // edit that really changes the text.
            if (string.Equals(notation, Owner.Notation))
            {
                return;
            }

            if (_undoArmed)
            {
                _undoArmed = false;
                // Recorded before Notation is assigned below, matching the dialog's order.
                Owner.AddUndoRecord(new VerbNoun("Edit", "Mapping"),
                                    new PropertyAction(Owner, nameof(PathMapperObject.Notation), Effects.ExpireSolution, true));
            }

            // Cached before assigning, so SyncRows treats these rows as matching the notation they
            // just produced.
            _rowsNotation = notation;
            Owner.Notation = notation;
            Owner.Document?.Solution.DelayedExpire(Owner);
        }

        /// <summary>
        /// Puts back the snapshot taken when editing began. It adds no undo record of its own and
        /// does nothing if the notation is unchanged.
        /// </summary>
        private void RevertNotation()
        {
            if (string.Equals(_editOriginal, Owner.Notation))
            {
                return;
            }

            Owner.Notation = _editOriginal;
            Owner.Document?.Solution.DelayedExpire(Owner);
        }

#endregion
#region Custom Mouse Events

        protected override Response HostMouseDown(ResponseMouseArgs e)
        {
            // With no field focused, a click engages a field only as a cmd-click over one that has
            // a scrub target. That click starts an edit session, taking the snapshot and arming
            // undo, without focusing the field. Otherwise the click goes to the hit field, and
            // clicking outside every field defocuses all of them and releases.
            CanvasTextField hit = FieldAt(e.ContentLocation);

            if (Active == null)
            {
                // Only cmd-clicks on the non-active fields begin sessions
                if (!Keyboard.Modifiers.HasCommand() || hit == null)
                {
                    return Response.Ignored;
                }

                // Hover is updated first, so HasScrubTarget reflects the pointer's current
                // position.
                hit.MouseOver(e);

                if (!hit.HasScrubTarget)
                {
                    return Response.Ignored;
                }

                _editOriginal = Owner.Notation;
                _undoArmed = true;
            }

            if (hit != null)
            {
                DefocusAll(hit);
                Response r = hit.MouseDown(e);
                // The field is remembered only when it asks for Capture, so drag and up events
                // reach it and no other field.
                _captured = r == Response.Capture ? hit : null;
                InvalidateDisplay();
                return r;
            }

            DefocusAll();
            InvalidateDisplay();
            return Response.Release;
        }

        protected override Response HostMouseDoubleClick(ResponseMouseArgs e)
        {
            CanvasTextField hit = FieldAt(e.ContentLocation);

            if (hit == null)
            {
                return Response.Ignored;
            }

            // An unfocused field is focused by a double-click, with the caret placed at the
            // click's x. The owner object is deselected at the same time and the mouse is
            // captured. Once the field is focused, double-clicks go to the field itself.
            if (!hit.HasFocus)
            {
                Owner.Selection = ObjectSelection.Unselected;
                DefocusAll(hit);
                hit.FocusAtX(e.ContentLocation.X);
                InvalidateDisplay();
                return Response.Capture;
            }

            Response r = hit.MouseDoubleClick(e);
            _captured = r == Response.Capture ? hit : null;
            InvalidateDisplay();
            return r;
        }

        protected override Response HostMouseDrag(ResponseMouseArgs e)
        {
            // Drags reach only the field captured on mouse down. Without one, the canvas handles
            // the drag.
            if (_captured == null)
            {
                return Response.Ignored;
            }

            Response r = _captured.MouseDrag(e);
            InvalidateDisplay();
            return r;
        }

        protected override Response HostMouseUp(ResponseMouseArgs e)
        {
            CanvasTextField target = _captured;

            if (target == null)
            {
                return Response.Ignored;
            }

            // Capture is cleared before forwarding, so each capture ends with exactly one MouseUp.
            _captured = null;

            Response r = target.MouseUp(e);
            InvalidateDisplay();
            // A Release from a field that still has focus is reported as Handled. Other responses
            // pass through unchanged.
            return r == Response.Release && target.HasFocus ? Response.Handled : r;
        }

        protected override void HostMouseOver(ResponseMouseArgs e)
        {
            // Clears the yanker state of every field not under the pointer and lets the hit field
            // update its own. The display is redrawn only if some field reports a change.
            CanvasTextField hit = FieldAt(e.ContentLocation);
            bool changed = false;

            foreach (CanvasTextField field in AllFields())
            {
                if (!ReferenceEquals(field, hit))
                {
                    changed |= field.ClearYanker();
                }
            }

            if (hit != null)
            {
                changed |= hit.MouseOver(e);
            }

            if (changed)
            {
                InvalidateDisplay();
            }
        }

        protected override void HostMouseLeave()
        {
            bool changed = false;

            // When the pointer leaves, the yanker state is cleared on all fields.
            foreach (CanvasTextField field in AllFields())
            {
                changed |= field.ClearYanker();
            }

            if (changed)
            {
                InvalidateDisplay();
            }
        }
#endregion
#region Keyboard Navigation

        protected override Response HostKeyDown(KeyEventArgs e)
        {
            // Keys go only to the focused field. Focus is checked again afterwards because the
            // field's Enter and Escape handlers defocus it.
            CanvasTextField active = Active;

            if (active == null)
            {
                return Response.Ignored;
            }

            Response r = active.KeyDown(e);
            InvalidateDisplay();

            if (Active == null)
            {
                return Response.Release; // focus exhausted (Esc, etc.)
            }

            // Unhandled command shortcuts release focus back to the canvas
            if (r == Response.Ignored && e.Modifiers.HasCommand())
            {
                DefocusAll();
                InvalidateDisplay();
                return Response.Release;
            }

            return r;
        }

        /// <summary>
        /// Returns true when focus moved to another field. Prev and Next hop between the source and
        /// target of the same row, while Above and Below move to a neighbouring row.
        /// </summary>
        private bool HandleDeparture(CanvasTextField field, CaretDeparture departure)
        {
            switch (departure)
            {
                case CaretDeparture.Prev:   return HopMargin(field, -1);
                case CaretDeparture.Next:   return HopMargin(field, +1);
                case CaretDeparture.Above:  return HopRow(field, -1);
                case CaretDeparture.Below:  return HopRow(field, +1);

                case CaretDeparture.PrevDelete:
                {
                    // PrevDelete first hops back like Prev and then deletes backwards in the newly
                    // focused source. It goes through Active because the hop has just moved focus,
                    // and FocusAtEnd left the caret at the end of the source.
                    if (!HopMargin(field, -1))
                    {
                        return false;
                    }

                    Active?.DeleteBackwards();
                    return true;
                }

                default: return false;
            }
        }

        /// <summary>
        /// Hops only inside an arrowed row: forward from the source to the start of the target, or
        /// backward from the target to the end of the source. Any other case returns false and
        /// leaves focus where it is: a field not in any row, an unarrowed row, forward from a
        /// target, or backward from a source.
        /// </summary>
        private bool HopMargin(CanvasTextField from, int direction)
        {
            int index = RowIndexOf(from);

            if (index < 0)
            {
                return false;
            }

            MapRow row = _rows[index];

            if (!row.Arrowed)
            {
                return false;
            }

            if (direction > 0 && ReferenceEquals(row.Source, from))
            {
                row.Source.Defocus(); row.Target.FocusAtStart();
            }
            else if (direction < 0 && ReferenceEquals(row.Target, from))
            {
                row.Target.Defocus(); row.Source.FocusAtEnd();
            }
            else
            {
                return false;
            }

            InvalidateDisplay(); return true;
        }

        private bool HopRow(CanvasTextField from, int direction)
        {
            // Returns false above the first row and below the last. The caret's x carries over to
            // the new row.
            int index = RowIndexOf(from) + direction;

            if (index < 0 || index >= _rows.Count)
            {
                return false;
            }

            float x      = from.CaretX;
            MapRow row   = _rows[index];
            CanvasTextField next;

            if (row.Arrowed)
            {
                // The target is chosen when the caret x is at or right of the target's left edge;
                // otherwise the source is chosen. With the caret at x=150 and a target starting at
                // 140, focus lands in the target.
                next = x >= row.Target.Bounds.Left ? row.Target : row.Source;
            }
            else
            {
                next = row.Source;
            }

            from.Defocus();
            next.FocusAtX(x);

            InvalidateDisplay();
            return true;
        }

        private Response HostTextInput(TextInputEventArgs e)
        {
            // Typed characters go to the focused field. With no focused field, the input is
            // reported as Ignored.
            CanvasTextField active = Active;

            if (active == null)
            {
                return Response.Ignored;
            }

            Response r = active.TextInput(e);
            InvalidateDisplay();
            return r;
        }
#endregion
#region Drawing

        /// <summary>
        /// Drawing also does the inline layout. The rows are synced and every field's bounds are
        /// cleared, then bounds are set again only for rows that get a ruled line. Hit testing and
        /// row hopping therefore use the geometry of the last drawn frame.
        /// </summary>
        protected override void DrawHostedControl(Context        context   , Skin         skin,
                                                  RectangleF     bounds)
        {
            SyncRows();

            if (_rows.Count == 0)
            {
                return;
            }

            Font    font   = skin.Shape.FontCode;
            Shade   shade  = skin.Shades[Owner];
            var     map    = Owner.Mappings;
            // Per-line parse results, indexed by row position when errors are attached below.
            var     parses = Owner.ResultPerMap;

            // Layout geometry
            const float margin  = 6f; const float inset = 12f;
            const float gutter  = 5f;
            const float ends    = 6f;

            // Arrow margin is the maximum width needed by any arrowed rows:
            float sourceWidth = 0f, targetWidth = 0f;
            foreach (MapRow row in _rows)
            {
                if (row.Arrowed)
                {
                    if (row.Source.Text.Length > 0)
                    {
                        sourceWidth = Math.Max(sourceWidth, font.MeasureString(row.Source.Text).Width);
                    }

                    if (row.Target.Text.Length > 0)
                    {
                        targetWidth = Math.Max(targetWidth, font.MeasureString(row.Target.Text).Width);
                    }
                }
            }

            // The arrow sits at the centre of the box, clipped to [lo, hi], when the widest source
            // and target both fit. Otherwise the width is split in proportion to those two widths,
            // and with no arrowed text at all the centre is used. With bounds 0..300, source 100
            // and target 50: lo=106 and hi=244, so 150 stays. With source 200 and target 150:
            // lo=206 > hi=144, so 6 + 288*200/350 gives about 170.6.
            float contentCenter = (bounds.Left + bounds.Right) * 0.5f;
            float lo            = bounds.Left + ends + sourceWidth;
            float hi            = bounds.Right - ends - targetWidth;
            float arrowCenter;

            if (lo <= hi)
            {
                arrowCenter = contentCenter.Clip(lo, hi);
            }
            else if (sourceWidth + targetWidth > 0)
            {
                arrowCenter = bounds.Left + ends + (bounds.Width - 2*ends) * sourceWidth /
                                                                             (sourceWidth + targetWidth);
            }
            else
            {
                arrowCenter = contentCenter;
            }

            // A final clip keeps the arrow at least 12 units from either side, even when the text
            // is wider than the box.
            arrowCenter = arrowCenter.Clip(bounds.Left + inset, bounds.Right - inset);

            // Each row is one font line high plus 6 units, and the rules begin one row height
            // below the top of the bounds.
            float   height  = font.LineHeight + margin;
            float   top     = bounds.Top + height;

            // Reset geometry
            foreach (CanvasTextField field in AllFields())
            {
                field.Bounds = RectangleF.Empty;
            }

            // Draw a background with lines
            foreach (GraphicsExtensionMethods.RuledPaperLine line in context.Graphics.DrawRuledPaper(bounds, arrowCenter, top,
                                                                                                      height))
            {
                // The paper can yield lines with no matching row; those are drawn as background
                // only.
                if (line.Index < 0 || line.Index >= _rows.Count)
                {
                    continue;
                }

                MapRow row = _rows[line.Index];

                if (row.Arrowed)
                {
                    // The source fills the margin box and the target fills the content box, each
                    // narrowed by the 5-unit gutter so the text keeps clear of the arrow.
                    row.Source.Bounds = line.MarginBox.AdjustSides(0f, 0f, -gutter, 0f);
                    row.Target.Bounds = line.ContentBox.AdjustSides(-gutter, 0f, 0f, 0f);
                }
                else
                {
                    // An unarrowed row, such as a comment, spans the full width minus 2 units on
                    // each side, using the margin box's top and bottom.
                    row.Source.Bounds = RectangleF.FromSides(bounds.Left + 2f, line.MarginBox.Top,
                                                             bounds.Right  - 2f, line.MarginBox.Bottom);
                }

                string error = null;
                // A failed parse for this row puts the same error on both of its fields. With no
                // result for the row, there is no error.
                if (parses != null && line.Index < parses.Length && !parses[line.Index].Success)
                {
                    error = parses[line.Index].Error;
                }

                DrawField(context, row.Source, row.SourceTints, font, shade, error);

                if (row.Arrowed)
                {
                    DrawField(context, row.Target, row.TargetTints, font, shade, error);
                }
            }
        }

        /// <summary>
        /// The font, background, error message and syntax tints are set again on every frame before
        /// drawing. The tints are prepared against the field's current text, so they follow each
        /// edit.
        /// </summary>
        private static void DrawField(Context                 context,   CanvasTextField field,
                                      CanvasTextField.CharTints tints,   Font           font,
                                      Shade                     shade,   string         error)
        {
            field.Font         = font;
            field.Background   = shade.Apex;
            field.ErrorMessage = error;
            field.Tinting      = tints.Prepare(field.Text, shade.Text);
            field.Draw(context, shade.Text);
        }
#endregion
}
