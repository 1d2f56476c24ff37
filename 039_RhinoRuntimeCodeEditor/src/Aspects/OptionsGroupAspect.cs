namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Registry;

/// <summary>
/// Represents a group of options in the options page.
/// </summary>
public abstract class OptionsGroupAspect : AspectWithPrefs, IOptionsGroupAspect
{
    /// <summary>
    /// Gets a value indicating whether this options group has any changes.
    /// </summary>
    public abstract bool HasChanges { get; }

    //// these fields are tracked to smoothen out equality-checks ////

    protected string m_title = string.Empty;
    /// <summary>
    /// Set by the owning options aspect and cleared to null when that aspect detaches the group.
    /// </summary>
    protected MessageStack? messages = null;

    /// <summary>
    /// Applies changes being tracked by this options group.
    /// </summary>
    public abstract void ApplyChanges();
    /// <summary>
    /// Resets any changes being tracked by this options group.
    /// </summary>
    public abstract void ResetChanges();
    /// <summary>
    /// Drops pending changes as ResetChanges does, but through a separate method that each group
    /// defines for itself.
    /// </summary>
    public abstract void SkipChanges();

    /// <summary>
    /// Gets a title describing the contents of this options group.
    /// </summary>
    public string Title
    {
        // A null title is stored as an empty string, and an event is raised only when the title
        // really changes.
        get => m_title; protected set
        {
            var value_ = value ?? string.Empty;
            if (m_title != value_)
            {
                m_title = value_;
                OnPropertyChanged();
            }
        }
    }
    public event AspectEventHandler<IOptionsGroupAspect, OptionsChangedArgs>? Changed;

    /// <summary>
    /// Gets the message stack currently being used.
    /// </summary>
    public MessageStack? Messages
    {
        // A change event is raised only when the reference changes.
        get => messages; set
        {
            if (messages == value)
            {
                return;
            }

            messages = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The owning aspect forwards this only while its bubbling flag is set.
    /// </summary>
    protected virtual void OnOptionsGroupChanged(OptionsChangedArgs args)
        => Changed?.Invoke(this, args);
}
