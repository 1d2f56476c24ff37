/*
 * An expandable expression row whose children are rows of the same TResult type, plus an explicit
 * Expand.
 */
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Debugger.Views;

interface IExpressionsViewItem<TResult> : IExpandable<IExpressionsViewItem<TResult>>
{
    void Expand();
}
