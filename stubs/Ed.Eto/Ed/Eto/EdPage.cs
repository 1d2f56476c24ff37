// Stand-in for the page that the Ed (Monaco) control shows in its web view: the editor's model, kept
// in memory. It holds the text, the caret and selection, the read-only sections, breakpoints, find
// matches and folds, and makes the edits (refusing those that touch read-only text); it draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ed.Eto
{
  internal sealed class EdPage
  {
    static readonly Regex s_regionStart = new Regex(@"^\s*(//|#|')?\s*#?region\b", RegexOptions.IgnoreCase);
    static readonly Regex s_regionEnd = new Regex(@"^\s*(//|#|')?\s*#?end\s?region\b", RegexOptions.IgnoreCase);

    string m_text = string.Empty;
    int m_anchor;
    int m_caret;
    // Read-only sections as (read-only, line count), top to bottom; null when none were set.
    List<(bool readOnly, int lines)> m_sections;

    public readonly SortedDictionary<int, bool> Breakpoints = new SortedDictionary<int, bool>();
    public readonly List<(int start, int length)> Matches = new List<(int, int)>();
    public readonly List<(int startLine, int endLine, bool region)> Folds = new List<(int, int, bool)>();
    public bool ReadOnly;
    public bool InsertSpaces = true;
    public int TabSize = 4;

    public string Text => m_text;

    public string Selected => m_text.Substring(Math.Min(m_anchor, m_caret), Math.Abs(m_caret - m_anchor));

    public (int line, int column) Caret => PositionOf(m_caret);

    public int LineCount => LineStarts().Count;

    /// <summary>Replaces the whole text: the caret goes to the start, sections, matches and folds go;
    /// breakpoints past the new end go.</summary>
    public void SetText(string text)
    {
      m_text = text ?? string.Empty;
      m_anchor = m_caret = 0;
      m_sections = null;
      Matches.Clear();
      Folds.Clear();
      var count = LineCount;
      foreach (var line in Breakpoints.Keys.Where(l => l > count).ToList())
        Breakpoints.Remove(line);
    }

    public void MoveCaret(int line, int column) => m_anchor = m_caret = OffsetOf(line, column);

    public void SelectAll()
    {
      m_anchor = 0;
      m_caret = m_text.Length;
    }

    /// <summary>Replaces the selection (or inserts at the caret), as typing does. Returns false when
    /// the editor is read-only or the selection touches a read-only section.</summary>
    public bool ReplaceSelected(string text, bool keepSelected)
    {
      var start = Math.Min(m_anchor, m_caret);
      if (ReadOnly || !Replace(start, Math.Max(m_anchor, m_caret), text ?? string.Empty))
        return false;
      m_caret = start + (text ?? string.Empty).Length;
      m_anchor = keepSelected ? start : m_caret;
      return true;
    }

    public void SetSections(IEnumerable<(bool readOnly, string[] lines)> sections)
    {
      var list = new List<(bool, int)>();
      var text = new List<string>();
      foreach (var (readOnly, lines) in sections ?? Enumerable.Empty<(bool, string[])>())
      {
        var block = lines ?? new string[0];
        // An empty editable section keeps one empty line, so that there is a place to type in it.
        if (block.Length == 0 && !readOnly)
          block = new[] { string.Empty };
        if (block.Length == 0)
          continue;
        var joined = string.Join("\n", block);
        text.Add(joined);
        list.Add((readOnly, joined.Count(c => c == '\n') + 1));
      }
      SetText(string.Join("\n", text));
      m_sections = list;
    }

    public IEnumerable<(bool ReadOnly, string[] Lines)> GetSections()
    {
      if (m_sections == null)
        return null;
      var lines = Lines();
      var result = new List<(bool, string[])>();
      var first = 0;
      foreach (var (readOnly, count) in m_sections)
      {
        result.Add((readOnly, lines.Skip(first).Take(count).ToArray()));
        first += count;
      }
      return result;
    }

    /// <summary>Rewrites the leading whitespace of each editable line as spaces or tabs (TabSize wide).
    /// Returns whether the text changed.</summary>
    public bool NormalizeIndentation()
    {
      if (ReadOnly)
        return false;
      var lines = Lines();
      var changed = false;
      for (var i = 0; i < lines.Length; i++)
      {
        var line = lines[i];
        var indent = line.Length - line.TrimStart(' ', '\t').Length;
        if (indent == 0 || IsReadOnlyLine(i + 1))
          continue;
        var width = 0;
        foreach (var c in line.Substring(0, indent))
          width = c == '\t' ? (width / TabSize + 1) * TabSize : width + 1;
        var normal = InsertSpaces ? new string(' ', width) : new string('\t', width / TabSize) + new string(' ', width % TabSize);
        if (normal == line.Substring(0, indent))
          continue;
        lines[i] = normal + line.Substring(indent);
        changed = true;
      }
      if (!changed)
        return false;
      var eol = m_text.Contains("\r\n") ? "\r\n" : "\n";
      var caret = Caret;
      m_text = string.Join(eol, lines);
      MoveCaret(caret.line, caret.column);
      return true;
    }

    public void Find(string term, bool isRegex, bool caseSensitive)
    {
      Matches.Clear();
      if (string.IsNullOrEmpty(term))
        return;
      if (isRegex)
      {
        try
        {
          var options = caseSensitive ? RegexOptions.Multiline : RegexOptions.Multiline | RegexOptions.IgnoreCase;
          Matches.AddRange(Regex.Matches(m_text, term, options).Cast<Match>().Where(m => m.Length > 0).Select(m => (m.Index, m.Length)));
        }
        catch (ArgumentException) { } // an unfinished pattern finds nothing
        return;
      }
      var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
      for (var at = m_text.IndexOf(term, comparison); at >= 0; at = m_text.IndexOf(term, at + term.Length, comparison))
        Matches.Add((at, term.Length));
    }

    /// <summary>Folds the #region ... #endregion blocks.</summary>
    public void FoldRegions()
    {
      var lines = Lines();
      var open = new Stack<int>();
      for (var i = 0; i < lines.Length; i++)
      {
        if (s_regionEnd.IsMatch(lines[i]))
        {
          if (open.Count > 0)
            Fold(open.Pop(), i + 1, true);
        }
        else if (s_regionStart.IsMatch(lines[i]))
          open.Push(i + 1);
      }
    }

    /// <summary>Folds each unindented line together with the indented lines under it.</summary>
    public void FoldLevel1()
    {
      var lines = Lines();
      for (var i = 0; i < lines.Length; i++)
      {
        if (lines[i].Trim().Length == 0 || char.IsWhiteSpace(lines[i][0]))
          continue;
        var last = i;
        for (var j = i + 1; j < lines.Length && (lines[j].Trim().Length == 0 || char.IsWhiteSpace(lines[j][0])); j++)
          if (lines[j].Trim().Length > 0)
            last = j;
        if (last > i)
          Fold(i + 1, last + 1, false);
      }
    }

    void Fold(int startLine, int endLine, bool region)
    {
      if (!Folds.Any(f => f.startLine == startLine && f.endLine == endLine))
        Folds.Add((startLine, endLine, region));
    }

    public (int line, int column) PositionOf(int offset)
    {
      var starts = LineStarts();
      var line = starts.Count - 1;
      while (starts[line] > offset)
        line--;
      return (line + 1, offset - starts[line] + 1);
    }

    /// <summary>The offset of a 1-based position, moved into the text as the editor does.</summary>
    public int OffsetOf(int line, int column)
    {
      var starts = LineStarts();
      line = Math.Max(1, Math.Min(line, starts.Count));
      var start = starts[line - 1];
      var end = line < starts.Count ? starts[line] - 1 : m_text.Length;
      if (end > start && m_text[end - 1] == '\r')
        end--;
      return start + Math.Max(0, Math.Min(column - 1, end - start));
    }

    string[] Lines() => m_text.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

    List<int> LineStarts()
    {
      var starts = new List<int> { 0 };
      for (var i = 0; i < m_text.Length; i++)
        if (m_text[i] == '\n')
          starts.Add(i + 1);
      return starts;
    }

    bool IsReadOnlyLine(int line)
    {
      if (m_sections == null)
        return false;
      foreach (var (readOnly, count) in m_sections)
      {
        if (line <= count)
          return readOnly;
        line -= count;
      }
      return false;
    }

    /// <summary>Replaces the text between two offsets: the section it lies in grows or shrinks by the
    /// lines added, and breakpoints below move with their lines (those on removed lines go).</summary>
    bool Replace(int start, int end, string text)
    {
      var first = PositionOf(start).line;
      var last = PositionOf(end).line;
      var delta = text.Count(c => c == '\n') - (last - first);
      if (m_sections != null)
      {
        var top = 1;
        var index = m_sections.FindIndex(s => (top += s.lines) > first);
        var sectionEnd = top - 1;
        if (index < 0 || m_sections[index].readOnly || last > sectionEnd)
          return false;
        m_sections[index] = (false, m_sections[index].lines + delta);
      }
      m_text = m_text.Substring(0, start) + text + m_text.Substring(end);
      if (delta != 0 || last > first)
      {
        var moved = Breakpoints.ToList();
        Breakpoints.Clear();
        foreach (var pair in moved)
        {
          if (pair.Key <= first)
            Breakpoints[pair.Key] = pair.Value;
          else if (pair.Key > last)
            Breakpoints[pair.Key + delta] = pair.Value;
        }
      }
      Matches.Clear();
      return true;
    }
  }
}
