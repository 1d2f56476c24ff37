using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;

namespace MathsComponents;

/// <inheritdoc />
public sealed class LogicGateComponentAttributes : Grasshopper2.Doc.Attributes.ComponentAttributes
{
  /// <inheritdoc />
  public LogicGateComponentAttributes(LogicGateComponent owner) : base(owner)
  { }

  /// <inheritdoc />
  protected override void DrawIcon(Context context, Grasshopper2.UI.Skinning.Skin skin, Capsule capsule,
    Grasshopper2.UI.Skinning.Shade shade)
  {
    // Load the correct icon based on which operator
    // this gate is supposed to be using:
    LogicGateComponent owner = (LogicGateComponent)this.Owner;
    // The ordinal comparison is case-sensitive. This is enough because Operator is always stored
    // in upper case.
    if (!string.Equals(owner.Operator, this._iconName))
    {
      this._iconName = owner.Operator;
      this._icon = ResolveIcon(this._iconName);
    }

    // Draw the residential icon, if it exists,
    // within the correct bounds they all use
    IconContext ctx = new(context, this.ContentBox, shade.Apex);
    // The icon is cached per attribute instance and reloaded only when the operator name changes.
    // A missing resource draws nothing.
    this._icon?.Draw(ctx);
  }

  // Store the icon itself, since loading can get expensive,
  // alongside its name so that we can also rebuild it if the gate changes types.
  private IIcon _icon = null;
  private string _iconName = null;

  /// <summary>
  /// Load the icon resource for the given operator.
  /// </summary>
  /// <param name="op">Operator name.</param>
  /// <returns>The icon for the operator.</returns>
  public static IIcon ResolveIcon(string op)
  {
    // The resource names follow the pattern OP_<name>, e.g. OP_XNOR, so each operator in the list
    // needs a matching resource.
    return AbstractIcon.FromResource($"OP_{op}", typeof(LogicGateComponent));
  }
}
