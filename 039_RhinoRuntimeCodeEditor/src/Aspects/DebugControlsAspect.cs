namespace Rhino.Runtime.Code.Editor.Aspects
{
  using Rhino.Runtime.Code.Execution.Debugging;

  /// <summary>Provides an abstract aspect for debug controls.</summary>
  public abstract class DebugControlsAspect : AspectWithPrefs
  {
    #region Protected interface

    /// <summary>The controls.</summary>
    protected IDebugControls m_controls;

    #endregion

    #region Public properties

    /// <summary>Gets or sets the debug controls.</summary>
    /// <value>The debug controls.</value>
    public IDebugControls DebugControls
    {
      get => m_controls;
      set
      {
        // Assigning the same controls again neither unsubscribes nor resubscribes.
        if (m_controls == value) return;
        // Derived classes get the old controls in EndDebugControls before the new ones are passed
        // to BeginDebugControls; either may be null.
        EndDebugControls(m_controls);
        m_controls = value;
        BeginDebugControls(m_controls);
        OnPropertyChanged(nameof(DebugControls));
      }
    }

    #endregion

    #region Protected constructors

    /// <summary>Initializes a new instance of the <see cref="DebugControlsAspect"/> class.</summary>
    protected DebugControlsAspect()
    {
    }

    #endregion

    #region Protected interface

    /// <summary>Begins the debug controls.</summary>
    /// <param name="controls">The controls.</param>
    protected abstract void BeginDebugControls(IDebugControls controls);

    /// <summary>Ends the debug controls.</summary>
    /// <param name="controls">The controls.</param>
    protected abstract void EndDebugControls(IDebugControls controls);

    #endregion
  }
}
