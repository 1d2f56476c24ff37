using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Represents a base class for code zooming in editor commands in the Rhino editor.
    /// This class provides a common structure and functionality for implementing zoom actions
    /// that can be applied to previewing and editing code elements.
    /// </summary>
    public abstract class CodeZoomInCommand<TEditor> : CodeZoomCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Performs the zoom-in operation on an <paramref name="preview"/>.
        /// </summary>
        /// <param name="preview">
        /// The preview item where the zoom-in operation is being performed.
        /// </param>
        /// <returns>
        /// A task that represents the zoom-in process.
        /// </returns>
        protected override Task PerformZoom(IPreviewItem preview)
        {
            // The preview item performs the zoom itself and returns its task, so any error
            // surfaces in the caller's try block.
            return preview.ZoomIn();
        }

        /// <summary>
        /// Performs the zoom-in operation on an <paramref name="code"/>.
        /// </summary>
        /// <param name="code">
        /// The code edit item where the zoom-in operation is being performed.
        /// </param>
        /// <returns>
        /// A task that represents the zoom-in process.
        /// </returns>
        protected override Task PerformZoom(ICodeEditItem code)
        {
            // Zoom is applied to the item's editor, not to the code item itself.
            return code.Editor.ZoomIn();
        }
    }
}
