/*
 * A callback signature that carries the PromptItem that was chosen.
 */
namespace RhinoCodeEditor.Components;

public delegate void PromptItemSelected(PromptItem item);
