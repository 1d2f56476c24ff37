/*
 * Callback that takes one item of type T and returns nothing.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public delegate void CodeItemHandler<T>(T item);
