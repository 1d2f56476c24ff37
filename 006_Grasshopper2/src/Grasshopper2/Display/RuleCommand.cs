using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display
{
  /// <summary>
  /// List of known commands in advanced display rules.
  /// </summary>
  public enum RuleCommand
  {
    /// <summary>
    /// Give this object a note (the string provided).
    /// </summary>
    Note,

    /// <summary>
    /// Hide this object.
    /// </summary>
    Hide,

    /// <summary>
    /// Show this object in its default state.
    /// </summary>
    Show,

    /// <summary>
    /// Override this object's tint colour.
    /// </summary>
    Tint,

    /// <summary>
    /// Wipe this object's tint colour.
    /// </summary>
    Wipe,

    /// <summary>
    /// Fade this object to a given factor of 1.0.
    /// </summary>
    Fade,
    /// <summary>
    /// Add an in-canvas icon to this object.
    /// </summary>
    Icon,
    /// <summary>
    /// Increase or decrease the size of this widget (curve stroke thickness, point radius).
    /// </summary>
    Size,

    /// <summary>
    /// Change the dash spacing of a curve. 
    /// </summary>
    Dash,

    /// <summary>
    /// Enlarge a planar face using a given stripe lengthb.
    /// </summary>
    Wide,

    /// <summary>
    /// Allow a certain number of objects to be displayed.
    /// </summary>
    Cite
  }
}
