/*
 * An observable, disposable settings holder scoped by a flags enum, with a trigger property,
 * transactions for batched and silent changes, and the current change record.
 */
using System.ComponentModel;

namespace RhinoCodeEditor.Editor;

internal interface IProperty<TScope, TChange> : INotifyPropertyChanged, IDisposable
    where TScope : Enum
    where TChange : IPropertyChange<TScope>
{
    object TriggerProperty { get; }
    ITransaction BatchChange();
    ITransaction Silent();
    TChange CurrentChange { get; }
}
