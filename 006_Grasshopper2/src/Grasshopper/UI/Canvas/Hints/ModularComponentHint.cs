/*
 * Floating hint attached to modular components noting that many inputs and outputs can be shown or
 * hidden from the component menu.
 */
using Grasshopper.Components;
using Grasshopper.Parameters;

namespace Grasshopper.UI.Canvas.Hints
{
sealed class ModularComponentHint : Hint<ModularComponent>
{
public ModularComponentHint()
: base("Many inputs and outputs¶can be hidden and shown¶via the component menu.", Kind.Floating)
{
}
}
}
