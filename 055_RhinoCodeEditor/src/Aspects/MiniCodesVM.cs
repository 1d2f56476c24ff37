/*
 * Forwards the launch configs to EditorCodesVM and adds nothing of its own.
 */
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Aspects
{
    public class MiniCodesVM : EditorCodesVM
    {
        public MiniCodesVM(LaunchConfigs configs) :
            base(configs)
        {

        }
    }
}
