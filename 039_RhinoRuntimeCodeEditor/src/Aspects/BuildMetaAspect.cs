using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Aspect that tracks basic meta data for a project.
  /// </summary>
  /// <typeparam name="T">The type of input.</typeparam>
  public abstract partial class BuildMetaAspect<T> : SafeInput<T>, IParentOnly
  {
    #region Required Strict

    /// <summary>
    /// Read by subclasses' TryCheck to decide whether empty or missing input counts as an error.
    /// </summary>
    protected bool m_isStrict;
    public bool IsRequiredStrict
    {
      get => m_isStrict;
      set
      {
        if (m_isStrict != value)
        {
          m_isStrict = value;
          OnPropertyChanged(nameof(IsRequiredStrict));
        }
      }
    }
    #endregion

    #region Abstract Methods
    protected abstract T GetValueFromProject(IProject project);
    protected abstract void SetValueToProject(IProject project);
    protected abstract string GetErrorMessage();
    #endregion

    #region Property Binding
    /// <summary>
    /// False whenever no project is set, so an unbound aspect never reports unsaved changes.
    /// </summary>
    public bool IsModified => m_project is not null && GetModifiedFromProject(m_project);
    #endregion

    #region Project Aspect

    protected IProject m_project;

    /// <summary>
    /// Gets/sets the project to show meta data for.
    /// Inheriting types deal with project changes.
    /// </summary>
    public IProject Project
    {
      get => m_project;
      set
      {
        // set value if different
        if (m_project == value) return;

        // track change
        m_project = value;
        OnPropertyChanged(nameof(Project));

        // trigger correct state
        OnProjectChanged();
      }
    }
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildMetaAspect{T}"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildMetaAspect(IMessageTipAspect tip) : base(tip) { }

    /// <summary>
    /// Commit state to the project, using abstract implemented types.
    /// </summary>
    public void Apply()
    {
      // nothing to apply
      if (m_project is null) return;

      // commit user input to project
      SetValueToProject(m_project);

      // update the modified state
      OnPropertyChanged(nameof(IsModified));
    }

    /// <summary>
    /// Reset state to last commit, using abstract implemented types.
    /// </summary>
    public void Reset()
    {
      // set value to default
      ResetValue();

      // clear any messages
      Messages.PopAny();
    }

    /// <summary>
    /// A null project resets the input; otherwise messages are cleared first so errors from the
    /// previous project do not survive the reload.
    /// </summary>
    protected virtual void OnProjectChanged()
    {
      // Reset goes through ResetValue, so the input returns to GetDefault rather than keeping the
      // last project's value.
      if (m_project is null) Reset();
      else
      {
        // clear any messages
        Messages.PopAny();

        // update the user input with project info
        Value = GetValueFromProject(m_project);
      }
    }

    // trigger modification state changes when state, or value is changed
    protected override void OnStatusChanged()
    {
      base.OnStatusChanged();
      OnPropertyChanged(nameof(IsModified));
    }
    /// <summary>
    /// Both status and value changes can flip the comparison with the project, so both re-raise
    /// IsModified.
    /// </summary>
    protected override void OnValueChanged()
    {
      base.OnValueChanged();
      OnPropertyChanged(nameof(IsModified));
    }
  }

  /// <summary>
  /// Aspect that tracks basic meta data for a project.
  /// </summary>
  /// <typeparam name="T">The type of input.</typeparam>
  /// <seealso cref="SafeInputStr{T}"/>
  public abstract partial class BuildMetaStrAspect<T> : SafeInputStr<T>, IParentOnly
  {
    #region Required Strict

    protected bool m_isRequiredStrict;
    public bool IsRequiredStrict
    {
      get => m_isRequiredStrict;
      set
      {
        if (m_isRequiredStrict != value)
        {
          m_isRequiredStrict = value;
          OnPropertyChanged(nameof(IsRequiredStrict));
        }
      }
    }
    #endregion

    #region Property Binding
    /// <summary>
    /// Same rule as the generic aspect: no project means never modified.
    /// </summary>
    public bool IsModified => m_project is not null && GetModifiedFromProject(m_project);
    #endregion

    #region Project Aspect

    protected IProject m_project;

    /// <summary>
    /// Gets/sets the project to show meta data for.
    /// Inheriting types deal with project changes.
    /// </summary>
    public IProject Project
    {
      get => m_project;
      set
      {
        // set value if different
        if (m_project == value) return;

        // track change
        m_project = value;
        OnPropertyChanged(nameof(Project));

        // trigger correct state
        OnProjectChanged();
      }
    }
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildMetaStrAspect{T}"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildMetaStrAspect(IMessageTipAspect tip) : base(tip) { }

    #region Abstract Methods
    protected abstract T GetValueFromProject(IProject project);
    protected abstract void SetValueToProject(IProject project);
    protected abstract string GetErrorMessage();
    #endregion

    /// <summary>
    /// Commit state to the project.
    /// </summary>
    public void Apply()
    {
      // nothing to apply
      if (m_project is null) return;

      // commit user input to project
      SetValueToProject(m_project);

      // update the modified state
      OnPropertyChanged(nameof(IsModified));
    }

    /// <summary>
    /// Reset state to last commit, using abstract implemented types.
    /// </summary>
    public void Reset()
    {
      // set value to default
      ResetValue();

      // clear any messages
      Messages.PopAny();
    }

    /// <summary>
    /// Clearing messages before assigning Value means any message raised while checking the loaded
    /// value is the one left showing.
    /// </summary>
    protected virtual void OnProjectChanged()
    {
      if (m_project is null) Reset();
      else
      {
        // clear any messages
        Messages.PopAny();

        // update the user input with project info
        Value = GetValueFromProject(m_project);
      }
    }

    // trigger modification state changes when state, or value is changed
    protected override void OnStatusChanged()
    {
      base.OnStatusChanged();
      OnPropertyChanged(nameof(IsModified));
    }
    protected override void OnValueChanged()
    {
      base.OnValueChanged();
      OnPropertyChanged(nameof(IsModified));
    }
  }

  /// <summary>
  /// Aspect that tracks basic string meta data for a project.
  /// </summary>
  public abstract class BuildMetaStrAspect : BuildMetaAspect<string>, IParentOnly
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BuildMetaStrAspect"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildMetaStrAspect(IMessageTipAspect tip) : base(tip) { }

    protected override string GetDefault() => string.Empty;
    /// <summary>
    /// Any double quote rejects the whole input; otherwise messages are cleared and the text is
    /// kept unchanged, including surrounding whitespace.
    /// </summary>
    protected override bool TryCheck(string input, out string corrected)
    {
      // check for early fail
      if (input.Contains("\""))
      {
        corrected = string.Empty;
        Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        return false;
      }

      // clear messages
      Messages.PopAny();
      corrected = input;
      return true;
    }
  }
}
