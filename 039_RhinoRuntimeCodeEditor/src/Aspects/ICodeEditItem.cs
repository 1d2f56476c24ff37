using System.Threading.Tasks;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Represents an item in a list of editable code items.
    /// </summary>
    public interface ICodeEditItem : ICodeItem
    {
        /// <summary>
        /// Gets the code editor.
        /// </summary>
        ITextEditor Editor { get; }

        /// <summary>
        /// Displays the specified execution frame in the context of the code editor.
        /// </summary>
        /// <param name="frame">The execution frame.</param>
        /// <returns>Async task.</returns>
        Task ShowFrame(ExecFrame frame);
    }
}
