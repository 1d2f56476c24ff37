/*
 * Exposes the latest change record of a property, typed by its scope enum.
 */
using System;

namespace RhinoCodeEditor.Editor;

internal interface IProperty<out TScope, out TChange>
    where TScope : Enum
    where TChange : IPropertyChange<TScope>
{
    TChange CurrentChange { get; }
}
