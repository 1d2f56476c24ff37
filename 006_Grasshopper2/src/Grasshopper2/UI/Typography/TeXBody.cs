using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Eto.Drawing;

namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// Captures a collection of elements that meet the horizontal mode of the
  /// Knuth-Plass typesetting algorithm. Words are compiled into horizontal
  /// mode. Multiple pieces of text may be compiled into one horizontal string,
  /// in which case they are then subject to the linebreak algorithm and spread
  /// across multiple lines of text.
  /// </summary>
  /// <remarks>See TeX: The Program, Knuth 1986 CUP</remarks>
  public sealed class TeXBody
  {
    private readonly List<ITeXElement> _list;
    public TeXBody()
    {
      _list = new List<ITeXElement>(100);
    }
    /// <summary>
    /// This is the "horizontal mode" construction of a TeX paragraph.
    /// </summary>
    public static TeXBody CreateFromElements(IEnumerable<ITeXElement> elements)
    {
      // Paragraphs may not start with glue.
      var body = new TeXBody();
      body._list.AddRange(elements);
      // A stream that opens with glue gets an empty box in front of it, so the first break
      // candidate always has a box before its glue.
      if (body.Count > 0 && body[0].Type == TeXType.Glue)
      { body._list.Insert(0, new TeXBox()); }
      return body;
    }
    /// <summary>
    /// The number of elements in this TeX stream.
    /// </summary>
    public int Count { get { return _list.Count; } }
    /// <summary>
    /// Retrieve an element from the TeX list, or a default TeXBox if the index
    /// is out of bounds.
    /// </summary>
    public ITeXElement this[int index]
    {
      get
      {
        // Out-of-range reads return a fresh zero-size box, so a caller scanning past either end
        // sees a harmless box and does not throw.
        if (index < 0) { return new TeXBox(0, 0, null); }
        if (index >= Count) { return new TeXBox(0, 0, null); }
        return _list[index];
      }
    }
    /// <summary>
    /// An enumerable access point for the TeX elements.
    /// </summary>
    public IEnumerable<ITeXElement> Elements { get { return _list; } }
    /// <summary>
    /// Finds the next index with non-glue at the head of it, useful for line-
    /// breaking algorithms below.
    /// </summary>
    internal int FindNextNonGlue(int index)
    {
      for (int i = index; i < _list.Count; i++)
      { if (_list[i].Type != TeXType.Glue) { return i; } }
      // -1 means only glue remains from index to the end; callers pass this straight on as a line
      // start.
      return -1;
    }
    /// <summary>
    /// Does the element at the given index represent a mandatory break, e.g.
    /// the end of a paragraph, e.g. a newline?
    /// </summary>
    internal bool IsMandatoryBreak(int index)
    { return _list[index] is TeXPenalty p && p.MustBreak; }
    /// <summary>
    /// Retrieve the demerits value of a penalty at the given index, or zero if
    /// there is no penalty there. Only used for paragraph breaks and preferred
    /// hyphenation sites.
    /// </summary>
    internal long PenaltyAt(int index)
    {
      if (_list[index] is TeXPenalty p) { return p.Demerits; }
      return 0;
    }
    // A TeX stream may only start a new paragraph if it is empty or has a
    // paragraph break at it's end.
    public bool WillBeginNewParagraph
    {
      get
      {
        if (_list.Count == 0) { return true; } // Empty paragraph
        if (_list.Last() is TeXPenalty p && p.MustBreak) { return true; }
        return false;
      }
    }
    /// <summary>
    /// Should the next word of text be considered to be the start of a new
    /// clause within a paragraph? This decides whether clause glue or word
    /// glue follows, e.g. after comma's and full stops.
    /// </summary>
    public bool WillBeginNewClause
    {
      get
      {
        for (int i = _list.Count - 1; i >= 0; i--)
        {
          if (_list[i] is TeXBox b)
          {
            if (!string.IsNullOrWhiteSpace(b.Text))
            {
              char c = b.Text[b.Text.Length - 1];
              if (c == '.' || c == ',') { return true; }
              if (c == ':' || c == ';') { return true; }
              if (c == '?' || c == '!') { return true; }
              if (c == '…' || c == ')') { return true; }
            }
            return false;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// Paragraphs end with <c>&lt;glue / &gt;</c> and
    /// <c>&lt;penalty -1000000 / &gt;</c> to ensure paragraphs are not ended on
    /// overly stretched glue.
    /// </summary>
    public void EnsureParagraphEnding()
    {
      if (_list.Count == 0) { return; }
      var last = _list.Last();
      if (last is TeXPenalty p && p.MustBreak) { return; }
      if (last is TeXGlue g)
      {
        // A trailing glue that already has infinite stretch is kept as is; any other glue gets an
        // extra glue with unlimited stretch after it, so the last line can fill out loosely.
        if (g.InfiniteStretchClass < 0) { _list.Add(new TeXGlue(0, 0, double.MaxValue)); }
      }
      else { _list.Add(new TeXGlue(0, 0, double.MaxValue)); }
      // The large negative value makes this penalty the strongest break point, which forces a
      // break at the end of the paragraph.
      _list.Add(new TeXPenalty(-1000000, 0, false));
    }
    public void Add(ITeXElement element)
    {
      if (element == null) { throw new System.ArgumentNullException("element"); }
      // Only a leading glue is checked; glue in any other position is accepted as is.
      if (WillBeginNewParagraph && element.Type == TeXType.Glue)
      { throw new System.ArgumentException("A TeX paragraph cannot start with glue."); }
      _list.Add(element);
    }
    public void AddRange(IEnumerable<ITeXElement> elements)
    {
      if (elements == null) { return; }
      // Count() can enumerate a lazy sequence, and First() and AddRange then enumerate it again.
      if (elements.Count() == 0) { return; }
      if (WillBeginNewParagraph && elements.First().Type == TeXType.Glue)
      { throw new System.ArgumentException("A TeX paragraph cannot start with glue."); }
      _list.AddRange(elements);
    }
    /// <summary>
    /// Appends plain text typeset using the given Font and Color to the
    /// existing stream.
    /// </summary>
    public void AddPlainContent(string text, Font font, Color colour,
      TeXSpacing spacing = null)
    {
      if (string.IsNullOrEmpty(text)) { return; }
      if (font == null) { throw new System.ArgumentNullException("font"); }
      if (spacing == null) { spacing = TeXSpacing.CreateFromFont(font); }
      BeginParagraph(spacing);
      // Replace (\r\n) with (\n) in text.
      text = text.SimplifyNewLines("\n");
      // Only space, tab and newline split the text; all other characters stay inside the word
      // boxes.
      var bits = new System.Collections.Generic.HashSet<char> { ' ', '\t', '\n' };
      var consumer = new StringConsumer(text, bits);
      char @break;
      do
      {
        string bite; @break = consumer.ChompToBreak(out bite);
        if (!string.IsNullOrEmpty(bite)) { BeginParagraph(spacing); _list.Add(new TeXBox(bite, font, colour)); }
      } while (HandleWhitespace(@break, spacing) || @break != '\0');
      // A closing newline has already ended the paragraph, so it is not ended a second time here.
      if (!WillBeginNewParagraph) { EndParagraph(spacing); }
    }
    /// <summary>
    /// Appends TeX macros to this TeX stream.
    /// </summary>
    public void AddTeXContent(string text, TeXFonts fonts, TeXSpacing spacing = null)
    {
      if (string.IsNullOrEmpty(text)) { return; }
      if (fonts == null) { throw new System.ArgumentNullException("fonts"); }
      if (spacing == null) { spacing = TeXSpacing.CreateFromFont(fonts.BodyFont); }
      BeginParagraph(spacing);
      // Replace (\r\n) with (\n) in text.
      text = text.SimplifyNewLines("\n");
      // The backslash, hyphen, tilde and braces split the text as well, so macro escapes and
      // grouping come out as separate bites.
      var bits = new HashSet<char>(" \t\n\\-~{}");
      var consumer = new StringConsumer(text, bits);
      var machine = new TeXStateMachine(fonts);
      bool escape = false;
      while (true)
      {
        string bite; char @break = consumer.ChompFromBreak(out bite);
        if (!HandleWhitespace(@break, spacing, machine))
        {
          // The escape flag carries over to the next break, so a doubled backslash produces a
          // literal backslash.
          if (@break == '\\') { escape = HandleTeXEscape(escape, ref bite, machine); }
          else
          {
            switch (@break)
            {
                case '~':
                    // An unescaped tilde becomes an ordinary space inside the box, so no break
                    // point is created there.
                    if (escape) { bite = "~" + bite; }
                    else { bite = " " + bite; }
                    break;
                case '-':
                    if (!escape)
                    {
                        AppendText("-", machine);
                        // While breaks are suppressed, the hyphen is drawn but no hyphenation
                        // penalty is added.
                        if (machine.SuppressBreaks) { break; }
                    }
                    _list.Add(spacing.HyphenationPenalty);
                    break;
                case '{':
                    if (escape) { bite = "{" + bite; }
                    break;
                case '}':
                    if (escape) { bite = "}" + bite; }
                    else { machine.EndMacro(); }
                    break;
                case '|':
                    break;
            }
            escape = false;
          }
        }
        // A null bite marks the end of the input; a paragraph that is still open is closed before
        // returning.
        if (bite == null)
        {
          // This exits the loop without calling EndParagraph, because the stream already ends in a
          // paragraph break.
          if (WillBeginNewParagraph) { break; }
          EndParagraph(spacing);
          return;
        }
        if (bite.Length > 0) { BeginParagraph(spacing); }
        AppendText(bite, machine);
      }
    }
    /// <summary>
    /// Returns false if no whitespace was handled, indicating further
    /// processing may be required. Macros requiring a macro argument are
    /// managed by whitespace (a feature of TeX macros).
    /// </summary>
    private bool HandleWhitespace(char c, TeXSpacing spacing,
      TeXStateMachine machine = null)
    {
      if (c == '\t' || c == '\n' || c == ' ') { BeginParagraph(spacing); }
      switch (c)
      {
        case '\t': // Tabs break at the same as whitespace but add extra space.
          _list.Add(spacing.TabGlue);
          return true;
        case '\n':
          EndParagraph(spacing);
          return true;
        case ' ':
          AppendSpace(spacing, machine);
          return true;
      }
      return false;
    }
    private void BeginParagraph(TeXSpacing spacing)
    {
      if (!WillBeginNewParagraph) { return; }
      if (spacing.LeadingLineBox != null)
      { _list.Add(spacing.LeadingLineBox); return; }
      // Empty width 0, height 0 box for the beginning of the paragraph. This
      // is useful to get the indent alignment correct.
      _list.Add(new TeXBox());
    }
    private void EndParagraph(TeXSpacing spacing)
    {
      _list.Add(spacing.LastLineGlue);
      _list.Add(spacing.ParagraphPenalty);
    }
    private void AppendSpace(TeXSpacing spacing, TeXStateMachine machine = null)
    {
      if (machine != null && machine.SuppressBreaks)
      { _list.Add(new TeXPenalty(100000, 0, false)); }
      // Text ending in punctuation is followed by clause glue instead of word glue.
      if (WillBeginNewClause) { _list.Add(spacing.ClauseGlue); }
      else { _list.Add(spacing.WordGlue); }
    }
    private void AppendText(string word, TeXStateMachine machine)
    {
      if (string.IsNullOrEmpty(word)) { return; }
      var box = new TeXBox(word, machine.Font, machine.Colour, machine.Traits);
      box = machine.ApplyVerticalOffset(box);
      _list.Add(box);
    }
    private void AppendInvalid(string word, TeXStateMachine machine)
    {
      if (string.IsNullOrEmpty(word)) { return; }
      var box = new TeXBox(word, machine.Font,
        TeXStateMachine.InvalidColour,
        machine.Traits | TeXBoxTraits.ExplicitColour
      );
      _list.Add(box);
    }
    /// <summary>
    /// Returns false if the escape was ignored, true for the next round of
    /// escape processing. If escape evaluates to true then the backslash is
    /// included in the bite.
    /// </summary>
    private bool HandleTeXEscape(bool escape, ref string bite, TeXStateMachine machine)
    {
      // In the second pass of a doubled backslash, the backslash is put back into the bite as
      // literal text and escape mode is cleared.
      if (escape) { bite = "\\" + bite; return false; }
      // Check if the macro results in a new state in the macro machine, or a
      // macro that results in a glue / penalty. Otherwise fall back to literal
      // string.
      if (machine.BeginMacro(bite)) { bite = string.Empty; return false; }
      // If the bite is entirely whitespace, there may still be another bite to
      // come with macro text in it.
      if (!string.IsNullOrEmpty(bite))
      {
        // To get here, there must be an illegal macro escape.
        AppendInvalid(@"\" + bite, machine);
        // The bite is cleared so the unknown macro is not also added later as normal text.
        bite = string.Empty;
        return false;
      }
      // Returning true leaves escape mode on, so the next break character is treated as escaped.
      return true;
    }
  #region Line composition
    string DebugLineDisplay(int index0, int index1)
    {
      var b = new StringBuilder();
      index0 = System.Math.Max(index0, 0);
      // The upper bound is clamped to the last element, so a line range that runs past the end
      // still prints.
      index1 = System.Math.Min(index1, _list.Count - 1);
      for (int i = index0; i <= index1; i++)
      {
        switch (_list[i].Type)
        {
          case TeXType.Box:
            var box = (TeXBox)_list[i];
            if (string.IsNullOrEmpty(box.Text)) { b.Append('☐'); }
            else { b.Append(box.Text); }
            break;
          case TeXType.Glue: b.Append('⁘'); break;
          case TeXType.Penalty: b.Append('ʹ'); break;
        }
      }
      return b.ToString();
    }
    string DebugBreakDisplay(TeXBreak breaks)
    {
      var str = DebugLineDisplay(breaks.Index0, breaks.Index1);
      var root = breaks.Root;
      if (root == null) { return str; }
      str = DebugBreakDisplay(root) + System.Environment.NewLine + str;
      return str;
    }
    /// <summary>
    /// Provides the "best" sequence of breaks line for hlisting.
    /// Implemented by the KP line-breaking algorithm.
    /// </summary>
    public TeXBreak BestBreak(TeXLayout settings, TeXDemerits demerits, CancellationToken token)
    {
      return Break(settings, demerits, token).Best;
    }
    public TeXBreak[] AllBreaks(TeXLayout settings, TeXDemerits demerits, CancellationToken token)
    {
      return Break(settings, demerits, token).Breaks.ToArray();
    }
    /// <summary>
    /// The TeX algorithm processes a stream of element in timeseries beginning
    /// and at any point where glue follows a box, and where a breakable
    /// penalty occurs. E.g. glue exists at the front of a line after a break.
    /// This returns the *previous* index from where glue directly follows
    /// a box.
    /// </summary>
    private IEnumerable<int> BreakIndices
    {
      get
      {
        if (_list.Count == 0) { yield break; }
        // This starts as Glue so that glue at index 0 is never reported as a break.
        TeXType previous = TeXType.Glue;
        for (int i = 0; i < _list.Count; i++)
        {
          var e = _list[i];
          switch (e.Type)
          {
            // The reported break is the box in front of the glue, so the glue falls outside the
            // line and is skipped by FindNextNonGlue.
            case TeXType.Glue: if (previous == TeXType.Box) { yield return i - 1; } break;
            case TeXType.Penalty: if (!((TeXPenalty)e).CantBreak) { yield return i; } break;
          }
          previous = e.Type;
        }
      }
    }
    private TeXBreaks Break(TeXLayout settings, TeXDemerits demerits,
      System.Threading.CancellationToken token)
    {
      var node = new TeXBreaks(Count);
      // The root break covers no range (-1,-1), so FindNextNonGlue(0) starts the first line at the
      // first element.
      node.Add(new TeXBreak(this));
      TeXBreak exigent = null;
      foreach (int b in BreakIndices)
      {
        token.ThrowIfCancellationRequested();
        node.Clean();
        if (IsMandatoryBreak(b)) // Broken by a '\n'
        {
          // Remove all line breaks and reactivate them at the break.
          var breaks = new List<TeXBreak>(node.Count);
          foreach (var tb in node.Breaks)
          {
            var i0 = FindNextNonGlue(tb.Index1 + 1);
            // Every active break closes its line at the mandatory break with ratio 0, whatever its
            // width, so the forced break always succeeds.
            breaks.Add(new TeXBreak(tb, (i0, b), settings.LineWidth, 0));
          }
          node.DeactivateAll();
          // But we must be sure to add the snapped lines in a sensible way.
          breaks.Reverse();
          foreach (var b2 in breaks) { node.Add(b2); }
          exigent = null;
        }
        else
        {
          foreach (var t in node.Breaks)
          {
            int i0 = FindNextNonGlue(t.Index1 + 1);
            ComputeWidth(i0, b, out double width, out double shrinkability, out double stretchability);
            double ratio = ComputeRatio(settings.LineWidth, width, shrinkability, stretchability);
            // Below -1 the line would need more than its full shrink, so it is overfull and cannot
            // be used.
            if (ratio < -1.0000)
            {
              node.DeactivateUpTo(t);
              // Breaks that are still active stop the scan; if there are none, the pending exigent
              // break is reused, or else this overfull line is accepted so the layout can
              // continue.
              if (node.Count > 0) { break; }
              if (exigent != null) { node.Add(exigent); exigent = null; break; }
              node.Add(new TeXBreak(t, (i0, b), settings.LineWidth, ratio));
              break;
            }
            else if (ratio <= settings.StretchLimit)
            {
              var tb = new TeXBreak(t, (i0, b), settings.LineWidth, ratio);
              node.Add(tb);
              exigent = null;
            }
            else
            {
              // Only the least stretched of the over-stretched candidates is kept as the exigent
              // fallback.
              if (exigent != null && exigent.StretchRatio > ratio) { exigent = null; }
              if (exigent == null)
              { exigent = new TeXBreak(t, (i0, b), settings.LineWidth, ratio); }
            }
          }
        }
      }
      // A paragraph with no acceptable break still ends up with one line through the exigent
      // fallback.
      if (exigent != null) // Break if there was no break prior to hitting the last line.
      { node.Add(exigent); }
      node.DeactivateIncomplete();
      return node;
    }
    private void ComputeWidth(int index0, int index1, out double width,
      out double shrinkability, out double stretchability)
    {
      width = 0; shrinkability = 0; stretchability = 0;
      for (int i = index0; i <= index1; i++)
      {
        var e = this[i];
        switch (e.Type)
        {
          case TeXType.Box: var b = (TeXBox)e; width += b.Width; break;
          // The penalty width is not added in the loop; only the penalty at index1 counts, and it
          // is added below.
          case TeXType.Penalty: continue;
          case TeXType.Glue:
            var t = (TeXGlue)e;
            width += t.Width;
            shrinkability += t.Shrink;
            stretchability += t.Stretch;
            break;
        }
      }
      // E.g. a "-" hyphen.
      if (_list[index1].Type == TeXType.Penalty)
      { width += ((TeXPenalty)_list[index1]).Width; }
    }
    private double ComputeRatio(double targetWidth, double idealWidth,
      double shrinkability, double stretchability)
    {
      // A width within 0.001 of the target counts as a perfect fit, so the ratio is 0.
      if (System.Math.Abs(idealWidth - targetWidth) < 0.001) { return 0.0; }
      if (idealWidth < targetWidth)
      {
        // A line that is too short and has no stretch gets an infinite ratio, which makes it the
        // exigent fallback.
        if (stretchability < 1e-6) { return double.PositiveInfinity; }
        // Example: target 100, width 90, stretch 20 gives a ratio of 0.5. Results are rounded to
        // three decimal places.
        return System.Math.Round((targetWidth - idealWidth) / stretchability, 3);
      }
      // A line that is too long and has no shrink gets negative infinity, so it is rejected as
      // overfull.
      if (shrinkability < 0.001) { return double.NegativeInfinity; }
      return System.Math.Round((targetWidth - idealWidth) / shrinkability, 3);
    }
  #endregion
  }
}
