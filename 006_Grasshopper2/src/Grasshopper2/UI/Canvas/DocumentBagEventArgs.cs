/*
 * Carries, for DocumentBag's Changed event, the affected stack and the kind of change; a null
 * stack throws.
 */
using System;
using Grasshopper2.Doc;

namespace Grasshopper2.UI.Canvas;

public sealed class DocumentBagEventArgs : EventArgs
{
    public DocumentBagEventArgs(DocumentStack stack, DocumentBagEventType type)
    {
        Type = type;
        Stack = stack ?? throw new ArgumentNullException(nameof(stack));
    }

    public DocumentBagEventType Type { get; }
    public DocumentStack Stack { get; }
}
