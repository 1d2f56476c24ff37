/*
 * Empty panel derived from BasePanel; its constructor adds no content.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

public class EditorCodes : BasePanel
{
    public EditorCodes()
    {

    }
}
