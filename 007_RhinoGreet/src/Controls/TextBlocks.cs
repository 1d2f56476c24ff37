using System;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime;

namespace RhinoGreet.Controls;

/// <summary>
/// Read-only, selectable native text surfaces.
/// </summary>
static class TextBlocks
{
  // Characters that end a run when a double click widens the selection.
  private const string RunBreaks = "()[]{}<>\"'`,;:!?|";

  /// <summary>
  /// A read-only, selectable, borderless text control on a transparent background, with its scroll bars
  /// hidden and double-click run selection.
  /// </summary>
  public static TextArea NewTextBlock()
  {
    var text = new TextArea { ReadOnly = true };
    text.BackgroundColor = Colors.Transparent;
    text.Border = BorderType.None;
    HideScrollBars(text);
    SelectWholeRunOnDoubleClick(text);
    return text;
  }

  // On Windows, hides the native control's vertical scroll bar through reflection, when it exposes one.
  private static void HideVerticalScrollBar(TextArea text)
  {
    if (!HostUtils.RunningOnWindows)
      return;

    object native = text.ControlObject;
    PropertyInfo property = native?.GetType().GetProperty("VerticalScrollBarVisibility");
    if (property is null)
      return;

    try
    {
      // Failures in setting the native property are swallowed so the control stays usable with
      // visible scroll bars.
      property.SetValue(native, Enum.Parse(property.PropertyType, "Hidden"));
    }
    catch
    {
    }
  }

  // Hides both scroll bars of the native control through reflection, where it exposes writable
  // visibility properties with a "Hidden" value.
  public static void HideScrollBars(TextArea text)
  {
    object native = text.ControlObject;
    if (native is null)
      return;

    HideScrollBar(native, "VerticalScrollBarVisibility");
    HideScrollBar(native, "HorizontalScrollBarVisibility");
  }

  private static void HideScrollBar(object native, string property)
  {
    PropertyInfo info = native.GetType().GetProperty(property);
    // Only writable enum properties that define a Hidden value are changed; other native controls
    // keep their defaults.
    if (info is null || !info.CanWrite || !info.PropertyType.IsEnum)
      return;

    if (!Enum.IsDefined(info.PropertyType, "Hidden"))
      return;

    info.SetValue(native, Enum.Parse(info.PropertyType, "Hidden"));
  }

  // After the native double-click selection settles, widens it out to the edges of the surrounding run.
  // A selection that holds a break character keeps the native behavior.
  public static void SelectWholeRunOnDoubleClick(TextArea text)
  {
    text.MouseDoubleClick += (s, e) =>
      Application.Instance.AsyncInvoke(() => WidenSelection(text));
  }

  private static void WidenSelection(TextArea text)
  {
    string source = text.Text ?? string.Empty;
    Range<int> sel = text.Selection;
    int start = sel.Start;
    int end = sel.End;

    // End is treated as an inclusive index, so it must lie inside the text.
    if (start < 0 || end < start || end >= source.Length)
      return;

    // Every selected character must be a run character; otherwise the selection stays as-is.
    for (int i = start; i <= end; i++)
    {
      if (!IsRunChar(source[i]))
        return;
    }

    while (start > 0 && IsRunChar(source[start - 1]))
      start--;

    // Grows over neighbors up to whitespace or a break character; e.g. double-clicking inside
    // "C:\a\b.3dm" grows across the backslashes, and the colon stops the run.
    while (end + 1 < source.Length && IsRunChar(source[end + 1]))
      end++;

    // Trim trailing periods the widening picked up.
    while (end > sel.End && source[end] == '.')
      end--;

    if (start != sel.Start || end != sel.End)
      text.Selection = new Range<int>(start, end);
  }

  private static bool IsRunChar(char c)
  {
    return !char.IsWhiteSpace(c) && RunBreaks.IndexOf(c) < 0;
  }
}
