/*
 * A command that holds a current mode and raises a change notification when the mode changes,
 * while subclasses perform the switch.
 */
using System;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands;

public abstract class SwitchCommand<TEditor, TMode> : Command<TEditor>, ISwitchCommand<TMode>
    where TEditor : ICodeEditor
{
    protected TMode m_mode;

    public TMode Mode
    {
        get => m_mode;
        protected set
        {
            // Null is rejected before the comparison, because the comparison calls Equals on the
            // stored mode.
            if (value is null) { throw new ArgumentNullException(nameof(Mode)); }
            var mode = value;
            // Setting an equal mode does nothing, so repeated values raise no notification.
            if (!m_mode.Equals(mode))
            {
                m_mode = mode;
                OnPropertyChanged();
            }
        }
    }

    protected SwitchCommand(TMode defaultMode)
    {
        m_mode = defaultMode;
    }

    public abstract Task Switch(TMode mode);
}
