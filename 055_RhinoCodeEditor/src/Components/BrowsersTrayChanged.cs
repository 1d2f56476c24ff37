/*
 * An internal callback signature that hands a listener the browser tray involved in a change.
 */
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

delegate void BrowsersTrayChanged(BrowserTray tray);
