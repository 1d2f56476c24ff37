using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor
{
    //- this aspect does handle external source strings
    //- this aspect does NOT deal with projection of results,
    //- this aspect does deal with inbound messages,
    //- this aspect does deal with code context projections and what code should be compiled,
    //- this aspect does NOT handle error transports,
    //- this aspect does NOT provide commands for model projections
    public interface IConsole : Editor.Aspects.IAspectWithPrefs
    {
        #region properties

        string Title { get; }

        /// <summary>
        /// IsListening is meaningful only when CanListen is true.
        /// </summary>
        bool CanListen { get; }
        bool IsListening { get; set; }

        /// <summary>
        /// Null means no level filter is applied.
        /// </summary>
        LogLevel? LevelFilter { get; set; }

        bool HasText { get; }
        bool HasSelectedText { get; }

        /// <summary>
        /// Text and SelectedText come paired with HasText and HasSelectedText, which let callers
        /// test for content first.
        /// </summary>
        string Text { get; }
        string SelectedText { get; }

        float Zoom { get; set; }

        #endregion

        #region methods

        void Clear();

        #endregion

        #region commands

        IToggleCommand ToggleErrorsCommand { get; }
        ICommand SaveContentsCommand { get; }
        ICommand CopyContentsCommand { get; }
        ICommand ClearCommand { get; }

        #endregion

        #region shared model

        /// <summary>
        /// Shared model with a setter, so the console can be pointed at another editor's message
        /// stack.
        /// </summary>
        MessageStack Messages { get; set; }

        #endregion
    }
}
