using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    //- this aspect dont handle nested listings
    //- this aspect dont handle debugging tasks
    //- this aspect dont implement IControlsAspect ⟘
    //- this aspect dont implement IBindingsAspect ⟘
    public interface IBreakpointItem : IBinder
    {
        /// <summary>
        /// TryGetBreakpoint gives the same breakpoint already cast to a derived type, failing when
        /// the type does not match.
        /// </summary>
        DebugBreakpoint Breakpoint { get; }

        string Title { get; }
        /// <summary>
        /// Line is text, ready for display as given.
        /// </summary>
        string Line { get; }

        bool TryGetBreakpoint<T>(out T breakpoint) where T : DebugBreakpoint;

        Task Toggle();
        Task Remove();
    }

    //- this aspect does implement incremental breakpoint listing
    public interface IBreakpointsAspect : 
        ISelectListAspect<IBreakpointItem>, IAspectWithPrefs
    {
        string Title { get; }

        /// <summary>
        /// Settable, so the list can be rebound when the debug session changes.
        /// </summary>
        IDebugControls DebugControls { get; set; }

        ICodesList Codes { get; set; }

        bool ShowCodeTitle { get; set; }
        bool ShowCodeLines { get; set; }

        bool HasBreakpoints { get; }
        bool HasActiveBreakpoints { get; }

        /// <summary>
        /// Toggle and Remove are async because changes go out to the debug controls.
        /// </summary>
        Task Toggle(IBreakpointItem item, bool state);
        Task Remove(IBreakpointItem item);

        /// <summary>
        /// Applies one state to every breakpoint at once.
        /// </summary>
        Task ToggleAny(bool state);
        Task Clear();

        IToggleCommand ToggleBreakpointsCommand { get; set; }
        IToggleCommand ToggleShowContextCommand { get; set; }
        ICommand SwitchPauseOnExceptionPolicyCommand { get; set; }
        ICommand ClearCommand { get; set; }
    }
}
