using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Defines a base build item list aspect.
/// </summary>
/// <typeparam name="T">The type of the underlying items.</typeparam>
public abstract class BuildChoiceListAspect<T> : ChoiceListAspect<T>, IBuildChoiceListAspect<T> where T : class
{

    protected readonly T m_emptyItem;
    protected IMessageTipAspect m_tip;
    protected readonly Guid m_msgId = Guid.NewGuid();
    protected bool m_querying = false;
    protected bool m_ready = true;
    protected IProject? m_project;

    /// <summary>
    /// Initializes a new <see cref="BuildChoiceListAspect{T}"/> instance.
    /// </summary>
    /// <param name="emptyItem">The empty item.</param>
    /// <param name="tip">The tip aspect.</param>
    protected BuildChoiceListAspect(T emptyItem, IMessageTipAspect tip) : base(-1)
    {
        // The empty item is what the list shows after Reset or while no project choices are
        // loaded.
        m_emptyItem = emptyItem;
        m_tip = tip;
        // Keeps the tip's messages in step with this aspect's Messages whenever that property
        // changes.
        Bind((MessageStack ms) => m_tip.Messages = ms, this, nameof(Messages));
    }

    /// <inheritdoc />
    public IMessageTipAspect Tip
    {
        get => m_tip;
        protected set
        {
            if (m_tip == value)
                return;
            m_tip = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public bool IsQuerying
    {
        get => m_querying;
        protected set
        {
            if (m_querying != value)
            {
                m_querying = value;
                OnPropertyChanged();
            }
        }
    }

    /// <inheritdoc />
    public bool HasChoice
    {
        get => m_ready;
        protected set
        {
            if (m_ready != value)
            {
                m_ready = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The source project.
    /// </summary>
    public IProject? Project
    {
        get => m_project;
        set
        {
            if (m_project == value)
                return;
            m_project = value;
            OnPropertyChanged();
            // The returned query task is not awaited here, so the setter returns before the items
            // are loaded.
            OnProjectChanged();
        }
    }

    /// <inheritdoc />
    public MessageStack Messages { get; protected set; } = new();

    /// <inheritdoc />
    public virtual void Reset()
    {
        // Resetting leaves a single placeholder item selected at index 0 and HasChoice false, so
        // the list is never empty between queries.
        m_items.Reset(m_emptyItem);
        SetSelected(0);
        HasChoice = false;
    }

    /// <summary>
    /// Called after the <see cref="Project"/> property changed.
    /// </summary>
    protected virtual Task OnProjectChanged()
    {
        return QueryAndSetItems();
    }

    /// <summary>
    /// Queries the items from the project and sets them into this instance.
    /// </summary>
    protected abstract Task QueryAndSetItems();

    /// <inheritdoc />
    protected override void OnSelectedIndexChanged()
    {
        base.OnSelectedIndexChanged();
        // Selection changes can flip IsModified, which compares the selection with the project
        // settings.
        OnPropertyChanged(nameof(IsModified));
    }

    /// <summary>
    /// Provides the error message used when query fails.
    /// </summary>
    protected abstract string GetQueryErrorMessage();

    /// <inheritdoc />
    public abstract bool IsModified { get; }

    /// <inheritdoc />
    public abstract void Apply();
}
