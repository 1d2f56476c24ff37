/*
 * Contract for a terminal control and a callback type that receives a terminal. The terminal
 * writes normal, error and line text and can copy or clear it. It raises events for a context
 * menu, for added error text and for clearing, and its font and zoom can be adjusted.
 */
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;

using Eto.Drawing;
using Eto.Forms;

using System;
using System.Linq.Expressions;

namespace RhinoCodeEditor.Controls
{
  delegate void TerminalEventHandler(ITerminal terminal);

  interface ITerminal
  {
    string Text { get; }
    bool HasText { get; }

    void Write(string text);
    void WriteError(string text);
    void WriteLine(string text);
    void CopyText();
    void ClearText();

    event EventHandler<MouseEventArgs> ContextMenu;
    event TerminalEventHandler ErrorTextAdded;
    event TerminalEventHandler TextCleared;

    Font Font { get; set; }
    float Zoom { get; set; }
  }
}
