/*
 * Names which splitter panel a tray belongs to.
 */
namespace RhinoCodeEditor.Components;

public enum TraySide
{
  Panel1 = 0,
  Panel2 = 1
}
