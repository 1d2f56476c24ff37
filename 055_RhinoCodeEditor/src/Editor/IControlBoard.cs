/*
 * Pairs a control board's menu controller with its dashboard controller.
 */
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

interface IControlBoard
{
    IControlMenu MenuController { get; }
    IControlDashboard DashboardController { get; }
}
