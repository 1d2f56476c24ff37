/*
 * A public callback signature that carries the console tray that changed.
 */
namespace RhinoCodeEditor.Components;

public delegate void ConsolesTrayChanged(Aspects.ConsoleTray tray);
