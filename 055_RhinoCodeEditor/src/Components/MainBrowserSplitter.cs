using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Embeds an <see cref="MainBrowsers"/> in a <see cref="TraySplitter{T}"/>
/// as the first panel (index zero), and the <see cref="MainConsoleSplitter"/>
/// as the second panel (index one).
/// </summary>
public class MainBrowserSplitter : EditorBrowserSplitter<IMainEditor>
{

  /// <summary>
  /// Pairs the main browsers with the main console splitter, which shows an empty-state panel when
  /// there are no codes.
  /// </summary>
  public MainBrowserSplitter(MainBrowsers browsers, MainConsoleSplitter codeAndConsole)
    : base(browsers, codeAndConsole)
  {
  }
}
