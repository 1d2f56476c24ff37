/*
 * A callback with no arguments that signals a change to the watch view's expression list.
 */
namespace RhinoCodeEditor.Debugger.Views;

delegate void VariableWatchViewExpressionsChanged();
