using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Embeds an <see cref="MiniBrowsers"/> in a <see cref="TraySplitter{T}"/>
/// as the first panel (index zero), and the <see cref="MiniConsoleSplitter"/>
/// as the second panel (index one).
/// </summary>
public class MiniBrowserSplitter : EditorBrowserSplitter<IMiniEditor>
{
  /// <summary>
  /// Pairs the mini browsers with the mini console splitter, which has no empty-state panel.
  /// </summary>
  public MiniBrowserSplitter(MiniBrowsers browsers, MiniConsoleSplitter codeAndConsole)
    : base(browsers, codeAndConsole)
  {
  }
}
