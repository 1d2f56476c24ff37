/*
 * Watches one named property on a notifier. When that property changes, it reads the new value by
 * reflection and passes it to a callback.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Rhino.Runtime.Code.Editor;

public class Binding<TValue> : IBinding
{
    protected readonly PropertyInfo m_prop;
    protected readonly string m_name;
    protected readonly Action<TValue> m_action;

    public Binding(INotifier source, string propName, Action<TValue> action)
    {
        // The property is looked up once, on the source's runtime type, and later reads use that
        // cached PropertyInfo.
        m_prop = source.GetType().GetProperty(propName);
        m_name = propName;

        m_action = action;

        // The handler is never removed here, so the source keeps a reference to this binding.
        source.PropertyChanged += OnPropertyChanged;
    }

    protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == m_name)
        {
            // The value is read from the sender that raised the event, not from the source stored
            // earlier, and is then cast to TValue.
            var value = (TValue)(m_prop.GetValue(sender));
            m_action(value);
        }
    }
}
