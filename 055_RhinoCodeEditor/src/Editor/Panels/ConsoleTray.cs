/*
 * Console tray tabs, plus a callback type that receives the tray that changed.
 */
namespace RhinoCodeEditor.Editor.Panels
{
  enum ConsoleTray
  {
    Terminal,
    Diagnostics,
    Breakpoints,
    Variables,
    Watch,
    CallStack,
    HelpCard
  }

  delegate void ConsolesTrayChanged (ConsoleTray tray);
}
