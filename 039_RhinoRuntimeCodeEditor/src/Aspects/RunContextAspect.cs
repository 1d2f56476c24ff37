/*
 * Tracks the execution context identity of the frame a debugger pauses in, so views can react to a
 * new context. BeginDebugControls and EndDebugControls subscribe and unsubscribe the attach,
 * detach and pause handlers. Attach and detach clear the context, and a pause sets it from the
 * current frame only while TrackContextId is on. All handler updates go through InvokeEvent, which
 * subclasses supply, and HasNewContext turns true after a change to a non-empty context.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class RunContextAspect : DebugControlsAspect, IRunContextAspect
{
    #region IRunContextAspect

    public ContextIdentity ContextId
    {
        get => m_contextId;
        protected set
        {
            // Null maps to Empty. A change to a non-empty id sets HasNewContext, while setting the
            // same id again clears it, so the flag marks only the latest transition.
            var id = value ?? ContextIdentity.Empty;
            if (m_contextId != id)
            {
                m_contextId = id;
                OnPropertyChanged(nameof(ContextId));
                HasNewContext = m_contextId != ContextIdentity.Empty;
            }
            else
                HasNewContext = false;
        }
    }

    public bool TrackContextId
    {
        get => m_trackContextId;
        set
        {
            if (m_trackContextId != value)
            {
                m_trackContextId = value;
                OnPropertyChanged(nameof(TrackContextId));

                // Turning tracking on re-raises notifications for the current state; turning it
                // off clears both the context and the flag.
                if (m_trackContextId)
                {
                    OnPropertyChanged(nameof(ContextId));
                    OnPropertyChanged(nameof(HasNewContext));
                    OnPropertyChanged(nameof(TrackContextId));
                }
                else
                {
                    ContextId = ContextIdentity.Empty;
                    HasNewContext = false;
                }
            }
        }
    }

    public bool HasNewContext
    {
        get => m_newContextId;
        protected set
        {
            if (m_newContextId != value)
            {
                m_newContextId = value;
                OnPropertyChanged(nameof(HasNewContext));
            }
        }
    }

    #endregion // IRunContextAspect

    protected ContextIdentity m_contextId = ContextIdentity.Empty;
    protected bool m_trackContextId;
    protected bool m_newContextId;

    /// <summary>
    /// Every debugger handler routes its state change through this, so subclasses decide how and
    /// where the update runs.
    /// </summary>
    protected abstract void InvokeEvent(Action action);

    protected override void BeginDebugControls(IDebugControls? controls)
    {
        if (controls != null)
        {
            controls.Attached += OnDebuggerAttached;
            controls.Detached += OnDebuggerDetached;
            controls.Paused += OnDebuggerPaused;
        }
    }

    protected override void EndDebugControls(IDebugControls? controls)
    {
        if (controls != null)
        {
            controls.Attached -= OnDebuggerAttached;
            controls.Detached -= OnDebuggerDetached;
            controls.Paused -= OnDebuggerPaused;
        }
    }

    protected virtual void OnDebuggerAttached(
        Guid id,
        IExecTracer tracer)
    {
        InvokeEvent(() => ContextId = ContextIdentity.Empty);
    }

    protected virtual void OnDebuggerDetached(
        IExecTracer tracer)
    {
        InvokeEvent(() => ContextId = ContextIdentity.Empty);
    }

    protected virtual void OnDebuggerPaused(
        IDebugControls controls)
    {
        InvokeEvent(() =>
        {
            if (m_trackContextId)
            {
                // A null controls or a null frame context yields Empty. For example, with tracking
                // on and a frame context X, ContextId becomes X and HasNewContext becomes true.
                ContextId = controls?.Results
                       .CurrentThread
                       .CurrentFrame
                       .ContextId
                   ?? ContextIdentity.Empty;
            }
        });
    }
}
