/*
 * Runs a two-dimensional Turing-style machine. Instruction holds one rule, built directly or
 * parsed from text made of four quoted names and a motion. Sheet holds the rules, a sparse grid of
 * string cells, a caret and a current state. Each Run step reads the cell under the caret and
 * picks the first rule in sorted order whose field and state patterns match. It then writes the
 * rule's outputs and moves the caret. Input names may contain wildcards, which become regular
 * expressions, and every grid read, write, copy and step on a sheet goes through that sheet's
 * lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Grasshopper2.Extensions;

namespace Grasshopper2 {
  public static class Turing {
    public sealed class Instruction {
      /// <summary>
      /// These characters get a backslash before wildcard substitution. '*', '?' and '#' are
      /// absent, so they survive escaping and can be replaced afterwards.
      /// </summary>
      static readonly HashSet<char> _escapes =
        new HashSet<char>(".$^{[(|)+\\");
      /// <summary>
      /// Input and output are identical and there is no motion, so the constructor nulls both
      /// outputs and IsTerminal is true. Matching this rule stops a Run.
      /// </summary>
      public static Instruction CreateTerminalInstruction(string state, string field) {
        return new Instruction(state, state, field, field, 0, 0);
      }
      public Instruction(string stateIn, string stateOut, string fieldIn, string fieldOut, int horizontal, int vertical) {
        if (fieldIn == null) {
          throw new ArgumentNullException(nameof(fieldIn));
        }
        if (fieldOut == null) {
          throw new ArgumentNullException(nameof(fieldOut));
        }
        if (string.IsNullOrEmpty(stateIn)) {
          throw new ArgumentNullException(nameof(stateIn));
        }
        if (string.IsNullOrEmpty(stateOut)) {
          throw new ArgumentNullException(nameof(stateOut));
        }
        // An output equal to its input is stored as null, meaning leave unchanged. This happens
        // before the wildcard check, so 'A*' → 'A*' is accepted while 'A*' → 'B*' throws.
        if (string.Equals(fieldIn, fieldOut, StringComparison.Ordinal)) {
          fieldOut = null;
        }
        if (string.Equals(stateIn, stateOut, StringComparison.Ordinal)) {
          stateOut = null;
        }
        if (HasWildcardCharacters(fieldOut)) {
          throw new ArgumentException("The output field may not contain wildcard characters.");
        }
        if (HasWildcardCharacters(stateOut)) {
          throw new ArgumentException("The output state may not contain wildcard characters.");
        }
        // Single quotes are refused because Parse finds each name by its surrounding single
        // quotes, and ToString writes names the same way.
        ValidateName(fieldIn);
        ValidateName(stateIn);
        ValidateName(fieldOut);
        ValidateName(stateOut);
        HorizontalMovement = horizontal;
        VerticalMovement = vertical;
        FieldIn = fieldIn;
        StateIn = stateIn;
        FieldOut = fieldOut;
        StateOut = stateOut;
        // Regexes are built only for the inputs, since outputs are written verbatim and never
        // matched.
        FieldInRegex = TextToRegex(fieldIn);
        StateInRegex = TextToRegex(stateIn);
        IsFieldWildcard = HasWildcardCharacters(fieldIn);
        IsStateWildcard = HasWildcardCharacters(stateIn);
        //Here we catch situation in which input is equal to output, no movement, so instruction is terminal.
        if (IsTerminatingInstruction()) {
          FieldOut = null;
          StateOut = null;
        }
      }

      /// <summary>
      /// Literal outputs that survive the constructor always differ from their inputs, so a
      /// non-wildcard modifier returns false. With a wildcard input the comparison is skipped: '*'
      /// → 'B' with no motion returns true, and the constructor then clears its outputs.
      /// </summary>
      private bool IsTerminatingInstruction() {
        if (HorizontalMovement != 0) { return false; }
        if (VerticalMovement != 0) { return false; }
        if (StateOut == null && FieldOut == null) { return true; }
        if (IsStateModifier) {
          if (!IsStateWildcard) {
            if (!string.Equals(StateIn, StateOut, StringComparison.Ordinal)) { return false; }
          }
        }
        if (IsFieldModifier) {
          if (!IsFieldWildcard) {
            if (!string.Equals(FieldIn, FieldOut, StringComparison.Ordinal)) { return false; }
          }
        }
        return true;
      }
      /// <summary>
      /// '*' stands for any run of characters, '?' for one character and '#' for an optionally
      /// signed integer.
      /// </summary>
      internal static bool HasWildcardCharacters(string text) {
        if (text == null) { return false; }
        foreach (char glyph in text) {
          switch (glyph) {
            case '*':
            case '?':
            case '#':
              return true;
          }
        }
        return false;
      }
      internal static void ValidateName(string text) {
        if (text == null) { return; }
        foreach (char glyph in text) {
          if (glyph == '\'') {
            throw new ArgumentException("Field and state names may not contain single-quotes.");
          }
        }
      }
      /// <summary>
      /// The regex carries no anchors, so a match counts only if the first match found starts at
      /// index 0 and spans the whole text. Example: "a." against "xab" first matches "ab" at index
      /// 1, giving false.
      /// </summary>
      internal static bool DoesFilterMatch(string text, string regex) {
        var match = System.Text.RegularExpressions.Regex.Match(text, regex, System.Text.RegularExpressions.RegexOptions.Compiled);
        if (!match.Success) { return false; }
        if (match.Index != 0) { return false; }
        if (match.Length != text.Length) { return false; }
        return true;
      }
      /// <summary>
      /// Escaping comes first so the '.' inserted by the replacements stays a wildcard. '?' is
      /// replaced before '#' so the '?' inside "[+-]?" is kept. Example: "v#.*" becomes
      /// "v[+-]?\d+\..*", which matches "v-3.x".
      /// </summary>
      private static string TextToRegex(string text) {
        var re = EscapeSpecificRegex(text);
        re = re.Replace("*", ".*");
        re = re.Replace("?", ".");
        re = re.Replace("#", @"[+-]?\d+");
        return re;
      }
      private static string EscapeSpecificRegex(string text) {
        var sb = new System.Text.StringBuilder(text.Length);
        foreach (char glyph in text) {
          if (_escapes.Contains(glyph)) {
            sb.Append('\\');
          }
          sb.Append(glyph);
        }
        return sb.ToString();
      }

      public bool IsFieldWildcard { get; }
      public bool IsStateWildcard { get; }
      /// <summary>
      /// Modifier means a non-null output. Outputs equal to inputs were nulled, so a literal-input
      /// modifier always changes the cell or state.
      /// </summary>
      public bool IsFieldModifier => FieldOut != null;
      public bool IsStateModifier => StateOut != null;
      /// <summary>
      /// Run stops on a terminal rule without applying it and without counting an iteration.
      /// </summary>
      public bool IsTerminal =>
        HorizontalMovement == 0 && VerticalMovement == 0 && !IsFieldModifier && !IsStateModifier;

      /// <summary>Field that's match for this instruction to run.</summary>
      public string FieldIn { get; }
      /// <summary>Output that this instruction will write in the field.</summary>
      public string FieldOut { get; }
      internal string FieldInRegex { get; }
      /// <summary>State that's match for this instruction to run.</summary>
      public string StateIn { get; }
      /// <summary>Output state that this instruction will write.</summary>
      public string StateOut { get; }
      internal string StateInRegex { get; }
      public int HorizontalMovement { get; }
      public int VerticalMovement { get; }

      /// <summary>
      /// Wildcard inputs go through the anchored regex test, and literal inputs need an exact
      /// ordinal match.
      /// </summary>
      public bool MatchesState(string state) {
        if (IsStateWildcard) {
          return DoesFilterMatch(state, StateInRegex);
        }
        return string.Equals(StateIn, state, StringComparison.Ordinal);
      }
      public bool MatchesField(string field) {
        if (IsFieldWildcard) {
          return DoesFilterMatch(field, FieldInRegex);
        }
        return string.Equals(FieldIn, field, StringComparison.Ordinal);
      }
      /// <summary>
      /// Goes through Parse, so invalid text throws rather than yielding null.
      /// </summary>
      public static implicit operator Instruction(string description) => Parse(description);
      /// <summary>
      /// Unchanged outputs are printed as their inputs. The four quoted names appear in the order
      /// Parse reads them: state in, state out, field in, field out.
      /// </summary>
      public override string ToString() {
        string sIn = StateIn;
        string sOut = IsStateModifier ? StateOut : StateIn;
        string fIn = FieldIn;
        string fOut = IsFieldModifier ? FieldOut : FieldIn;
        return $"state: '{sIn}' → '{sOut}'  " +
          $"value: '{fIn}' → '{fOut}'  " +
          $"motion: {MotionText()}";
      }
      /// <summary>
      /// The five single-step motions get names, and anything else is signed numbers. Example: (2,
      /// -1) prints "(+2, -1)".
      /// </summary>
      private string MotionText() {
        if (VerticalMovement == 0 && HorizontalMovement == 0) { return "none"; }
        if (VerticalMovement == 0 && HorizontalMovement == 1) { return "right"; }
        if (VerticalMovement == 0 && HorizontalMovement == -1) { return "left"; }
        if (HorizontalMovement == 0 && VerticalMovement == 1) { return "up"; }
        if (HorizontalMovement == 0 && VerticalMovement == -1) { return "down"; }
        string h = HorizontalMovement.ToString();
        string v = VerticalMovement.ToString();
        if (HorizontalMovement > 0) { h = "+" + h; }
        if (VerticalMovement > 0) { v = "+" + v; }
        return $"({h}, {v})";
      }

      /// <summary>
      /// Every exception from Parse is caught and turned into false with a null instruction.
      /// </summary>
      public static bool TryParse(string description, out Instruction instruction) {
        try {
          instruction = Parse(description);
          return (instruction != null);
        }
        catch {
          instruction = null;
          return false;
        }
      }
      public static Instruction Parse(string description) {
        if (string.IsNullOrWhiteSpace(description)) {
          throw new ArgumentNullException(nameof(description));
        }
        //Check motion token, last occurrence
        int ip = description.LastIndexOf("motion:", StringComparison.OrdinalIgnoreCase);
        if (ip < 0) {
          throw new Grasshopper2.Expressions.ParsingException(
            $"Turing instruction does not contain a 'motion:' statement.");
        }
        // The motion is read from the text after the last "motion:" (7 characters). That text is
        // taken to hold no quoted blocks.
        ParseMotion(description.Substring(ip + 7), out var h, out var v);
        //Grab content between '', which is the quote of definition
        var mask = Prose.MaskString(description,
          Prose.MaskPattern.SingleLine('\'', '\''));
        var blocks = new List<string>();
        foreach ((int start, int length) in mask.MaskedBlocks) {
          // Each masked block is expected to include both quote characters, which are trimmed off
          // here.
          var block = description.Substring(start + 1, length - 2);
          blocks.Add(block);
        }
        // Exactly four quoted names are needed, so an empty name still has to appear as ''.
        if (blocks.Count != 4) {
          throw new Grasshopper2.Expressions.ParsingException(
            $"Turing instruction requires four blocks surrounded by single quotes.");
        }
        return new Instruction(blocks[0], blocks[1], blocks[2], blocks[3], h, v);
      }
      /// <summary>
      /// Parentheses and surrounding whitespace are removed first. Named directions are matched
      /// case-insensitively, with north and up mapping to +y.
      /// </summary>
      private static void ParseMotion(string description, out int x, out int y) {
        x = 0;
        y = 0;
        description = description.Trim();
        description = description.Strip('(', ')');
        if (description.Length == 0) {
          throw new Grasshopper2.Expressions.ParsingException("No Turing motion defined.");
        }
        if (description.EqualsAny(StringComparison.OrdinalIgnoreCase, "none", "not", "stop")) {
          x = 0;
          y = 0;
          return;
        }
        if (description.EqualsAny(StringComparison.OrdinalIgnoreCase, "right", "east")) {
          x = 1;
          y = 0;
          return;
        }
        if (description.EqualsAny(StringComparison.OrdinalIgnoreCase, "left", "west")) {
          x = -1;
          y = 0;
          return;
        }
        if (description.EqualsAny(StringComparison.OrdinalIgnoreCase, "up", "north")) {
          x = 0;
          y = 1;
          return;
        }
        if (description.EqualsAny(StringComparison.OrdinalIgnoreCase, "down", "south")) {
          x = 0;
          y = -1;
          return;
        }
        // One number moves only horizontally, so "3" gives (3, 0). Two comma-separated numbers
        // give both axes, so "-1,2" gives (-1, 2). Any other form throws.
        string[] comma = description.Split(',');
        if (comma.Length == 1) {
          if (Maths.Parse(comma[0], out x)) {
            y = 0;
            return;
          }
        }
        if (comma.Length == 2) {
          if (Maths.Parse(comma[0], out x) && Maths.Parse(comma[1], out y)) {
            return;
          }
        }
        throw new Grasshopper2.Expressions.ParsingException("Turing motion is not valid.");
      }
    }
    /// <summary>
    /// Cells absent from the dictionary read as the empty string, and empty values are never
    /// stored. Enumerating _sheet therefore only ever yields non-empty cells.
    /// </summary>
    public sealed class Sheet {
      readonly Instruction[] _instructions;
      readonly Dictionary<SheetCoordinate, string> _sheet =
        new Dictionary<SheetCoordinate, string>();
      /// <summary>
      /// Guards _sheet and the stepping state. TransferSheet also takes the source sheet's lock
      /// while holding this one.
      /// </summary>
      readonly object _lock = new object();
      public Sheet(IEnumerable<Instruction> instructions, string initialState) {
        if (instructions == null) {
          throw new ArgumentNullException(nameof(instructions));
        }
        if (string.IsNullOrEmpty(initialState)) {
          throw new ArgumentNullException(nameof(initialState));
        }
        State = initialState;
        Caret = new SheetCoordinate(0, 0);
        Iteration = 0;
        IsFinished = false;
        // Materialized once, so the rule list is fixed for the sheet's lifetime.
        var ins = instructions.ToArray();
        // With no rules nothing can match, so the sheet starts finished.
        if (ins.Length == 0) {
          _instructions = new Instruction[0];
          IsFinished = true;
          return;
        }
        SortInstructions(ins);
        _instructions = ins;
      }
      /// <summary>
      /// FindInstruction takes the first match in this order. Array.Sort with keys is not stable,
      /// so rules with equal scores may not keep their given order.
      /// </summary>
      private static void SortInstructions(Instruction[] array) {
        //Compute the sorting score.
        var score = new int[array.Length];
        for (int z = 0; z < array.Length; z++) {
          var ti = array[z];
          if (ti == null) {
            throw new ArgumentException("Instructions may not be null.");
          }
          // Maths.DoubleIf picks one of four scores from the field and state wildcard flags. A
          // null rule throws here.
          score[z] = Maths.DoubleIf(ti.IsFieldWildcard, ti.IsStateWildcard, 3, 2, 1, 0);
        }
        //Sort by score so that wildcard instructions are the least important.
        Array.Sort(score, array);
      }
      /// <summary>
      /// Both Unsafe accessors take no lock, so callers must already hold _lock.
      /// </summary>
      private string UnsafeGet(int x, int y) =>
        UnsafeGet(new SheetCoordinate(x, y));
      private string UnsafeGet(SheetCoordinate xy) {
        if (_sheet.TryGetValue(xy, out var result)) {
          return result;
        }
        else {
          return string.Empty;
        }
      }
      private void UnsafeSet(int x, int y, string value) =>
        UnsafeSet(new SheetCoordinate(x, y), value);
      /// <summary>
      /// Writing null or empty removes the cell, and writing an identical value returns early.
      /// Otherwise any old entry is removed before the new one is added, so Add cannot hit a
      /// duplicate key.
      /// </summary>
      private void UnsafeSet(SheetCoordinate xy, string value) {
        if (value == null) { value = string.Empty; }
        if (_sheet.TryGetValue(xy, out var _val)) {
          if (string.Equals(_val, value, StringComparison.Ordinal)) {
            return ;
          }
          _sheet.Remove(xy);
        }
        if (value.Length > 0) {
          _sheet.Add(xy, value);
        }
      }

      /// <summary>
      /// Locked access for outside callers. Setting a cell to "" or null clears it.
      /// </summary>
      public string this[int x, int y] {
        get { lock (_lock) { return UnsafeGet(x, y); } }
        set { lock (_lock) { UnsafeSet(x, y, value); } }
      }
      public string State { get; private set; }
      public bool IsFinished { get; private set; }
      private SheetCoordinate Caret { get; set; }
      public int CaretX => Caret.X;
      public int CaretY => Caret.Y;
      /// <summary>
      /// Counts only applied instructions. Nothing in the shown methods resets it.
      /// </summary>
      public int Iteration { get; private set; }

      /// <summary>
      /// Only the cells are cleared. Caret, State and Iteration are kept, and IsFinished is reset
      /// so Run can continue.
      /// </summary>
      public void ClearSheet() {
        lock (_lock) {
          _sheet.Clear();
          IsFinished = false;
        }
      }
      /// <summary>
      /// Writes go through UnsafeSet, so empty values in the input erase existing cells.
      /// </summary>
      public void SetupSheet(IEnumerable<(int x, int y, string value)> values) {
        lock (_lock) {
          foreach (var pt in values) {
            UnsafeSet(pt.x, pt.y, pt.value);
          }
          IsFinished = false;
        }
      }
      /// <summary>
      /// Replaces all cells with a copy of the source's cells. The source's caret, state and rules
      /// are not copied.
      /// </summary>
      public void TransferSheet(Sheet source) {
        lock (_lock) {
          _sheet.Clear();
          lock (source._lock) {
            foreach (var xy in source._sheet) {
              _sheet.Add(xy.Key, xy.Value);
            }
          }
          IsFinished = false;
        }
      }
      /// <summary>
      /// Upper bounds are exclusive after FixRange. Filling with an empty value clears the block.
      /// </summary>
      public void FillBlock(int x0, int x1, int y0, int y1, string value) {
        FixRange(ref x0, ref x1);
        FixRange(ref y0, ref y1);
        lock (_lock) {
          for (int x = x0; x < x1; x++) {
            for (int y = y0; y < y1; y++) {
              UnsafeSet(x, y, value);
            }
          }
        }
      }
      /// <summary>
      /// Returns rows indexed by y - y0, each holding columns x - x0. Empty cells come back as "".
      /// </summary>
      public string[][] CopyBlock(int x0, int x1, int y0, int y1) {
        FixRange(ref x0, ref x1);
        FixRange(ref y0, ref y1);
        lock (_lock) {
          var table = new string[y1 - y0][];
          for (int y = y0; y < y1; y++) {
            var dest = new string[x1 - x0];
            for (int x = x0; x < x1; x++) {
              dest[x - x0] = UnsafeGet(x, y);
            }
            table[y - y0] = dest;
          }
          return table;
        }
      }
      /// <summary>
      /// A snapshot of the stored non-empty cells, in dictionary enumeration order.
      /// </summary>
      public (int x, int y, string value)[] CopyValues() {
        lock (_lock) {
          var result = new (int x, int y, string value)[_sheet.Count];
          int i = 0;
          foreach (var xy in _sheet) {
            result[i++] = (xy.Key.X, xy.Key.Y, xy.Value);
          }
          return result;
        }
      }
      /// <summary>
      /// A reversed range is swapped and shifted by one so it still runs from the first bound
      /// inclusive to the second exclusive. Example: (5, 2) becomes (3, 6), covering 5, 4 and 3.
      /// Equal bounds give an empty range.
      /// </summary>
      static void FixRange(ref int a, ref int b) {
        if (b < a) {
          Maths.Swap(ref a, ref b);
          a = a + 1;
          b = b + 1;
        }
      }
      /// <summary>
      /// Unlike FillBlock and CopyBlock, the returned maxima are inclusive. An empty sheet yields
      /// zeros and false.
      /// </summary>
      public bool ComputeBounds(out int x0, out int x1, out int y0, out int y1) {
        lock (_lock) {
          if (_sheet.Count == 0) {
            x0 = 0;
            x1 = 0;
            y0 = 0;
            y1 = 0;
            return false;
          }
          x0 = int.MaxValue;
          x1 = int.MinValue;
          y0 = int.MaxValue;
          y1 = int.MinValue;
          foreach (var xy in _sheet) {
            x0 = Math.Min(x0, xy.Key.X);
            x1 = Math.Max(x1, xy.Key.X);
            y0 = Math.Min(y0, xy.Key.Y);
            y1 = Math.Max(y1, xy.Key.Y);
          }
          return true;
        }
      }

      /// <summary>
      /// Not taken under the lock. Resets IsFinished so a stopped machine can resume from the new
      /// position.
      /// </summary>
      public void SetCaret(int x, int y) {
        Caret = new SheetCoordinate(x, y);
        IsFinished = false;
      }

      /// <summary>
      /// Nested locking on _lock is allowed because Monitor locks are re-entrant. Rows print from
      /// highest y down, so y increases upward, and '→' marks the caret row.
      /// </summary>
      public override string ToString() {
        lock (_lock) {
          if (_sheet.Count == 0) {
            return "empty sheet";
          }
          ComputeBounds(out int x0, out int x1, out int y0, out int y1);
          var table = CopyBlock(x0, x1 + 1, y0, y1 + 1);
          PadStringTable(table);
          var sb = new System.Text.StringBuilder();
          for (int y = table.Length - 1; y >= 0; y--) {
            if (y + y0 == CaretY) {
              sb.Append('→');
            }
            else {
              sb.Append(' ');
            }
            sb.AppendLine(string.Concat(table[y]));
          }
          // Padding made every cell the same width, so the first cell's length applies to all
          // columns.
          int textWidth = table[0][0].Length;
          //Append header below the table, tackled to caret X position.
          sb.Append(' ');
          for (int x = 0; x < table[0].Length; x++) {
            if (x + x0 == CaretX) {
              // Centres the '↑' under the caret column. Example: width 3 gives one space, the
              // arrow, then one space. A caret outside the bounds gets no marker.
              int remain = textWidth / 2;
              int after = textWidth - remain - 1;
              sb.Append(new string(' ', remain));
              sb.Append('↑');
              sb.Append(new string(' ', after));
            }
            else {
              sb.Append(new string(' ', textWidth));
            }
          }
          return sb.ToString();
        }
      }
      /// <summary>
      /// Every cell becomes the widest text plus one, right-aligned, and empty cells become blanks.
      /// </summary>
      private static void PadStringTable(string[][] table) {
        int width = 0;
        foreach (var row in table) {
          foreach (var column in row) {
            if (column != null) {
              width = Math.Max(width, column.Length);
            }
          }
        }
        width += 1;// Leave a little padding.
        for (int y = 0; y < table.Length; y++) {
          for (int x = 0; x < table[y].Length; x++) {
            string txt = table[y][x];
            if (string.IsNullOrEmpty(txt)) {
              txt = new string(' ', width);
            }
            else {
              txt = txt.PadLeft(width);
            }
            table[y][x] = txt;
          }
        }
      }

      public void Run() => Run(1);
      /// <summary>
      /// Stops early when no rule matches or a terminal rule matches, setting IsFinished. A count
      /// of zero or less does nothing.
      /// </summary>
      public void Run(int iterations) {
        // Checked before taking the lock, so a finished sheet returns without waiting on it.
        if (IsFinished) { return; }
        lock (_lock) {
          for (int i = 0; i < iterations; i++) {
            var ti = FindInstruction();
            if (ti == null) {
              IsFinished = true;
              return;
            }
            if (ti.IsTerminal) {
              IsFinished = true;
              return;
            }
            RunInstruction(ti);
            this.Iteration++;
          }
        }
      }
      /// <summary>
      /// Called under the lock. Reads the cell directly rather than through UnsafeGet, with a
      /// missing cell treated as "".
      /// </summary>
      private Instruction FindInstruction() {
        string state = State;
        if (!_sheet.TryGetValue(Caret, out var field)) {
          field = string.Empty;
        }
        for (int i = 0; i < _instructions.Length; i++) {
          var ti = _instructions[i];
          if (ti.MatchesField(field) && ti.MatchesState(state)) {
            return ti;
          }
        }
        return null;
      }
      /// <summary>
      /// The field is written at the current caret before the caret moves, and the state change
      /// takes effect for the next FindInstruction.
      /// </summary>
      private void RunInstruction(Instruction ti) {
        if (ti.IsFieldModifier) {
          UnsafeSet(Caret, ti.FieldOut);
        }
        if (ti.IsStateModifier) {
          State = ti.StateOut;
        }
        int x = Caret.X + ti.HorizontalMovement;
        int y = Caret.Y + ti.VerticalMovement;
        Caret = new SheetCoordinate(x, y);
      }

      /// <summary>
      /// Key type for the sparse grid. CompareTo orders by X, then by Y.
      /// </summary>
      internal struct SheetCoordinate : IComparable<SheetCoordinate>, IEquatable<SheetCoordinate> {
        public SheetCoordinate(int x, int y) {
          X = x;
          Y = y;
        }
        public int X { get; }
        public int Y { get; }
        public override string ToString() => $"[{X}, {Y}]";

        public int CompareTo(SheetCoordinate other) {
          int r = X.CompareTo(other.X);
          if (r == 0) {
            r = Y.CompareTo(other.Y);
          }
          return r;
        }
        public bool Equals(SheetCoordinate other) {
          if (X != other.X) { return false; }
          if (Y != other.Y) { return false; }
          return true;
        }
      }
    }
  }

}
