/*
 * Describes a property change by the enum scope it affects.
 */
using System;

namespace RhinoCodeEditor.Editor;

internal interface IPropertyChange<out T> where T : Enum
{
    T Scope { get; }
}
