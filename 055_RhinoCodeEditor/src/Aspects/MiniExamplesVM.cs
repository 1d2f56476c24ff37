/*
 * An examples view model that adds only the IMiniExamples interface to its base class.
 */
namespace RhinoCodeEditor.Aspects;

public class MiniExamplesVM : EditorExamplesVM, IMiniExamples
{
    public MiniExamplesVM() : base()
    {
    }
}
