/*
 * Declares three thin subclasses of the editor actions, prompts and search view models. Each only
 * forwards to its parameterless base constructor, giving the mini editor its own concrete types.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.Settings;

namespace RhinoCodeEditor.Aspects
{
    public class MiniActionsVM : EditorActionsVM
    {
        public MiniActionsVM() : base() { }
    }

    public class MiniPromptsVM : EditorPromptsVM
    {
        public MiniPromptsVM() : base() { }
    }

    public class MiniSearchVM : EditorSearchVM
    {
        public MiniSearchVM() : base() { }
    }
}
