/*
 * A templates view model with an empty constructor, so all of its behaviour comes from
 * EditorTemplatesVM.
 */
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Aspects;

public class MiniTemplatesVM : EditorTemplatesVM
{
    public MiniTemplatesVM()
    {
    }
}
