/*
 * Floating hint that tells users to zoom in to add or remove parameters, applied only to
 * components that report SupportsVariableParameters.
 */
using Grasshopper.Components;
using Grasshopper.Parameters;

namespace Grasshopper.UI.Canvas.Hints
{
sealed class ComponentZuiHint : Hint<Component>
{
public ComponentZuiHint()
: base("Zoom in on this¶component to¶add or remove¶parameters.", Kind.Floating)
{
}

public override bool Applies(Component obj) => obj.SupportsVariableParameters;
}
}
