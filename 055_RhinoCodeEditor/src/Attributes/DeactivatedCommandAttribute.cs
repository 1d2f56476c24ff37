/*
 * Declares a marker attribute with no members, applied at most once per class and not inherited by
 * subclasses.
 */
using System;

namespace RhinoCodeEditor.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class DeactivatedCommandAttribute : Attribute;
