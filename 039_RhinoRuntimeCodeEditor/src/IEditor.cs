using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Editor
{
    //- this aspect does handle external source strings
    //- this aspect does NOT deal with projection of results,
    //- this aspect does deal with inbound messages,
    //- this aspect does deal with code context projections and what code should be compiled,
    //- this aspect does NOT handle error transports,
    //- this aspect does NOT provide commands for model projections
    public interface IEditor : IAspectWithPrefs
    {
        #region fields

        /// <summary>
        /// Read-only; launch configurations are owned by the editor.
        /// </summary>
        LaunchConfigs Configs { get; }

        #endregion

        #region properties

        string Title { get; set; }

        Bounds Bounds { get; set; }

        bool Visible { get; set; }

        #endregion

        #region model

        ILanguagesAspect Languages { get; }

        ICommandsAspect Commands { get; }
        IActionsAspect Actions { get; }
        IOptionsAspect Options { get; }

        ICodesEditAspect Codes { get; }

        IMenuBarAspect MenuBar { get; }

        IPromptsAspect Prompts { get; }

        /// <summary>
        /// The trailing note marks this member as one that must not be changed.
        /// </summary>
        IPreviewAspect Preview { get; } //- do not change!

        ISearchAspect Search { get; }

        ITemplatesAspect Templates { get; }

        IExamplesAspect Examples { get; }
        IHelpAspect Help { get; }

        ITerminalAspect Terminal { get; }

        IProblemsAspect Problems { get; }

        IBreakpointsAspect Breakpoints { get; }

        IVariablesAspect Variables { get; }

        /// <summary>
        /// Watch, Variables and CallStack form the debugging panels, alongside Breakpoints.
        /// </summary>
        IWatchAspect Watch { get; }
        
        ICallStackAspect CallStack { get; }
        
        IHelpCardAspect HelpCard { get; }

        #endregion
        
        #region shared model

        /// <summary>
        /// Read-only here, unlike the console, so the editor owns its message stack.
        /// </summary>
        MessageStack Messages { get; }

        #endregion
    }
}
