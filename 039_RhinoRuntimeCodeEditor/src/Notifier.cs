/*
 * A base for objects that raise PropertyChanged and that also follow properties on other
 * notifiers. The Bind methods create bindings and keep them in a list. OnPropertyChanged raises
 * the event under the caller's member name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rhino.Runtime.Code.Editor;

public abstract class Notifier : INotifier
{
    /// <summary>
    /// Bindings are only ever added, so every binding lives as long as this object.
    /// </summary>
    protected readonly ICollection<IBinding> m_bindings = new List<IBinding>();

    protected IBinding Bind(Action setter, INotifier notifier, string propName)
    {
        // The non-generic Binding takes a setter with no value, for callers that only need to know
        // the property changed.
        var bind = new Binding(notifier, propName, setter);
        m_bindings.Add(bind);
        return bind;
    }

    protected IBinding Bind<TValue>(Action<TValue> setter, INotifier notifier, string propName)
    {
        var bind = new Binding<TValue>(notifier, propName, setter);
        m_bindings.Add(bind);
        return bind;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
        // A null or empty name raises nothing.
        if (string.IsNullOrEmpty(memberName))
        {
            return;
        }
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
}
