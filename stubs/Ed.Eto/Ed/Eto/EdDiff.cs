// Stand-in for the Ed (Monaco) diff control for Eto (Ed.Eto): a web view whose page is replaced by an
// in-memory model. It keeps the original and the modified text, finds the changed lines between them
// (longest common subsequence of lines) and steps through the changes; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto;
using Eto.Forms;

namespace Ed.Eto
{
  [Handler(typeof(IHandler))]
  public class EdDiff : WebView
  {
    public new interface IHandler : WebView.IHandler
    {
    }

    string m_old = string.Empty;
    string m_new = string.Empty;
    string m_language = string.Empty;
    bool m_dark;
    // Changed line ranges of the modified text (1-based first line, line count; a count of 0 marks a removal).
    readonly List<(int line, int count)> m_changes = new List<(int, int)>();
    int m_current = -1;

    public Task SetLanguageAsync(string language)
    {
      m_language = language ?? string.Empty;
      return Task.CompletedTask;
    }

    public Task SetThemeAsync(bool dark)
    {
      m_dark = dark;
      return Task.CompletedTask;
    }

    public Task SetOldTextAsync(string text)
    {
      m_old = text ?? string.Empty;
      return Compare();
    }

    public Task SetNewTextAsync(string text)
    {
      m_new = text ?? string.Empty;
      return Compare();
    }

    /// <summary>Moves to the next change, from the last one back to the first.</summary>
    public Task NextDiffAsync()
    {
      if (m_changes.Count > 0)
        m_current = (m_current + 1) % m_changes.Count;
      return Task.CompletedTask;
    }

    /// <summary>Moves to the previous change, from the first one to the last.</summary>
    public Task PrevDiffAsync()
    {
      if (m_changes.Count > 0)
        m_current = (m_current <= 0 ? m_changes.Count : m_current) - 1;
      return Task.CompletedTask;
    }

    Task Compare()
    {
      var a = m_old.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
      var b = m_new.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
      // common[i, j]: length of the longest common subsequence of a[i..] and b[j..]
      var common = new int[a.Length + 1, b.Length + 1];
      for (var i = a.Length - 1; i >= 0; i--)
        for (var j = b.Length - 1; j >= 0; j--)
          common[i, j] = a[i] == b[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
      m_changes.Clear();
      m_current = -1;
      int x = 0, y = 0, start = -1, removed = 0;
      while (x < a.Length || y < b.Length)
      {
        if (x < a.Length && y < b.Length && a[x] == b[y])
        {
          Close();
          x++;
          y++;
        }
        else
        {
          if (start < 0)
            start = y;
          if (y < b.Length && (x == a.Length || common[x, y + 1] >= common[x + 1, y]))
            y++;
          else
          {
            x++;
            removed++;
          }
        }
      }
      Close();
      return Task.CompletedTask;

      void Close()
      {
        if (start >= 0 && (y > start || removed > 0))
          m_changes.Add((start + 1, y - start));
        start = -1;
        removed = 0;
      }
    }
  }
}
